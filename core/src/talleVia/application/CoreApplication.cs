/*
 * Supplies the platform-specific answers to the shared application base: a fixed build identifier,
 * a fixed list of bundled product ids, a download limit, task dispatch, and date and time
 * formatting and conversion. Both dispatch methods hand work to DoRunCoreTask on a thread-pool
 * thread, and each run gets a fresh cancellation token that nothing else holds. Repainting does
 * nothing. The time conversions work on whole seconds counted from the Unix epoch.
 */
using System;
using System.Threading.Tasks;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using System.Globalization;
using System.Linq;
using System.Reflection;
using core.pelmeTia;

namespace core.talleVia.application
{
	internal class CoreApplication : otApplication
	{
		internal static Assembly EntryAssembly => Assembly.GetEntryAssembly();

		public override otString GetBuildIdentifier() { return (otString)@"WindowsDevice"; }

		public override otArray<otInt64> GetBundledProductIds()
		{
			// The ids are widened into otInt64 values and packed into an otArray in the order they
			// are listed.
			return new[]
			{
				16615,
				16554,
				16583,
				16612,
				16623,
			}.Select(id => new otInt64(id)).ToOTArray();
		}

		public override int GetParallelDownloadLimit() => 5;
		
		public override void RepaintOnMainThread(bool doQuickDraw) { }

		public override void RunInMainThread(ITask task)
		{
			// Task.Run returns at once, so the caller is never blocked. Queued tasks may run at
			// the same time as each other, with no ordering between them.
			Task.Run(() => DoRunCoreTask(task));
		}

		private void DoRunCoreTask(ITask task)
		{
			// A null task is skipped. Because the token is created here, nothing can cancel the
			// task once it starts.
			task?.doTask(new otCancelationToken());
		}

        /// <summary>
        /// The task is queued on a thread-pool thread like RunInMainThread, after the given
        /// delay has elapsed.
        /// </summary>
        public override void RunInMainThreadAfterDelay( ITask task, int delayInMilliSeconds )
		{
			// Clamping to zero stops a negative delay from throwing. It also stops -1 from meaning
			// an infinite wait.
			Task.Delay( Math.Max( 0, delayInMilliSeconds ) ).ContinueWith( _ => DoRunCoreTask( task ) );
        }

		/// <summary>
		/// These are the reference points for the seconds-since-epoch values below, one marked as
		/// UTC and one marked as local.
		/// </summary>
		private static readonly DateTime EpochUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly DateTime EpochLocal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

		/// <summary>
		/// Both date and time strings format the passed dateTime with the UI culture's patterns.
		/// </summary>
		public override otString GetLocalizedDateString(otDate dateTime, bool abbreviated) => (otString) (abbreviated
			? dateTime.GetDateTime().ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern)
			: dateTime.GetDateTime().ToString(CultureInfo.CurrentUICulture.DateTimeFormat.LongDatePattern));

		public override otString GetLocalizedTimeString(otDate dateTime, bool abbreviated) =>  (otString) (abbreviated
			? dateTime.GetDateTime().ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern)
			: dateTime.GetDateTime().ToString(CultureInfo.CurrentUICulture.DateTimeFormat.LongTimePattern));

		/// <summary>
		/// Example in a zone at UTC+2: an input of 0 is the UTC epoch, which ToLocalTime turns into
		/// 02:00 local time. Subtracting the local epoch then gives 7200.
		/// </summary>
		public override long ConvertUTCTimeToLocalTime(long utcTime)
			=> (long)(EpochUtc.Add(TimeSpan.FromSeconds(utcTime)).ToLocalTime() - EpochLocal).TotalSeconds;

		/// <summary>
		/// This is the reverse of the conversion above. In the same UTC+2 zone, a local value of
		/// 7200 becomes 00:00 UTC, so the result is 0.
		/// </summary>
		public override long ConvertLocalTimeToUTC(long localTime)
			=> (long)(EpochLocal.Add(TimeSpan.FromSeconds(localTime)).ToUniversalTime() - EpochUtc).TotalSeconds;
	}
}
