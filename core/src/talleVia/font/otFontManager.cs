/*
 * Base font manager, reached through a lazily created singleton that IoC supplies. This class
 * answers font-family and capability queries with empty defaults, and its default fonts are null.
 * Subclasses must override GetDefaultFont and GetDefaultSmallFont before the title fonts can be
 * built. The title, small title and grid title fonts are each built once from those defaults and
 * cached in fields.
 */
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.thread;

namespace core.talleVia.font
{
    internal class otFontManager : otObject, IFontManager
    {
        /// <summary>
        /// Returns the base null default unless a subclass overrides GetDefaultFont.
        /// </summary>
        IFont IFontManager.GetDefaultFont()
        {
            return GetDefaultFont();
        }

        public otFontManager()
        {
            mTitleFont = null;
            mSmallTitleFont = null;
            mGridTitleFont = null;
        }

        /// <summary>
        /// Returns single instance of the manager
        /// </summary>
        /// <returns></returns>
        public static otFontManager Instance()
        {
            // The first call resolves the concrete manager from IoC, and later calls reuse it.
            if (mInstance == null)
                mInstance = IoC.Get<otFontManager>();

            return mInstance;
        }

        /// <summary>
        /// The base manager reports no font families, a single height of 10, and no bold, italic or
        /// height support.
        /// </summary>
        public virtual int GetNumberFontFamilies()
        {
            return 0;
        }
        public virtual string GetFontFamilyAtIndex(int index)
        {
            return null;
        }

        public virtual bool DoesFontSupportBold(string font)
        {
            return false;
        }
        public virtual bool DoesFontSupportItalic(string font)
        {
            return false;
        }
        public virtual bool DoesFontSupportHeight(string font)
        {
            return false;
        }
        public virtual int GetNumberOfFontHeights(string font)
        {
            return 1;
        }
        public virtual int GetFontHeightAtIndex(string font, int index)
        {
            return 10;
        }
        public virtual otFont GetDefaultButtonFont()
        {
            return null;
        }
        public virtual otFont GetDefaultFont()
        {
            return null;
        }
        public virtual otFont GetDefaultTextEngineFont()
        {
            // Falls back to the general default font unless a subclass gives the text engine its
            // own font.
            return GetDefaultFont();
        }
        public virtual otFont GetTitleFont()
        {
            // Built on first use by copying the default font and turning bold off. It is cached,
            // so later changes to the default font do not reach it.
            if (mTitleFont == null)
            {
                mTitleFont = new otFont();
                mTitleFont.Copy(GetDefaultFont());
                mTitleFont.SetBold(false);
            }

            return mTitleFont;
        }
        public virtual otFont GetSmallTitleFont()
        {
            if (mSmallTitleFont == null)
            {
                mSmallTitleFont = new otFont();
                mSmallTitleFont.Copy(GetDefaultFont());
                mSmallTitleFont.SetBold(false);
                // Two points smaller than the default font. For example, a default size of 12
                // gives a small title size of 10.
                mSmallTitleFont.SetSize(mSmallTitleFont.GetSize() - 2);
            }

            return mSmallTitleFont;
        }
        public virtual otFont GetGridTitleFont()
        {
            if (mGridTitleFont == null)
            {
                mGridTitleFont = new otFont();
                // Based on the default small font rather than the default font, with bold turned
                // on. It is cached after the first call.
                mGridTitleFont.Copy(GetDefaultSmallFont());
                mGridTitleFont.SetBold(true);
            }

            return mGridTitleFont;
        }

        public virtual otFont GetDefaultGreekFont()
        {
            return null;
        }
        public virtual otFont GetDefaultHebrewFont()
        {
            return null;
        }
        public virtual otFont GetDefaultSmallFont()
        {
            return null;
        }

        protected otFont mTitleFont;
        protected otFont mSmallTitleFont;
        protected otFont mGridTitleFont;

        private static otFontManager mInstance = null;
    }
}
