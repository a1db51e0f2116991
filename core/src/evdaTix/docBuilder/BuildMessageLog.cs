/*
 * Keeps a growable array of build log entries, each tagged as error, warning or info, and keeps
 * running counts of errors and warnings. Each Add method claims a slot through GetNextMsg and
 * fills it. It then calls LogEventNow, builds a one-line text and posts it through the shared
 * notification center under DocBuilderError, DocBuilderWarning or DocBuilderInfo. Readers use
 * GetNumberMessages, GetMessageAt and the count methods. Instance returns one shared log, but the
 * public constructor still allows separate logs.
 */
using core.talleVia.types;
using core.talleVia.application;

namespace core.evdaTix.docBuilder
{
    using core.sybeTor.util;

	/// <summary>
	/// Collects build errors, warnings and info messages and posts each as a DocBuilder
	/// notification.
	/// </summary>
	internal class BuildMessageLog:core.talleVia.prideDexs.otObject
	{
		
		void convHelper()
		{
		}
		
		
		/// <summary>
		/// Holds mMessagesSize entries, of which only the first mNumberMessages are in use; the
		/// rest are preallocated empty entries waiting to be handed out.
		/// </summary>
		protected MessageLogEntry[] mMessages;
		protected int mNumberMessages;
		protected int mMessagesSize;
		/// <summary>
		/// Only the two AddErrorMsg overloads set this, and nothing in this class clears it.
		/// </summary>
		protected bool mAnyErrors;
		protected int mNumberWarnings;
		protected int mNumberErrors;
		protected MessageLogEntry temp_msg;
		private static BuildMessageLog mInstance;
		
		static BuildMessageLog()
		{
		}
		
		/// <summary>
		/// Lazily creates one shared log; concurrent first calls are not guarded by any lock.
		/// </summary>
		public static BuildMessageLog Instance()
		{
			if (mInstance == null)
			{
				mInstance = new BuildMessageLog();
			}
			return mInstance;
		}
		
		public BuildMessageLog()
		{
			// Every slot is created up front so GetNextMsg can return a slot without allocating;
			// mMessagesSize must stay equal to the array length.
			mMessages = new MessageLogEntry[1000];
			mNumberMessages = 0;
			mMessagesSize = 1000;
			for (int i = 0; i < 1000; i++)
			{
				mMessages[i] = new MessageLogEntry();
				mMessages[i].msg = null;
			}
			mAnyErrors = false;
			mNumberWarnings = 0;
			mNumberErrors = 0;
			temp_msg = null;
		}
		
		/// <summary>
		/// Hands out the next free slot and counts it as used; the caller fills the fields. For
		/// example, with 1000 slots already full, the 1001st call grows the array to 2000 and
		/// returns index 1000.
		/// </summary>
		protected virtual MessageLogEntry GetNextMsg()
		{
			if (temp_msg == null)
			{
				temp_msg = new MessageLogEntry();
				temp_msg.msg = null;
			}
			// After 200000 messages, entries go into one scratch entry that is overwritten each
			// time and never counted.
			if (mNumberMessages >= 200000)
			{
				return temp_msg;
			}
			if (mNumberMessages >= mMessagesSize)
			{
				// Grows by 1000 slots, copying each field into fresh entries.
				MessageLogEntry[] tMessagesHolder = new MessageLogEntry[mMessagesSize + 1000];
				for (int i = 0; i < mMessagesSize+1000; i++)
				{
					tMessagesHolder[i] = new MessageLogEntry();
					tMessagesHolder[i].msg = null;
				}
				for (int x = 0; x < mMessagesSize; x++)
				{
					tMessagesHolder[x].context = mMessages[x].context;
					tMessagesHolder[x].lineNum = mMessages[x].lineNum;
					tMessagesHolder[x].mBook = mMessages[x].mBook;
					tMessagesHolder[x].mChapter = mMessages[x].mChapter;
					tMessagesHolder[x].mVerse = mMessages[x].mVerse;
					tMessagesHolder[x].msg = mMessages[x].msg;
					tMessagesHolder[x].msgType = mMessages[x].msgType;
				}
				mMessages = tMessagesHolder;
				mMessagesSize += 1000;
			}
			// The count is raised before indexing, so the returned slot is mNumberMessages - 1; a
			// count of 0 becomes 1 and slot 0 is returned.
			mNumberMessages++;
			return mMessages[mNumberMessages - 1];
		}
		
