/*
 * Builds related-content store links. Each constructor sets a display title through SetTitle, a
 * store title and a URL. The URL always starts from the store's related-content base URL.
 * Depending on the input (nothing, a word, an entity, a content class id or a section), a
 * category, entity-type or content-class path is then appended. Where a content type's plural
 * title is placed inside a localized sentence, a lowercased copy is used, while the store title
 * keeps the original case. GetStoreURL and GetStoreTitle read back what the constructor built.
 */
using System;
using System.Linq;
using core.talleVia.prideDexs.windows;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.pelteTo.entity;
using core.pelteTo.location;
using core.pelteTo.sections;
using core.melreTor.util;

namespace core.pelteTo.displayable
{
	/// <summary>
	/// Link to a store page; each constructor picks the page by appending a path to the store's
	/// zaldazo base URL.
	/// </summary>
	internal class RCStoreLink : RCDisplayable, IRCStoreLink
	{

		/// <summary>
		/// Stays null for sections that are neither book-category, location-class nor entity
		/// sections, so GetStoreTitle can return null.
		/// </summary>
		protected otString						mStoreTitle;
		/// <summary>
		/// Every constructor assigns this, so GetStoreURL reads it without a null check.
		/// </summary>
		protected otMutableString				mURL;

	    private void convHelper() {
	    }

        /// <summary>
        /// The default link appends no path and points at the base related-content page.
        /// </summary>
        public RCStoreLink() {
			SetTitle(IoC.Get<core.melreTor.ILocalization>().Localize("rg_find_more_zaldazo"));
			mStoreTitle = otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_resource_guide_content"));
			mURL = otMutableString.CreateMutableString(otRalvoLiaUrlManager.GetServerStoreRelatedContentPageUrlAsString());
		}
		
		/// <summary>
		/// The word only chooses the language filter. It appears in neither the title nor the URL.
		/// </summary>
		public RCStoreLink(otString word) {
			mStoreTitle = null;
			otMutableString mutableTitle = otMutableString.CreateMutableString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_get_more_dictionaries"));
			SetTitle(mutableTitle.ToPlatformString());
			mutableTitle = null;
			
			mStoreTitle = otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_dictionaries"));
			
			otMutableString url = otMutableString.CreateMutableString(otRalvoLiaUrlManager.GetServerStoreRelatedContentPageUrlAsString());
			// Greek is checked before Hebrew, so text containing both scripts links to Greek
			// dictionaries.
			url.Append("category/dictionary", -1);
			// Example: a Greek word gives the base URL plus "category/dictionary/language/greek",
			// and a word in neither script gives just "category/dictionary".
			if (otStringExtensions.ContainsGreek(word)) {
				url.Append("/language/greek", -1);
			}
			else if (otStringExtensions.ContainsHebrew(word)) {
				url.Append("/language/hebrew", -1);
			}
			
			mURL = otMutableString.CreateMutableString(url);
			url = null;
		}
		
		public RCStoreLink(RCEntity entity) {
	
			// The lowercased copy is used only inside the sentence. The store title below keeps
			// the original casing.
			otMutableString mutableTitle = otMutableString.CreateMutableString(entity.GetType().GetPluralTitle());
			mutableTitle.ToLowerCase();
			otString storeTitle = otString.CreateStringWithFormat(IoC.Get<core.melreTor.ILocalization>().Localize("rg_find_more_bible_content"), mutableTitle.ToPlatformString());
			SetTitle(storeTitle.ToPlatformString());
			storeTitle = null;
			mutableTitle = null;
	
			mStoreTitle = otString.CreateString(entity.GetType().GetPluralTitle());
	
			mURL = otMutableString.CreateMutableString(otRalvoLiaUrlManager.GetServerStoreRelatedContentPageUrlAsString());
			// Example: an entity type whose char identifier is "x" gives the base URL plus
			// "entityType/x".
			mURL.Append(@"entityType/", -1);
			mURL.Append((String)entity.GetType().GetCharIdentifier(), -1);
		}
		
