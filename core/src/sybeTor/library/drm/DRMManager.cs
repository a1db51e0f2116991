using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using core.sybeTor.library.util;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.settings;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor.readerSettings;
using core.melreTor.util;
using core.melreTor.webTextView;

namespace core.sybeTor.library.drm
{
	//
	//	DRMManager
	//
	//	Singleton class to manage the retrieval and enforcing of DRM policies
	//
	//	Wherein a "customer" may refer contextually to:
	//		-	0, or "default", account, for non-registered users
	//		- ~0 > 0, or registered user customer ID
	//		- -1, or "bundled", a special customer used for documents
	//				that are publisher docs without a custom DRM policy
	//

	// The DRMManager singleton manages all DRM stored in customer_<id> directories as manifest files
	// and makes them available to the app. 
	//

	class DRMManager : otObject, IDRMManager, IPasswordManagerLoginChangeListener, ITaskFinishedHandler
	{
		/// <summary>
		/// Keyed by customer ID (-1 bundled, 0 anonymous, &gt;0 signed in); holds at most one
		/// manifest per customer.
		/// </summary>
		protected otDictionary mManifests;
		/// <summary>
		/// Guards every read and write of mManifests, since downloads finish on task threads.
		/// </summary>
		protected otThreadMutex mManifestsLock;

		// Violation actions of a document policy:
		private const int DRM_ACTION_NONE = 0;
		/// <summary>
		/// The values below are compared by number against what a policy's GetViolationAction
		/// returns, so they must stay in step with the manifest data.
		/// </summary>
		private const int DRM_ACTION_PROMPT_DENY = 1;
		private const int DRM_ACTION_PROMPT_WARNING = 2;
		private const int DRM_ACTION_GRACEFUL_PROMPT_DENY = 3;
		private const int DRM_ACTION_ALLOW = 4;

		void IDRMManager.DownloadManifestRegisterDocIds(bool forceAnonymous, IList<long> docIds)
		{
			// Nullable cast so each long becomes an otInt64 entry; an empty list still triggers a
			// plain manifest refresh.
			DownloadManifestRegisterProductIds(forceAnonymous, docIds.Select(x => (otInt64)(long?)x).ToOTArray());
		}

		IDocumentDefinition IDRMManager.GetBestMatchDRMPolicyForDocument(long docId)
		{
			return GetBestMatchDRMPolicyForDocumentWithProductId(docId);
		}

		/// <summary>
		/// Lazily created through the container; the first caller's thread builds it, with no lock
		/// around the check.
		/// </summary>
		public static DRMManager Instance()
		{
			if (mInstance == null) 
			{
				mInstance = IoC.Get<DRMManager>();
			}
			return mInstance;
		}
		private static DRMManager mInstance = null;

		// Since these customer IDs are used to create directories, they need to be unique, so:
		private static long BUNDLED_CUSTOMER_ID = -1;
		private static long DEFAULT_CUSTOMER_ID = 0;

		/// <summary>
		/// Creating the singleton also registers it for install notifications and login changes, so
		/// it lives for the app's lifetime.
		/// </summary>
		public DRMManager ()
		{
			mManifests = new otDictionary ();
			mManifestsLock = new otThreadMutex ();

			otNotificationCenter.Instance ().RegisterObjectForNotification (this, "ProductInstallComplete");

			// Register for login/acct changes
			otPasswordManager lPasswordManager = otPasswordManager.Instance ();
			if (lPasswordManager != null) 
			{
				lPasswordManager.AddLoginChangeListener (this);
			}

			// preload:
			GetManifestForCustomer (BUNDLED_CUSTOMER_ID);
			// Preloads bundled, anonymous and current manifests so the first policy lookups do not
			// have to read from disk. Each one that loads posts a delayed "DRMManifestUpdated".
			GetManifestForCustomer (DEFAULT_CUSTOMER_ID);
			GetManifestForCurrentCustomer();

		}

