/*
 * Holds one titled group of autocomplete hits, with a subtitle and an optional icon. The title,
 * subtitle and icon are fixed by the constructor. Hits are appended in call order to an internal
 * array, and GetAutocompleteHits returns that same array object.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.image;
namespace core.sybeTor.search
{
	internal class otSearchAutocompleteGroup : otObject
	{
		private otMutableArray<otSearchAutocompleteHit> mHits;
		private otString mTitle;
		
		private otString mSubTitle;
		private otImage mIcon;

		private void convHelper()
		{
		}

		public otSearchAutocompleteGroup(otString title, otString subTitle, otImage icon = null) : base()
		{
			mTitle = title;
			mSubTitle = subTitle;
			mIcon = icon;
			mHits = new otMutableArray<otSearchAutocompleteHit>();
		}

		public virtual otString GetTitle()
		{
			return mTitle;
		}

		public virtual otString GetSubTitle()
		{
			return mSubTitle;
		}

		public virtual otImage GetIcon()
		{
			return mIcon;
		}

		public virtual void AddAutocompleteHit(otSearchAutocompleteHit hit)
		{
			mHits.Append(hit);
		}

		public virtual otArray<otSearchAutocompleteHit> GetAutocompleteHits()
		{
			return mHits;
		}
	}
}
