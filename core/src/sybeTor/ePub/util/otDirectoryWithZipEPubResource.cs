using core.talleVia.types;
using core.talleVia.storage;
using core.deprecated.dortaRia.common;
using core.talleVia.file;
using core.talleVia.logging;
using core.talleVia.zip;
using core.talleVia.exception;

namespace core.sybeTor.ePub.util
{
	// MARK: otDirectoryWithZipEPubResource Class
	class otDirectoryWithZipEPubResource : otDirectoryEPubResource
	{
		private void convHelper()
		{
		}
        
        
        public otDirectoryWithZipEPubResource(IStorageFolder folder)
			: base(folder)
		{
			
		}
		
		
		/// <summary>
		/// Removes the cached extracted copy of one item so it is re-extracted later. Does nothing
		/// when the root is not a folder or the OEBPS/zz_Text.zip archive is absent.
		/// </summary>
		public override void DeleteCachedFilesForItem(otEPubManifestItem item)
		{
			//we need to delete the zz_Text.zip file so we can update the string variables / page numbers correctly
			IStorageFolder storageFolder = mRootStorageItem as IStorageFolder;
			if (storageFolder != null)
				{
				IStorageFile zipFile = storageFolder.GetFile("OEBPS/zz_Text.zip");
				if (zipFile != null)
					{
					otMutableString itemFilePath = otMutableString.CreateMutableString("OEBPS/");
                    itemFilePath.Append(item.GetHref(), -1);

                    bool validFileIO = false;
                    // The cached copy is deleted only if the item can be opened inside the
                    // archive, so an item with no archived source keeps its file.
                    otFile fileIOForFile = otZipArchive.CreateInstance(zipFile).GetFileIOForFileAtPathInArchive(itemFilePath);
                    try
                    {
                        fileIOForFile.Open();
						validFileIO = true;
                        fileIOForFile.Close();
                    }
                    catch (otException e)
                    {
                        // An open failure is logged and swallowed; the cached file is then left in
                        // place.
                        otLogger.Instance().LogError(otStringExtensions.PrintF("Error deleting cached unzipped text: '%1$@'", e != null && e.GetErrorMessage() != null ? e.GetErrorMessage().ToPlatformString() : ""));
                    }
						if (validFileIO)
							{
							// punt the extracted text for the specific document from the cache
							otString unzipFilePath = GetPathFromRootForItem(item);
							IStorageFile unzipFile = storageFolder.GetFile(unzipFilePath.ToPlatformString());
							if (unzipFile != null)
								{
                                unzipFile.Delete();
								}
							}
					itemFilePath = null;
					}
				}
			}


		/// <summary>
		/// Returns the file at the path, extracting it from OEBPS/zz_Text.zip the first time it is
		/// asked for.
		/// </summary>
		public override IStorageFile GetFileAtPathForItem(otString path, otEPubManifestItem item)
		{
			//first see if the file is at this location already
			IStorageFile file = GetFileAtPath(path);
			
			// The missing-file check and extraction run under mLock so two callers cannot extract
			// the same file at once.
			lock (mLock)
				{
				if (file == null)
					{
					// file not extracted and present
					IStorageFolder storageFolder = mRootStorageItem as IStorageFolder;
					IStorageFile zipFile = storageFolder.GetFile("OEBPS/zz_Text.zip");
					if (zipFile != null)
						{
						//create zip archive object from object already created in pkg merger
						otZipArchive zipArchive = otZipArchive.CreateInstance(zipFile);
						
						//create a tmp file so we don't accidentally cause partial syncs
						otString tmpFilePath;
						// Extracts to "<path>.tmp" first, so a half-written file is never seen
						// under the real name; an earlier .tmp is replaced.
						tmpFilePath = otString.StringWithFormat("%1$@.tmp", path.ToPlatformString());
						
                        IStorageFile tmpFile = storageFolder.CreateFile(tmpFilePath.ToPlatformString(), core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionReplaceExisting);
						
						if (!zipArchive.ExtractFileAtPathInArchiveToFile(path.ToOTMutableString(), tmpFile))
							{
							otLogger.Instance().LogWarning(otString.StringWithFormat("Failed to extract file '%1$@' from archive '%2$@'", path == null ? "null" : path.ToPlatformString(), zipFile.GetPath()));
							}
						else
							{
							//rename the tmp file
							otString filePath;
							filePath = otString.StringWithWChars(tmpFile.GetName());
							
							// This file ends with .tmp so need to remove the last four characters before renaming it
							filePath = filePath.Substring(0, filePath.Length() - 4);
							if (!tmpFile.Rename(filePath.ToPlatformString(), true))
								{
								otLogger.Instance().LogError(otString.StringWithFormat("Failed to rename temp file '%1$@' to '%2$@'", tmpFile.GetPath(), filePath.ToPlatformString()));
								}
							}
						zipArchive = null;

                        tmpFile = null;
                        // Looked up again so that a failed extraction or rename yields null rather
                        // than the temp file.
                        file = GetFileAtPath(path);
						}
					}
				}
			return file;
		}


		/// <summary>
		/// Holds mLock so the check cannot run in the middle of an extraction in
		/// GetFileAtPathForItem.
		/// </summary>
		public virtual bool IsManifestItemUnzipped(otEPubManifestItem item)
		{
			bool isUnzipped = false;
			
			lock (mLock)
				{
				otString path = GetPathFromRootForItem(item);
				isUnzipped = !(GetFileAtPath(path) == null);
				}
			return isUnzipped;
		}
	}
}
