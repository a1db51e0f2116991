/*
 * Loads a customer's DRM manifest from the manifest.xml file in that customer's libraries folder
 * and answers policy questions about it. The file holds two hex chunks, each prefixed with a
 * length. The pair is checked with an RSA signature, decrypted with a symmetric key derived per
 * customer, and parsed as XML into dates, devices and document policies. CreateManifestForCustomer
 * is the only way to build one, and it returns null whenever loading fails. DRMManager caches the
 * results per customer ID and asks them about authorization, policies and keys.
 */
using System;
using core.talleVia.application;
using core.talleVia.crypto;
using core.talleVia.device;
using core.talleVia.file;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.sybeTor.library.util;
using static core.deprecated.dortaRia.common.otEnum;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.webTextView;

namespace core.sybeTor.library.drm
{
	//
	//	DRMManifest
	//
	class DRMManifest : otObject
	{
		/// <summary>
		/// These are the status values from a policy that grant access. 1 is full access; -1 is
		/// temporary access and only counts while the policy still has time left.
		/// </summary>
		private const int CONTENT_STATUS_ALLOW = 1;
		private const int CONTENT_STATUS_ALLOW_TEMPORARY = -1;

		private long mCustomerId;
		/// <summary>
		/// Stays -1 unless the manifest's account element carries a customerId tag.
		/// </summary>
		private long mReadCustomerId;

		private otDate mGeneratedDate;
		private otDate mStaleDate;
		private otDate mExpiresDate;

		/// <summary>
		/// Holds DocumentDefinition objects in file order; the policy lookup casts each element
		/// back to that type.
		/// </summary>
		private otMutableArray<otObject> mPolicies;

		/// <summary>
		/// Holds a DRMDevice for each device tag in the file.
		/// </summary>
		private otMutableArray<otObject> mDevices;

		private bool mIsValid;

		private otThreadMutex mLock;

		
		//	CreateManifestForCustomer
		//	Returns null if the manifest is not valid
		public static DRMManifest CreateManifestForCustomer(long customerId)
		{
			// Every failure path in InitFromFile leaves mIsValid false, so a missing, unsigned,
			// undecryptable or non-manifest file yields null here.
			DRMManifest manifest = new DRMManifest (customerId);
			if (!manifest.IsValid ()) {
				manifest = null;
			} 
			return manifest;
		}

		//	Constructor/init
		private DRMManifest(long customerId)
		{
			mCustomerId = customerId;
			mReadCustomerId = -1;
			mPolicies = new otMutableArray<otObject> ();
			mDevices = new otMutableArray<otObject> ();

			mExpiresDate = null;
			mStaleDate = null;
			mGeneratedDate = null;

			// Always init from file: file may not be valid...
			mIsValid = InitFromFile ();
		}

		
		//	SaveCustomerManifestFile
		//	Saves a .xml to the drm folder for the given customer
		public static void SaveCustomerManifestFile(IStorageFile file, long customerId)
		{
			IStorageFolder lLibrariesFolder = otApplicationData.LibrariesFolder();

			IStorageFolder folder = null;
			// Only a negative ID maps to the shared "bundled" folder. For example, -1 gives
			// "bundled", while 0 gives "customer_0" and 42 gives "customer_42", which are the same
			// paths GetCustomerManifestFile reads.
			if (customerId > -1) 
			{
				folder = lLibrariesFolder.CreateFolder (otString.StringWithFormat ("customer_%1$lli", customerId).ToPlatformString (), CreationOptions.CreationOptionOpenIfExists);
			} 
			else 
			{
				folder = lLibrariesFolder.CreateFolder ("bundled", CreationOptions.CreationOptionOpenIfExists);
			}

			// Overwrites any existing manifest.xml before the reread, so the manager cache only
			// picks up the new copy if it loads as valid.
			file.Copy (folder, "manifest.xml", true);

			// Force a grab to see that it's all okay:
			DRMManager.Instance().RereadManifestForCustomer(customerId);

			folder = null;
		}

