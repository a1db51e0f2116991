/*
 * A displayable help entry that keeps the help id given at construction and always shows the same
 * named learning icon, whatever the id.
 */
using core.talleVia.prideDexs.windows;
using core.talleVia.image;
using core.talleVia.types;
using core.talleVia.util;

namespace core.pelteTo.displayable
{
	internal class RCHelpLink : RCDisplayable, IRCHelpLink
	{
        /// <summary>
        /// Help id values that callers can pass to the constructor.
        /// </summary>
        internal static int RC_HELP_ID_TAGS = 1;
        internal static int RC_HELP_ID_GENERAL = 2;

        protected int						mHelpId;

		private void convHelper() 
		{
		}

		public RCHelpLink(int helpId) {
			mHelpId = helpId;
		}

		public virtual int GetHelpId() {
			return mHelpId;
		}

        public override otImage GetIcon()
        {
            // Looks up the named image anew on every call.
            return otImage.GetNamedImage(otMutableString.CreateMutableString("store/learning_icon.png"));
        }

    }
}
