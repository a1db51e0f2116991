#region CommonUsings

using JetBrains.Annotations;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.application;

#endregion

namespace core.sybeTor.library.drm
{
    internal class DRMDocumentTimer : otObject, IDRMDocumentTimer
    {
        #region Interface implementation

        /// <summary>
        /// Whether or not this document has expired or not (is always false if
        /// IsTrial() is false).
        /// </summary>
        public virtual bool IsExpired()
        {
            // Having no date means it never expires; this covers both "never" and a timer with no
            // <expires> tag.
            if (mExpiresDate == null)
            {
                return false;
            }

            // An expiry exactly equal to now already counts as expired.
            otDate now = new otDate(true);
            return mExpiresDate.LessThanEqual(now);
        }

        /// <summary>
        /// Get the timestamp on which this timer expires (will be NULL if never
        /// expires).
        /// </summary>
        /// <returns></returns>
        [CanBeNull]
        public virtual otDate GetExpirationDate()
        {
            return mExpiresDate;
        }

        /// <summary>
        /// Whether or not this timer represents a trial for this DRM, or a
        /// grace period before enforcement occurs.
        /// </summary>
        public virtual bool IsTrial()
        {
            return mIsTrial;
        }

        /// <summary>
        /// Appears in DRM policy file
        /// </summary>
        /// <param name="tag"></param>
        public virtual void ParseFromTimerTag(otXmlElement tag)
        {
            otArray<otXmlNode> children;

            /**
                   *  <timer>
                   *      <expires>2013-10-16T23:27:28Z</expires>
                   *      <type>grace</type>
                   *   </timer>
                   *
                   *  or...
                   *
                   *  <timer>
                   *      <expires>never</expires>
                   *      <type>trial</type>
                   *  </timer>
                   */
            children = tag.GetChildren();
            int numChildren = children.Length();
            for (int i = 0; i < numChildren; ++i)
            {
                var element = children.GetAt(i) as otXmlElement;
                if (element != null)
                {
                    string tagName = element.GetName();
                    if (tagName == "expires")
                    {
                        string dateStr = element.GetText();
                        if (dateStr != "never")
                        {
                            // A new date is set on each <expires> tag, so the last tag wins;
                            // "never" leaves any earlier date in place.
                            mExpiresDate = new otDate(false);
                            mExpiresDate.SetDateFromWellFormedString(otString.StringWithWChars(dateStr));
                        }
                    }
                    else if (tagName == "type")
                    {
                        // Exact, case-sensitive match; any other text, such as "grace", makes this
                        // a grace-period timer.
                        mIsTrial = ((element.GetText() == "trial"));
                    }
                }
            }
        }

        #endregion //--- Interface implementation

        #region Foundation types

        protected otDate mExpiresDate;

        /// //-- in DRM.otRegisterPolicies in book-store.js
        protected bool mIsTrial;

        public DRMDocumentTimer()
        {
            mExpiresDate = null;
            mIsTrial = false;
        }

        #endregion //--- Foundation types
    }
}
