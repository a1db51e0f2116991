/*
 * The entry point to app storage. It returns the install, local and temporary folders and resolves
 * items by path. It also creates folders with creation options and sets a per-item backup flag.
 */
using core.talleVia.prideDexs;
using CreationOptions = core.deprecated.dortaRia.common.otEnum.CreationOptions;

namespace core.talleVia.storage
{
	internal interface IApplicationData : IObject
	{
		IStorageFolder GetInstallFolder ();

		IStorageFolder GetLocalFolder ();

		IStorageFolder GetTemporaryFolder ();

		void SetBackupFlagForItemAtPath (IStorageItem storageItem, bool allowBackup);

		IStorageItem GetItemFromPath (string path);

		IStorageFolder CreateFolderAtPath (string folderPath, CreationOptions options);
	}
}
