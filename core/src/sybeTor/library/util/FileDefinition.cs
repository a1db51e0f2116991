/*
 * Describes one file to download and tracks that download. The definition holds where the file
 * comes from (URL, form post data and HTTP method), where it lands (destination folder and file
 * name), its byte counts and a status code. It is filled either by the constructor or by
 * ParseFromFileTag, which reads the child elements of an XML file tag. The byte and status setters
 * raise change notifications for the bindable Progress, DownloadStatus and DownloadStatusString
 * properties. GetDownloadStatusAsString builds localized text, and its time-remaining estimate
 * appears only after SetStartTime has been given a nonzero time. HasUpdate compares the parsed
 * modified timestamp with one stored in a ".mod" side file next to the downloaded file.
 */
namespace core.sybeTor.library.util
{
    using core.talleVia.device;
    using core.talleVia.network;
    using core.talleVia.prideDexs;
    using core.talleVia.prideDexs.windows;
    using IObject = core.talleVia.prideDexs.windows.IObject;
    using core.talleVia.@file;
    using core.talleVia.storage;
    using core.talleVia.types;
    using core.talleVia.util;
    using core.talleVia.xml.sax2.nodes;
    using core.melreTor;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq.Expressions;

    /// <summary>
    /// The same state is reachable two ways: through Get/Set methods over the m-prefixed fields,
    /// and through read-only properties for data binding that wrap those methods.
    /// </summary>
    internal class FileDefinition : otObject, IFileDefinition, IObject, INotifyPropertyChanged
    {
        public string Title => GetFileName();

        /// <summary>
        /// Casts the raw code in mDownloadStatus; the FILE_DEF_DOWNLOAD_* constants below list the
        /// codes this class names.
        /// </summary>
        public DownloadStatus DownloadStatus => (DownloadStatus)mDownloadStatus;

        public string DownloadStatusString => GetDownloadStatusAsString();

        public double Progress => GetProgress();

        string IFileDefinition.GetFileType()
        {
            return GetFileType();
        }

        /// <summary>
        /// Formats with the invariant culture, so the digits do not change with the user's locale.
        /// </summary>
        public string ProductId => GetProductId().ToString(CultureInfo.InvariantCulture);

        public long DownloadedBytes => GetBytesDownloaded();

        public long DownloadSize => GetTotalBytes();

        internal static string READING_PLAN_TEMPLATE_FILE_TYPE = "readingPlanTemplate";

        internal static string MANIFEST_FILE_TYPE = "manifest";

        /// <summary>
        /// GetDownloadStatusAsString switches on these same numbers written as literals, so
        /// changing a value here means changing that switch as well.
        /// </summary>
        internal const int FILE_DEF_DOWNLOAD_NONE = 0;
        internal const int FILE_DEF_DOWNLOAD_PENDING = 1;
        internal const int FILE_DEF_DOWNLOAD_IN_PROGRESS = 2;
        internal const int FILE_DEF_DOWNLOAD_SUCCESS = 3;
        internal const int FILE_DEF_DOWNLOAD_FAILED = 4;
        internal const int FILE_DEF_DOWNLOAD_CANCELED = 5;

        protected otHTTPURL mUrl;

        protected otFormPost mPostData;

        protected otString mHttpMethod;

        protected bool mSendProgressUpdates;

        protected int mDownloadStatus;

        protected IStorageFolder mDestinationFolder;

        protected otMutableString mFinalFileName;

        protected int mFileId;

        protected long mCustomerId;

        protected long mProductId;

        protected long mPlanTemplateId;

        protected otMutableString mFileType;

        protected long mModified;

        protected long mBytesDownloaded;

        protected long mSize;

        /// <summary>
        /// Zero means no start time has been set, which turns off the remaining-time estimate.
        /// GetDownloadStatusAsString subtracts this value from otDevice's UTC milliseconds, so it
        /// must come from the same clock.
        /// </summary>
        protected long mDownloadStartTimeInMilliseconds;

        private void convHelper()
        {
        }

        public FileDefinition()
        {
            Init();
            // Init sets mPostData to null, so the fresh form post has to be created after it.
            mPostData = new otFormPost(true);
        }

