/*
 * Attaches an integer error code to a displayable entry; the code starts at zero and changes only
 * through SetErrorCode.
 */
using core.talleVia.prideDexs.windows;
using core.talleVia.image;
using core.talleVia.types;
using core.talleVia.util;

namespace core.pelteTo.displayable
{
	internal class RCErrorMessage : RCDisplayable
	{
		public int								mErrorCode;
		
		private void convHelper() {
		}
		
		public RCErrorMessage() : base() {
			mErrorCode = 0;
		}
		
		public virtual void SetErrorCode(int code) {
			mErrorCode = code;
		}
		
		public virtual int GetErrorCode() {
			return mErrorCode;
		}
	}
}
