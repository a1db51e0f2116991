/*
 * Base chooser node for verse navigation, holding an EPUB resource, a title and an optional short
 * title. By default it has no children and no location, and it does not navigate.
 */
using core.sybeTor.ePub;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.navigation.verse
{
	class sybeTorNavigationNode : otObject, IDocumentChooser
	{
		protected otEPubResource mEPub;

		protected otMutableString mTitle;

		protected otMutableString mShortTitle;

		public sybeTorNavigationNode(otEPubResource epub)
		{
			mEPub = epub;
			mTitle = null;
		}

		public virtual otMutableString GetTitle()
		{
			return mTitle;
		}

		public virtual void SetTitle(otMutableString title)
		{
			// Setting the same reference again leaves the field untouched.
			if (!ReferenceEquals(title, mTitle))
			{
				mTitle = null;
				mTitle = title;
			}
		}

		public virtual otMutableString GetShortTitle()
		{
			// Falls back to the full title when no short title was set.
			return mShortTitle != null ? mShortTitle : mTitle;
		}

		public virtual void SetShortTitle(otMutableString title)
		{
			if (!ReferenceEquals(title, mShortTitle))
			{
				mShortTitle = null;
				mShortTitle = title;
			}
		}

		public virtual otArray<otGroup<IDocumentChooser>> GetChildren()
		{
			return null;
		}

		public virtual bool ShouldNavigate()
		{
			return false;
		}

		public virtual otDocumentLocation GetLocation()
		{
			return null;
		}
	}
}