        public FileDefinition(otHTTPURL url, otFormPost extraDataOrNull, IStorageFolder destFolder, otMutableString fileNameOrNull, bool sendProgressUpdates)
        {
            Init();
            mUrl = url;
            mPostData = extraDataOrNull;
            // A null argument is replaced by a new form post. A supplied one is stored as given
            // and has SetStandardParameters called on it, so the caller's object is modified.
            if (mPostData == null)
            {
                mPostData = new otFormPost(true);
            }
            else
            {
                mPostData.SetStandardParameters();
            }
            mDestinationFolder = destFolder;
            mFinalFileName = fileNameOrNull;
            mSendProgressUpdates = sendProgressUpdates;
        }

        /// <summary>
        /// Both constructors call this first, so the assignments they make afterwards take effect.
        /// It is virtual and is called from the base constructor, so an override runs before any
        /// subclass constructor body.
        /// </summary>
        public virtual void Init()
        {
            mUrl = null;
            mPostData = null;
            mFinalFileName = null;
            mDestinationFolder = null;
            mSendProgressUpdates = false;
            mBytesDownloaded = 0L;
            mSize = 0L;
            mFileType = null;
            mFileId = 0;
            mModified = 0L;
            mProductId = 0L;
            mPlanTemplateId = 0L;
            mDownloadStatus = 0;
            mDownloadStartTimeInMilliseconds = 0L;
            mHttpMethod = null;
        }

        /// <summary>
        /// Takes over the source's fields directly and raises no property-changed notifications.
        /// Any bound UI must be refreshed separately.
        /// </summary>
        public virtual void Copy(FileDefinition src)
        {
            mUrl = null;
            mUrl = src.mUrl;
            mPostData = null;
            mPostData = src.mPostData;
            mDestinationFolder = null;
            mDestinationFolder = src.mDestinationFolder;
            mFinalFileName = null;
            mFinalFileName = src.mFinalFileName;
            mSendProgressUpdates = src.mSendProgressUpdates;
            mDownloadStatus = src.mDownloadStatus;
            mFileId = src.mFileId;
            mProductId = src.mProductId;
            mFileType = null;
            mFileType = src.mFileType;
            mModified = src.mModified;
            mBytesDownloaded = src.mBytesDownloaded;
            mSize = src.mSize;
            mDownloadStartTimeInMilliseconds = src.mDownloadStartTimeInMilliseconds;
            mHttpMethod = src.mHttpMethod;
        }

        public virtual void SetStartTime(long milliseconds)
        {
            mDownloadStartTimeInMilliseconds = milliseconds;
        }

        public virtual otHTTPURL GetURL()
        {
            return mUrl;
        }

        public virtual otFormPost GetPostData()
        {
            return mPostData;
        }

        public virtual otMutableString GetFileName()
        {
            return mFinalFileName;
        }

        public virtual void SetFileName(otMutableString fileName)
        {
            mFinalFileName = null;
            mFinalFileName = fileName;
        }

        /// <summary>
        /// When no folder was set, it falls back to the application downloads folder on every call.
        /// The field itself stays null.
        /// </summary>
        public virtual IStorageFolder GetDestinationFolder()
        {
            IStorageFolder folder = mDestinationFolder;
            if (folder != null)
            {
                return folder;
            }
            return otApplicationData.DownloadsFolder();
        }

        public virtual otMutableString GetFileType()
        {
            return mFileType;
        }

        public virtual otString GetHttpMethod()
        {
            return mHttpMethod;
        }

        /// <summary>
        /// A null or empty type returns false before EndsWith is called.
        /// </summary>
        public virtual bool IsCoverImage()
        {
            if (mFileType == null || mFileType.Length() == 0)
            {
                return false;
            }
            return mFileType.EndsWith("coverImage", true);
        }

        public virtual long GetModifiedTimestamp()
        {
            return mModified;
        }

        /// <summary>
        /// Treats mModified as a UTC value; it is the number parsed from the "modified" tag.
        /// </summary>
        public virtual otDate GetModifiedDate()
        {
            otDate date = new otDate(false);
            date.SetDateFromUTC(mModified);
            return date;
        }

        public virtual long GetBytesDownloaded()
        {
            return mBytesDownloaded;
        }

