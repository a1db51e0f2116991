/*
 * Extends an SQL column with a constraints string that Copy carries over but Equals does not
 * compare.
 */
using System;
using core.otData.sql;
using core.talleVia.types;


namespace core.otData.syncservice
{
	internal class otSyncAttribute : otSQLCol
	{
		protected otString mConstraints;

		private void convHelper()
		{
		}

		public otSyncAttribute()
		{
			mConstraints = null;
		}

		public virtual void SetConstraints(otString constraints)
		{
			// A call with the reference already held is skipped.
			if (!ReferenceEquals(mConstraints, constraints))
			{
				mConstraints = null;
				mConstraints = constraints;
			}
		}

		public virtual void Copy(otSyncAttribute src)
		{
			base.Copy(src);
			SetConstraints(src.mConstraints);
		}

		public virtual otString GetConstraints()
		{
			return mConstraints;
		}

		public virtual bool Equals(otSyncAttribute src)
		{
			// Only the base column state is compared; constraints are ignored.
			return base.Equals(src);
		}
	}
}
