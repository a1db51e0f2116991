/*
 * Base for RSA signature checks. Its VerifyMessage rejects every message, and CreateInstance
 * returns whatever implementation IoC resolves for this type.
 */
using core.talleVia.file;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.crypto {
/***************************************************************************

AbstractRSAVerification class

***************************************************************************/

	class AbstractRSAVerification : otObject {

/***Public Class Methods***************************************************/

		private void convHelper() { }

		public AbstractRSAVerification() : base() {
		}

		/// <summary>
		/// The object returned may be any registered subclass, so which VerifyMessage runs depends
		/// on the container setup.
		/// </summary>
		public static AbstractRSAVerification CreateInstance() {
			AbstractRSAVerification instance = IoC.Get<AbstractRSAVerification>();

			return instance;
		}

/***Public Instance Methods*************************************************/

		public virtual bool VerifyMessage(RSASignedMessage message) {
			return false;
		}

		public static byte[] mRalvoLiaPublicKeyCertificate = new byte[] {
				0x00};


	}
}
