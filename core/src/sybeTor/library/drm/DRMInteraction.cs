#region CommonUsings

using core.talleVia.file;
using core.talleVia.network;
using JetBrains.Annotations;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.application;
using core.sybeTor.library.util;
using core.melreTor.util;

#endregion

namespace core.sybeTor.library.drm
{
    /// <summary>
    /// Describes why access to a title, or to a set of blocked documents, was refused or limited,
    /// and builds the POST for the server's licence page.
    /// </summary>
    internal class DRMInteraction : otObject, IDRMInteraction
    {
        #region Interface implementation

        /// <summary>
        /// Casts to the concrete otFileOpenAttempt; passing any other IFileOpenAttempt type throws
        /// InvalidCastException.
        /// </summary>
        public void SetFileOpenAttemptOnSuccess(IFileOpenAttempt attempt)
        {
            // Make sure to use IDRMInteraction.SetFileOpenAttemptOnSuccess(IFileOpenAttempt attempt)
            // for external/windows/IL use.
            SetFileOpenAttemptOnSuccess((otFileOpenAttempt)attempt);
        }

        /// <summary>
        /// Get the long URL path for the base page, so that it can be opened
        /// by a WebView
        /// </summary>
        [CanBeNull]
        IHTTPURL IDRMInteraction.GetURLForBasePage()
        {
            return GetURLForBasePage();
        }

        

        public virtual void SetNotificationOnSuccess(string notificationName,
            [CanBeNull] otObject dataOrNull)
        {
            // Copied into a new mutable string; a later call replaces both the name and the data.
            mSuccessNotificationName = otMutableString.CreateMutableString(notificationName);
            mSuccessNotificationData = dataOrNull;
        }

        public virtual void SetFileOpenAttemptOnSuccess([NotNull] otFileOpenAttempt attempt)
        {
            SetNotificationOnSuccess("ReopenDocument", attempt);
        }

        public virtual int GetIssue()
        {
            return mIssue;
        }

        public virtual void RegistrationAttempted()
        {
            mRegistrationAttempted = true;
        }

        public virtual void ReloadData()
        {
            // Check to see if we shouldn't be part of the DRM pissing contest
            // anymore...
            if (mProductId > 0 &&
                mIssue == DRMInteractionBlockedAccess)
            {
                // Only a blocked single-product interaction is re-checked; others keep their
                // issue. When the block lifts, the issue drops to trial, grace or prompt and the
                // stored notification is posted.
                if (DRMManager.Instance().ShouldBlockAccessToDocumentWithProductId(mProductId) == false)
                {
                    // New DRM policy!
                    DocumentDefinition policy = DRMManager.Instance().GetBestMatchDRMPolicyForDocumentWithProductId(mProductId);
                    if (policy != null)
                    {
                        if (policy.GetDocumentTimer() != null)
                        {
                            if (policy.GetDocumentTimer().IsTrial())
                            {
                                mIssue = DRMInteractionTrialPeriod;
                                SendSuccessNotificationIfSet();
                            }
                            else
                            {
                                mIssue = DRMInteractionGracePeriod;
                                SendSuccessNotificationIfSet();
                            }
                        }
                        else if (policy.GetViolationAction() == DocumentDefinition.RalvoLiaDocumentDRMPolicyViolationAction.PromptBeforeUsingDocument)
                        {
                            mIssue = DRMInteractionPromptBeforeUse;
                            SendSuccessNotificationIfSet();
                        }
                        // else, still blocked...
                    }
                }
            }

            // Dropped on every reload, whether or not the issue changed.
            mBasePageHTML = null;
        }

        public virtual void SendSuccessNotificationIfSet()
        {
            if (mSuccessNotificationName != null)
            {
                // Posted with a delay, not sent right away; does nothing if no notification name
                // was ever set.
                otNotificationCenter.Instance().PostNotificationDelayed(this, mSuccessNotificationName.ToPlatformString(), mSuccessNotificationData);
            }
        }

        /// <summary>
        /// Get the long URL path for the base page, so that it can be opened
        /// by a WebView
        /// </summary>
        [CanBeNull]
        public virtual otHTTPURL GetURLForBasePage()
        {
            return new otHTTPURL(otRalvoLiaUrlManager.GetServerDRMInteractionPageAsString());
        }