		//
		//	DownloadManifestForCurrentCustomer
		//
		//	Grabs the DRM manifest for the current login; if the login has changed,
		//	grabs a new manifest.
		//
		public virtual void DownloadManifestForCurrentCustomer()
		{
			// 0 means no product to register; only a signed-in customer gets a download (see
			// DownloadManifestRegisterProductIds).
			DownloadManifest (false, 0);
		}

		//
		//	DownloadDefaultManifest
		//
		//	Grabs the anonymous DRM manifest.
		//
		public virtual void DownloadDefaultManifest()
		{
			// forceAnonymous makes the download use customer 0 even when someone is signed in.
			DownloadManifest (true, 0);
		}

		//
		//	RemoveDefaultManifest
		//
		//	If there's an anonymous manifest, remove it; used when a user registers.
		//
		public virtual void RemoveDefaultManifest()
		{
			// Monitor lock; GetManifestForCustomer takes the same lock again, which works because
			// C# monitors are re-entrant.
			lock (mManifestsLock)
			{
				DRMManifest lManifest = GetManifestForCustomer (DEFAULT_CUSTOMER_ID);
				if (lManifest != null) 
				{
					// Drops the in-memory copy before deleting the file so later lookups don't
					// return a manifest that has no backing file.
					mManifests.RemoveValueForKey (lManifest.GetCustomerId ());
					lManifest.DeleteFile ();
				}
			}
		}

		//
		//	AttemptToRegisterDocumentAsynchronouslyWithProductId
		//
		//	Triggers a re-read of the DRM manifest
		//
		//	Truncates any "publisher note mask" off the product ID, so it's safe to either send masked or unmasked product IDs...
		public virtual void AttemptToRegisterDocumentAsynchronouslyWithProductId(long productId)
		{
			// Example: 65537 becomes 1, and 1 stays 1.
			productId = MaskOffPublisherNoteProductId(productId);
			// Signed-in users register against their own account; otherwise the product goes to
			// the anonymous manifest.
			if (otPasswordManager.Instance().GetRalvoLiaCustomerId(false) > 0)
			{
				DownloadManifest (false, productId);
			}
			else
			{
				DownloadManifest (true, productId);
			}
		}
		
		//
		//	DownloadManifest
		//
		protected virtual void DownloadManifest(bool forceAnonymous, long productIdToRegister)
		{
			otMutableArray<otInt64> lArray = new otMutableArray<otInt64>();
			if (productIdToRegister > 0)
			{
				lArray.Append(otInt64.Int64WithValue(productIdToRegister));
			}
			DownloadManifestRegisterProductIds(forceAnonymous, lArray);
			lArray = null;
		}
		
		public virtual void AttemptToRegisterDocumentsAsynchronouslyHavingProductIds(otArray<otInt64> productIdsToRegister)
		{
			var _productIdsToRegister = productIdsToRegister;
			// Runs off the caller's thread because reading the login and building the request may
			// block. The closure captures the array, so the caller must not change it afterwards.
			Task.Run(() =>
			{
				if (otPasswordManager.Instance().GetRalvoLiaCustomerId(false) > 0)
				{
					DownloadManifestRegisterProductIds(false, _productIdsToRegister);
				}
				else
				{
					DownloadManifestRegisterProductIds(true, _productIdsToRegister);
				}
			});
		}

