/*
 * Provides one lazily created shared pool through Instance, and CreateLocation returns a newly
 * constructed ot_DeprecatedBookLocation on every call.
 */
using core.talleVia.prideDexs;

namespace core.sybeTor.util
{
	internal class otLocationPool : otObject
	{
		protected long mPoolLength;
		protected ot_DeprecatedBookLocation[] mPool;

		private static otLocationPool mInstance = null;

		private void convHelper()
		{
		}

		public static otLocationPool Instance()
		{
			if (mInstance == null)
			{
				mInstance = new otLocationPool();
			}

			return mInstance;
		}

		public virtual ot_DeprecatedBookLocation CreateLocation()
		{
			return new ot_DeprecatedBookLocation();
		}
	}
}
