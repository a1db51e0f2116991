/*
 * Base for symmetric encryption that holds a secret key and a PKCS7 padding flag. Every encrypt
 * and decrypt method here returns null. CreateInstance resolves the platform implementation
 * through IoC and then stores the caller's key and flag on it.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.crypto {
/***************************************************************************

AbstractSymmetricCrypto class

***************************************************************************/

	class AbstractSymmetricCrypto : otObject {

/***Protected Member Variables***********************************************/

		protected otByteArray mSecretKey;
		protected bool mUsePKCS7Padding;


/***Public Class Methods***************************************************/

		private void convHelper() { }

		public AbstractSymmetricCrypto(otByteArray secretKey, bool usePKCS7Padding) : base() {
			mSecretKey = secretKey;
			mUsePKCS7Padding = usePKCS7Padding;
		}

		public static AbstractSymmetricCrypto CreateInstance(otByteArray secretKey, bool usePKCS7Padding) {
			// The container builds the object without the caller's arguments. The two assignments
			// below therefore overwrite whatever it was constructed with, so the key and flag
			// passed here always apply.
			AbstractSymmetricCrypto instance = IoC.Get<AbstractSymmetricCrypto>();
			instance.mSecretKey = secretKey;           
			instance.mUsePKCS7Padding = usePKCS7Padding;
			return instance;
		}

/***Public Instance Methods*************************************************/

		public virtual otByteArray encryptData(otByteArray data) {
			return null;
		}

		public virtual otByteArray decryptData(otByteArray encryptedData) {
			return null;
		}

		public virtual otByteArray encryptData(otByteArray data, int offset) {
			return null;
		}

		public virtual otByteArray decryptData(otByteArray encryptedData, int offset) {
			return null;
		}

		public virtual otByteArray encryptString(otMutableString plainText) {
			return null;
		}

		public virtual otString decryptAsString(otByteArray encryptedData) {
			return null;
		}

	}

}
