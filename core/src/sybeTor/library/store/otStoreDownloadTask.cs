namespace core.sybeTor.library.store
{
	using otDevice = core.talleVia.device.otDevice;
	using otArray = core.talleVia.util.otArray<core.sybeTor.library.util.DocumentDefinition>;
	using otFileArray = core.talleVia.util.otArray<core.sybeTor.library.util.FileDefinition>;
    using otFormPost = core.talleVia.network.otFormPost;
	using otHTTPConnection = core.talleVia.network.otHTTPConnection;
	using otHTTPURL = core.talleVia.network.otHTTPURL;
	using otInt64 = core.talleVia.types.otInt64;
	using otString = core.talleVia.types.otString;
	using otObject = core.talleVia.prideDexs.otObject;
	using otCancelationToken = core.talleVia.thread.otCancelationToken;
	using otISynchCancelable = core.talleVia.thread.ITask;
	using System;

    /// <summary>
    /// otStoreDownloadTask
    /// </summary>
    internal class otStoreDownloadTask : otObject, otISynchCancelable
	{
		// #region ATTRIBUTES (2)

		protected otInt64 mProductId; //!<	Actually does nothing currently.
		
		protected otArray mDefinitions; //!<	Array of definitions, should have one for every file.

		// #endregion ATTRIBUTES

		//convHelper

		/// <summary>
		/// convHelper
		/// </summary>
		private void convHelper() {}

		// #region OTCTORS (1)

		/// <summary>
		/// otStoreDownloadTask
		/// </summary>
		/// <param name="productId">IN - productId</param>
		/// <param name="definitions">otArray * - definitions</param>
		public otStoreDownloadTask(otInt64 productId, otArray definitions)	//!<	INITIALIZER
		{
			mProductId = productId;
			mDefinitions = definitions;
		}
		
		// #endregion OTCTORS

		/// <summary>
		/// DoTask
		/// </summary>
		/// <param name="token">IN -</param>
		public virtual void doTask(otCancelationToken token)
		{
			if (mDefinitions == null || mDefinitions.Length() == 0)
			{
				return;
			}

				//	Determine if we're downloading a manifest only
			bool downloadManifestFiles = false;
			// A leading manifest is downloaded without a token, so cancelling never interrupts it.
			if (mDefinitions.GetAt(0L).IsManifest())
			{
				downloadManifestFiles = true;
				//	Get all the files, and just download them, force a pdb update after
				otFileArray files = mDefinitions.GetAt(0L).GetFiles();
				for (int i = 0; i < files.Length(); ++i)
				{
					_downloadFile(null, files.GetAt(i));
				}
			}

			//	Okay, now we have to iterate through every definition, every single one,
			//	skipping the manifest that was already downloaded above.
			for (int i = (downloadManifestFiles) ? 1 : 0; i < mDefinitions.Length(); ++i)
			{
				//	Enumerate through the definition array, and enumerate through
				//	the files, and download them one at a time. So first we get the
				//	file associated... which is not adding lot of clarity here...
				otFileArray definitionFiles = mDefinitions.GetAt(i).GetFiles();				

				// A definition with no file array ends the whole task and skips every later
				// definition as well.
				if (definitionFiles == null) { return; }

				for (int j = 0; j < definitionFiles.Length(); j++)
				{
					// Cancellation breaks only this inner loop, but every later _downloadFile also
					// checks the token and discards its data.
					if (token.CancelRequested()){break;}

					util.FileDefinition file = definitionFiles.GetAt(j);
					_downloadFile(token, file);

				}
			}
		}

		/// <summary>
		/// TaskName
		/// </summary>
		/// <returns></returns>
		public virtual string TaskName()
		{
			return "Downloading product";
		}

		/// <summary>
		/// _downloadFile
		/// </summary>
		/// <param name="token">IN - no cancelation token means that we're downloading the manifest</param>
		/// <param name="file">IN -</param>
		public virtual void _downloadFile(otCancelationToken token, util.FileDefinition file)
		{
			//		The actual code to download the file... this is essentially it:
			//		http://www.iphonedevsdk.com/forum/iphone-sdk-development/422-dev-library-read-http-files.html#post1890

			//	The general idea here is that this actually downloads the product
			//	into the temporary folder of the application, and
			//	then I need to go and move it into the correct folder, after
			//	the file has been downloaded successfully. The temporary file
			//	itself takes the name of the file, and if the download
			//	is canceled or fails, it is deleted.

            string fileName = file.GetFileName().ToPlatformString();

            // Names that contain a folder separator, or are "." or "..", would place the file
            // outside the temporary or destination folder.
            if (!_isPlainFileName(fileName))
            {
                core.talleVia.logging.otLogger.Instance().LogWarning("Skipped a download whose file name is not a plain file name.", "otStoreDownloadTask");
                return;
            }

            // An existing temporary file of the same name is replaced, so a leftover partial
            // download does not get mixed in.
            var tempFile = core.talleVia.storage.otApplicationData.Instance().GetTemporaryFolder().CreateFile(fileName, core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionReplaceExisting);

			// Do the download from the network
			core.talleVia.file.otInputStream inputStream = otHTTPConnection.CreateInstance().Open(file.GetURL(), file.GetPostData());
			bool completed = false;

			if (inputStream != null)
			{
				core.talleVia.file.otFile fileIO = core.talleVia.file.otFile.CreateInstance();
				fileIO.Open(tempFile, 1);

				int totalBytes = 0;
				int bytesRead = 0;

				const int BUFFER_SIZE = 1024; //1K read.
				byte[] buff = new byte[BUFFER_SIZE];

				// A null token, used for manifests, means the loop runs until the stream returns 0
				// bytes.
				while ((token == null || !token.CancelRequested()) && (bytesRead = inputStream.Read(buff, BUFFER_SIZE)) != 0)
				{
					fileIO.Write(buff, bytesRead);
					// totalBytes is an int, so downloads over about 2 GB would overflow the
					// progress count.
					file.SetBytesDownloaded(totalBytes += bytesRead);
				}

				buff = null;

				fileIO.Close();
				fileIO = null;
				inputStream.Close();

                // The file is moved only if the download was not cancelled. Reaching end of stream
                // is treated as success.
                if (token == null || !token.CancelRequested())
                {
                    completed = true;
                    core.talleVia.storage.IStorageFolder destination = file.GetDestinationFolder();
                    tempFile.Move(destination, fileName, true);
                }
            }

			//	If the download did not complete, remove the temporary file.

			if (!completed)
			{
				// A failed connection or a cancelled download leaves no temporary file behind.
				tempFile.Delete();
			}

			tempFile = null;
		}

		/// <summary>
		/// _isPlainFileName
		/// </summary>
		/// <param name="name">IN - file name without any folder part</param>
		/// <returns></returns>
		private static bool _isPlainFileName(string name)
		{
			return !string.IsNullOrEmpty(name)
				&& name != "."
				&& name != ".."
				&& name.IndexOfAny(new[] { '/', '\\' }) < 0;
		}
	}
}