		/// <summary>
		/// The context argument is not stored. This overload does not set mBook, mChapter or
		/// mVerse, so the entry keeps whatever values it already holds, which matters for the
		/// reused scratch entry.
		/// </summary>
		public virtual void AddErrorMsg(string errorMsg, int lineNum, int[] context)
		{
			MessageLogEntry tempLog = GetNextMsg();
			tempLog.context = null;
			tempLog.lineNum = lineNum;
			tempLog.msg = otMutableString.CreateMutableString(errorMsg);
			// msgType 0 is error, 1 warning, 2 info; GetNumberInfoMessages counts type 2.
			tempLog.msgType = 0;
			// LogEventNow runs before the notification is posted and before the error counters
			// change.
			LogEventNow("ERROR", errorMsg, lineNum);
			
            otMutableString notificationMessage = otMutableString.CreateMutableString();
			notificationMessage.Append("Error at line: ");
			notificationMessage.AppendInt32(lineNum);
			notificationMessage.Append(" - ");
			notificationMessage.Append(errorMsg);
			otNotificationCenter.Instance().PostNotification(this, "DocBuilderError", notificationMessage);
			notificationMessage = null;
			
			// These counters still rise past the 200000-entry cap, while mNumberMessages stops at
			// 200000.
			mAnyErrors = true;
			mNumberErrors++;
		}
		
		public virtual void AddErrorMsg(string errorMsg, int lineNum, int book, int chapter, int verse)
		{
			MessageLogEntry tempLog = GetNextMsg();
			tempLog.context = null;
			tempLog.lineNum = lineNum;
			tempLog.mBook = book;
			tempLog.mChapter = chapter;
			tempLog.mVerse = verse;
			tempLog.msg = otMutableString.CreateMutableString(errorMsg);
			tempLog.msgType = 0;
			LogEventNow("ERROR", errorMsg, lineNum);
			
            // The verse is formatted with GetFormattedString(false) and placed between the line
            // number and the message text.
            ot_DeprecatedBookLocation verseRef = new ot_DeprecatedBookLocation(book, chapter, verse);
            otMutableString notificationMessage = otMutableString.CreateMutableString();
			notificationMessage.Append("Error at line: ");
			notificationMessage.AppendInt32(lineNum);
			notificationMessage.Append(" - verse: ");
			notificationMessage.Append((string)verseRef.GetFormattedString(false));
			notificationMessage.Append(" - ");
			notificationMessage.Append(errorMsg);
			otNotificationCenter.Instance().PostNotification(this, "DocBuilderError", notificationMessage);
			notificationMessage = null;
			verseRef = null;
			
			mAnyErrors = true;
			mNumberErrors++;
		}
		
		public virtual void AddWarningMsg(string warningMsg, int lineNum, int book, int chapter, int verse)
		{
			MessageLogEntry tempLog = GetNextMsg();
			tempLog.context = null;
			tempLog.lineNum = lineNum;
			tempLog.mBook = book;
			tempLog.mChapter = chapter;
			tempLog.mVerse = verse;
			tempLog.msg = otMutableString.CreateMutableString(warningMsg);
			tempLog.msgType = 1;
			LogEventNow("Warning", warningMsg, lineNum);
			// Warnings are counted before the notification is posted, while errors are counted
			// after it.
			mNumberWarnings++;
			
            ot_DeprecatedBookLocation verseRef = new ot_DeprecatedBookLocation(book, chapter, verse);
            otMutableString notificationMessage = otMutableString.CreateMutableString();
			notificationMessage.Append("Warning at line: ");
			notificationMessage.AppendInt32(lineNum);
			notificationMessage.Append(" - verse: ");
			notificationMessage.Append((string)verseRef.GetFormattedString(false));
			notificationMessage.Append(" - ");
			notificationMessage.Append(warningMsg);
			otNotificationCenter.Instance().PostNotification(this, "DocBuilderWarning", notificationMessage);
			notificationMessage = null;
			verseRef = null;
		}
		