        /// <summary>
        /// Replaces the count and notifies DownloadStatus and DownloadStatusString as well as
        /// Progress, because the in-progress status text shows the byte counts.
        /// </summary>
        public virtual void SetBytesDownloaded(long totalBytesDownloaded)
        {
            mBytesDownloaded = totalBytesDownloaded;
            this.RaisePropertyChanged(() => this.Progress);
            this.RaisePropertyChanged(() => this.DownloadStatus);
            this.RaisePropertyChanged(() => this.DownloadStatusString);
        }

        /// <summary>
        /// Adds the delta to the running count. A negative delta lowers it, and GetProgress then
        /// treats a negative total as 0.
        /// </summary>
        public virtual void AddBytesDownloaded(long deltaBytesDownloaded)
        {
            mBytesDownloaded += deltaBytesDownloaded;
            this.RaisePropertyChanged(() => this.Progress);
            this.RaisePropertyChanged(() => this.DownloadStatus);
            this.RaisePropertyChanged(() => this.DownloadStatusString);
        }

        public virtual long GetTotalBytes()
        {
            return mSize;
        }

        /// <summary>
        /// Returns a fraction from 0 to 1. A zero size returns 0 rather than dividing by zero, and
        /// a count above the size is clamped to 1. Example: 512 of 2048 bytes gives 0.25.
        /// </summary>
        public virtual double GetProgress()
        {
            if (mBytesDownloaded < 0L || mSize == 0L)
            {
                return 0.0;
            }
            if (mBytesDownloaded > mSize)
            {
                return 1.0;
            }
            return mBytesDownloaded / (double)mSize;
        }

        /// <summary>
        /// Multiplies before dividing in long arithmetic, then truncates. Example: 1023 of 2048
        /// bytes gives 102300 / 2048 = 49. Counts below 1 or a zero size give 0, and a count above
        /// the size gives 100.
        /// </summary>
        public virtual int GetProgressPercent()
        {
            if (mBytesDownloaded < 1L || mSize == 0L)
            {
                return 0;
            }
            if (mBytesDownloaded > mSize)
            {
                return 100;
            }
            return (int)(mBytesDownloaded * 100L / mSize);
        }

        /// <summary>
        /// Writes the same field that the "size" tag fills during parsing, so whichever is set last
        /// wins.
        /// </summary>
        public virtual void SetTotalBytesFromContentLength(long totalBytes)
        {
            mSize = totalBytes;
        }

        public virtual bool ShouldSendUpdates()
        {
            return mSendProgressUpdates;
        }

        public virtual void SetShouldSendUpdates(bool updates)
        {
            mSendProgressUpdates = updates;
        }

        /// <summary>
        /// Progress is not notified here, because it depends only on the byte counts and the size.
        /// </summary>
        public virtual void SetDownloadStatus(int status)
        {
            mDownloadStatus = status;
            this.RaisePropertyChanged(() => this.DownloadStatus);
            this.RaisePropertyChanged(() => this.DownloadStatusString);
        }

        public virtual long GetProductId()
        {
            return mProductId;
        }

        public virtual void SetProductId(long productId)
        {
            mProductId = productId;
        }

        public virtual long GetPlanTemplateId()
        {
            return mPlanTemplateId;
        }

        /// <summary>
        /// Returns true when at least one of the template id or the product id is positive.
        /// </summary>
        public virtual bool HasIdentfier()
        {
            return mPlanTemplateId > 0L || mProductId > 0L;
        }

        /// <summary>
        /// The template id takes precedence. Template 7 with product 42 gives "template_id:7", and
        /// template 0 with product 42 gives "product_id:42". When neither id is at least 1, the
        /// result is null.
        /// </summary>
        public virtual otString GetQualifiedIdentifier()
        {
            if (mPlanTemplateId < 1L && mProductId < 1L)
            {
                return null;
            }
            otMutableString identifier = otMutableString.CreateMutableString();
            if (mPlanTemplateId > 0L)
            {
                identifier.Append("template_id:", -1);
                identifier.AppendInt64(mPlanTemplateId);
            }
            else if (mProductId > 0L)
            {
                identifier.Append("product_id:", -1);
                identifier.AppendInt64(mProductId);
            }
            return identifier.ToOTString();
        }

