using System;
using System.Globalization;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.util
{
	/// <summary>
	/// A point in time held as UTC, stepped in whole days. Equals compares the calendar day only;
	/// LessThan/GreaterThan compare the exact time.
	/// </summary>
	internal class otDate : otObject
	{
		public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		protected DateTime mDate;

		/// <summary>
		/// setToNow true starts at the current time, false at the epoch.
		/// </summary>
		public otDate(bool setToNow)
		{
			mDate = setToNow ? DateTime.UtcNow : Epoch;
		}

		public virtual void Copy(otDate other)
		{
			mDate = other.mDate;
		}

		public virtual void SetDate(int month, int day, int year)
		{
			mDate = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
		}

		/// <summary>
		/// Seconds since the epoch.
		/// </summary>
		public virtual void SetDateFromUTC(double seconds)
		{
			mDate = Epoch.AddSeconds(seconds);
		}

		/// <summary>
		/// ISO 8601 ("2014-06-30T12:00:00Z") or month/day/year; a string without a zone is taken
		/// as UTC.
		/// </summary>
		public virtual void SetDateFromWellFormedString(otString dateString)
		{
			mDate = DateTime.Parse(dateString.ToPlatformString(), CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}

		/// <summary>
		/// Seconds since the epoch.
		/// </summary>
		public virtual long GetDateAsUTC()
		{
			return (long)(mDate - Epoch).TotalSeconds;
		}

		public virtual DateTime GetDateTime()
		{
			return mDate;
		}

		public virtual int GetYear()
		{
			return mDate.Year;
		}

		public virtual int GetMonth()
		{
			return mDate.Month;
		}

		public virtual int GetDay()
		{
			return mDate.Day;
		}

		/// <summary>
		/// 1 &lt;&lt; day of week, Sunday being 0 (OT_DATE_DOW_FLAG_*).
		/// </summary>
		public virtual int GetDayOfWeekFlag()
		{
			return 1 << (int)mDate.DayOfWeek;
		}

		public virtual void AdjustDate(int days)
		{
			mDate = mDate.AddDays(days);
		}

		public virtual void Increment()
		{
			AdjustDate(1);
		}

		public virtual void Decrement()
		{
			AdjustDate(-1);
		}

		/// <summary>
		/// True when both fall on the same calendar day.
		/// </summary>
		public virtual bool Equals(otDate other)
		{
			return other != null && mDate.Date == other.mDate.Date;
		}

		public override bool IsEqual(otObject obj)
		{
			return Equals(obj as otDate);
		}

		public virtual bool LessThan(otDate other)
		{
			return mDate < other.mDate;
		}

		public virtual bool LessThanEqual(otDate other)
		{
			return mDate <= other.mDate;
		}

		public virtual bool GreaterThan(otDate other)
		{
			return mDate > other.mDate;
		}

		/// <summary>
		/// The date as it falls in the device's time zone.
		/// </summary>
		public virtual otString GetLocalizedDateString(bool abbreviated)
		{
			otDate local = new otDate(false);
			local.mDate = mDate.ToLocalTime();
			return otApplication.Instance().GetLocalizedDateString(local, abbreviated);
		}

		/// <summary>
		/// The date as held, without a time zone shift (for dates built from day numbers).
		/// </summary>
		public virtual otString GetLocalizedDateStringUTC(bool abbreviated)
		{
			return otApplication.Instance().GetLocalizedDateString(this, abbreviated);
		}
	}
}
