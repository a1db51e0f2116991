/*
 * Base class for the platform application object. Its constructor subscribes to the notification
 * center for dialog, busy-indicator, title and hyperlink notifications. Instance resolves the
 * concrete subclass through IoC once and then caches it. The class also keeps launch-count and
 * total-time counters in reader settings, formats day counts as relative dates, and forwards tasks
 * to the main thread. Subclasses supply build identifiers, repainting, localized formatting and
 * time-zone conversion.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.melreTor.buildIdDiviner;
using core.talleVia.types;
using core.talleVia.logging;
using core.melreTor.readerSettings;
using core.talleVia.util;
using core.melreTor;
using core.deprecated.dortaRia.common;

namespace core.talleVia.application
{
/***************************************************************************

otApplication class

***************************************************************************/

    internal abstract class otApplication : otObject, IApplication
    {
/***Protected member variables***************************************************/

		protected BuildId mBuildId;

/***Public Class methods******************************************************/

		private void convHelper() { }

		/// <summary>
		/// Subscribes this object to eleven notification names. HandleNotification here only calls
		/// the base class, so a subclass must override it to act on these notifications.
		/// </summary>
		public otApplication ()
		 : base()
		{
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "Error");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "Error_With_Rescan_Library_Option");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "YesNoQuestion");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "TextQuestion");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "MultipleChoiceQuestion");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "UpdateMainscreenTitle");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "ShowBusyIndicator");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "HideBusyIndicator");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "ShowUpdateList");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "VerseNumberHyperlink");
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "UserNoteHyperlink");

			mBuildId = new BuildId();
		}

		private static otApplication mInstance;

		/// <summary>
		/// The class is abstract, so IoC must have a concrete subclass registered under
		/// otApplication. After the first call, the cached object is returned and IoC is not
		/// consulted again.
		/// </summary>
		public static otApplication Instance()
		{
			if(mInstance == null) {
				mInstance = IoC.Get<otApplication>();
			}

			return mInstance;
		}

		public static otApplication GetInstance()
		{
			return Instance();
		}

        public bool bOpeningInitialDoc;
        public bool mInInitialization;
/***Public Instance methods******************************************************/

		public virtual void Exit()
		{
		}

		public virtual BuildId GetBuildId()
		{
			return mBuildId;
		}

		/// <summary>
		/// The explicit interface member delegates to the virtual GetBuildId, so a subclass
		/// override also applies to callers that hold an IApplication.
		/// </summary>
		IBuildId IApplication.GetBuildId()
		{
			return GetBuildId();
		}

		public abstract otString GetBuildIdentifier();

		public override void HandleNotification (otObject sender, string notificationName, otObject notificationData)
		{
			base.HandleNotification (sender, notificationName, notificationData);
		}

		/// <summary>
		/// Builds a date at 1 January 1970 and shifts it by the day count, then compares it with
		/// today and yesterday. A match returns the localized "main_today" or "main_yesterday"
		/// text; any other date returns a full localized date string. For example, 0 gives 1
		/// January 1970 unless today is that day. The long count is cast to int, so values outside
		/// the int range wrap.
		/// </summary>
		public virtual otString GetStringFromEpoch(long daysSinceEpoch)
		{
			otString s = null;
			otDate d = new otDate(true);
			otDate yesterday = new otDate(true);
			yesterday.Decrement();
			otDate rtDate = new otDate(false);
			rtDate.SetDate(1, 1, 1970);
			rtDate.AdjustDate((int) daysSinceEpoch);
			if(rtDate.Equals(d))
				s = otString.CreateString(IoC.Get<ILocalization>().Localize("main_today"));
			else if(rtDate.Equals(yesterday))
				s = otString.CreateString(IoC.Get<ILocalization>().Localize("main_yesterday"));
			else
				s = rtDate.GetLocalizedDateString(true);
			rtDate = null;
			d = null;
			yesterday = null;

			return s;
		}

		/// <summary>
		/// Reads the stored count with a default of 0, adds one and writes it back. The first call
		/// ever stores 1.
		/// </summary>
		public virtual void UpdateAppUseCount()
		{
			otReaderSettings settings = otReaderSettings.Instance();
			int appUseCount = settings.GetInt32ForId(otConstValues.OT_DATA_otApplication_UseCount, 0);
			appUseCount++;
			settings.PutInt32ForId(otConstValues.OT_DATA_otApplication_UseCount, appUseCount, false);
			otLogger.Instance().LogInfo("otApplication: Updated app use count to %i".PrintF(appUseCount));
		}

		public virtual int GetAppUseCount()
		{
			return otReaderSettings.Instance().GetInt32ForId(otConstValues.OT_DATA_otApplication_UseCount, 0);
		}

		/// <summary>
		/// Adds to the stored total, and a missing value counts as 0. For example, a stored 120
		/// plus 30 seconds becomes 150.
		/// </summary>
		public virtual void UpdateTotalTime(long seconds)
		{
			otLogger.Instance().LogInfo("Adding %lli seconds to total app time".PrintF(seconds));
			long totalTime = otReaderSettings.Instance().GetInt64ForId(otConstValues.OT_DATA_otDisplaySettings_TotalSecondsInApp, 0);
			totalTime = totalTime + seconds;
			otReaderSettings.Instance().PutInt64ForId(otConstValues.OT_DATA_otDisplaySettings_TotalSecondsInApp, totalTime, false);
		}

		public virtual long GetTotalTimeInApp()
		{
			return otReaderSettings.Instance().GetInt64ForId(otConstValues.OT_DATA_otDisplaySettings_TotalSecondsInApp, 0);
		}

		/// <summary>
		/// A null task is ignored silently, with no error reported.
		/// </summary>
		public virtual void RunInMainThreadAfterDelay(ITask task, int delayInMilliSeconds)
		{
			if(task != null) {
				otTaskRunner.PerformTaskOnMainThreadAfterDelay(task, delayInMilliSeconds);
			}
		}

		public virtual void RunInMainThread(ITask task)
		{
			if(task != null)
			{
				otTaskRunner.PerformTaskOnMainThread(task);
			}
		}

		public abstract void RepaintOnMainThread(bool doQuickDraw);

		public abstract otString GetLocalizedDateString(otDate dateTime, bool abbreviated);
		/// <summary>
		/// The base version returns null, so callers must handle null unless a subclass overrides
		/// it.
		/// </summary>
		public virtual otString GetLocalizedDateStringFromUTCTimestamp(long stamp, bool abbreviated)
		{
			return null;
		}

		public abstract otString GetLocalizedTimeString(otDate dateTime, bool abbreviated);
		public virtual otString GetLocalizedTimeStringFromUTCTimestamp(long stamp, bool abbreviated)
		{
			return null;
		}
		public abstract long ConvertUTCTimeToLocalTime(long utcTime);
		public abstract long ConvertLocalTimeToUTC(long localTime);

		/// <summary>
		/// By default, downloads run one at a time; a subclass overrides this to allow more in
		/// parallel.
		/// </summary>
		public virtual int GetParallelDownloadLimit()
		{
			return 1;
		}

		public abstract otArray<otInt64> GetBundledProductIds();
	}

}