		//	GetCustomerManifestFile
		//	Returns the file, or null if the folder or file doesn't exist
		public static IStorageFile GetCustomerManifestFile(long customerId)
		{
			IStorageFolder lLibrariesFolder = otApplicationData.LibrariesFolder();

			IStorageFolder folder = null;
			if (customerId > -1) 
			{
				folder = lLibrariesFolder.GetFolder (otString.StringWithFormat ("customer_%1$lli", customerId).ToPlatformString ());
			} 
			else 
			{
				folder = lLibrariesFolder.GetFolder ("bundled");
			}

			if (folder == null)
			{
				return null;
			}

			// A folder that exists but has no manifest file still lets the caller, InitFromFile,
			// treat the result as null and fail.
			return folder.GetFile ("/manifest.xml");
		}

		//	GetCustomerId
		public virtual long GetCustomerId()
		{
			return mCustomerId;
		}
		
		//	GetGeneratedDate
		public virtual otDate GetGeneratedDate()
		{
			return mGeneratedDate;
		}

		//	GetStaleDate
		public virtual otDate GetStaleDate()
		{
			return mStaleDate;
		}

		//	GetExpirationDate
		public virtual otDate GetExpirationDate()
		{
			return mExpiresDate;
		}

		//	IsValid
		public virtual bool IsValid()
		{
			return mIsValid;
		}

		//	GetDRMPolicyForDocumentWithProductId
		//	Masks off any incoming publisher notes from device IDs
		//	Returns null if the document is not defined. 
		public virtual DocumentDefinition GetDRMPolicyForDocumentWithProductId(long productId)
		{
			DocumentDefinition retDocDef = null;
			productId = DRMManager.MaskOffPublisherNoteProductId (productId);
			// Stops at the first match, so if a product ID appears twice, the earlier entry in the
			// file wins. The ID is masked first, so 70000 is looked up as 4464.
			for (int i = 0, count = mPolicies.Length(); ((retDocDef == null) && (i<count)); i++)
			{
				DocumentDefinition policy = mPolicies.GetAt(i) as DocumentDefinition;
				if (policy.GetProductId() == productId)
				{
					retDocDef = policy;
				}
			}
			return retDocDef;
		}
		
		private AbstractSymmetricCrypto GetCryptoForManifest()
		{
			otMutableString lBundleId = otMutableString.CreateMutableString (otApplication.Instance ().GetBuildIdentifier ());
			// A negative customer ID derives the key from the build identifier alone. Any other ID
			// mixes the customer ID with the device ID, so a customer manifest only decrypts on
			// the device it was made for.
			otMutableString lSha256 = mCustomerId < 0 ? 
				otString.StringWithFormat("bundled_app_%1$@_secret", lBundleId.ToPlatformString()).GetSHA256Hash() :			// bundled
					otString.StringWithFormat("%1$lli:%2$@", mCustomerId, otDevice.Instance().GetDeviceId()).GetSHA256Hash();	// DRM
			if (lSha256 == null) {
				return null;
			}
			// Only part of the hex digest is converted to key bytes.
			return AbstractSymmetricCrypto.CreateInstance (otStringUtilities.GetBytesFromHexString (lSha256.CreateSubstring (12, 44)), false);
		}


		//	GetEncryptionKeyForDocumentWithProductId
		public virtual otByteArray GetEncryptionKeyForDocumentWithProductId(long productId)
		{
			productId = DRMManager.MaskOffPublisherNoteProductId (productId);

			AbstractSymmetricCrypto crypto = this.GetCryptoForManifest ();

			if (crypto == null)
			{
				return null;
			}

			DocumentDefinition docDefinition = GetDRMPolicyForDocumentWithProductId (productId);
			// A policy without a key hex string yields null, the same as an unknown product.
			if ((docDefinition == null) || (docDefinition.GetKeyHexString () == null))
			{
				return null;
			}

			return otStringUtilities.GetBytesFromHexString (docDefinition.GetKeyHexString ().ToOTMutableString ());
		}

		public virtual bool IsDocumentWithProductIdAuthorizedForCurrentDevice(long productId)
		{
			// Note, the policy already masks off its own publisher note here
			DocumentDefinition docDef = GetDRMPolicyForDocumentWithProductId (productId);

			// 2014-08-05 Allowing temporary to mean they get access to it...
			return ((docDef != null) && (docDef.GetStatus() == CONTENT_STATUS_ALLOW || (docDef.GetStatus() == CONTENT_STATUS_ALLOW_TEMPORARY && docDef.HasTimeOnTemporaryAuthorization())));
		}

