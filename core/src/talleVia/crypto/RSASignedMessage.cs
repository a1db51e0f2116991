/*
 * Pairs a message with its RSA signature for verification. It can be built from raw byte buffers
 * with explicit lengths or from existing byte arrays. The getters return the stored fields
 * unchanged.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.crypto {
/***************************************************************************

RSASignedMessage class

***************************************************************************/

	class RSASignedMessage : otObject {

/***Protected Member Variables******************************************************/

		protected otByteArray mMessage;
		protected otByteArray mSignature;

/***Public Class Methods*************************************************************/

		private void convHelper() { }

		/// <summary>
		/// Stores both parts only if both buffers are non-null and both lengths are above zero;
		/// otherwise both fields become null. For example, a messageLength of 0 with a valid
		/// signature still leaves both null, so a half-filled pair is never stored.
		/// </summary>
		public RSASignedMessage(byte[] message, int messageLength, byte[] signature, int signatureLength) : base() {
			if((message != null) && (messageLength > 0) && (signature != null) && (signatureLength > 0)) {
				mMessage = new otByteArray(message, messageLength);
				mSignature = new otByteArray(signature, signatureLength);
			}
			else {
				mMessage = null;
				mSignature = null;
			}
		}

		/// <summary>
		/// Stores the references as given, with no null or length check.
		/// </summary>
		public RSASignedMessage(otByteArray message, otByteArray signature) : base() {
			mMessage = message;
			mSignature = signature;
		}

/***Public Instance Methods*************************************************/

		public virtual otByteArray GetSignature() { return mSignature; }

		public virtual otByteArray GetMessage() { return mMessage; }

	}

}
