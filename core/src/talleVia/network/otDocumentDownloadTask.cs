/*
 * Downloads every file of one document definition on the thread that runs it, reporting progress
 * through the definition and through notifications. doTask stages each file in a fresh temporary
 * folder. It moves manifest and cover files to their destinations as soon as each finishes, and
 * after the loop it moves the rest and writes a .mod timestamp file beside each. mCurrentFile is
 * shared between doTask and Report so that byte progress from the file downloader is credited to
 * the file in flight. The download manager starts these tasks on task runners and reorders queued
 * ones through the user-initiated flag.
 */
using System;
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.talleVia.@file;
using core.talleVia.application;
using core.talleVia.datasource;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.deprecated.dortaRia.common;

namespace core.talleVia.network
{
    internal class otDocumentDownloadTask : otObject, ITask, thread.IProgress<int>
    {
        //docDef
        protected DocumentDefinition mDefinition;
        /// <summary>
        /// File currently being downloaded. Report reads it, so it must be set before each file
        /// task runs.
        /// </summary>
        protected FileDefinition mCurrentFile;
        /// <summary>
        /// Set at construction, and set to true by the download manager when a user repeats a
        /// request for a queued document.
        /// </summary>
        protected bool mUserInitiated;

        public otDocumentDownloadTask(DocumentDefinition definition, bool isUserInitiated) : base()
        {
            mDefinition = definition;
            mUserInitiated = isUserInitiated;
        }

        //Conforms to ITask interface
        public virtual string TaskName ()
        {
            return "com.ralvolia.biblestudy.documentDownloadTask";
        }

        public virtual DocumentDefinition GetDocumentDefinition()
        {
            return mDefinition;
        }

        public virtual long GetProductID()
        {
            // Delegates to the definition, so the manager's duplicate checks compare the
            // definitions' product IDs.
            return mDefinition.GetProductId();
        }

        public virtual bool GetUserInitiated()
        {
            return mUserInitiated;
        }

        public virtual void SetUserInitiated(bool value)
        {
            mUserInitiated = value;
        }

        //Conforms to ITask interface
        public virtual void doTask(otCancelationToken token)
        {
            otArray<FileDefinition> availableDownloads = mDefinition.GetFiles(); //should not be null

            // A definition with no files returns at once, without changing any status or creating
            // a temporary folder.
            if (availableDownloads == null || availableDownloads.Length() == 0)
                return;

            otLogger.Instance().LogInfo("Begin download of product ID %lli".PrintF(mDefinition.GetProductId()), "FILE DOWNLOADS");
            mDefinition.SetFileDownloadStatus(FileDefinition.FILE_DEF_DOWNLOAD_PENDING);

            // A new randomly named folder on each run keeps this run's files apart from other
            // downloads. Whatever is still in it at the end is deleted with it.
            IStorageFolder tempFolder = otApplicationData.Instance().GetTemporaryFolder().CreateFolder(otApplicationData.GenerateRandomFileName(), core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionReplaceExisting);

            try
            {
                int count = availableDownloads.Length();
                for (int i = 0; i < count; i++)
                {
                    // Cancellation is checked before each file; after the break, files not yet
                    // started keep the pending status set above.
                    if (token.CancelRequested())
                        break;
                    FileDefinition download = availableDownloads.GetAt(i);
                    download.SetBytesDownloaded(0L);
                    download.SetDownloadStatus(FileDefinition.FILE_DEF_DOWNLOAD_IN_PROGRESS);
                    download.SetStartTime(otDevice.Instance().GetUTCTimeInMilliseconds());
                    String url = download.GetURL().ToOTString().ToPlatformString();
                    // POST is the default, and a non-empty method on the file definition overrides
                    // it.
                    String method = "POST";
                    if (download.GetHttpMethod() != null && download.GetHttpMethod().Length() > 0)
                    {
                        method = download.GetHttpMethod().ToPlatformString();
                    }
                    otNotificationCenter.Instance().PostNotification ( this, "FileDownloadStarted", download);
                    otFileDownloadTask fileTask = otFileDownloadTask.Create(url, method, download.GetPostData(), tempFolder, download.GetFileName().ToPlatformString());
                    //do the file download in the current thread, reporting as we go
                    mCurrentFile = download;
                    fileTask.doTask(token, this);
                    // Manifest downloads leave the temporary folder immediately rather than at the
                    // end, so the DRM manager reloads the manifest from the destination before
                    // later files are fetched.
                    if (download.GetURL().GetFile().Equals("manifest", true) || download.GetURL().GetFile().Equals("product_manifest", true))
                    {
                        if (!token.CancelRequested() && download.GetFileName().Equals("manifest.xml", true))
                        {
                            String fileName = download.GetFileName().ToPlatformString();
                            IStorageFile manifestFile = tempFolder.GetFile(fileName);
                            if (manifestFile != null)
                                manifestFile.Move(download.GetDestinationFolder(), fileName, true);
                            core.sybeTor.library.drm.DRMManager.Instance().RefreshManifestFromFolder(download.GetDestinationFolder());
                        }
                    }
                    // Cover images are moved immediately too, and a cover built for the product is
                    // attached to the definition.
                    if (download.IsCoverImage() && !token.CancelRequested())
                    {
                        String fileName = download.GetFileName().ToPlatformString();
                        IStorageFile coverFile = tempFolder.GetFile(fileName);
                        if (coverFile != null)
                            coverFile.Move(download.GetDestinationFolder(), fileName, true);
                        otCoverImage cover = otCoverImage.CreateDownloadedCoverForProductId(mDefinition.GetProductId());
                        if (cover != null)
                        {
                            mDefinition.SetCoverImage(cover);
                        }
                        cover = null;
                    }
                    // A cancel seen here marks the current file failed even if its bytes arrived;
                    // otherwise the file counts as successful.
                    if (token.CancelRequested())
                    {
                        download.SetDownloadStatus(FileDefinition.FILE_DEF_DOWNLOAD_FAILED);
                        otNotificationCenter.Instance().PostNotification ( this, "FileDownloadFailed", download);
                    }
                    else
                    {
                        download.SetDownloadStatus(FileDefinition.FILE_DEF_DOWNLOAD_SUCCESS);
                        otNotificationCenter.Instance().PostNotification ( this, "FileDownloadComplete", download);
                    }
                    mDefinition.HandleFileCompleted(download);
                }

                // Only a run that was not cancelled moves the remaining files. A cancelled run
                // leaves them in the temporary folder, which is deleted next, so they are
                // discarded.
                if (!token.CancelRequested())
                {
                    for (int i = 0; i < count; i++)
                    {
                        FileDefinition download = availableDownloads.GetAt(i);
                        String fileName = download.GetFileName().ToPlatformString();
                        IStorageFile downloadedFile = tempFolder.GetFile(fileName);

                        if(downloadedFile != null)
                        {
                            downloadedFile.Move(download.GetDestinationFolder(), fileName, true);
                            // A .mod file is written only after its file has been moved to the
                            // destination.
                            writeModFile(download);
                        }
                    }
                }
                tempFolder.Delete();
                
                tempFolder = null;

                otLogger.Instance().LogInfo("Download of product ID %lli complete".PrintF(mDefinition.GetProductId()), "FILE DOWNLOADS");
            }
            catch (otException e)
            {
                // Only otException is caught here: the temporary folder is removed and the
                // exception is rethrown to the caller.
                otLogger.Instance().LogError("Download error for product ID %lli: %@".PrintF(mDefinition.GetProductId(), e.GetErrorMessage().ToPlatformString()), "FILE DOWNLOADS");
                otLogger.Instance().LogException("File download error.", e);
                tempFolder.Delete();
                tempFolder = null;
                throw;
            }
            
        }

