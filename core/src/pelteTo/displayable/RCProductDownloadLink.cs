/*
 * A displayable entry holding an integer product code, zero until SetProductCode is called; the
 * class only stores and returns it.
 */
using core.talleVia.prideDexs.windows;
using core.talleVia.image;
using core.talleVia.types;
using core.talleVia.util;

namespace core.pelteTo.displayable
{
	internal class RCProductDownloadLink : RCDisplayable
	{
		protected int							mProductCode;
		
		private void convHelper() {
		}

        public RCProductDownloadLink()
            : base()
        {
			mProductCode = 0;
		}
		
		public virtual void SetProductCode(int code) {
			mProductCode = code;
		}
		
		public virtual int GetProductCode() {
			return mProductCode;
		}
	}
}
