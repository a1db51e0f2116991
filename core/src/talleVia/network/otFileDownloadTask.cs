/*
 * Downloads one URL to a randomly named file in the temporary folder, then moves it into a chosen
 * folder under a chosen name. doTask wraps the transfer with logging and the device's
 * network-activity indicator. DoDownload does the actual read loop and is virtual, so a derived
 * type can replace the transfer. A cancelled transfer deletes its file and returns normally, while
 * an otException is logged, its temporary file deleted when there is one, and rethrown. Instances
 * come from Create, which resolves the object through IoC and then fills in its fields.
 */
using core.deprecated.dortaRia.common;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.@file;
using core.talleVia.thread;
using core.talleVia.types;

namespace core.talleVia.network
{
    class otFileDownloadTask : otObject, ITask
    {
        protected string mUrl;
        protected string mMethod;
        protected otFormPost mPostData;
        protected IStorageFolder mOutputFolder;
        protected string mFileName;

        /// <summary>
        /// A null method is chosen from the post data, GET when postData is null and POST
        /// otherwise; an explicit method is kept as given even if it disagrees with postData.
        /// </summary>
        public static otFileDownloadTask Create(string url, string method, otFormPost postData, IStorageFolder outputFolder, string fileName)
        {
            otFileDownloadTask fileDownloadTask = IoC.Get<otFileDownloadTask>();

            fileDownloadTask.mUrl = url;
            fileDownloadTask.mMethod = method ?? (postData == null ? "GET" : "POST");
            fileDownloadTask.mPostData = postData;
            fileDownloadTask.mOutputFolder = outputFolder;
            fileDownloadTask.mFileName = fileName;

            return fileDownloadTask;
        }

        /// <summary>
        /// Constructor.  NOTE: Use the static Create() method.  Do not create instances of this type manually.
        /// </summary>
        protected otFileDownloadTask()
        {

        }

        public virtual IStorageFolder GetOutputFolder()
        {
            return mOutputFolder;
        }

        public virtual string GetFileName()
        {
            return mFileName;
        }

        public virtual void doTask(otCancelationToken token)
        {
            doTask(token, null);
        }

        public virtual void doTask(otCancelationToken token, IProgress<int> progress)
        {
            IStorageFile outputFile = null;
            // Set once the indicator has been unregistered, so the catch block unregisters only
            // for exceptions thrown before that point.
            bool registeredNetworkActivity = false;

            try
            {
                otLogger.Instance().LogInfo("Downloading (%@) %@".PrintF(mMethod, mUrl), "FILE DOWNLOADS");
                // Post parameters are logged only when post data is present and the method is
                // exactly "POST".
                if (mPostData != null && mMethod == "POST")
                    otLogger.Instance().LogInfo("POST params: %@".PrintF(mPostData.ToOTString().ToPlatformString()), "FILE DOWNLOADS");

                otDevice.Instance().RegisterNetworkActivityForIndicator(otString.StringWithWChars(mUrl));

                outputFile = DoDownload(token, progress);

                otDevice.Instance().UnregisterNetworkActivityForIndicator(otString.StringWithWChars(mUrl));
                registeredNetworkActivity = true;

                // A null result from an overriding DoDownload becomes an otException, so it goes
                // through the same error handling.
                if (outputFile == null)
                {
                    throw new otException("Failed to download file.");
                }

                // On cancellation DoDownload stops reading and returns the partly written
                // temporary file, which is deleted here instead of moved.
                if (token.CancelRequested())
                {
                    otLogger.Instance().LogInfo("Download of %@ cancelled".PrintF(mUrl), "FILE DOWNLOADS");
                    outputFile.Delete();
                }
                else
                {
                    otLogger.Instance().LogInfo("Download of %@ complete to %@ - moving to %@ in %@".PrintF(mUrl, outputFile.GetPath(), mFileName, mOutputFolder.GetPath()), "FILE DOWNLOADS");
                    outputFile.Move(mOutputFolder, mFileName, true);
                }
            }
            catch (otException exception)
            {
                // Only otException is handled here; other exception types leave doTask without
                // this logging or cleanup.
                if (!registeredNetworkActivity)
                {
                    otDevice.Instance().UnregisterNetworkActivityForIndicator(otString.StringWithWChars(mUrl));
                }

                otLogger.Instance().LogError("Error downloading %@: %@".PrintF(mUrl, exception.GetErrorMessage().ToPlatformString()), "FILE DOWNLOADS");

                // Deletes the temporary file only when DoDownload returned one.
                if (outputFile != null)
                    outputFile.Delete();

                otLogger.Instance().LogException("File download error.", exception);

                // throw; rethrows the same exception with its original stack trace.
                throw;
            }
        }

        protected virtual IStorageFile DoDownload(otCancelationToken token, IProgress<int> progress)
        {
            // The file gets a random name in the temporary folder; the caller's file name is
            // applied only by the move in doTask.
            IStorageFile outputFile = otApplicationData.Instance().GetTemporaryFolder().CreateFile(otApplicationData.GenerateRandomFileName(), otEnum.CreationOptions.CreationOptionReplaceExisting);

            if (outputFile == null)
            {
                throw new otException("Count not create output file.");
            }

            otHTTPURL url = new otHTTPURL(otString.StringWithWChars(mUrl));

            // The nested using blocks dispose the stream, then the connection (whose Dispose calls
            // Close), then the file, even when an exception is thrown inside.
            using (otFile targetFile = otFile.CreateInstance()) {
                using (otHTTPConnection connection = otHTTPConnection.CreateInstance()) {

                    using (otInputStream stream = connection.Open(url, mMethod, mPostData)) {

                        if (stream == null) {
                            throw new otException("Network error.");
                        }

                        if (targetFile.Open(outputFile, 1) != 0) {
                            throw new otException("Could not open output file.");
                        }

                        int syncInterval = 0;
                        var PACKET_SIZE = 1024;
                        var bytesRead = 0;
                        int bytesDownload = 0;
                        byte[] buffer = new byte[PACKET_SIZE];
                        // Reads 1024-byte packets until Read returns 0 or cancellation is
                        // requested; a cancelled loop still falls through and returns the partial
                        // file.
                        while (!token.CancelRequested() && (bytesRead = stream.Read(buffer, 0, PACKET_SIZE)) != 0) {
                            if (progress != null) {
                                // Reports the cumulative count, not the packet size: three full
                                // packets report 1024, 2048, then 3072.
                                progress.Report(bytesDownload += bytesRead);
                            }

                            targetFile.Write(buffer, (int)bytesRead);

                            // Flushes every eighth packet, about every 8 KB of full packets.
                            if ((++syncInterval) % 8 == 0) {
                                targetFile.otFlush();
                            }
                        }
                        buffer = null;
                    }
                }
            }
            return outputFile;
        }

        /// <summary>
        /// Fixed identifier shared by every instance of this task type.
        /// </summary>
        public virtual string TaskName()
        {
            return "com.ralvolia.biblestudy.fileDownloadTask";
        }


    }
}