		public RCStoreLink(int contentClassId) {
			// The raw id goes into the URL unchanged, for example 7 gives "contentClassIds/7". The
			// looked-up class supplies only the titles.
			RCContentLocationClass contentClass = RCContentLocationClass.ClassFromIdentifier(contentClassId);
			otString label = otString.CreateStringWithFormat(IoC.Get<core.melreTor.ILocalization>().Localize("rg_get_more_XSX"), new String[] {contentClass.GetPluralTitle().ToPlatformString()});
			SetTitle(label.ToPlatformString());
			label = null;
			
			mStoreTitle = otString.CreateString(contentClass.GetPluralTitle());
			
			mURL = otMutableString.CreateMutableString(otRalvoLiaUrlManager.GetServerStoreRelatedContentPageUrlAsString());
			mURL.Append("contentClassIds/", -1);
			mURL.AppendInt32(contentClassId);
		}
		
		/// <summary>
		/// Sections of any other type keep the base URL and get no title or store title.
		/// </summary>
		public RCStoreLink(RCContentSection section) {
			// Set before the type checks so that sections of other types still get a usable link.
			mURL = otMutableString.CreateMutableString(otRalvoLiaUrlManager.GetServerStoreRelatedContentPageUrlAsString());
			
			mStoreTitle = null;
			// Both section kinds share the title and URL building and differ only in where the
			// class list comes from.
			if (section is RCContentBookCategorySection || section is RCContentLocationClassSection) {
				mStoreTitle = otString.CreateString(section.GetTitle());
				
				otMutableString mutableTitle = otMutableString.CreateMutableString(section.GetTitle());
				mutableTitle.ToLowerCase();
				otString storeTitle = otString.CreateStringWithFormat(IoC.Get<core.melreTor.ILocalization>().Localize("rg_get_more_XSX"), new String[] {mutableTitle.ToPlatformString()});
				SetTitle(storeTitle.ToPlatformString());
				storeTitle = null;
				mutableTitle = null;
				
				otArray<otObject> contentClasses = null;
				if (section is RCContentBookCategorySection) {
					contentClasses = ((RCContentBookCategorySection)section).GetBookClasses();
				}
				else {
					contentClasses = ((RCContentLocationClassSection)section).GetContentClasses();
				}
				// Example: class ids 4 and 9 give "contentClassIds/4,9".
				mURL.Append("contentClassIds/", -1);
				int count = contentClasses.Length();
				for (int i=0; i<count; i++) {
					// Each entry must be an RCContentLocationClass; anything else becomes null and
					// throws at the call below.
					RCContentLocationClass contentClass = contentClasses.GetAt(i) as RCContentLocationClass;
					mURL.AppendInt32(contentClass.GetIntIdentifier());
					// The comma is left off after the last id. An empty class list leaves just
					// "contentClassIds/".
					if (i < contentClasses.Length() - 1) {
						mURL.Append(@",", -1);
					}
				}
			}
            else if (section is RCContentEntitySection)
            {
                var entitySection = (RCContentEntitySection) section;

		// Replaces the URL built at the top of the constructor with a fresh copy of the base URL.
		mURL = otMutableString.CreateMutableString(otRalvoLiaUrlManager.GetServerStoreRelatedContentPageUrlAsString());
		mURL.Append("entityType/", -1);
		mURL.Append((String)entitySection.GetEntityTypeForSection().GetCharIdentifier(), -1);
				// As in the entity constructor, the lowercased plural goes into the sentence and
				// the original plural becomes the store title.
				otMutableString mutableTitle = otMutableString.CreateMutableString(entitySection.GetEntityTypeForSection().GetPluralTitle());
				mStoreTitle = otString.CreateString(entitySection.GetEntityTypeForSection().GetPluralTitle());
				mutableTitle.ToLowerCase();
				otString storeTitle = otString.CreateStringWithFormat(IoC.Get<core.melreTor.ILocalization>().Localize("rg_find_more_bible_content"), new String[] {mutableTitle.ToPlatformString()});
				SetTitle(storeTitle.ToPlatformString());
				storeTitle = null;
				mutableTitle = null;
			}
		}
		
		/// <summary>
		/// Nothing outside the constructors changes mURL, so this returns the URL exactly as it was
		/// built.
		/// </summary>
		public virtual otString GetStoreURL() {
			return mURL.ToOTString();
		}
		
		public virtual otString GetStoreTitle() {
			return mStoreTitle;
		}
	}
}