		public virtual void AddWarningMsg(string warningMsg, int lineNum, int[] context)
		{
			MessageLogEntry tempLog = GetNextMsg();
			tempLog.context = null;
			tempLog.lineNum = lineNum;
			tempLog.msg = otMutableString.CreateMutableString(warningMsg);
			tempLog.msgType = 1;
			LogEventNow("Warning", warningMsg, lineNum);
			mNumberWarnings++;
			
            otMutableString notificationMessage = otMutableString.CreateMutableString();
			notificationMessage.Append("Warning at line: ");
			notificationMessage.AppendInt32(lineNum);
			notificationMessage.Append(" - ");
			notificationMessage.Append(warningMsg);
			otNotificationCenter.Instance().PostNotification(this, "DocBuilderWarning", notificationMessage);
			notificationMessage = null;
		}
		
		/// <summary>
		/// No field counts info messages; GetNumberInfoMessages finds them by scanning the stored
		/// entries.
		/// </summary>
		public virtual void AddInfoMsg(string infoMsg, int lineNum, int[] context)
		{
			MessageLogEntry tempLog = GetNextMsg();
			tempLog.context = null;
            tempLog.lineNum = lineNum;
			tempLog.msg = otMutableString.CreateMutableString(infoMsg);
			tempLog.msgType = 2;
			LogEventNow(" ", infoMsg, lineNum);
			
            otMutableString notificationMessage = otMutableString.CreateMutableString();
            // Line 0 or below is treated as no line, so the prefix is left out.
            if (lineNum > 0)
            {
                // With lineNum 7 and "done" the text is "line: 7 - done"; with lineNum 0 it is
                // just "done".
                notificationMessage.Append("line: ");
                notificationMessage.AppendInt32(lineNum);
                notificationMessage.Append(" - ");
            }
			notificationMessage.Append(infoMsg);
			otNotificationCenter.Instance().PostNotification(this, "DocBuilderInfo", notificationMessage);
			notificationMessage = null;
		}
		
		public virtual int GetNumberMessages()
		{
			return mNumberMessages;
		}
		
		/// <summary>
		/// Valid indexes run from 0 to GetNumberMessages() - 1.
		/// </summary>
		public virtual MessageLogEntry GetMessageAt(int index)
		{
			if (index < mNumberMessages)
			{
			    return mMessages[index];
			}else{
				// Out-of-range indexes get the scratch entry, which may be null before any message
				// overflowed.
				return temp_msg;
			}
		}
		
		public virtual void GetFormatedMessageAt(int index, string text)
		{
		}
		
		public virtual void GetFormatedMessageAt_ErrorOnly(int index, string text)
		{
		}
		
		public virtual int GetNumberErrorMessages()
		{
			return mNumberErrors;
		}
		
		public virtual int GetNumberWarningMessages()
		{
			return mNumberWarnings;
		}
		
		public virtual int GetNumberInfoMessages()
		{
			int count = 0;
			// Only stored entries are scanned, so info messages that went to the scratch entry
			// past the cap are not counted here, unlike errors and warnings.
			for (int x = 0; x < mNumberMessages; x++)
			{
				if (mMessages[x].msgType == 2)
				{
				    count++;
				}
			}
			return count;
		}
		
		public virtual bool GenerateLogFile(char[] LogFileName, char[] strFirstLine, bool ShowAllErrorWarnAndInfoMessages, bool bStartNewFile)
		{
			return false;
		}
		
		
		/// <summary>
		/// In this class this matches GetNumberErrorMessages() &gt; 0.
		/// </summary>
		public virtual bool AnyErrors()
		{
			return mAnyErrors;
		}
		
		public virtual void SetLogFileName(char[] in_LogFileName)
		{
		}

        /// <summary>
        /// Virtual with an empty body here. An override receives each message with its label:
        /// "ERROR", "Warning", or a single space for info.
        /// </summary>
        public virtual void LogEventNow(string w_text1, string w_text2, int lineNum)
		{
		}
	}
}