        public virtual int GetDownloadStatus()
        {
            return mDownloadStatus;
        }

        /// <summary>
        /// Static and lazy, so the IoC lookup happens once, on the first status string built by any
        /// instance.
        /// </summary>
        private static readonly Lazy<ILocalization> Localization = new Lazy<ILocalization>(IoC.Get<ILocalization>);

        /// <summary>
        /// Codes 0, 1, 3, 4 and 5 map to fixed localized strings, and any other code maps to
        /// "library_unknown". Code 2 builds a progress line.
        /// </summary>
        public virtual otMutableString GetDownloadStatusAsString()
        {
            switch (mDownloadStatus)
            {
                case 0:
                    return otMutableString.StringWithWChars(Localization.Value.Localize("library_not_downloaded"));
                case 1:
                    return otMutableString.StringWithWChars(Localization.Value.Localize("library_pending"));
                case 2:
                    {
                        otMutableString status = otMutableString.CreateMutableString();
                        // Units are chosen by the total size. Below 1024 bytes, raw counts go into
                        // a localized format. Below 1048576 (1024 × 1024) bytes, the values are in
                        // KB, and otherwise in MB, each with one decimal. Example: 1572864 of
                        // 3145728 bytes gives "1.5", the localized "MB of" text, then "3.0".
                        if (mSize < 1024L)
                        {
                            status.AppendFormat(Localization.Value.Localize("library_XlldX_bytes_of_XlldX"), mBytesDownloaded, mSize);
                        }
                        else if (mSize < 1048576L)
                        {
                            double downloadedKb = mBytesDownloaded / 1024.0;
                            double totalKb = mSize / 1024.0;
                            status.AppendDoubleWithPrecision(downloadedKb, 1);
                            status.Append(" ", -1);
                            status.Append(Localization.Value.Localize("library_kb_of"), -1);
                            status.Append(" ", -1);
                            status.AppendDoubleWithPrecision(totalKb, 1);
                        }
                        else
                        {
                            double downloadedMb = mBytesDownloaded / 1048576.0;
                            double totalMb = mSize / 1048576.0;
                            status.AppendDoubleWithPrecision(downloadedMb, 1);
                            status.Append(" ", -1);
                            status.Append(Localization.Value.Localize("library_mb_of"), -1);
                            status.Append(" ", -1);
                            status.AppendDoubleWithPrecision(totalMb, 1);
                        }
                        // The estimate is added only when a start time is set, more than 51200
                        // bytes have arrived, and at least 10% of the total has arrived.
                        if (mDownloadStartTimeInMilliseconds > 0L && mBytesDownloaded > 51200L && mBytesDownloaded >= 0.1 * (double)mSize)
                        {
                            status.Append(" - ", -1);
                            // Rate is bytes per elapsed millisecond, and the remaining seconds are
                            // remaining bytes ÷ rate ÷ 1000. Example: 2000000 of 10000000 bytes
                            // after 20000 ms gives 100 bytes/ms, and 8000000 / 100 / 1000 = 80
                            // seconds.
                            double elapsedMilliseconds = otDevice.Instance().GetUTCTimeInMilliseconds() - mDownloadStartTimeInMilliseconds;
                            long remainingBytes = mSize - mBytesDownloaded;
                            double bytesPerMillisecond = mBytesDownloaded / elapsedMilliseconds;
                            int secondsRemaining = (int)(remainingBytes / (double)bytesPerMillisecond / 1000.0);
                            // Long waits fall into fixed bands: over 3600 s, over 2700 s, over
                            // 1800 s, and over 960 s (16 minutes). Anything shorter gets a minute
                            // count.
                            if (secondsRemaining > 3600)
                            {
                                status.Append(Localization.Value.Localize("library_over_1_hour_remaining"), -1);
                            }
                            else if (secondsRemaining > 2700)
                            {
                                status.Append(Localization.Value.Localize("library_45_to_60_minutes_rem"), -1);
                            }
                            else if (secondsRemaining > 1800)
                            {
                                status.Append(Localization.Value.Localize("library_30_to_45_minutes_rem"), -1);
                            }
                            else if (secondsRemaining > 960)
                            {
                                status.Append(Localization.Value.Localize("library_15_to_30_minutes_rem"), -1);
                            }
                            else
                            {
                                // Rounds to the nearest minute, with a remainder of exactly 30 s
                                // rounding down. Example: 80 s gives 1 minute with 20 s left over,
                                // so "about 1 minute". 95 s gives 1 minute with 35 s left, which
                                // becomes 2. Anything up to 30 s gives 0, so "less than 1 minute".
                                int minutesRemaining = secondsRemaining / 60;
                                if (secondsRemaining - minutesRemaining * 60 > 30)
                                {
                                    minutesRemaining++;
                                }
                                if (minutesRemaining > 1)
                                {
                                    status.AppendFormat(Localization.Value.Localize("library_about_XdX_minutes_rem"), minutesRemaining);
                                }
                                else if (minutesRemaining == 1)
                                {
                                    status.Append(Localization.Value.Localize("library_about_1_minute_remaining"), -1);
                                }
                                else
                                {
                                    status.Append(Localization.Value.Localize("library_less_than_1_minute_rem"), -1);
                                }
                            }
                        }
                        return status;
                    }
                case 3:
                    return otMutableString.StringWithWChars(Localization.Value.Localize("library_downloaded"));
                case 4:
                    return otMutableString.StringWithWChars(Localization.Value.Localize("library_failed"));
                case 5:
                    return otMutableString.StringWithWChars(Localization.Value.Localize("library_canceled"));
                default:
                    return otMutableString.StringWithWChars(Localization.Value.Localize("library_unknown"));
            }
        }