		/// <summary>
		/// Rules for which customer gets the download: signed in with forceAnonymous gives 0;
		/// signed in without it keeps the ID; not signed in with forceAnonymous gives 0; not signed
		/// in without it returns without doing anything.
		/// </summary>
		public virtual void DownloadManifestRegisterProductIds(bool forceAnonymous, otArray<otInt64> productIdsToRegister)
		{
			long customerId = otPasswordManager.Instance().GetRalvoLiaCustomerId(false);
			
			// If they want Anonymous, then this isn't the ID to use:
			if ((customerId > 0) && forceAnonymous)
			{
				customerId = 0;
			}
			else if ((customerId == 0) && !forceAnonymous)
			{
				// Anonymous refreshes must be asked for explicitly.
				return;
			}

			// The product IDs go in the form post, not the URL.
			otHTTPURL url = new otHTTPURL (otRalvoLiaUrlManager.GetServerDRMManifestPageAsString ());
			otFormPost post = new otFormPost (true);
			// Add a new registered products for this document.
			if (productIdsToRegister != null)
			{
				// Builds a comma list, e.g. {65537, 2} is sent as "1,2". A null entry is skipped
				// but the comma after the entry before it is still added.
				otMutableString productIds = otMutableString.CreateMutableString();
				for (int i=0, count=productIdsToRegister.Length(); i<count; i++)
				{
					otInt64 productId = productIdsToRegister.GetAt(i);
					if (productId != null)
					{
						// Purge any AppleStore/GooglePlay publisher codes from the product IDs...
						long productIdLong = MaskOffPublisherNoteProductId(productId.GetValue());
						productIds.AppendInt64(productIdLong);
						if (i<count-1) productIds.Append(",");
					}
				}
				// The parameter is set even when the list is empty.
				post.SetParameter(productIds, "registerProductIds");
				productIds = null;
			}

			// Where do we want to dump the manifest.xml?
			IStorageFolder outFolder = otApplicationData.LibrariesFolder().CreateFolder(otString.StringWithFormat("customer_%1$lli", customerId).ToPlatformString(), deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionOpenIfExists);

			// Only allow updates for customers, not anonymous:
			if ((customerId != 0) || forceAnonymous)
			{
				// Launch the task:
				otTaskRunner.StartNew(otFileDownloadTask.Create(url.ToOTString().ToPlatformString(), null, post, outFolder, "manifest.xml"), true, false, this);
			}

			url = null;
			post = null;
			outFolder = null;

		}


		//
		//	GetManifestForCurrentCustomer
		//
		public virtual DRMManifest GetManifestForCurrentCustomer()
		{
			// Default to anon:
			long customerId = 0;

			// lSettings is not used below.
			otReaderSettings lSettings = otReaderSettings.Instance ();
			otPasswordManager lPasswordManager = otPasswordManager.Instance ();
			if (lPasswordManager != null) {
				// If there is no password manager, the anonymous manifest is used.
				customerId = lPasswordManager.GetRalvoLiaCustomerId(false);
			}

			return GetManifestForCustomer (customerId);
		}

		//
		//	GetManifestForCustomer
		//
		public virtual DRMManifest GetManifestForCustomer(long customerId)
		{
			// A cached manifest is reused only if its own ID matches the key; otherwise it is read
			// from disk again.
			DRMManifest lManifest = null;
			bool gotNewManifest = false;
			lock (mManifestsLock)
			{
			    //	Look up the manifest...
				lManifest = mManifests.GetValueForKey (customerId) as DRMManifest;

				// A file that is missing or fails to verify gives null and nothing is cached, so
				// the next call tries the disk again.
				if (lManifest == null || (lManifest.GetCustomerId () != customerId)) {
				
					// If it wasn't in the dictionary, go create a new manifest...
					DRMManifest newManifest = DRMManifest.CreateManifestForCustomer (customerId);
					if (newManifest != null) {
						mManifests.SetValueForKey (customerId, newManifest);
						gotNewManifest = true;
						lManifest = newManifest;
					}

					newManifest = null;
				}
			}

			// Posted outside the lock so listeners that call back into this class do not run while
			// it is held.
			if (gotNewManifest) {
				otNotificationCenter.Instance ().PostNotificationDelayed (this, "DRMManifestUpdated", lManifest);
			}

			return lManifest;
		}

		// Delete the current manifest in memory and reread it from disk:
		public virtual void RereadManifestForCustomer(long customerId)
		{
			// Replaces the cached manifest only when the file on disk is valid; an invalid file
			// leaves the old one in place.
			bool gotNewManifest = false;
			DRMManifest lManifest = null;

			lock (mManifestsLock)
			{

				// Holds mManifestsLock for the whole file read, RSA check and decrypt, so other
				// lookups wait until it finishes.
				lManifest = DRMManifest.CreateManifestForCustomer (customerId);
				if (lManifest != null) {

					// Since this manifest is valid, blow away the default manifest
					if (customerId > 0) 
					{
						// Once a signed-in manifest loads, the anonymous manifest and its file are
						// deleted.
						RemoveDefaultManifest();
					}

					mManifests.SetValueForKey (customerId, lManifest);
					gotNewManifest = true;
				}
			}

			if (gotNewManifest && lManifest != null) {
				otNotificationCenter.Instance ().PostNotificationDelayed (this, "DRMManifestUpdated", lManifest);
			}
		}

