using CreationOptions = core.deprecated.dortaRia.common.otEnum.CreationOptions;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.talleVia.storage
{
	internal interface IStorageFolder : IStorageItem
	{
		/// <summary>
		/// Create new file in /this/ folder</summary>
		/// <remarks>
		/// Fails if file already exists</remarks>
		IStorageFile CreateFile (string name);

		/// <summary>
		/// Create new file in /this/ folder</summary>
		/// <remarks>
		/// Fails if file already exists and (int)options is FailIfExists</remarks>
		IStorageFile CreateFile (string name, CreationOptions options);

		/// <summary>
		/// Creates the file name as given. This is absolutely a hack, but,
		/// (on Windows 8 anyway), the CreateFile in this library creates
		/// file names that are sometimes messed up (creator will try to
		/// name files differently than the client wants you to name it, etc).
		/// 
		/// This is only used by the BinPack class. It needs to overwrite
		/// an existing file, and there is no way to do so without crazy
		/// COM voodoo.
		/// 
		/// @seeIStorageFolder.CreateFile (createname)
		/// </summary>
		string GetPathForFile (string name);

		/// <summary>
		/// Create new folder in /this/ folder</summary>
		IStorageFolder CreateFolder (string name);

		/// <summary>
		/// @se IStorageFolder.CreateFolder</summary>
		IStorageFolder CreateFolder (string name, CreationOptions options);

		/// <summary>
		/// Get a file from /this/ folder</summary>
		/// <param name="name">Filename with extension</param>
		/// <returns>null on no file / error found</returns>
		IStorageFile GetFile (string name);

		/// <summary>
		/// Files directly in this folder.
		/// </summary>
		otArray<IStorageFile> GetFiles ();

		/// <summary>
		/// Get a folder in /this/ folder</summary>
		IStorageFolder GetFolder (string name);

		/// <summary>
		/// Folders directly in this folder.
		/// </summary>
		otArray<IStorageFolder> GetFolders ();

		/// <summary>
		/// Get an item by name in /this/ folder</summary>
		/// <param name="name">Filename with extension</param>
		IStorageItem GetItem (string name);

		/// <summary>
		/// Files and folders directly in this folder.
		/// </summary>
		otArray<IStorageItem> GetItems ();
	}
}
