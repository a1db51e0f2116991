/*
 * Models an inclusive date range with blackout rules: a list of specific blackout dates plus a
 * weekday bitmask tested against each date's GetDayOfWeekFlag. GetSpanLength counts the days
 * between start and end. Rewind followed by repeated GetNextDate calls walks the allowed days
 * through the shared cursor mCur.
 */
using System;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otDateSpan : otObject
    {
        protected otDate mStart;
        protected otDate mEnd;
        protected otDate mCur;
        protected otMutableArray<otObject> mBlackoutDates;
        protected int mBlackOutDayFlag;

        private void convHelper()
        {
        }

        /// <summary>
        /// End and cursor start as copies of the start date, so a fresh span covers a single day.
        /// </summary>
        public otDateSpan()
        {
            mStart = new otDate(true);
            mEnd = new otDate(false);
            mCur = new otDate(false);
            mEnd.Copy(mStart);
            mCur.Copy(mStart);
            mBlackoutDates = new otMutableArray<otObject>();
            mBlackOutDayFlag = 0;
        }

        /// <summary>
        /// Copies the given dates into the existing objects, so later changes the caller makes to
        /// start or end do not affect this span.
        /// </summary>
        public virtual void SetDateSpan(otDate start, otDate end)
        {
            if (mStart != null)
            {
                mStart.Copy(start);
            }
            if (mEnd != null)
            {
                mEnd.Copy(end);
            }
        }

        public virtual void SetBlackoutDays(Int32 blackoutDayFlag)
        {
            mBlackOutDayFlag = blackoutDayFlag;
        }

        /// <summary>
        /// Stores the passed date object itself rather than a copy, so the span now holds it and
        /// the caller should leave it unchanged.
        /// </summary>
        public virtual void AddBlackOutDate_TransferOwnership(otDate date)
        {
            if (mBlackoutDates != null)
            {
                mBlackoutDates.Append(date);
            }
        }

        /// <summary>
        /// Walks every date from start to end inclusive. With countBlackouts true, every day
        /// counts. Otherwise a day is skipped if it equals a listed blackout date or its weekday
        /// bit is set in mBlackOutDayFlag. Example: a Monday-to-Sunday span with Wednesday listed
        /// and the mask covering Saturday and Sunday gives 7 - 1 - 2 = 4.
        /// </summary>
        public virtual int GetSpanLength(bool countBlackouts)
        {
            var msTest = new otDate(false);
            otDate dTest = null;
            var count = true;
            msTest.Copy(mStart);

            var retVal = 0;
            while (msTest.LessThanEqual(mEnd))
            {
                if (!countBlackouts)
                {
                    count = true;
                    var length = mBlackoutDates.Length();
                    for (var i = 0; i < length; i++)
                    {
                        dTest = (otDate) mBlackoutDates.GetAt(i);
                        if (msTest.Equals(dTest))
                        {
                            count = false;
                            break;
                        }
                    }
                    if ((mBlackOutDayFlag & (Int32) msTest.GetDayOfWeekFlag()) != 0)
                    {
                        count = false;
                    }
                }

                if (count)
                {
                    retVal++;
                }
                msTest.Increment();
            }

            return retVal;
        }

        public virtual void SetNextDate(otDate next)
        {
            if (mCur.GreaterThan(next) && mCur.LessThan(next))
            {
                mCur.Copy(next);
            }
        }

        public virtual otDate GetStartDate()
        {
            return mStart;
        }

        public virtual otDate GetEndDate()
        {
            return mEnd;
        }

        public virtual otMutableArray<otObject> GetBlackoutDates()
        {
            return mBlackoutDates;
        }

        public virtual int GetBlackOutDayFlag()
        {
            return mBlackOutDayFlag;
        }

        public virtual void ClearBlackoutDates()
        {
            if (mBlackoutDates != null)
            {
                mBlackoutDates.Clear();
            }
            else
            {
                mBlackoutDates = new otMutableArray<otObject>();
            }
        }

        /// <summary>
        /// Blackout dates are copied into new otDate objects and null entries are dropped, so the
        /// two spans share no blackout date objects.
        /// </summary>
        public virtual void Copy(otDateSpan span)
        {
            mStart.Copy(span.GetStartDate());
            mEnd.Copy(span.GetEndDate());
            ClearBlackoutDates();

            var ma = span.GetBlackoutDates();
            otDate src = null;
            otDate add = null;

            var length = ma.Length();
            for (var i = 0; i < length; i++)
            {
                src = (otDate) ma.GetAt(i);
                if (src != null)
                {
                    add = new otDate(false);
                    add.Copy(src);
                    mBlackoutDates.Append(add);
                    add = null;
                }
            }

            mBlackOutDayFlag = span.GetBlackOutDayFlag();
        }

        public virtual bool IsBlackoutDate(otDate date)
        {
            if (mBlackoutDates != null)
            {
                otDate d = null;
                var length = mBlackoutDates.Length();
                for (var i = 0; i < length; i++)
                {
                    d = (otDate) mBlackoutDates.GetAt(i);
                    if (d != null && d.Equals(date))
                    {
                        return true;
                    }
                    d = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Places the cursor one day before start, so the first GetNextDate returns the start date
        /// itself unless it is blacked out.
        /// </summary>
        public virtual void Rewind()
        {
            mCur.Copy(mStart);
            mCur.Decrement();
        }

        /// <summary>
        /// Advances the cursor past blacked-out days but stops on the end date even if that date is
        /// blacked out, and returns null once the cursor is past the end. The returned object is
        /// mCur itself, so the next call changes it. Example: Monday to Friday with Tuesday masked
        /// yields Monday, Wednesday, Thursday, Friday, then null.
        /// </summary>
        public virtual otDate GetNextDate()
        {
            mCur.Increment();
            while (((mCur.GetDayOfWeekFlag() & mBlackOutDayFlag) != 0 || IsBlackoutDate(mCur)) && !mCur.Equals(mEnd))
            {
                mCur.Increment();
            }

            return mCur.GreaterThan(mEnd) ? null : mCur;
        }
    }
}
