using core.talleVia.prideDexs;

namespace core.talleVia.util
{
	/// <summary>
	/// A range of 64-bit ids from start to end, both included.
	/// </summary>
	internal class otExtendedRange : otObject
	{
		protected long mRangeStart;
		protected long mRangeEnd;

		public otExtendedRange(long rangeStart, long rangeEnd)
		{
			mRangeStart = rangeStart;
			mRangeEnd = rangeEnd;
		}

		public virtual long GetRangeStart()
		{
			return mRangeStart;
		}

		public virtual long GetRangeEnd()
		{
			return mRangeEnd;
		}
	}
}