		public virtual bool IsDocumentWithProductIdFullyAuthorizedForCurrentDevice(long productId)
		{
			// Note, the policy already masks off its own publisher note here
			DocumentDefinition docDef = GetDRMPolicyForDocumentWithProductId (productId);

			// Unlike the check above, a temporary status never counts here, even with time
			// remaining.
			return ((docDef != null) && (docDef.GetStatus() == CONTENT_STATUS_ALLOW));
		}


		// 	ReadHexChunkFromInputStream
		//	Get some hex bytes and turn them into bytes
		private otByteArray ReadHexChunkFromInputStream(IReadStream input)
		{
			if (input == null) {return null;}

			int length = 0;
			byte[] ch = new byte[1];
			// A chunk starts with '-' followed by decimal digits. The first non-digit byte ends
			// the length and is consumed. For example, "-4:ab12" gives length 4 and reads "ab12".
			// If the first byte is not '-', the length stays 0.
			if (input.Read(ch, 0, 1) == 1 && ch[0] == '-')
			{
				while (input.Read(ch, 0, 1) == 1)
				{
					if (ch[0] < '0' || '9' < ch[0])
						break;
					length = (length * 10) + (ch[0] - '0');
				}
			}
			ch = null;

			byte[] buf = new byte[length+1];
			// A short read is only logged. The loop below copies just the bytes that arrived.
			int readBytes = input.Read(buf, 0, length);
			if (readBytes != length) 
			{
				otLogger.Instance().LogError("Manifest for customer %lli length: expected %i, got %i".PrintF(mCustomerId, length, readBytes));
			}

			char[] hexStr = new char[length+1];
			int i;
			for (i=0; i<length && i<readBytes; i++) 
			{
				hexStr [i] = (char)buf [i];
			}
			// The extra slot allocated above holds this terminator. It keeps the char buffer the
			// same size even when length is 0.
			hexStr [length] = '\0';

			otMutableString ret = otMutableString.CreateMutableString (length+1);
			ret.Append (hexStr);

			otByteArray outBytes = otStringUtilities.GetBytesFromHexString (ret);

			hexStr = null;
			buf = null;

			return outBytes;
		}