        /// <summary>
        /// With no file name the result is false. Otherwise the name is looked up in the
        /// destination folder, using the downloads-folder fallback.
        /// </summary>
        public virtual bool Exists()
        {
            bool result = false;
            if (mFinalFileName != null)
            {
                result = (GetDestinationFolder().GetFile(mFinalFileName.ToPlatformString()) != null);
            }
            return result;
        }

        /// <summary>
        /// Decides whether the file needs downloading. Manifest types always do. A definition
        /// without a positive modified time or a file name never does. If neither the file nor its
        /// "_otPub" variant is present, it does.
        /// </summary>
        public virtual bool HasUpdate()
        {
            if (mFileType != null && mFileType.Equals(MANIFEST_FILE_TYPE, true))
            {
                return true;
            }
            if (mModified <= 0L || mFinalFileName == null)
            {
                return false;
            }
            IStorageFolder destinationFolder = GetDestinationFolder();
            otMutableString modFileName = mFinalFileName.ToOTMutableString();
            otMutableString altFileName = mFinalFileName.ToOTMutableString();
            altFileName.Replace(".otpub", "_otPub", false);
            IStorageFile file = destinationFolder.GetFile(mFinalFileName.ToPlatformString());
            IStorageFile altFile = destinationFolder.GetFile(altFileName.ToPlatformString());
            if (file == null && altFile == null)
            {
                return true;
            }
            // A name with no dot, or whose only dot is the first character, has no extension, so
            // no ".mod" side file is checked.
            if (modFileName.LastIndexOf('.') <= 0)
            {
                return false;
            }
            // The side file is the full name plus ".mod"; for example, "book.otpub" becomes
            // "book.otpub.mod". If it is missing, the stored timestamp is unknown and an update is
            // reported.
            modFileName.Append(".mod", -1);
            IStorageFile modFile = destinationFolder.GetFile(modFileName.ToPlatformString());
            if (modFile == null)
            {
                return true;
            }
            otByteParser parser = new otByteParser();
            otMutableString modifiedText = otMutableString.CreateMutableString();
            byte[] buffer = new byte[128];
            otFile fileIO = otFile.CreateInstance();
            fileIO.Open(modFile, 0);
            long storedModified;
            // Reads the side file in 128-byte chunks and decodes each byte pair with
            // NextInt16_FromArm as one character. An odd final byte in a chunk is not decoded.
            for (int bytesRead = fileIO.Read(buffer, 0, 128); bytesRead > 0; bytesRead = fileIO.Read(buffer, 0, 128))
            {
                parser.Initialize(buffer, bytesRead);
                for (int j = 0; j < bytesRead / 2; j++)
                {
                    char value = (char)parser.NextInt16_FromArm();
                    modifiedText.Append(value);
                }
            }
            buffer = null;
            fileIO.Close();
            fileIO = null;
            parser = null;
            // The collected text is parsed as a number, and any difference from the parsed
            // "modified" value counts as an update.
            storedModified = modifiedText.ToINT64();
            modifiedText = null;
            return mModified != storedModified;
        }

