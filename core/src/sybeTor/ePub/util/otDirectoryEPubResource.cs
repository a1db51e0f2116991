using core.talleVia.file;
using core.talleVia.storage;
using core.talleVia.types;

namespace core.sybeTor.ePub.util
{
	// MARK: otDirectoryEPubResource Class
	class otDirectoryEPubResource : otEPubResource
	{
		private void convHelper()
		{
		}


		/// <summary>
		/// Serves book files straight from an already expanded folder, so nothing is ever extracted
		/// or cached.
		/// </summary>
		public otDirectoryEPubResource(IStorageFolder folder)
			: base(folder)
		{
			
		}
		
		
		/// <summary>
		/// A plain folder holds no extracted copies, so there is nothing to remove.
		/// </summary>
		public virtual void DeleteCachedFilesForItem(otEPubManifestItem item)
		{
			// do nothing
		}


		public override IStorageFile GetFileAtPathForItem(otString path, otEPubManifestItem item)
		{
			return GetFileAtPath(path); // doesn't need to be unzipped so can just return file
		}


		/// <summary>
		/// Paths are taken relative to the root folder, which must be an IStorageFolder.
		/// </summary>
		public override IStorageFile GetFileAtPath(otString path)
		{
			var storageFolder = mRootStorageItem as IStorageFolder;
            return storageFolder.GetFile(path.ToPlatformString());
		}
	}
}
