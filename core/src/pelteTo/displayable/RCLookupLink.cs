/*
 * A displayable link that carries lookup text and a flag for whether entity matches should be
 * checked; the text constructors also use the text as the display title.
 */
using System;
using core.talleVia.prideDexs.windows;
using core.talleVia.image;
using core.talleVia.types;
using core.talleVia.util;

namespace core.pelteTo.displayable
{
	internal class RCLookupLink : RCDisplayable, IRCLookupLink
	{
		protected otString					mText;
		protected bool						mCheckForEntityMatches;

		/// <summary>
		/// Leaves mText null and the flag false, and sets no title.
		/// </summary>
		public RCLookupLink() : base() {
		}

        /// <summary>
        /// Exposes the lookup text to the interface as a platform string through an explicit cast.
        /// </summary>
        string IRCLookupLink.GetLookupText() { return (string)GetLookupText();}
		
		private void convHelper() {
		}

        /// <summary>
        /// text must not be null, because ToPlatformString is called on it.
        /// </summary>
        public RCLookupLink(otString text)
        {
            mText = text;
            SetTitle(mText.ToPlatformString());
        }

        public RCLookupLink(String text)
        {
            mText = otString.CreateString(text);
            SetTitle(mText.ToPlatformString());
        }

        public virtual otString GetLookupText()
        {
            return mText;
        }

        public virtual bool GetCheckForEntityMatches()
        {
            return mCheckForEntityMatches;
        }

        public virtual void SetCheckForEntityMatches(bool checkForMatches)
        {
            mCheckForEntityMatches = checkForMatches;
        }

    }
}