		/// <summary>
		/// Returns the matching customer ID, 0 when only the bundled or anonymous manifest allows
		/// it, or -1 when none does. Temporary grants that still have time count as access.
		/// </summary>
		public virtual long GetCustomerIdWithAccessToDocumentWithProductId(long productId)
		{
			// Purge any AppleStore/GooglePlay publisher codes from the product IDs...
			productId = MaskOffPublisherNoteProductId (productId);

			DRMManifest lManifest = null;

			// 1. Check for current
			lManifest = GetManifestForCurrentCustomer();
			// Lookup order is current, then bundled, then anonymous; the first manifest that
			// allows the document wins.
			if (lManifest != null && lManifest.IsDocumentWithProductIdAuthorizedForCurrentDevice(productId))
			{
				// Whether Bundled, Anonymous, or login, they can access it
				return lManifest.GetCustomerId();
			}
			
			// 2. Check for bundled
			lManifest = GetManifestForCustomer (BUNDLED_CUSTOMER_ID);
			if (lManifest != null && (lManifest.IsDocumentWithProductIdAuthorizedForCurrentDevice (productId))) {
				return 0;
			}

			// 3. Check for default
			lManifest = GetManifestForCustomer (DEFAULT_CUSTOMER_ID);
			if (lManifest != null && (lManifest.IsDocumentWithProductIdAuthorizedForCurrentDevice (productId))) {
				return 0;
			}
			
			// sorry
			return -1;
		}

		/// <summary>
		/// Same search as above, but only a permanent (status 1) grant counts, so temporary grants
		/// return -1 here.
		/// </summary>
		public virtual long GetCustomerIdWithFullAccessToDocumentWithProductId(long productId)
		{
			// Purge any AppleStore/GooglePlay publisher codes from the product IDs...
			productId = MaskOffPublisherNoteProductId (productId);

			DRMManifest lManifest = null;

			// 1. Check for current
			lManifest = GetManifestForCurrentCustomer();
			if (lManifest != null && lManifest.IsDocumentWithProductIdFullyAuthorizedForCurrentDevice(productId))
			{
				// Whether Bundled, Anonymous, or login, they can access it
				return lManifest.GetCustomerId();
			}
			
			// 2. Check for bundled
			lManifest = GetManifestForCustomer (BUNDLED_CUSTOMER_ID);
			if (lManifest != null && (lManifest.IsDocumentWithProductIdFullyAuthorizedForCurrentDevice (productId))) {
				return 0;
			}

			// 3. Check for default
			lManifest = GetManifestForCustomer (DEFAULT_CUSTOMER_ID);
			if (lManifest != null && (lManifest.IsDocumentWithProductIdFullyAuthorizedForCurrentDevice (productId))) {
				return 0;
			}
			
			// sorry
			return -1;
		}

		//
		//	DRMPolicyExistsForDocumentWithProductId
		//
		public virtual bool DRMPolicyExistsForDocumentWithProductId(long productId)
		{
			return (GetBestMatchDRMPolicyForDocumentWithProductId(productId) != null);
		}

		//
		//	GetBestMatchDRMPolicyForDocumentWithProductId
		//
		public virtual DocumentDefinition GetBestMatchDRMPolicyForDocumentWithProductId(long productId)
		{
			// Purge any AppleStore/GooglePlay publisher codes from the product IDs...
			productId = MaskOffPublisherNoteProductId (productId);

			DRMManifest lManifest = null;
			DocumentDefinition lDocDef = null;

			// 1. Check for current
			lManifest = GetManifestForCurrentCustomer();
			if (lManifest != null) 
			{
				lDocDef = lManifest.GetDRMPolicyForDocumentWithProductId(productId);
				if (lDocDef!= null)
				{
					return lDocDef;
				}
			}

			// 2. Check for bundled
			lManifest = GetManifestForCustomer (BUNDLED_CUSTOMER_ID);
			if (lManifest != null) 
			{
				lDocDef = lManifest.GetDRMPolicyForDocumentWithProductId(productId);
				if (lDocDef!= null)
				{
					return lDocDef;
				}
			}

			// 3. Check for default
			lManifest = GetManifestForCustomer (DEFAULT_CUSTOMER_ID);
			if (lManifest != null) 
			{
				lDocDef = lManifest.GetDRMPolicyForDocumentWithProductId(productId);
				if (lDocDef!= null)
				{
					return lDocDef;
				}
			}

			return null;
		}

