/*
 * Holds one document's metadata, read from an XML document element, and folds the states of its
 * files into document-level download answers. ParseFromDocumentTag fills the ids, titles, DRM
 * policy, authors, categories, publishers and the file list. PrepareFilesForDownload then marks
 * and reorders those files, and the status, progress and queue methods scan that same ordered
 * list. Two parallel views exist: interface properties such as Files and DownloadedProgress read
 * the IFileDefinition enum statuses, while the virtual methods compare numeric status codes.
 * HandleFileCompleted and HandleFileProgress only raise change notifications.
 * PushDocumentDefinitionInfoIntoDocumentDatabase hands the parsed result to the library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using core.sybeTor.library.drm;
using core.sybeTor.library.store;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.image;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;

namespace core.sybeTor.library.util
{
	internal class DocumentDefinition : talleVia.prideDexs.otObject, IDocumentDefinition
	{
		/// <summary>
		/// Matched by PostParamVersionOfIdType, which maps this id type to the "productIds"
		/// parameter name.
		/// </summary>
		internal static string STORE_PRODUCT_ID_TYPE = "product_id";

		/// <summary>
		/// Matched by PostParamVersionOfIdType, which maps this id type to the "templateIds"
		/// parameter name.
		/// </summary>
		internal static string DAILY_READING_TEMPLATE_ID_TYPE = "template_id";

		protected long mProductId;
		protected long mContainingProductId;
		/// <summary>
		/// Set only from an "identifier" tag whose text starts with "template_id:"; otherwise it
		/// stays 0.
		/// </summary>
		protected long mTemplateId;

		protected otString mTitle, mAbbreviatedTitle,
			mCoverImageURL, mKeyHexStr;

		protected otMutableArray<talleVia.prideDexs.otObject> mPublishers, mAuthors, mCategories;
		protected otArray<otString> mResourceTypes;
		protected otCoverImage mCoverImage;
		protected bool mNewInstall;
		/// <summary>
		/// mLibraryVisibilty starts at -1 and becomes 0 only when the parsed visibility text is
		/// "hidden". mStatusForThisDevice comes from the drm/authorizedInstall/status element.
		/// </summary>
		protected int mViolationAction, mTrialPeriod, mMaxDevices, mStatusForThisDevice, mLibraryVisibilty;
		protected DRMDocumentTimer mDocumentTimer;
		/// <summary>
		/// The order of this list is the download queue order that PrepareFilesForDownload builds
		/// and the queue methods walk; it stays null until a file is parsed or added.
		/// </summary>
		protected otMutableArray<FileDefinition> mFiles;
		protected bool mUserInitiated;
		
		/// <summary>
		/// The cancel runs on a thread-pool task that is not awaited, so this returns at once and
		/// the caller learns nothing about when the cancel finished.
		/// </summary>
		public void CancelDownload()
		{
			Task.Run(() =>
			{
				otProductDownloadManager.Instance().CancelDocumentDownload(this);
			});
		}
		/// <summary>
		/// Pending files count as well as in-progress ones, so IsCurrentlyDownloading is true while
		/// a file only waits in the queue.
		/// </summary>
		public IFileDefinition CurrentlyDownloadingFile
		{
			get
			{
				return Files.FirstOrDefault(x => x.DownloadStatus == DownloadStatus.InProgress || x.DownloadStatus == DownloadStatus.DownloadPending);
			}
		}
		public bool IsCurrentlyDownloading
		{
			get
			{
				return CurrentlyDownloadingFile != null;
			}
		}
		/// <summary>
		/// Looks only for the InProgress status, so while every active file is still pending this
		/// finds no index even though IsCurrentlyDownloading is true.
		/// </summary>
		public int FileIndexCurrentlyDownloading
		{
			get { return Files.IndexOf(x => x.DownloadStatus == DownloadStatus.InProgress); }
		}

		public int TotalFiles
		{
			get { return mFiles.Length(); }
		}
		public string Title
		{
			get { return GetTitle(); }
		}
		/// <summary>
		/// Builds a new list on every read, so callers get a snapshot; changing the returned list
		/// leaves mFiles untouched.
		/// </summary>
		public IList<IFileDefinition> Files
		{
			get { return mFiles.OfType<IFileDefinition>().ToList(); }
		}

		IDRMDocumentTimer IDocumentDefinition.GetDocumentTimer()
		{
			return GetDocumentTimer();
		}

		private IFileDefinition[] fileArray
		{
			get { return Files.ToArray(); }
		}
		public long ProductId
		{
			get { return GetProductId(); }
		}
		/// <summary>
		/// Sums DownloadedBytes over DownloadSize across all files, whatever their status, unlike
		/// GetProgress, which weighs files by their numeric status code.
		/// </summary>
		public double DownloadedProgress
		{
			get
			{
				return (double) GetDownloadedBytes()/(double) GetDownloadSize();
			}
		}

		/// <summary>
		/// Finds the first held file with the same Title and replaces it, then rebuilds mFiles from
		/// the snapshot, so the replacement must be a FileDefinition instance. A file with no title
		/// match is ignored.
		/// </summary>
		public void Update(IFileDefinition file)
		{
			var files = fileArray;
			var index = files.IndexOf(x => x.Title.Equals(file.Title));
			if(index >= 0)
			{
				files[index] = file;
				var tempList = new otMutableArray<FileDefinition>();
				foreach (var f in files)
				{
					tempList.Append((FileDefinition) f);
				}
				mFiles = tempList;
			}
		}
		public long GetDownloadSize()
		{
			if (fileArray == null) return 0;
			return fileArray.Sum(f => f.DownloadSize);
		}
		public long GetDownloadedBytes()
		{
			if (fileArray == null) return 0;
			return fileArray.Sum(f => f.DownloadedBytes);
		}

		/// <summary>
		/// Files that this document does not hold are ignored, so one file's events cannot refresh
		/// another document's bindings.
		/// </summary>
		public void HandleFileCompleted(FileDefinition file)
		{
			if (!mFiles.ContainsInstance(file))
			{
				return;
			}
			// Both properties are derived from file statuses, so they are re-announced together
			// after a file finishes.
			this.RaisePropertyChanged(() => IsCurrentlyDownloading);
			this.RaisePropertyChanged(() => FileIndexCurrentlyDownloading);
		}
		public void HandleFileProgress(FileDefinition file)
		{
			if (!mFiles.ContainsInstance(file))
			{
				return;
			}
			this.RaisePropertyChanged(() => DownloadedProgress);
		}
		private void convHelper()
		{
		}


		/// <summary>
		/// Strings start empty rather than null except the abbreviated title, and visibility starts
		/// at -1, which the parser only ever changes to 0.
		/// </summary>
		public DocumentDefinition()
		{
			mTitle = otString.CreateString("");
			mAbbreviatedTitle = null;
			mCoverImageURL = otString.CreateString("");
			mKeyHexStr = otString.CreateString("");
			mProductId = 0;
			mContainingProductId = 0;
			mTemplateId = 0;
			mViolationAction = 0;
			mTrialPeriod = 0;
			mMaxDevices = 0;
			mStatusForThisDevice = 0;
			mDocumentTimer = null;
			mFiles = null;
			mNewInstall = false;
			mPublishers = null;
			mAuthors = null;
			mCategories = null;
			mResourceTypes = null;
			mLibraryVisibilty = -1;
			mCoverImage = null;
			mUserInitiated = false;
		}

		public virtual bool IsNewInstall()
		{
			return mNewInstall;
		}
		/// <summary>
		/// True only when the list is non-empty and every file has the manifest type; a document
		/// with no files is not a manifest.
		/// </summary>
		public virtual bool IsManifest()
		{
			if (mFiles == null || (mFiles.Length() == 0))
			{
				return false;
			}
			int length = mFiles.Length();
			for (int i = 0; i < length; i++)
			{
				if (!mFiles.GetAt(i).GetFileType().Equals(FileDefinition.MANIFEST_FILE_TYPE,true))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Same all-files rule as IsManifest, applied to the reading-plan template type;
		/// IsLibraryDocument depends on this answer.
		/// </summary>
		public virtual bool IsReadingPlanTemplate()
		{
			if (mFiles == null || (mFiles.Length() == 0))
			{
				return false;
			}
			int length = mFiles.Length();
			for (int i = 0; i < length; i++)
			{
				if (!mFiles.GetAt(i).GetFileType().Equals(FileDefinition.READING_PLAN_TEMPLATE_FILE_TYPE, true))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// String fields get new otString instances, while publishers, authors, categories, the
		/// timer and the file list become references shared with src. Resource types, template id,
		/// visibility, cover image and the user-initiated flag keep this instance's values.
		/// </summary>
		public virtual void Copy(DocumentDefinition src)
		{
			mTitle = null;
			mTitle = otString.CreateString(src.mTitle);
			mCoverImageURL = null;
			mCoverImageURL = otString.CreateString(src.mCoverImageURL);
			mKeyHexStr = null;
			mKeyHexStr = otString.CreateString(src.mKeyHexStr);
			mAbbreviatedTitle = null;
			mAbbreviatedTitle = otString.CreateString(src.mAbbreviatedTitle);
			mPublishers = null;
			mPublishers = src.mPublishers;
			mAuthors = null;
			mAuthors = src.mAuthors;
			mCategories = null;
			mCategories = src.mCategories;
			mNewInstall = src.mNewInstall;
			mViolationAction = src.mViolationAction;
			mTrialPeriod = src.mTrialPeriod;
			mMaxDevices = src.mMaxDevices;
			mStatusForThisDevice = src.mStatusForThisDevice;
			mProductId = src.mProductId;
			mContainingProductId = src.mContainingProductId;
			mDocumentTimer = null;
			mDocumentTimer = src.mDocumentTimer;
			mFiles = null;
			mFiles = src.mFiles;
		}
		/// <summary>
		/// For each file, the file itself is deleted unless its name ends with "manifest.xml", and
		/// its "&lt;name&gt;.mod" companion is always tried. For example, "book.pdb" removes
		/// "book.pdb" and "book.pdb.mod".
		/// </summary>
		public virtual void DeleteFiles()
		{
			int length = GetFiles().Length();
			for (int i = 0; i < length; i++)
			{
				FileDefinition fileDef = GetFiles().GetAt(i);
				var sfileName = fileDef.GetFileName().ToPlatformString();
				IStorageFolder folder = fileDef.GetDestinationFolder();
				if (!fileDef.GetFileName().EndsWith("manifest.xml", false))
				{
					var file = folder.GetFile(sfileName);
					if(file != null) file.Delete();
				}
				// %1$@ is a positional placeholder for the first argument, the file name.
				var file2 = folder.GetFile(otString.StringWithFormat("%1$@.mod", new object[] { sfileName}).ToPlatformString());
				if(file2 != null)file2.Delete();
				
			}
		}
		public virtual otString GetKeyHexString()
		{
			return mKeyHexStr;
		}

		public virtual otString GetTitle()
		{
			return mTitle;
		}
		public virtual otString GetAbbreviatedTitle()
		{
			return mAbbreviatedTitle;
		}
		//DRM info

		public virtual bool HasDRM()
		{
			// Any violation action other than 0 and 4 counts as DRM; the default of 0 reads as no
			// DRM.
			return (mViolationAction != 0) && (mViolationAction != 4);
		}
		/// <summary>
		/// The status of this device's install in the drm authorizedInstall element (DRMManifest's
		/// CONTENT_STATUS_*: 1 authorized, -1 temporary while HasTimeOnTemporaryAuthorization).
		/// </summary>
		internal enum DocumentDefinitionStatus
		{
			eMissingRights = 0,
			eMissingOrExpiredAuthorization = -1,
		}

		/// <summary>
		/// Violation action values of a policy (see DRMManager's DRM_ACTION_* values).
		/// </summary>
		internal static class RalvoLiaDocumentDRMPolicyViolationAction
		{
			internal const int PromptBeforeUsingDocument = 2;
		}
		public virtual int GetViolationAction()
		{
			return mViolationAction;
		}
		public virtual int GetTrialPeriod()
		{
			return mTrialPeriod;
		}
		public virtual int GetMaxDevices()
		{
			return mMaxDevices;
		}
		public virtual DRMDocumentTimer GetDocumentTimer()
		{
			return mDocumentTimer;
		}
		public virtual int GetStatus()
		{
			return mStatusForThisDevice;
		}
		public virtual bool HasTimeOnTemporaryAuthorization()
		{
			// Needs both a parsed timeLimited timer and that timer not being expired.
			return (mDocumentTimer != null) && (!mDocumentTimer.IsExpired());
		}


		public virtual int LibraryVisibility()
		{
			return mLibraryVisibilty;
		}
		/// <summary>
		/// Every document except a reading-plan template counts, so a document with no files is
		/// still a library document.
		/// </summary>
		public virtual bool IsLibraryDocument()
		{
			if (IsReadingPlanTemplate())
			{
				return false;
			}
			return true;
		}


		public virtual otArray<talleVia.prideDexs.otObject> GetPublishers()
		{
			return mPublishers;
		}
		public virtual otArray<talleVia.prideDexs.otObject> GetAuthors()
		{
			return mAuthors;
		}
		public virtual otArray<otString> GetResourceTypes()
		{
			return mResourceTypes;
		}
		public virtual otArray<FileDefinition> GetFiles()
		{
			return mFiles;
		}
		public virtual otArray<talleVia.prideDexs.otObject> GetCategories()
		{
			return mCategories;
		}

		/// <summary>
		/// Falls back to "ebook" when there are no categories. Otherwise it sorts mCategories in
		/// place, which also reorders any list shared through Copy, and takes the first entry as an
		/// otLibraryCategory, the only category type the parser adds.
		/// </summary>
		public virtual otString GetStringForPrimaryCategory()
		{
			if ((mCategories == null) || (mCategories.Length() == 0))
			{
				return otString.CreateString("ebook");
			}
			mCategories.Sort();
			return otString.CreateString((mCategories.GetFirst() as otLibraryCategory).GetCanonicalName());
		}

		/// <summary>
		/// The same reference is a no-op; any other value, null included, is stored and announced
		/// with a delayed "CoverImageUpdated" notification carrying the new cover.
		/// </summary>
		public virtual void SetCoverImage(otCoverImage value)
		{
			if (mCoverImage == value)
			{
				return;
			}
			mCoverImage = null;
			mCoverImage = value;
			otNotificationCenter.Instance().PostNotificationDelayed(this, "CoverImageUpdated", mCoverImage);
		}
		/// <summary>
		/// The cover is built lazily and cached. When creation yields null nothing is cached, so
		/// the next call tries again.
		/// </summary>
		public virtual otImage GetCoverImage()
		{
			if (mCoverImage != null)
			{
				return mCoverImage.GetImage();
			}
			mCoverImage = otCoverImage.CreateBestCoverForDocumentDefinition(this);
			if (mCoverImage == null)
			{
				return null;
			}
			return mCoverImage.GetImage();
		}

		public virtual bool HasGenericCoverImage()
		{
			// Called for its side effect of filling mCoverImage before the generic check.
			GetCoverImage();
			return (mCoverImage != null) && (mCoverImage.IsGeneric());
		}
		public virtual bool IsUserInitiated()
		{
			return mUserInitiated;
		}
		public virtual void SetUserInitiated(bool userInitiated)
		{
			mUserInitiated = userInitiated;
		}

		public virtual void SetProductId(long productId)
		{
			mProductId = productId;
		}
		public virtual long GetProductId()
		{
			return mProductId;
		}
		public virtual long GetContainingProductId()
		{
			return mContainingProductId;
		}
		public virtual long GetReadingTemplateId()
		{
			return mTemplateId;
		}
		/// <summary>
		/// True only when the list is non-empty and every file exists; no files means not
		/// installed.
		/// </summary>
		public virtual bool IsInstalled()
		{
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int i = 0; i < length; i++)
				{
					if (!mFiles.GetAt(i).Exists())
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// True as soon as any one file reports an update.
		/// </summary>
		public virtual bool IsUpdateAvailableForFiles()
		{
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int i = 0; i < length; i++)
				{
					if ((mFiles.GetAt(i)).HasUpdate())
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Only pending and in-progress files block completion, so a null or empty list counts as
		/// done.
		/// </summary>
		public virtual bool IsDoneDownloading()
		{
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int i = 0; i < length; i++)
				{
					FileDefinition fileDef = mFiles.GetAt(i);
					if ((fileDef.GetDownloadStatus() == FileDefinition.FILE_DEF_DOWNLOAD_PENDING) || (fileDef.GetDownloadStatus() == FileDefinition.FILE_DEF_DOWNLOAD_IN_PROGRESS))
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Counts every file whose status is not FILE_DEF_DOWNLOAD_NONE, which is the same rule
		/// GetFileAtIndexInDownloadQueue uses to index the queue.
		/// </summary>
		public virtual int GetTotalFilesInDownloadQueue()
		{
			int i = 0;
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int j = 0; j < length; j++)
				{
					if (mFiles.GetAt(j).GetDownloadStatus() != FileDefinition.FILE_DEF_DOWNLOAD_NONE)
					{
						i++;
					}
				}
			}
			return i;
		}
		/// <summary>
		/// The index counts only queued files. For example, with statuses [NONE, PENDING, NONE,
		/// IN_PROGRESS], index 1 returns the fourth file, and an index past the queued count
		/// returns null.
		/// </summary>
		public virtual FileDefinition GetFileAtIndexInDownloadQueue(long index)
		{
			int i = 0;
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				long length = mFiles.Length();
				for (int j = 0; j < length; j++)
				{
					FileDefinition fileDef = mFiles.GetAt(j);
					if (fileDef.GetDownloadStatus() != FileDefinition.FILE_DEF_DOWNLOAD_NONE)
					{
						if (i == index)
						{
							return fileDef;
						}
						i++;
					}
				}
			}
			return null;
		}
		public virtual long GetTotalBytes()
		{
			var mNSUInteger = 0L;
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int i = 0; i < length; i++)
				{
					var fileDef =mFiles.GetAt(i);
					if (fileDef != null)
					{
						mNSUInteger = mNSUInteger + fileDef.GetTotalBytes();
					}
				}
			}
			return mNSUInteger;
		}
		/// <summary>
		/// Status 3 contributes a file's full total and status 2 its bytes downloaded so far; every
		/// other status adds nothing.
		/// </summary>
		public virtual long GetTotalDownloadedBytes()
		{
			var mNSUInteger = 0L;
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int i = 0; i < length; i++)
				{
					var fileDef = mFiles.GetAt(i);
					if (fileDef != null)
					{
						var downloadStatus = fileDef.GetDownloadStatus();
						if (downloadStatus == 3)
						{
							mNSUInteger = mNSUInteger + fileDef.GetTotalBytes();
						}
						else if (downloadStatus == 2)
						{
							mNSUInteger = mNSUInteger + fileDef.GetBytesDownloaded();
						}
					}
				}
			}
			return mNSUInteger;
		}
		/// <summary>
		/// Status 2 on any file yields the byte ratio, all files at 3 yield 1.0, and anything else
		/// yields 0.0. For example, a finished 100-byte file plus a file at 50 of 200 bytes gives
		/// 150/300 = 0.5. A null or empty list leaves flag2 true and returns 1.0.
		/// </summary>
		public virtual double GetProgress()
		{
			var totalBytes = GetTotalBytes();
			var mCGFloat = (double) GetTotalDownloadedBytes();
			var flag = false;
			var flag2 = true;
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int i = 0; i < length; i++)
				{
					var fileDef = mFiles.GetAt(i);
					if (fileDef != null)
					{
						var downloadStatus = fileDef.GetDownloadStatus();
						if (downloadStatus == 2)
						{
							flag = true;
						}
						if (downloadStatus != 3)
						{
							flag2 = false;
						}
					}
				}
			}
			if (!flag2 & flag)
			{
				return mCGFloat/totalBytes;
			}
			if (flag2)
			{
				return 1.0;
			}
			return 0.0;
		}
		/// <summary>
		/// The cast truncates, so 0.999 becomes 99, not 100.
		/// </summary>
		public virtual int GetProgressPercent()
		{
			return (int) (GetProgress()*100.0);
		}

		/// <summary>
		/// The first file with status 2 ends the scan and wins. After that the order is 4, then 5,
		/// then 3, each only if no file has 1; any file with 1 makes the result 1. For example, {3,
		/// 4} gives 4 and {1, 4} gives 1. No files gives 0.
		/// </summary>
		public virtual int GetDownloadStatus()
		{
			var isAllDone = false;
			var isOneDownloading = false;
			var isOneCompleted = false;
			var isOnePaused = false;
			var isOneCancelled = false;
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int i = 0; i < length; i++)
				{
					var fileDef = mFiles.GetAt(i);
					if (fileDef != null)
					{
						var downloadStatus = fileDef.GetDownloadStatus();
						if (downloadStatus == 2)
						{
							isOneDownloading = true;
							break;
						}
						else if (downloadStatus == 5)
						{
							isOneCancelled = true;
						}
						else if (downloadStatus == 4)
						{
							isOnePaused = true;
						}
						else if (downloadStatus != 0)
						{
							if (downloadStatus == 1)
							{
								isAllDone = true;
							}
							else if (downloadStatus == 3)
							{
								isOneCompleted = true;
							}
						}
					}
				}
			}
			if (isOneDownloading)
			{
				return 2;
			}
			if (isOnePaused && !isAllDone)
			{
				return 4;
			}
			if (isOneCancelled && !isAllDone)
			{
				return 5;
			}
			if (isOneCompleted && !isAllDone)
			{
				return 3;
			}
			if (isAllDone)
			{
				return 1;
			}
			return 0;
		}
		/// <summary>
		/// Writes the same status onto every file, overwriting whatever each one had.
		/// </summary>
		public virtual void SetFileDownloadStatus(int downloadStatus)
		{
			if ((mFiles != null) && (mFiles.Length() > 0))
			{
				int length = mFiles.Length();
				for (int i = 0; i < length; i++)
				{
					FileDefinition fileDef = mFiles.GetAt(i);
					fileDef.SetDownloadStatus(downloadStatus);
				}
			}
		}
		//PrepareForDownload
		public virtual void PrepareFilesForDownload(bool checkForUpdates)
		{
			if (mFiles == null)
			{
				return;
			}
			// The list is rebuilt so that coverImage files sit at the front of the queue. Prepend
			// puts each later cover ahead of earlier ones, and the other files keep their relative
			// order.
			var tempList = new otMutableArray<FileDefinition>();
			int length = mFiles.Length();
			for (int i = 0; i < length; i++)
			{
				FileDefinition fileDef = mFiles.GetAt(i);
				// With checkForUpdates false every file is queued; otherwise only files reporting
				// an update, and the rest are reset to NONE so the queue methods skip them.
				if ((!checkForUpdates) || fileDef.HasUpdate())
				{
					fileDef.SetDownloadStatus(FileDefinition.FILE_DEF_DOWNLOAD_PENDING);
					if (
						(fileDef.GetFileType().Equals("coverImage", true)) ||
						(fileDef.GetFileType().Equals("coverImage", true)))
					{
						tempList.Prepend(fileDef);
					}
					else
					{
						tempList.Append(fileDef);
					}
				}
				else
				{
					fileDef.SetDownloadStatus(FileDefinition.FILE_DEF_DOWNLOAD_NONE);
					tempList.Append(fileDef);
				}
			}
			mFiles = null;
			mFiles = tempList;
			
			//update cover image bc we probably have a new one
			GetCoverImage();
		}
		/// <summary>
		/// Authors and publishers are reset, but files and categories are appended to any existing
		/// lists, and every other field keeps its value when its tag is absent. A second parse on
		/// the same instance therefore adds to the file and category lists.
		/// </summary>
		public virtual void ParseFromDocumentTag(otXmlElement documentTag)
		{
			mAuthors = null;
			mPublishers = null;
			otArray<otXmlNode> children = documentTag.GetChildren();
			if (children == null)
			{
				return;
			}
			long length = children.Length();
			for (int i = 0; i < length; i++)
			{
				var xmlNode = children.GetAt(i);
				var otXmlElement = xmlNode as otXmlElement;
				if (otXmlElement != null)
				{
					otXmlElement.GetName();
					if (otXmlElement.IsTagNamed("primaryProductId"))
					{
						string sProductId = otXmlElement.GetText();
						mProductId = otString.StringWithWChars(sProductId).ToINT64();
					}
					else if (otXmlElement.IsTagNamed("containingProductId"))
					{
						string sProductId = otXmlElement.GetText();
						mContainingProductId = otString.StringWithWChars(sProductId).ToINT64();
					}
					else if (otXmlElement.IsTagNamed("identifier"))
					{
						string templatePrefix = "template_id:";
						otString identifier = otString.StringWithWChars(otXmlElement.GetText());
						// Identifiers without the template prefix are ignored; for those that have
						// it, the text after the prefix is parsed as the template id.
						if (identifier.StartsWith(templatePrefix, false))
						{
							mTemplateId = identifier.Substring(templatePrefix.Length, identifier.Length()).ToINT64();
						}
					}
					else if (otXmlElement.IsTagNamed("visibility"))
					{
						// Only the exact text "hidden" changes visibility; any other value leaves
						// the current value, -1 by default.
						if (otXmlElement.GetText() == "hidden")
						{
							mLibraryVisibilty = 0;
						}
					}
					else if (otXmlElement.IsTagNamed("name"))
					{
						string nameText = otXmlElement.GetText();
						mTitle = null;
						mTitle = otString.CreateString(nameText);
					}
					else if (otXmlElement.IsTagNamed("abbrName"))
					{
						string abbrText = otXmlElement.GetText();
						mAbbreviatedTitle = null;
						mAbbreviatedTitle = otString.CreateString(abbrText);
					}
					else if (otXmlElement.IsTagNamed("resourceTypeFlags"))
					{
						string flagsText = otXmlElement.GetText();
						mResourceTypes = null;
						// Splits on '|', so "a|b" becomes two resource types.
						mResourceTypes = otString.StringWithWChars(flagsText).Explode('|');
					}
					else if (otXmlElement.IsTagNamed("key"))
					{
						string keyText = otXmlElement.GetText();
						mKeyHexStr = null;
						mKeyHexStr = otString.CreateString(keyText);
					}
					else if (otXmlElement.IsTagNamed("timeLimited"))
					{
						// Each timeLimited tag gets a fresh timer, and the last one parsed is
						// kept.
						var documentTimer = new DRMDocumentTimer();
						documentTimer.ParseFromTimerTag(otXmlElement);
						mDocumentTimer = documentTimer;
					}
					else if (otXmlElement.IsTagNamed("drm"))
					{
						otArray<otXmlNode> drmChildren = otXmlElement.GetChildren();
						var drmIndex = 0;
						var drmCount = drmChildren.Length();
						while (drmIndex < drmCount)
						{
							var drmNode = drmChildren.GetAt(drmIndex);
							var drmElement = drmNode as otXmlElement;
							if (drmElement != null)
							{
								var name = drmElement.GetName();
								// Inside drm, children are matched by exact GetName equality
								// rather than IsTagNamed.
								if (name == "maxDevices")
								{
									string maxDevicesText = drmElement.GetText();
									mMaxDevices = otString.StringWithWChars(maxDevicesText).ToInt32();
								}
								else if (name == "violationPolicy")
								{
									string violationText = drmElement.GetText();
									mViolationAction = otString.StringWithWChars(violationText).ToInt32();
								}
								else if (name == "trialPeriod")
								{
									string trialText = drmElement.GetText();
									mTrialPeriod = otString.StringWithWChars(trialText).ToInt32();
								}
								else if (name == "authorizedInstall")
								{
									otArray<otXmlNode> installChildren = drmElement.GetChildren();
									var installIndex = 0;
									var installCount = installChildren.Length();
									while (installIndex < installCount)
									{
										var installNode = installChildren.GetAt(installIndex);
										var installElement = installNode as otXmlElement;
										if (installElement != null)
										{
											var installName = installElement.GetName();
											if (installName == "status")
											{
												string statusText = installElement.GetText();
												mStatusForThisDevice = otString.StringWithWChars(statusText).ToInt32();
											}
											else if (installName == "newInstall")
											{
												string newInstallText = installElement.GetText();
												// Only the exact text "yes" sets the flag; any other
												// text clears it.
												mNewInstall = newInstallText == "yes";
											}
										}
										installIndex += 1;
									}
								}
							}
							drmIndex += 1;
						}
					}
					else if (otXmlElement.IsTagNamed("files"))
					{
						otArray<otXmlNode> fileNodes = otXmlElement.GetChildren();
						var fileIndex = 0;
						var fileCount = fileNodes.Length();
						while (fileIndex < fileCount)
						{
							var fileNode = fileNodes.GetAt(fileIndex);
							var fileElement = fileNode as otXmlElement;
							// Only elements named "file" become FileDefinitions, appended in
							// document order, which is the starting queue order.
							if ((fileElement != null) && (fileElement.GetName() == "file"))
							{
								var fileDefinition = new FileDefinition();
								fileDefinition.ParseFromFileTag(fileElement);
								if (mFiles == null)
								{
									mFiles = new otMutableArray<FileDefinition>();
								}
								mFiles.Append(fileDefinition);
								fileDefinition = null;
							}
							fileIndex += 1;
						}
					}
					else if (otXmlElement.IsTagNamed("authors"))
					{
						otArray<otXmlNode> authorNodes = otXmlElement.GetChildren();
						var authorIndex = 0;
						var authorCount = authorNodes.Length();
						while (authorIndex < authorCount)
						{
							var authorNode = authorNodes.GetAt(authorIndex);
							var authorElement = authorNode as otXmlElement;
							if ((authorElement != null) && (authorElement.GetName() == "author"))
							{
								otArray<otXmlNode> authorFields = authorElement.GetChildren();
								long authorId = -1;
								otString firstName = null;
								otString lastName = null;
								var fieldCount = authorFields.Length();
								for (int j = 0; j < fieldCount; j++)
								{
									var fieldNode = authorFields.GetAt(j);
									var fieldElement = fieldNode as otXmlElement;
									if (fieldElement != null)
									{
										var fieldName = fieldElement.GetName();
										if (fieldName == "id")
										{
											authorId = otString.StringWithWChars(fieldElement.GetText()).ToINT64();
										}
										else if (fieldName == "firstName")
										{
											firstName = otString.StringWithWChars(fieldElement.GetText());
										}
										else if (fieldName == "lastName")
										{
											lastName = otString.StringWithWChars(fieldElement.GetText());
										}
									}
								}
								// An author is kept only with a positive id and a last name; the
								// first name is optional. An author with id 0 or no last name is
								// dropped.
								if ((authorId > 0) && (lastName != null))
								{
									var author = new otAuthor();
									author.SetObjectIdForUnmanagedObject(authorId);
									author.SetLastName(lastName);
									if (firstName != null)
									{
										author.SetFirstName(firstName);
									}
									if (mAuthors == null)
									{
										mAuthors = new otMutableArray<talleVia.prideDexs.otObject>();
									}
									mAuthors.Append(author);
									author = null;
								}
							}
							authorIndex += 1;
						}
					}
					else if (otXmlElement.IsTagNamed("categories"))
					{
						otArray<otXmlNode> categoryNodes = otXmlElement.GetChildren();
						var categoryIndex = 0;
						var categoryCount = categoryNodes.Length();
						while (categoryIndex < categoryCount)
						{
							var categoryNode = categoryNodes.GetAt(categoryIndex);
							var categoryElement = categoryNode as otXmlElement;
							if ((categoryElement != null) && (categoryElement.GetName() == "category"))
							{
								otArray<otXmlNode> categoryFields = categoryElement.GetChildren();
								long categoryId = -1;
								otString categoryName = null;
								var fieldCount = categoryFields.Length();
								for (int k = 0; k < fieldCount; k++)
								{
									var fieldNode = categoryFields.GetAt(k);
									var fieldElement = fieldNode as otXmlElement;
									if (fieldElement != null)
									{
										fieldElement.GetName();
										if (fieldElement.IsTagNamed("storeId"))
										{
											categoryId = otString.StringWithWChars(fieldElement.GetText()).ToINT64();
										}
										else if (fieldElement.IsTagNamed("name"))
										{
											categoryName = otString.StringWithWChars(fieldElement.GetText());
										}
									}
								}
								// Categories need a positive storeId and a name, or they are
								// skipped.
								if ((categoryId > 0) && (categoryName != null))
								{
									var libCategory = new otLibraryCategory();
									libCategory.SetObjectIdForUnmanagedObject(categoryId);
									libCategory.SetTitle(categoryName);
									if (mCategories == null)
									{
										mCategories = new otMutableArray<talleVia.prideDexs.otObject>();
									}
									mCategories.Append(libCategory);
									libCategory = null;
								}
							}
							categoryIndex += 1;
						}
					}
					else if (otXmlElement.IsTagNamed("publisher"))
					{
						otArray<otXmlNode> publisherFields = otXmlElement.GetChildren();
						long publisherId = -1;
						otString publisherName = null;
						var fieldCount = publisherFields.Length();
						for (int l = 0; l < fieldCount; l++)
						{
							var fieldNode = publisherFields.GetAt(l);
							var fieldElement = fieldNode as otXmlElement;
							if (fieldElement != null)
							{
								fieldElement.GetName();
								if (fieldElement.IsTagNamed("name"))
								{
									publisherName = otString.StringWithWChars(fieldElement.GetText());
								}
								else if (fieldElement.IsTagNamed("id"))
								{
									publisherId = otString.StringWithWChars(fieldElement.GetText()).ToINT64();
								}
							}
						}
						if ((publisherId > 0) && (publisherName != null))
						{
							var publisher = new otPublisher();
							publisher.SetObjectIdForUnmanagedObject(publisherId);
							publisher.SetName(publisherName);
							if (mPublishers == null)
							{
								mPublishers = new otMutableArray<talleVia.prideDexs.otObject>();
							}
							mPublishers.Append(publisher);
							publisher = null;
						}
					}
				}
			}
		}
		public virtual void PushDocumentDefinitionInfoIntoDocumentDatabase(bool requireFiles)
		{
			PushDocumentDefinitionInfoIntoDocumentDatabaseWithManager(otLibrary.Instance(), requireFiles);
		}
		/// <summary>
		/// When requireFiles is set and no files were parsed, any library document with this
		/// product id is removed and no update happens. In every other case the definition is
		/// handed to otDocument.UpdateDocumentFromDefinitionWithManager.
		/// </summary>
		public virtual void PushDocumentDefinitionInfoIntoDocumentDatabaseWithManager(otLibrary manager, bool requireFiles)
		{
			// This local shadows the mFiles field but holds the same list through GetFiles.
			var mFiles = GetFiles();
			if (requireFiles)
			{
				if ((mFiles == null) || (mFiles.Length() == 0))
				{
					var aDocument = manager.GetDocumentFromProductId(GetProductId());
					if (aDocument != null)
					{
						manager.RemoveDocumentFromLibrary(aDocument);
					}
					return;
				}
			}
			otDocument.UpdateDocumentFromDefinitionWithManager(this, manager);
		}
        /// <summary>
        /// Creates the list on first use, so files can be added before or without parsing.
        /// </summary>
        public virtual void AddFile(FileDefinition file)
		{
			if (mFiles == null)
			{
				mFiles = new otMutableArray<FileDefinition>();
			}
			mFiles.Append(file);
		}


	/// <summary>
	/// Maps the id type to a parameter name: "product_id" gives "productIds", "template_id" gives
	/// "templateIds", and any other text gives "docIds".
	/// </summary>
	public static otString PostParamVersionOfIdType(otString idType)
	{
		otString m_ivar = null;
		var m_value = idType.ToPlatformString();
		if (m_value == (STORE_PRODUCT_ID_TYPE))
		{
			m_ivar = otString.StringWithWChars("productIds");
		}
		else if (m_value == (DAILY_READING_TEMPLATE_ID_TYPE))
		{
			m_ivar = otString.StringWithWChars("templateIds");
		}
		else
		{
			m_ivar = otString.StringWithWChars("docIds");
		}
		return m_ivar;
	}
	}
}