        /// <summary>
        /// Get form data that should go along with GetURLForBasePage()
        /// </summary>
        /// <returns></returns>
        public virtual otFormPost GetFormPostForBasePage()
        {
            otFormPost formPost = new otFormPost(true);

            // Because we can either have 1 or more than 1 product IDs here, the
            // thing we send in the 'productIds' member might either be a single
            // integer, or a comma-delimited list.  Don't ask me why this is
            // the way it is, but we'll just roll with it!  Since PHP will just
            // connvert a single integer into a 1-member array with index [0],
            // we don't need to do fancy switching over here about whether or
            // not we have an otArray of product IDs.

            if (mBlockedDocs != null)
            {
                // An empty blocked-docs array sends neither productIds nor hasPolicy.
                if (mBlockedDocs.Length() > 0)
                {
                    otMutableString docList = otMutableString.CreateMutableString();
                    int count = mBlockedDocs.Length();
                    for (int i = 0; i < count; ++i)
                    {
                        otDocument doc = mBlockedDocs.GetAt(i);
                        if (docList.Length() > 0)
                        {
                            docList.Append(',');
                        }
                        // Builds a list such as "12,57,903", with a comma only between entries.
                        docList.AppendInt64(doc.GetProductId());
                    }
                    formPost.SetParameter(docList.ToPlatformString(), "productIds");
                    formPost.SetParameter("no", "hasPolicy");

                    docList = null;
                }
            }
            else
            {
                // Single-product form: the policy's numeric status is sent as activeStatus only
                // when a policy matches.
                DocumentDefinition activeDRM = DRMManager.Instance().GetBestMatchDRMPolicyForDocumentWithProductId(mProductId);
                formPost.SetParameter(mProductId, "productIds");
                if (activeDRM == null)
                {
                    formPost.SetParameter("no", "hasPolicy");
                }
                else
                {
                    formPost.SetParameter((long)(activeDRM.GetStatus()), "activeStatus");
                    formPost.SetParameter("yes", "hasPolicy");
                }
            }

            return formPost;
        }

        #endregion //--- Interface implementation

        #region Java legacy

        /// <summary>
        /// Issue codes stored in mIssue and compared against GetIssue(); the numbers go to callers,
        /// so changing them breaks existing comparisons.
        /// </summary>
        internal static int DRMInteractionGeneral = 0; //-- *0* is generic; no license matches or other error
                                                       //-- *1* is license not allowed; either because there IS NOT a license
                                                       //--     match, or because your product has a DRM policy and related timer.
                                                       //-- *2* is what happens when the grace period is expired;
                                                       //-- *3* is to connote that there is an active trial
        internal static int DRMInteractionBlockedAccess = 1; // 1.5.19: Can't have access to the title because you might have gotten the wrong product related to the DRM.
        internal static int DRMInteractionGracePeriod = 2; // 1.5.19: You can access the book now, but after a certain period, it stops working.
        internal static int DRMInteractionTrialPeriod = 3; // 1.5.19: This product is now free, but if you don't purchase it at some point, your access will be revoked.
        internal static int DRMInteractionBlockedDownload = 4; // 1.5.19: An attempted download failed due to DRM policy
        internal static int DRMInteractionExplicitAuthorizationRequired = 5;// 1.5.19: only ever used on Android?
        internal static int DRMInteractionPromptBeforeUse = 6; // added for 2.2.x

        #endregion

        #region Java immediate implementation

        protected otMutableString mBasePageHTML;
        protected int mIssue;
        protected long mProductId;
        [CanBeNull]
        protected otArray<otDocument> mBlockedDocs;
        protected int mCustomerId;
        protected bool mRegistrationAttempted;

        protected otMutableString mSuccessNotificationName;
        protected otObject mSuccessNotificationData;

        /// <summary>
        /// Single-product form: mBlockedDocs stays null, which makes GetFormPostForBasePage send
        /// mProductId.
        /// </summary>
        public DRMInteraction(long productId, int issue)
        {
            mBlockedDocs = null;
            mIssue = issue;
            mProductId = productId;
            mRegistrationAttempted = false;
            mBasePageHTML = null;
            mSuccessNotificationData = null;
        }

        public DRMInteraction([NotNull] otArray<otDocument> blockedDocs,
            int issue)
        {
            // Keeps a reference to the caller's array, not a copy; mProductId 0 also stops
            // ReloadData from re-checking.
            mBlockedDocs = blockedDocs;
            mIssue = issue;
            mProductId = 0;
            mRegistrationAttempted = false;
            mBasePageHTML = null;
            mSuccessNotificationData = null;
        }

        #endregion
    }
}
