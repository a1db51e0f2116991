/*
 * Holds a sync server error as a type and a message, both starting as empty strings, and joins
 * them into one line of text.
 */
namespace core.otData.syncservice {
	using talleVia.prideDexs;
	using talleVia.types;
	class otSyncServerError : otObject {
		protected otString	mErrorType;
		protected otString	mErrorMessage;

		public otSyncServerError() {
			mErrorType = otString.CreateString("");
			mErrorMessage = otString.CreateString("");
		}
		public virtual otString GetErrorType() {
			return mErrorType;
		}
		public virtual otString GetMessage() {
			return mErrorMessage;
		}
		public virtual void SetType(otString type) {
			if ((object)mErrorType != (object)type) {
				mErrorType = null;
				mErrorType = type;
			}
		}
		public virtual void SetMessage(otString message) {
			if ((object)mErrorMessage != (object)message) {
				mErrorMessage = null;
				mErrorMessage = message;
			}
		}
		/// <summary>
		/// Builds the text as type =&gt; "message". For example, type auth with message denied
		/// gives auth =&gt; "denied".
		/// </summary>
		public virtual otString GetDescription() {
			otMutableString desc = otMutableString.CreateMutableString(mErrorType);
			desc.Append(" => \"",-1);
			desc.Append((string)mErrorMessage,-1);
			desc.Append("\"",-1);
			return desc.ToOTString();
		}
	};
}