        //helper to write .mod files
        protected virtual void writeModFile(FileDefinition forFile)
        {
            // Create a .mod file with filename plus ".mod" with an unsigned int 64 for file modified date
            if (forFile.GetModifiedTimestamp() <= 0)
                return;
            // A timestamp of 12345 becomes the five characters "12345", written as 10 bytes, two
            // per character through PutNextInt16_Arm. A timestamp of zero or less writes no file.
            otMutableString modString = otMutableString.CreateMutableString();
            modString.AppendInt64(forFile.GetModifiedTimestamp());
            otMutableString modFileName = otMutableString.CreateMutableString();
            modFileName.Strcpy(forFile.GetFileName());
            modFileName.Append(".mod", -1);
            otIDataSource datasource = otIDataSource.CreateInstanceFromFile(forFile.GetDestinationFolder().CreateFile(modFileName.ToPlatformString(), core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionReplaceExisting));
            // Only an Open result of 0 leads to a write, but the data source is closed either way.
            if (datasource.Open(2) == 0) //Read/write
            {
                datasource.Seek(0);
                // Two bytes for each character of the decimal string.
                byte[] utf16Array = new byte[modString.Length() * 2];
                otByteBuilder builder = new otByteBuilder();
                builder.Initialize(utf16Array);
                int characterCount = modString.Length();
                for (int index = 0; index < characterCount; index++)
                {
                    builder.PutNextInt16_Arm(modString.CharAt(index));
                }
                datasource.Write(utf16Array, modString.Length() * 2);
                utf16Array = null;
                builder = null;
            }
            modString = null;
            modFileName = null;
            datasource.Close();
            datasource = null;
        }

        //Conforms to IProgress<int>
        public virtual void Report(int progress)
        {
            // Reads mCurrentFile once into a local, and ignores progress while it is null. The
            // value is stored as the file's downloaded byte count and passed to the definition
            // before the progress notification is posted.
            FileDefinition download = mCurrentFile;
            if (download != null)
            {
                download.SetBytesDownloaded(progress);
                mDefinition.HandleFileProgress (download);
                otNotificationCenter.Instance().PostNotificationDelayed (this, "FileDownloadProgress", download);
            }
        }
    };
};