		//
		//	GetBestMatchManifestForDocumentWithProductId
		//
		public virtual DRMManifest GetBestMatchManifestForDocumentWithProductId(long productId)
		{
			// Purge any AppleStore/GooglePlay publisher codes from the product IDs...
			productId = MaskOffPublisherNoteProductId (productId);

			DRMManifest lManifest = null;

			// 1. Check for current
			lManifest = GetManifestForCurrentCustomer();
			// Keep this order the same as GetBestMatchDRMPolicyForDocumentWithProductId so the key
			// and the policy come from the same manifest.
			if (lManifest != null && lManifest.GetDRMPolicyForDocumentWithProductId(productId) != null)
			{
				return lManifest;
			}

			// 2. Check for bundled
			lManifest = GetManifestForCustomer (BUNDLED_CUSTOMER_ID);
			if (lManifest != null && lManifest.GetDRMPolicyForDocumentWithProductId(productId) != null)
			{
				return lManifest;
			}

			// 3. Check for default
			lManifest = GetManifestForCustomer (DEFAULT_CUSTOMER_ID);
			if (lManifest != null && lManifest.GetDRMPolicyForDocumentWithProductId(productId) != null)
			{
				return lManifest;
			}

			return null;
		}

		public virtual otByteArray GetEncryptionKeyForDocumentWithProductId(long productId)
		{
			// Purge any AppleStore/GooglePlay publisher codes from the product IDs...
			productId = MaskOffPublisherNoteProductId (productId);

			// No key is given out for a blocked document, so the caller cannot decrypt it.
			if (ShouldBlockAccessToDocumentWithProductId (productId))
			{
				return null;
			}

			DRMManifest lManifest = GetBestMatchManifestForDocumentWithProductId(productId);
			if (lManifest != null)
			{
				return lManifest.GetEncryptionKeyForDocumentWithProductId(productId);
			}

			return null;
		}

		/// <summary>
		/// A document that cannot be deleted or is not encrypted is always allowed. A document with
		/// no policy in any manifest gets GRACEFUL_PROMPT_DENY.
		/// </summary>
		public virtual int GetStrongestViolationActionForDocumentWithProductId(long productId)
		{
			// Purge any AppleStore/GooglePlay publisher codes from the product IDs...
			productId = MaskOffPublisherNoteProductId (productId);

			// Check if it's purchased, first!
			otDocument doc = otLibrary.Instance().GetDocumentFromProductId(productId);
			if (doc != null)
			{
				// The library marks purchased documents as not deletable; the policy is not
				// checked for them.
				if (!doc.IsCanDelete()) {
					// We will allow a deny violation if it's purchased...
					return DRM_ACTION_ALLOW;
				}
				if (!doc.IsEncrypted()) {
					// We will allow a deny violation if there is no encryption on the doc...
					return DRM_ACTION_ALLOW;
				}
			}

			DRMManifest lManifest = GetBestMatchManifestForDocumentWithProductId(productId);
			if (lManifest == null)
			{
				return DRM_ACTION_GRACEFUL_PROMPT_DENY;
			}

			// Cannot be null here: the manifest was picked because it has a policy for this
			// product.
			return lManifest.GetDRMPolicyForDocumentWithProductId(productId).GetViolationAction();
		}