		// 	InitFromFile
		//	Loads this manifest in from the customer manifest file
		private bool InitFromFile()
		{
			IStorageFile lFile = GetCustomerManifestFile(mCustomerId);
			if (lFile == null) return false;

			otByteArray sig = null;
			otByteArray crypted = null;
			bool isValidFile = false;

			otFile textFile = otFile.CreateInstance();
			// The file is closed below whether or not the open and both reads succeed. Only a
			// signature chunk and a data chunk that are both non-null mark the file as usable.
			if ((textFile.Open(lFile, 0) == 0))
			{
				// First entry is a header indicating what is in the file:
				//	Length:<msg> ":" Signature of message
				sig = ReadHexChunkFromInputStream (textFile);
				if (sig != null)
				{
					// Gobble the divider ;
					byte[] divider = new byte[1];
					// This consumes the single separator byte between the two chunks. Its value is
					// not checked.
					textFile.Read(divider, 0, 1); 
					divider = null;

					crypted = ReadHexChunkFromInputStream (textFile);
					if (crypted != null)
					{
						isValidFile = true;
					}
				}
			}

			textFile.Close();
			textFile = null;

			if (!isValidFile) 
			{
				return false;
			}

			// Verify the document against our signature:
			bool validated = false;
			// Both chunks must pass RSA verification before any decryption is tried. If no
			// verifier instance is available, validation fails.
			RSASignedMessage msg = new RSASignedMessage (sig, crypted);
			AbstractRSAVerification rsaVerification = AbstractRSAVerification.CreateInstance ();
			if (rsaVerification != null) {
				validated = rsaVerification.VerifyMessage (msg);
			}
			msg = null;
			rsaVerification = null;

			if(!validated)
			{
				return false;
			}

			AbstractSymmetricCrypto symmetricCrypto = GetCryptoForManifest ();
			if (symmetricCrypto == null)
			{
				return false;
			}
			// Decryption is applied to the bytes of the first chunk. A null result rejects the
			// manifest.
			otByteArray xmlBytes = symmetricCrypto.decryptData (sig);

			if (xmlBytes == null)
			{
				return false;
			}

			otDomTree domTree = (otDomParser.CreateDOMFromStream(new otMemoryStream (xmlBytes, false), TextEncodingType.Encoding_UTF_8));

			// The decrypted bytes are read as UTF-8 XML, and the root element must be named
			// "manifest".
			if ((domTree == null) || (domTree.GetRootElement () == null) || !domTree.GetRootElement ().IsTagNamed ("manifest"))
			{
				return false;
			}

			otArray<otXmlNode> children1 = domTree.GetRootElement().GetChildren();
			int count1 = children1.Length();

			for (int i1 = 0; i1 < count1; ++i1) 
			{
				otXmlElement element1 = children1.GetAt(i1) as otXmlElement;
				if (element1 != null)
				{
					// Dates:
					if (element1.IsTagNamed("generated"))
					{
						mGeneratedDate = new otDate(false);
						mGeneratedDate.SetDateFromWellFormedString(otString.StringWithWChars(element1.GetText()));
					}
					else if (element1.IsTagNamed("expires"))
					{
						otString lExpires = otString.StringWithWChars(element1.GetText());
						// An expires value of "never" or "none" leaves mExpiresDate null.
						if (!lExpires.Equals("never", true) && !lExpires.Equals("none", true))
						{
							mExpiresDate = new otDate(false);
							mExpiresDate.SetDateFromWellFormedString(lExpires);
						}
					}
					else if (element1.IsTagNamed("checkBack"))
					{
						otString lChecksBackOn = otString.StringWithWChars(element1.GetText());
						mStaleDate = new otDate(false);
						mStaleDate.SetDateFromWellFormedString(lChecksBackOn.ToOTString());
					}
					// Customer ID
					else if (element1.IsTagNamed("account"))
					{
						otArray<otXmlNode> customerIdChildren = element1.GetChildren();
						int customerIdCount = customerIdChildren.Length();
						for (int customerIdIndex = 0; customerIdIndex < customerIdCount; ++customerIdIndex) {
							// element1 is reused for the child tags. Nothing after this branch
							// reads it in the same outer pass.
							element1 = customerIdChildren.GetAt(customerIdIndex) as otXmlElement;
							if (element1 != null && element1.IsTagNamed("customerId")) 
							{
								mReadCustomerId = otString.StringWithWChars(element1.GetText()).ToInt32();
							}
						}
					}

					// Devices
					else if (element1.IsTagNamed("devices"))
					{
						otArray<otXmlNode> deviceChildren = element1.GetChildren();
						int deviceCount = deviceChildren.Length();

						for (int deviceIndex = 0; deviceIndex < deviceCount; ++deviceIndex) 
						{
							element1 = deviceChildren.GetAt(deviceIndex) as otXmlElement;
							if (element1 != null)
							{
								if (element1.IsTagNamed("device"))
								{
									DRMDevice device = new DRMDevice ();
									device.Parse(element1);
									// Devices and policies are appended, never replaced, so
									// repeated devices or documents sections add to the lists.
									mDevices.Append(device);
									device = null;
								}
							}
						}
					}
					// Documents
					else if (element1.IsTagNamed("documents"))
					{
						otArray<otXmlNode> docChildren = element1.GetChildren();
						int documentCount = docChildren.Length();

						for (int documentIndex = 0; documentIndex < documentCount; ++documentIndex) 
						{
							element1 = docChildren.GetAt(documentIndex) as otXmlElement;
							if (element1 != null)
							{
								if (element1.IsTagNamed("document"))
								{
									DocumentDefinition docDef = new DocumentDefinition ();
									docDef.ParseFromDocumentTag(element1);
									// Each document tag becomes one DocumentDefinition, parsed by
									// that class, and is appended to the policy list in file
									// order.
									mPolicies.Append(docDef);
									docDef = null;
								}
							}
						}
					}
				}
			}

			// Tags that are not recognized are skipped, so a manifest with only a root element
			// still counts as valid.
			return true;

		}

		public virtual void DeleteFile()
		{
			// This removes only the file on disk. The loaded fields and any cached copy of this
			// object are unchanged.
			IStorageFile manifestFile = DRMManifest.GetCustomerManifestFile (mCustomerId);
			if (manifestFile != null)
			{
				manifestFile.Delete();
			}		
		}
	}
}