        /// <summary>
        /// Walks the direct child elements, skips nodes that are not elements, and ignores
        /// unrecognized tag names. A repeated tag overwrites the earlier value. When the tag has no
        /// children, the method returns before the reading-plan folder check at the end.
        /// </summary>
        public virtual void ParseFromFileTag(otXmlElement fileTag)
        {
            otArray<otXmlNode> children = fileTag.GetChildren();
            if (children == null)
            {
                return;
            }
            int count = children.Length();
            for (int i = 0; i < count; i++)
            {
                otXmlElement element = children.GetAt(i) as otXmlElement;
                if (element == null)
                {
                    continue;
                }
                element.GetName();
                if (element.IsTagNamed("type"))
                {
                    // Creates the string only when absent; Strcpy then fills the existing object
                    // with the tag text.
                    if (mFileType == null)
                    {
                        mFileType = otMutableString.CreateMutableString();
                    }
                    mFileType.Strcpy(element.GetText());
                }
                else if (element.IsTagNamed("fileId"))
                {
                    otString fileIdText = otString.StringWithWChars(element.GetText());
                    mFileId = fileIdText.ToInt32();
                }
                else if (element.IsTagNamed("filename"))
                {
                    if (mFinalFileName == null)
                    {
                        mFinalFileName = otMutableString.CreateMutableString();
                    }
                    mFinalFileName.Strcpy(element.GetText());
                }
                else if (element.IsTagNamed("href"))
                {
                    otString hrefText = otString.StringWithWChars(element.GetText());
                    if (hrefText != null && hrefText.Length() > 0)
                    {
                        // Empty href text leaves the URL untouched. An existing URL object is
                        // re-parsed rather than replaced.
                        if (mUrl == null)
                        {
                            mUrl = new otHTTPURL(hrefText);
                        }
                        else
                        {
                            mUrl.Parse(hrefText);
                        }
                    }
                }
                else if (element.IsTagNamed("modified"))
                {
                    otString modifiedText = otString.StringWithWChars(element.GetText());
                    mModified = modifiedText.ToINT64();
                }
                else if (element.IsTagNamed("size"))
                {
                    otString sizeText = otString.StringWithWChars(element.GetText());
                    mSize = sizeText.ToINT64();
                }
                else if (element.IsTagNamed("primaryProductId"))
                {
                    otString productIdText = otString.StringWithWChars(element.GetText());
                    mProductId = productIdText.ToInt32();
                }
                else if (element.IsTagNamed("planTemplateId"))
                {
                    otString planTemplateIdText = otString.StringWithWChars(element.GetText());
                    mPlanTemplateId = planTemplateIdText.ToInt32();
                }
                else if (element.IsTagNamed("userId"))
                {
                    otString userIdText = otString.StringWithWChars(element.GetText());
                    // Only text containing a number changes the destination. The folder becomes
                    // "customer_<id>" under the libraries folder, so userId 42 gives
                    // "customer_42", and an existing folder is opened.
                    if (userIdText.ContainsNumber())
                    {
                        long userId = userIdText.ToINT64();
                        IStorageFolder librariesFolder = otApplicationData.LibrariesFolder();
                        otString folderName = otString.StringWithFormat("customer_%1$lli", userId);
                        mDestinationFolder = null;
                        mDestinationFolder = librariesFolder.CreateFolder(folderName.ToPlatformString(), core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionOpenIfExists);
                    }
                }
                else if (element.IsTagNamed("httpMethod"))
                {
                    mHttpMethod = otString.CreateString(element.GetText());
                }
            }
            // Runs after the loop, so a reading-plan-template type sends the file to the reading
            // plans folder even if a userId tag set another folder.
            if (mFileType != null && mFileType.Equals(READING_PLAN_TEMPLATE_FILE_TYPE, true))
            {
                mDestinationFolder = null;
                mDestinationFolder = otApplicationData.ReadingPlansFolder();
            }
        }
    }
}