		/// <summary>
		/// Prompts only when the action is one of the prompt or deny values and no manifest grants
		/// permanent access. A temporary grant still prompts.
		/// </summary>
		public virtual bool ShouldPromptOnAccessToDocumentWithProductId(long productId)
		{
			int violationAction = GetStrongestViolationActionForDocumentWithProductId(productId);
			if ((violationAction == DRM_ACTION_NONE) || (violationAction == DRM_ACTION_ALLOW))
			{
				return false;
			}

			if (GetCustomerIdWithFullAccessToDocumentWithProductId(productId) > -1) {
				return false;
			}

			switch (violationAction)
			{
				case DRM_ACTION_PROMPT_WARNING:
				case DRM_ACTION_GRACEFUL_PROMPT_DENY:
				case DRM_ACTION_PROMPT_DENY:
					return true;
				default:
					break;
			}

			return false;
		}

		/// <summary>
		/// Blocks only on a deny action (PROMPT_DENY or GRACEFUL_PROMPT_DENY) and only when no
		/// manifest grants any access. A warning never blocks, and a temporary grant with time left
		/// unblocks.
		/// </summary>
		public virtual bool ShouldBlockAccessToDocumentWithProductId(long productId)
		{
			int violationAction = GetStrongestViolationActionForDocumentWithProductId(productId);
			if ((violationAction == DRM_ACTION_NONE) 
				|| (violationAction == DRM_ACTION_ALLOW)
				|| (violationAction == DRM_ACTION_PROMPT_WARNING))
			{
				return false;
			}

			if (GetCustomerIdWithAccessToDocumentWithProductId(productId) > -1) {
				return false;
			}

			if ((violationAction == DRM_ACTION_GRACEFUL_PROMPT_DENY) 
				|| (violationAction == DRM_ACTION_PROMPT_DENY))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Does not block by itself; it posts "DRMBlockedAccess" with the policy that applies so
		/// the UI can explain it.
		/// </summary>
		public virtual void BlockOpenOfDocumentInWebTextView(otDocument doc, otWebTextView webTextView)
		{
			otFileOpenAttempt attempt = new otFileOpenAttempt (doc, webTextView);
			attempt.SetRelevantDocumentDefinition (Instance ().GetBestMatchDRMPolicyForDocumentWithProductId (doc.GetProductId ()));
			otNotificationCenter.Instance ().PostNotificationDelayed (this, "DRMBlockedAccess", attempt);
			attempt = null;
		}

		public virtual void HandleTaskFinished(ITask task, int result)
		{
			// Every finished task comes here; only downloads named manifest.xml go on to reload a
			// manifest.
			otFileDownloadTask downloadTask = task as otFileDownloadTask;
			if (downloadTask != null) 
			{
				// Verify that it's the manifest
				if (!downloadTask.GetFileName().Equals ("manifest.xml", StringComparison.OrdinalIgnoreCase))
					return;

				// Verify that there's a manifest there:
				RefreshManifestFromFolder(downloadTask.GetOutputFolder());
			}
		}

		/// <summary>
		/// The customer ID comes from the folder name, e.g. ".../customer_42" gives 42. The +9 is
		/// the length of "customer_".
		/// </summary>
		public virtual void RefreshManifestFromFolder(IStorageFolder folder)
		{
			otString folderPath = otString.StringWithWChars (folder.GetPath());

			// find the substring: "customer_"
			otString customerId = folderPath.Substring(folderPath.IndexOfSubstring(0, "customer_", false)+9, folderPath.Length());
			
			// if there's a number at the end, we're good to go...
			if (customerId.ContainsNumber())
			{
				long lIdValue = customerId.ToInt32 ();
				RereadManifestForCustomer (lIdValue);
			}
		}

		// Publisher note product IDs carry an offset of 65536
		public static long MaskOffPublisherNoteProductId(long productId)
		{
			// IDs of 65536 and above are publisher notes. Example: 70000 becomes 4464.
			if (productId > 65535) 
			{
				productId -= 65536;
			}

			return productId;
		}

		public virtual void RalvoLiaLoginHasChanged(long fromId, long toId)
		{
			// fromId and toId are not used; the new current customer is read again from the
			// password manager.
			DownloadManifestForCurrentCustomer();
		}

	}
}
