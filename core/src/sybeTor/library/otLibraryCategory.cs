/*
 * Represents a library category stored as a row of the "categories" table through the
 * otManagedData base, and links it to documents through the library's category-to-document
 * mapping. Static factories create or look up rows by id and fire a library-changed event when a
 * row is created. Bitmask helpers translate usage bits into predefined store category ids and
 * default English names, and back again. Document lists are built from mapped detail ids, filtered
 * for visibility, and sorted by title or by stored user order. Those lists are cached in two
 * arrays guarded by mLock, and the caches are dropped when a Core_LibraryChangedEvent reaches the
 * category, which subscribes during init. Titles come from a localization key derived from the
 * stored title and stay cached until SetTitle replaces them.
 */
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.sybeTor.library.util;
using core.sybeTor.library.windows;
using System.Threading.Tasks;
using core.melreTor;
using core.pelmeTia;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace core.sybeTor.library
{
    [DebuggerDisplay("Library Category: {Title}")]
	internal class otLibraryCategory : otManagedData, ILibraryCategory, core.sybeTor.library.windows.ILibraryDocumentsCollection
	{
		/// <summary>
		/// Cache of visible documents in title order, filled by GetDocuments(false) and set to null
		/// by ClearCachedData; null means the list must be rebuilt.
		/// </summary>
		protected otMutableArray<otDocument> mDocumentsTitleSorted;
		/// <summary>
		/// Cache of visible documents in the stored user sort order, filled by GetDocuments(true);
		/// a reorder notification for this category clears only this one.
		/// </summary>
		protected otMutableArray<otDocument> mDocumentsUserSorted;
		/// <summary>
		/// Owning library. It is null when the parameterless constructor is used; document lists
		/// then come back null, and AddDocument and RemoveDocument make no library calls.
		/// </summary>
		protected otLibrary mLibrary;
		/// <summary>
		/// Title returned by GetTitle. After the first read it holds the localized text, or the raw
		/// value last passed to SetTitle.
		/// </summary>
		protected otString mCachedTitle;

		/// <summary>
		/// Usage flags, one bit each, combined into a user category mask; the mapping methods test
		/// them in a fixed chain, so the first matching bit decides the result.
		/// </summary>
		internal const int Usage_Unknown = 0x00;
		internal const int Usage_Bible = 0x01 << 0;
		internal const int Usage_Commentary = 0x01 << 1;
		internal const int Usage_Dictionary = 0x01 << 2;
		internal const int Usage_eBook = 0x01 << 3;
		internal const int Usage_CrossReferences = 0x01 << 4;
		internal const int Usage_DailyDevotional = 0x01 << 5;
		internal const int Usage_TranslatorNotes = 0x01 << 6;
		/// <summary>
		/// Usage_Versified and Usage_MapAtlas both use bit 7, so the mapping methods read a set bit
		/// 7 as map/atlas.
		/// </summary>
		internal const int Usage_Versified = 0x01 << 7;
		internal const int Usage_MapAtlas = 0x01 << 7;
		internal const int Usage_TimeLine = 0x01 << 8;
		internal const int Usage_StudyBible = 0x01 << 9;
		internal const int Usage_HiddenFile = 0x01 << 10;
		internal const int Usage_OriginalLanguages = 0x01 << 11;
		internal const int Usage_BibleStudyTools = 0x01 << 12;
		internal const int Usage_DailyReading = 0x01 << 13;
		internal const int Usage_Audio = 0x01 << 14;
		internal const int Usage_Video = 0x01 << 15;
		internal const int Usage_Images = 0x01 << 16;
		internal const int Usage_Sermons = 0x01 << 17;
		internal const int Usage_SearchResults = 0x01 << 18;
		internal const int Usage_UserOptions = 0x01 << 19;
		internal const int Usage_Outlines = 0x01 << 20;
		internal const int Usage_Academic = 0x01 << 21;
		internal const int Usage_WordStudy = 0x01 << 22;
		internal const int Usage_Charts = 0x01 << 23;
		/// <summary>
		/// Equals int.MaxValue, the same value IsFavoritesCollection compares with the object id,
		/// so a mask mapped through bit 24 lands on the favorites category.
		/// </summary>
		internal const int Usage_User_Favorites = 0x7FFFFFFF;

		/// <summary>
		/// Fixed object ids of predefined categories; CategoryIdFromUserCategoryId returns them,
		/// and GetCanonicalPrecedence and GetCanonicalName match on them.
		/// </summary>
		internal const long Store_Category_Bible				= 262;
		internal const long Store_Category_Commentary			= 298;
		internal const long Store_Category_Dictionary			= 297;
		internal const long Store_Category_eBook				= 269;
		internal const long Store_Category_CrossReferences	= 302;
		internal const long Store_Category_DailyDevotional	= 267;
		internal const long Store_Category_MapAtlas			= 311;
		internal const long Store_Category_TimeLine			= 316;
		internal const long Store_Category_OriginalLanguages	= 343;
		internal const long Store_Category_DailyReading		= 317;
		internal const long Store_Category_StudyBible			= 300;
		internal const long Store_Category_BibleStudyTools	= 261;
		internal const long Store_Category_Audio				= 318;
		internal const long Store_Category_Video				= 319;
		internal const long Store_Category_Images				= 320;
		internal const long Store_Category_Sermons			= 321;
		internal const long Store_Category_Charts				= 322;
		internal const long Store_Category_Outlines			= 323;
		internal const long Store_Category_Academic			= 278;
		internal const long Store_Category_WordStudy			= 324;

		public bool IsFavorites { get { return IsFavoritesCollection(); } }

		/// <summary>
		/// Explicit interface version that rebuilds the list through CreateDocumentsList on every
		/// call instead of reading the cache, and returns the documents typed as IDocument.
		/// </summary>
		System.Collections.Generic.IList<IDocument> core.sybeTor.library.windows.ILibraryDocumentsCollection.GetDocuments(bool userSortIndexed)
		{
			return CreateDocumentsList(userSortIndexed).SafeToList<otDocument, IDocument>();
		}

		string core.sybeTor.library.windows.ILibraryDocumentsCollection.GetCollectionTitle()
		{
			return (string)GetCollectionTitle();
		}

		/// <summary>
		/// Passes the already localized text from GetTitle through Localize once more, using it as
		/// a key, and gives an empty string when Localize returns null.
		/// </summary>
		public string Title
		{
            get 
            {
				string localKeyText = GetTitle().ToPlatformString();
				return IoC.Get<core.melreTor.ILocalization>().Localize(localKeyText) ?? string.Empty;
            }
		}

		/// <summary>
		/// Runs on a thread-pool task. It takes the cached or rebuilt title-ordered list and keeps
		/// only documents that pass IsVisible(false) and IsDownloaded. It yields null when no list
		/// could be built, for example when there is no library.
		/// </summary>
		public System.Threading.Tasks.Task<System.Collections.Generic.IList<IDocument>> GetAllDocumentsAsync()
		{
			return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<IDocument>>(() =>
				{
					var docs = GetDocuments(false);
					if (docs == null)
					{
						return null;
					}

					return docs
						.Where(d => d.IsVisible(false) && d.IsDownloaded())
						.Cast<IDocument>()
						.ToList();
				});
		}

		public System.Collections.Generic.IList<IDocument> Documents
		{
			get
			{
				// Blocks the calling thread until the background task finishes and returns its
				// list, which may be null.
				return GetAllDocumentsAsync().Result;
			}
		}


		#region	Internal Methods 
		/// <summary>
		/// Column accessors over this object's row; each string overload wraps its value in an
		/// otString and hands it to the otString overload.
		/// </summary>
		internal virtual otString Get_Title()
		{
			return getStringAtColumnNamed(TITLE_COL_WCHAR);
		}
		internal virtual void Set_Title(otString _Title)
		{
			putStringAtColumnNamed(TITLE_COL_WCHAR, _Title);
		}
		internal virtual void Set_Title(string _Title)
		{
			var tempString = otString.CreateString(_Title);
			Set_Title(tempString);
		}

		/// <summary>
		/// Stored as 0 or 1 in an int64 column; any nonzero value reads back as true.
		/// </summary>
		internal virtual bool IsUserEditable()
		{
			return getInt64AtColumnNamed(USER_EDITABLE_COL_WCHAR) != 0;
		}
		internal virtual void SetUserEditable(bool UserEditable)
		{
			putInt64AtColumnNamed(USER_EDITABLE_COL_WCHAR, UserEditable ? 1 : 0);
		}

		internal virtual long GetUserCategory()
		{
			return getInt64AtColumnNamed(USER_CATEGORY_COL_WCHAR);
		}
		internal virtual void SetUserCategory(long UserCategory)
		{
			putInt64AtColumnNamed(USER_CATEGORY_COL_WCHAR, UserCategory);
		}

		internal virtual otString GetDeviceId()
		{
			return getStringAtColumnNamed(DEVICE_ID_COL_WCHAR);
		}
		internal virtual void SetDeviceId(otString DeviceId)
		{
			putStringAtColumnNamed(DEVICE_ID_COL_WCHAR, DeviceId);
		}
		internal virtual void SetDeviceId(string DeviceId)
		{
			var tempString = otString.CreateString(DeviceId);
			SetDeviceId(tempString);
		}

		internal virtual otString GetPlatformId()
		{
			return getStringAtColumnNamed(PLATFORM_ID_COL_WCHAR);
		}
		internal virtual void SetPlatformId(otString PlatformId)
		{
			putStringAtColumnNamed(PLATFORM_ID_COL_WCHAR, PlatformId);
		}
		internal virtual void SetPlatformId(string PlatformId)
		{
			var tempString = otString.CreateString(PlatformId);
			SetPlatformId(tempString);
		}

		internal virtual otString GetFormFactorId()
		{
			return getStringAtColumnNamed(FORM_FACTOR_ID_COL_WCHAR);
		}
		internal virtual void SetFormFactorId(otString FormFactorId)
		{
			putStringAtColumnNamed(FORM_FACTOR_ID_COL_WCHAR, FormFactorId);
		}
		internal virtual void SetFormFactorId(string FormFactorId)
		{
			var tempString = otString.CreateString(FormFactorId);
			SetFormFactorId(tempString);
		}
		#endregion

		#region static methods
		/// <summary>
		/// Uses the shared library instance; the overload below holds the steps and the null cases.
		/// </summary>
		public static otLibraryCategory GetNewCategoryWithCategoryId(long categoryId)
		{
			return otLibraryCategory.GetNewCategoryWithCategoryIdWithManager(otLibrary.Instance(), categoryId);
		}
		/// <summary>
		/// Creates a row with this id in the categories table, wraps it, and announces
		/// LibraryChangeCategoryAdded with the id. Returns null, and fires no event, when the
		/// library or its data context is missing or the row can't be created.
		/// </summary>
		public static otLibraryCategory GetNewCategoryWithCategoryIdWithManager(otLibrary library, long categoryId)
		{
			otLibraryCategory retval = null;

			if (library != null) {
				otManagedDataContext managedDataContext = library.GetManagedDataContext();
				if (managedDataContext != null) {
					if (managedDataContext.CreateNewManagedDataWithIdInTable(categoryId, otLibraryCategory.TableName())) {
						retval = new otLibraryCategory(categoryId, library);
						library.FireLibraryChangedEvent("LibraryChangeCategoryAdded", categoryId);
					}
				}
			}
			return retval;
		}

		public static otLibraryCategory GetNewCategoryWithCategoryIdAndTitle(long categoryId, string title)
		{
			return otLibraryCategory.GetNewCategoryWithCategoryIdAndTitleWithManager(otLibrary.Instance(), categoryId, title);
		}
		/// <summary>
		/// Same as GetNewCategoryWithCategoryIdWithManager, except that the title column is written
		/// in the same create call rather than by a later SetTitle and Save.
		/// </summary>
		public static otLibraryCategory GetNewCategoryWithCategoryIdAndTitleWithManager(otLibrary library, long categoryId, string title)
		{
			otLibraryCategory retval = null;

			if (library != null) {
				var managedDataContext = library.GetManagedDataContext();
				if (managedDataContext != null) {
					var createValues = new otSQLContentValues();
					createValues.AppendStringValue(otLibraryCategory.TITLE_COL_WCHAR, title);
					if (managedDataContext.CreateNewManagedDataWithIdInTableWithValues(categoryId, otLibraryCategory.TableName(), createValues)) {
						retval = new otLibraryCategory(categoryId, library);
						library.FireLibraryChangedEvent("LibraryChangeCategoryAdded", categoryId);
					}
					createValues = null;
				}
			}

			return retval;
		}

		public static otLibraryCategory GetExistingCategoryWithId(long categoryId)
		{
			return otLibraryCategory.GetExistingCategoryWithIdWithManager(otLibrary.Instance(), categoryId);
		}
		/// <summary>
		/// Wraps an existing row only. Unlike the creators it fires no event, and it returns null
		/// when no row with this id exists.
		/// </summary>
		public static otLibraryCategory GetExistingCategoryWithIdWithManager(otLibrary library, long categoryId)
		{
			otLibraryCategory retval = null;

			if (library != null) {
				otManagedDataContext managedDataContext = library.GetManagedDataContext();
				if (managedDataContext != null) {
					if (managedDataContext.ObjectExistsWithIdInTable(categoryId, otLibraryCategory.TableName())) {
						retval = new otLibraryCategory(categoryId, library);
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Turns a usage mask into category objects, creating any that are missing. For a mask of
		/// 0x03 (Bible and Commentary) the result holds categories 262 and 298. Each one created
		/// here is first given a default name, such as "Bibles", and saved.
		/// </summary>
		public static otArray<otObject> GetManagedCategoriesFromUserCategoriesId(long userCategories)
		{
			var aMutableArray = new otMutableArray<otObject>();

			// The bound is Usage_DailyDevotional, which is 32, so bits 0 through 31 are each
			// tested once as a single-bit mask.
			for (int i = 0; i < otLibraryCategory.Usage_DailyDevotional; i++) {
				int aCategoryMask = 0x01 << i;
				if ((userCategories & aCategoryMask) != 0) {
					int aCategoryId = otLibraryCategory.CategoryIdFromUserCategoryId(aCategoryMask);
					// Bits with no store mapping give -1 and are skipped, so a flag such as
					// Usage_HiddenFile yields no category.
					if (aCategoryId > 0) {
						var aCategory = otLibraryCategory.GetExistingCategoryWithId(aCategoryId);
						if (aCategory == null) {
							// A new category gets the default English name from
							// CategoryNameFromUserCategoryId, which GetTitle later turns into a
							// localization key.
							aCategory = otLibraryCategory.GetNewCategoryWithCategoryId(aCategoryId);
							if (aCategory != null) {
								aCategory.SetTitle(otLibraryCategory.CategoryNameFromUserCategoryId(aCategoryMask));
								aCategory.Save();
							}
						}
						if (aCategory != null) {
							aMutableArray.Append(aCategory);
						}
					}
				}
			}

			return aMutableArray;
		}
		#endregion

		#region ILibraryCategory - implementation

		/// <summary>
		/// Builds the key "lib_cat_" plus the stored title, lowercased, with spaces turned into
		/// underscores, then localizes it. For "Cross References" the key is
		/// "lib_cat_cross_references", which is 24 characters, so nothing is cut. "Bibles" gives
		/// "lib_cat_bibles", the same key LOCALIZED_BIBLES_CATEGORY_NAME uses. The result is
		/// cached, so a later Set_Title call on the column is not seen here.
		/// </summary>
		public virtual otString GetTitle()
		{
			if (mCachedTitle == null) {
				otString categoryString = Get_Title();
				otMutableString keyString = otMutableString.CreateMutableStringWithFormat("lib_cat_%1$@", categoryString.ToPlatformString());
				keyString.ToLowerCase();
				keyString.Replace(" ", "_");
				// Keys longer than 30 characters are cut, so two titles that share their first 22
				// characters after the 8-character prefix map to the same key.
				if (keyString.Length() > 30) {
					keyString.SetToSubstring(0, 30);
				}
				string localizedString = IoC.Get<core.melreTor.ILocalization>().Localize(keyString.ToPlatformString());
				mCachedTitle = otString.CreateString(localizedString);

				keyString = null;
			}
			return mCachedTitle;
		}
		/// <summary>
		/// Wraps the string with the "%1$@" format and passes it to the otString overload.
		/// </summary>
		public virtual void SetTitle(string title)
		{
			otString aString = otString.CreateStringWithFormat("%1$@", title);
			SetTitle(aString);
			aString = null;
		}


		/// <summary>
		/// Writes the column only when no title is cached or the cached one differs from the new
		/// title. Callers such as GetManagedCategoriesFromUserCategoriesId call Save afterwards.
		/// From then on GetTitle returns this raw title, not a localized one, because the cache
		/// holds it directly.
		/// </summary>
		public virtual void SetTitle(otString title)
		{
			if (mCachedTitle == null || !mCachedTitle.Equals((string)title, true)) {
				Set_Title(title);
				mCachedTitle = title;
			}
		}

		/// <summary>
		/// The favorites category is recognized only by an object id equal to int.MaxValue, the
		/// value Usage_User_Favorites holds.
		/// </summary>
		public virtual bool IsFavoritesCollection()
		{
			return (GetObjectId() == int.MaxValue);
		}

		public virtual bool IsUserGeneratedCollection()
		{
			return IsUserEditable();
		}

		/// <summary>
		/// Scans the bits in a fixed order and returns the store id of the first set one, so a mask
		/// with several bits yields a single id. Example: 0x03 has Usage_Bible set and gives 262
		/// before Commentary is tested. Bit 26 gives 390 and bit 24 gives int.MaxValue, the
		/// favorites id. A mask with none of the tested bits, including 0, gives -1.
		/// </summary>
		public static int CategoryIdFromUserCategoryId(int cat)
		{
			if ((cat & Usage_Bible) != 0)					{ return (int)Store_Category_Bible;	}
			else if ((cat & Usage_Commentary) != 0)			{ return (int)Store_Category_Commentary;	}
			else if ((cat & Usage_Dictionary) != 0)			{ return (int)Store_Category_Dictionary;	}
			else if ((cat & Usage_eBook) != 0)				{ return (int)Store_Category_eBook;	}
			else if ((cat & Usage_CrossReferences) !=0)		{ return (int)Store_Category_CrossReferences;	}
			else if ((cat & Usage_DailyDevotional) != 0)	{ return (int)Store_Category_DailyDevotional;	}
			else if ((cat & Usage_MapAtlas)  != 0)			{ return (int)Store_Category_MapAtlas;	}
			else if ((cat & Usage_TimeLine)  != 0)			{ return (int)Store_Category_TimeLine;	}
			else if ((cat & Usage_OriginalLanguages) != 0)	{ return (int)Store_Category_OriginalLanguages;	}
			else if ((cat & (0x01 << 26)) != 0)				{ return 390; }
			else if ((cat & Usage_DailyReading) != 0)		{ return (int)Store_Category_DailyReading;	}
			else if ((cat & Usage_StudyBible) != 0)			{ return (int)Store_Category_StudyBible;	}
			else if ((cat & Usage_BibleStudyTools) != 0)	{ return (int)Store_Category_BibleStudyTools;	}
			else if ((cat & Usage_Audio) != 0)				{ return (int)Store_Category_Audio;	}
			else if ((cat & Usage_Video) != 0)				{ return (int)Store_Category_Video;	}
			else if ((cat & Usage_Images) != 0)				{ return (int)Store_Category_Images;	}
			else if ((cat & Usage_Sermons) != 0)			{ return (int)Store_Category_Sermons;	}
			else if ((cat & Usage_Charts) != 0)				{ return (int)Store_Category_Charts;	}
			else if ((cat & Usage_Outlines) != 0)			{ return (int)Store_Category_Outlines;	}
			else if ((cat & Usage_Academic) != 0)			{ return (int)Store_Category_Academic;	}
			else if ((cat & Usage_WordStudy) != 0)			{ return (int)Store_Category_WordStudy;	}

			else if ((cat & (0x01 << 24)) != 0)				{ return Usage_User_Favorites; }

			return -1;
		}

		/// <summary>
		/// Same first-match scan, returning a default English name. Unlike the id mapping, it also
		/// names Publisher Notes, Hidden File and Search Results, and it returns "Unknown" when
		/// nothing matches, including for bit 24.
		/// </summary>
		public static string CategoryNameFromUserCategoryId(int cat)
		{
			if ((cat & Usage_Bible) != 0)					{ return "Bibles"; }
			else if ((cat & Usage_Commentary) != 0)			{ return "Commentaries"; }
			else if ((cat & Usage_Dictionary) != 0)			{ return "Dictionaries"; }
			else if ((cat & Usage_eBook) != 0)				{ return "eBooks"; }
			else if ((cat & Usage_CrossReferences) != 0)	{ return "Cross References"; }
			else if ((cat & Usage_DailyDevotional) != 0)	{ return "Devotionals"; }
			else if ((cat & Usage_TranslatorNotes) != 0)	{ return "Publisher Notes"; }
			else if ((cat & Usage_MapAtlas) != 0)			{ return "Maps"; }
			else if ((cat & Usage_TimeLine) != 0)			{ return "Time Line"; }
			else if ((cat & Usage_HiddenFile) != 0)			{ return "Hidden File"; }
			else if ((cat & Usage_OriginalLanguages) != 0)	{ return "Original Languages"; }
			else if ((cat & (0x01 << 26)) != 0)				{ return "Apparatuses"; }
			else if ((cat & Usage_DailyReading) != 0)		{ return "Daily Reading"; }
			else if ((cat & Usage_SearchResults) != 0)		{ return "Search Results"; }
			else if ((cat & Usage_StudyBible) != 0)			{ return "Study Bible"; }
			else if ((cat & Usage_BibleStudyTools) != 0)	{ return "Bible Study Tools"; }
			else if ((cat & Usage_Audio) != 0)				{ return "Audio"; }
			else if ((cat & Usage_Video) != 0)				{ return "Video"; } 
			else if ((cat & Usage_Images) != 0)				{ return "Images"; }
			else if ((cat & Usage_Sermons) != 0)			{ return "Sermons"; }
			else if ((cat & Usage_Charts) != 0)				{ return "Charts"; }
			else if ((cat & Usage_Outlines) != 0)			{ return "Outlines"; }
			else if ((cat & Usage_Academic) != 0)			{ return "Academic"; }
			else if ((cat & Usage_WordStudy) != 0)			{ return "Word Study"; }
			
			return "Unknown";
		}

		/// <summary>
		/// Reverse of CategoryNameFromUserCategoryId: accepts singular and plural spellings and
		/// returns one usage bit, or 0 for null or an unknown name. Example: "Bibles" gives
		/// Usage_Bible, which is 1, and CategoryIdFromUserCategoryId(1) then gives 262.
		/// </summary>
		public static int UserCategoryIdFromCategoryName(otString name)
		{
			if (name == null)								{ return 0; }
			else if (name.Equals("Bible", false) ||
				name.Equals("Bibles", false))				{ return Usage_Bible; }
			else if (name.Equals("Commentary", false) ||
				name.Equals("Commentaries", false))			{ return Usage_Commentary; }
			else if (name.Equals("Dictionary", false) ||
				name.Equals("Dictionaries", false))			{ return Usage_Dictionary; }
			else if (name.Equals("eBook", false) ||
				name.Equals("eBooks", false) ||
				name.Equals("Christian eBooks", false))		{ return Usage_eBook; }
			else if (name.Equals("Cross Reference", false) ||
				name.Equals("Cross References", false))		{ return Usage_CrossReferences; }
			else if (name.Equals("Devotional", false) ||
				name.Equals("Devotionals", false))			{ return Usage_DailyDevotional; }
			else if (name.Equals("Publisher Note", false) ||
				name.Equals("Publisher Notes", false))		{ return Usage_TranslatorNotes; }
			else if (name.Equals("Map", false) ||
				name.Equals("Maps", false))					{ return Usage_MapAtlas; }
			else if (name.Equals("Time Line", false) || 
				name.Equals("Time Lines", false))			{ return Usage_TimeLine; }
			else if (name.Equals("Hidden File", false))		{ return Usage_HiddenFile; }
			else if (name.Equals("Original Language", false) ||
				name.Equals("Original Languages", false))	{ return Usage_OriginalLanguages; }
			else if (name.Equals("Study Bible", false) ||
				name.Equals("Study Bibles", false))			{ return Usage_StudyBible; }
			else if (name.Equals("Bible Study Tool", false) ||
				name.Equals("Bible Study Tools", false))	{ return Usage_BibleStudyTools; }
			else if (name.Equals("Audio", false))			{ return Usage_Audio; }
			else if (name.Equals("Video", false) ||
				name.Equals("Videos", false))				{ return Usage_Video; }
			else if (name.Equals("Image", false) ||
				name.Equals("Images", false))				{ return Usage_Images; }
			else if (name.Equals("Sermon", false) ||
				name.Equals("Sermons", false))				{ return Usage_Sermons; }
			else if (name.Equals("Chart", false) ||
				name.Equals("Charts", false))				{ return Usage_Charts; }
			else if (name.Equals("Outline", false) ||
				name.Equals("Outlines", false))				{ return Usage_Outlines; }
			else if (name.Equals("Academic", false))		{ return Usage_Academic; }
			else if (name.Equals("Word Study", false) ||
				name.Equals("Word Studies", false))			{ return Usage_WordStudy; }
			return 0;
		}
		#endregion

		#region Internal Override Methods
		/// <summary>
		/// Called by both constructors. It empties the caches, subscribes this object to
		/// Core_LibraryChangedEvent so HandleNotification can invalidate them, and resets the
		/// cached title so GetTitle reads the column again.
		/// </summary>
		protected virtual void init(otLibrary library)
		{
			mDocumentsTitleSorted = null;
			mDocumentsUserSorted = null;

			otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");

			mLibrary = library;
			mCachedTitle = null;
		}

		#endregion
		#region Construction/Destruction

		/// <summary>
		/// Builds a category with no library and no row context; document lists then come back
		/// null.
		/// </summary>
		public otLibraryCategory()
		{
			init(null);
		}

		/// <summary>
		/// Binds the object to the row with id iuid in the categories table of the library's data
		/// context, or to no context when library is null; TableName() also builds the shared table
		/// model on first use.
		/// </summary>
		public otLibraryCategory(long iuid, otLibrary library):base(iuid,
			TableName(),
			(library != null) ? library.GetManagedDataContext() : null)
		{
			init(library);
		}
		#endregion

		#region Static Methods

		/// <summary>
		/// Reads the shared static model directly, so TableModel or TableName must have run first;
		/// the row constructor's base call does this.
		/// </summary>
		public override otString GetTableName()
		{
		    return mTableModel.GetTableName();
		}

		public static otString TableName()
		{
		    return TableModel().GetTableName();
		}
		/// <summary>
		/// Builds the schema once, lazily, and keeps it in the static mTableModel for all
		/// instances: six optional, non-unique columns, two of them int64 and four of them strings.
		/// </summary>
		public static otTableModel TableModel()
		{
			if (mTableModel == null)
			{
				mTableModel = new otTableModel(TABLE_NAME_WCHAR);

				//Title
				var tableAttributeTitle = new otTableModelAttribute();
				tableAttributeTitle.SetName(TITLE_COL_WCHAR);
				tableAttributeTitle.SetType(otDataModel.MODEL_TYPE_STRING);
				tableAttributeTitle.SetOptional(true);
				tableAttributeTitle.SetUnique(false);
				mTableModel.AddAttribute(tableAttributeTitle);
				tableAttributeTitle = null;

				//USER_EDITABLE
				var tableUserEditableAttribute = new otTableModelAttribute();
				tableUserEditableAttribute.SetName(USER_EDITABLE_COL_WCHAR);
				tableUserEditableAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				tableUserEditableAttribute.SetOptional(true);
				tableUserEditableAttribute.SetUnique(false);
				mTableModel.AddAttribute(tableUserEditableAttribute);
				tableUserEditableAttribute = null;

				//USER_CATEGORY
				var tableUserCategoryAttribute = new otTableModelAttribute();
				tableUserCategoryAttribute.SetName(USER_CATEGORY_COL_WCHAR);
				tableUserCategoryAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				tableUserCategoryAttribute.SetOptional(true);
				tableUserCategoryAttribute.SetUnique(false);
				mTableModel.AddAttribute(tableUserCategoryAttribute);
				tableUserCategoryAttribute = null;

				//DEVICE_ID
				var tableDeviceIdAttribute = new otTableModelAttribute();
				tableDeviceIdAttribute.SetName(DEVICE_ID_COL_WCHAR);
				tableDeviceIdAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				tableDeviceIdAttribute.SetOptional(true);
				tableDeviceIdAttribute.SetUnique(false);
				mTableModel.AddAttribute(tableDeviceIdAttribute);
				tableDeviceIdAttribute = null;

				//PLATFORM_ID
				var tablePlatformIdAttribute = new otTableModelAttribute();
				tablePlatformIdAttribute.SetName(PLATFORM_ID_COL_WCHAR);
				tablePlatformIdAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				tablePlatformIdAttribute.SetOptional(true);
				tablePlatformIdAttribute.SetUnique(false);
				mTableModel.AddAttribute(tablePlatformIdAttribute);
				tablePlatformIdAttribute = null;

				//FORM_FACTOR_ID
				var tableFormFactorIdAttribute = new otTableModelAttribute();
				tableFormFactorIdAttribute.SetName(FORM_FACTOR_ID_COL_WCHAR);
				tableFormFactorIdAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				tableFormFactorIdAttribute.SetOptional(true);
				tableFormFactorIdAttribute.SetUnique(false);
				mTableModel.AddAttribute(tableFormFactorIdAttribute);
				tableFormFactorIdAttribute = null;
			}
			return mTableModel;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Asks the library to drop the mapping, then clears both caches at once so the next
		/// GetDocuments call rebuilds; the caches are cleared even when there is no library.
		/// </summary>
		public virtual void RemoveDocument(otDocument doc)
		{
			if (mLibrary != null)
			{
				mLibrary.RemoveDocumentFromCategory(doc, this);
			}

			ClearCachedData();
		}

		/// <summary>
		/// Asks the library to add the mapping; this method leaves the cached lists as they are.
		/// </summary>
		public virtual void AddDocument(otDocument doc)
		{
			if (mLibrary != null)
			{
				mLibrary.AddDocumentToCategory(doc, this);
			}
		}
		#endregion

		#region ILibraryDocumentsCollection - Implementation
		public virtual otString GetCollectionTitle()
		{
			return GetTitle();
		}

		/// <summary>
		/// Defaults to ignoring undownloaded documents.
		/// </summary>
		public virtual bool IsEmpty()
		{
			return IsEmpty(true);
		}

		/// <summary>
		/// Answers from the caches when either holds a document. Otherwise it queries the mapping
		/// table between user document details and categories for rows whose left column equals
		/// this category id, and loads each returned detail id as a document. With
		/// ignoreUndownloadedDocuments true, a document counts when IsVisible(false) holds; with
		/// false, it must pass IsVisible(true) and not be hidden on this device. The loop stops at
		/// the first document that counts. Empty caches with no library give true.
		/// </summary>
		public virtual bool IsEmpty(bool ignoreUndownloadedDocuments)
		{
			bool retval = true;

			lock (mLock)
			{
				if (mDocumentsUserSorted != null && mDocumentsUserSorted.Length() > 0)
				{
					retval = false;
				}
				else if (mDocumentsTitleSorted != null && mDocumentsTitleSorted.Length() > 0)
				{
					retval = false;
				}
			}

			if (retval && mLibrary != null)
			{
				otManagedDataMappingTableStrings theMappingStrings = mLibrary.GetMappingTableStringsForTables(otUserDocumentDetail.TableName(), otLibraryCategory.TableName());
				otFetchRequest theRequest = new otFetchRequest(theMappingStrings.GetMappingTableName());
				otFetchPredicate thePredicate = new otFetchPredicate();

				thePredicate.AndColumnConstraint(theMappingStrings.GetLeftMappingColName(), GetObjectId());

				theRequest.SetPredicate(thePredicate);
				theRequest.SetUniqueIdColumnIndex(0);
				theRequest.SetResultColumnIndex(3);

				otString thePredicateString = otString.StringWithFormat("SELECT * FROM %1$@",theMappingStrings.GetMappingTableName().ToPlatformString());
				theRequest.SetSelectStatement(thePredicateString, null);

				// Each returned element is an otInt64 holding a user document detail id, which is
				// resolved through GetExistingDocumentFromUserDocumentDetailId; ids that resolve
				// to null are passed over.
				otArray<otInt64> resultArray = mLibrary.GetManagedDataContext().PerformFetchRequest(theRequest,false);
				theRequest = null;
				thePredicate = null;

				if (resultArray != null && resultArray.Length() > 0)
				{
					int totalCount = resultArray.Length();
					for (int i = 0; i < totalCount; i++)
					{
						var document = otDocument.GetExistingDocumentFromUserDocumentDetailId(resultArray.GetAt(i).GetValue());
						if (document != null)
						{
							if ((!ignoreUndownloadedDocuments && document.IsVisible(true) && !document.IsHiddenOnThisDevice()) ||
								(ignoreUndownloadedDocuments && document.IsVisible(false)))
							{
								retval = false;
								break;
							}
						}
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Returns the cached list for the requested order, or builds one with CreateDocumentsList
		/// and caches it. The lock is held only while reading and storing the field, so the build's
		/// database work runs outside it. A null build result isn't cached, so the next call tries
		/// again.
		/// </summary>
		public virtual otArray<otDocument> GetDocuments(bool userSortIndexed)
		{
			otMutableArray<otDocument> mutableArray;
			//	Check the cache
			lock (mLock)
			{
				mutableArray = userSortIndexed ? mDocumentsUserSorted : mDocumentsTitleSorted;
			}

			if (mutableArray != null)
			{
				return mutableArray;
			}

			//	Rebuild the document list
			otArray<otDocument> documents = CreateDocumentsList(userSortIndexed);
			if (documents != null)
			{
				mutableArray = documents.CopyToMutableArray<otDocument>();
			}
			lock (mLock)
			{
				// Stores the new list in the field for the requested order; the other cache is
				// left untouched.
				if (userSortIndexed && mutableArray != null)
				{
					mDocumentsUserSorted = null;
					mDocumentsUserSorted = mutableArray;
				}
				else if (mutableArray != null)
				{
					mDocumentsTitleSorted = null;
					mDocumentsTitleSorted = mutableArray;
				}
			}

			return mutableArray;
		}

		/// <summary>
		/// Always rebuilds from the library's mapping. It reads the associated user document detail
		/// ids, resolves each to a document through its product id, and keeps those that pass
		/// IsVisible(true) and are not hidden on this device. Returns null without a library or
		/// when no id array comes back, and an empty array when nothing passes.
		/// </summary>
		public virtual otArray<otDocument> CreateDocumentsList(bool userSortIndexed)
		{
			if (mLibrary == null)
			{
				return null;
			}

			// User order asks the mapping lookup for an ascending sort; title order ignores the
			// stored sort and sorts by title below.
			int sortIndex = userSortIndexed ? otManagedDataManager.MANAGED_DATA_SORT_ASC : otManagedDataManager.MANAGED_DATA_IGNORE_SORT;

			otArray<otInt64> documentIds = mLibrary.GetAssociatedObjectIds(this, otUserDocumentDetail.TableName(),sortIndex);
			if (documentIds == null)
			{
				return null;
			}

			otMutableArray<otDocument> mutableDocumentArray = new otMutableArray<otDocument>();

			int totalCount = documentIds.Length();
	        for (int i = 0; i < totalCount; i++)
	        {
	            otInt64 val = documentIds.GetAt(i);
	            if (val != null)
	            {
					otUserDocumentDetail theDocumentDetail = otUserDocumentDetail.CreateExistingUserDocumentDetailHavingId(val.GetValue(), otLibrary.Instance());
					if (theDocumentDetail != null)
					{
						otDocument  theDocument = otLibrary.Instance().GetDocumentFromProductId(theDocumentDetail.GetProductId());
						theDocumentDetail = null;
						if (theDocument != null && !theDocument.IsHiddenOnThisDevice() && theDocument.IsVisible(true))
						{
							// User order keeps the order in which the ids arrived, and the first
							// document of a title-ordered list needs no comparison.
							if (userSortIndexed || mutableDocumentArray.Length() == 0)
							{
								mutableDocumentArray.Append(theDocument);
							}
							else
							{
								// Insertion by title: the new document goes before the first entry
								// whose title compares greater, otherwise at the end. Example:
								// with [A, C] and new B, j=0 doesn't insert since B isn't below A,
								// and j=1 inserts at 1, giving [A, B, C]. Equal titles go after
								// the existing entry, a new null title always goes to the end, and
								// entries with null titles are passed over.
								bool documentAdded = false;
								int totalCount2 = mutableDocumentArray.Length();
								for (int j = 0; !documentAdded && j < totalCount2; j++)
								{
									otDocument documentFromDocs = mutableDocumentArray.GetAt(j);
									otString docTitle = theDocument.GetTitle();
									otString docsTitle = documentFromDocs.GetTitle();

									if (docTitle != null && docsTitle != null && otStringUtilities.Strcmp(docTitle, docsTitle) < 0)
									{
										mutableDocumentArray.InsertAt(theDocument,j);
										documentAdded = true;
									}
								}

								if (!documentAdded)
								{
									mutableDocumentArray.Append(theDocument);
								}
							}
						}
					}
	            }
	        }
			return mutableDocumentArray;
		}
		#endregion

		#region Virtual Private Methods
		/// <summary>
		/// A plain category is neither the all-documents nor the archived collection, so these
		/// return false unless a subclass overrides them.
		/// </summary>
		public virtual bool IsAllDocumentsCollection()
		{
			return false;
		}

		public virtual bool IsArchivedCollection()
		{
			return false;
		}

		/// <summary>
		/// A null doc gives false; otherwise the library checks the mapping from this category to
		/// the document's deprecated doc id in the user document detail table.
		/// </summary>
		public virtual bool ContainsDocument(otDocument doc)
		{
			bool retval = false;

			if (doc != null)
			{
				retval = mLibrary.IsObjectMappedToObjectInTable(this, doc.Get_DeprecatedDocId(),otUserDocumentDetail.TableName());
			}
			return retval;
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Drops both cached lists under mLock; the next GetDocuments call rebuilds the one it
		/// needs.
		/// </summary>
		public virtual void ClearCachedData()
		{
			lock (mLock)
			{
				mDocumentsTitleSorted = null;
				mDocumentsUserSorted = null;
			}
		}

		/// <summary>
		/// Invalidates the caches by update type. Library-wide changes (migrate, initialize,
		/// document added, removed, hidden, unhidden or installed) clear both lists in every
		/// category. Adding or removing a document clears both only when the event's data id is
		/// this category. A reorder of this category clears just the user-ordered list, since title
		/// order doesn't depend on the stored sort. Other notification names and update types are
		/// ignored.
		/// </summary>
		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
		{
			if (notificationName == "Core_LibraryChangedEvent")
			{
				var e = notificationData as otLibraryChangedEventArgs;

				string updateType = e.GetUpdateType();
				long updatedDataId = e.GetDataId();

				if (updateType == "LibraryChangeMigrateOldData" || updateType == "LibraryChangeInitialize" || 
					updateType == "LibraryChangeDocumentAdded" || updateType == "LibraryChangeDocumentRemoved")
				{
					ClearCachedData();
				}
				else if (updatedDataId == GetObjectId() &&
					(updateType == "LibraryChangeCategoryAddDocument" || 
					updateType == "LibraryChangeCategoryRemoveDocument"))
				{
					ClearCachedData();
				}
				else if (updatedDataId == GetObjectId() && updateType == "LibraryChangeCategoryReorder")
				{
					lock (mLock)
					{
						mDocumentsUserSorted = null;
					}
				}
				else if (updateType == "LibraryChangeDocumentHidden" || updateType == "LibraryChangeDocumentUnhidden" || updateType == "LibraryChangeDocumentInstalled")
				{
					ClearCachedData();
				}
			}
		}

		#endregion

		#region IObject Implementation
		/// <summary>
		/// Ranks predefined categories for sorting. The id is matched only when hasDefaultUniqueId
		/// is true, giving ranks from 1 (commentary, study Bible, Bible study tools) up to 9
		/// (video); every other case returns 42.
		/// </summary>
		public virtual int GetCanonicalPrecedence()
		{
			if (hasDefaultUniqueId())
			{
				int categoryId = (int)GetObjectId();
				if (categoryId == (int)otLibraryCategory.Store_Category_Commentary ||
					categoryId == (int)otLibraryCategory.Store_Category_StudyBible ||
					categoryId == (int)otLibraryCategory.Store_Category_BibleStudyTools)
				{
					return 1;
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_Dictionary)
				{
					return 2;
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_OriginalLanguages)
				{
					return 3;
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_Bible)
				{
					return 4;
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_DailyDevotional ||
					categoryId == (int)otLibraryCategory.Store_Category_DailyReading)
				{
					return 5;
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_CrossReferences)
				{
					return 6;
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_Images)
				{
					return 7;
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_MapAtlas)
				{
					return 8;
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_Video)
				{
					return 9;
				}
			}
			return 42;
		}

		/// <summary>
		/// Uses the same id groups as GetCanonicalPrecedence to pick a lower-case name, and falls
		/// back to "ebook" for unmatched ids or when hasDefaultUniqueId is false.
		/// </summary>
		public virtual otString GetCanonicalName()
		{
			otString canonicalName = null;
			if (hasDefaultUniqueId())
			{
				int categoryId = (int)GetObjectId();

				if (categoryId == (int)otLibraryCategory.Store_Category_Commentary ||
					categoryId == (int)otLibraryCategory.Store_Category_StudyBible ||
					categoryId == (int)otLibraryCategory.Store_Category_BibleStudyTools)
				{
					canonicalName = otString.StringWithWChars("commentary");
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_Dictionary)
				{
					canonicalName = otString.StringWithWChars("dictionary");
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_OriginalLanguages)
				{
					canonicalName = otString.StringWithWChars("original language");
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_Bible)
				{
					canonicalName = otString.StringWithWChars("bible");
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_DailyDevotional ||
					categoryId == (int)otLibraryCategory.Store_Category_DailyReading)
				{
					canonicalName = otString.StringWithWChars("devotional");
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_CrossReferences)
				{
					canonicalName = otString.StringWithWChars("cross ref");
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_Images)
				{
					canonicalName = otString.StringWithWChars("image");
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_MapAtlas)
				{
					canonicalName = otString.StringWithWChars("map");
				}
				else if (categoryId == (int)otLibraryCategory.Store_Category_Video)
				{
					canonicalName = otString.StringWithWChars("video");
				}
			}

			if (canonicalName == null)
			{
				canonicalName = otString.StringWithWChars("ebook");
			}

			return canonicalName.ToOTString();
		}

		/// <summary>
		/// Returns the other category's precedence minus this one's. With this category Commentary
		/// (1) and the other Bible (4), the result is 3; a null or non-category argument gives 0.
		/// </summary>
		public override long CompareToObject(otSortable obj)
		{
			otLibraryCategory theLibCat = obj as otLibraryCategory;

			if (obj == null || theLibCat == null)
			{
				return 0;
			}
			return theLibCat.GetCanonicalPrecedence() - GetCanonicalPrecedence();
		}

		#endregion
        #region vars

		/// <summary>
		/// Table and column names shared by the schema, the column accessors and the factories.
		/// </summary>
		internal static string TABLE_NAME_WCHAR = "categories";
		internal static string TITLE_COL_WCHAR = "title";
		internal static string USER_EDITABLE_COL_WCHAR = "user_editable";
		internal static string USER_CATEGORY_COL_WCHAR = "user_category";
		internal static string DEVICE_ID_COL_WCHAR = "device_id";
		internal static string PLATFORM_ID_COL_WCHAR = "platform_id";
		internal static string FORM_FACTOR_ID_COL_WCHAR = "form_factor_id";

		/// <summary>
		/// Static initializers run in declaration order when the type is first initialized. Each of
		/// these resolves ILocalization through IoC at that moment, so the service must already be
		/// registered. The key lib_cat_maps is looked up for two fields.
		/// </summary>
		internal static string	LOCALIZED_ACADEMIC_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_academic");
		internal static string	LOCALIZED_APPARATUS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_apparatus");
		internal static string	LOCALIZED_BIBLES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_bibles");
		internal static string	LOCALIZED_BIBLE_MAPS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_maps");
		internal static string	LOCALIZED_BIBLE_STUDY_TOOLS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_bible_study_tools");
		internal static string	LOCALIZED_BIBLE_STUDY_GUIDE_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_bible_study_guide");
		internal static string	LOCALIZED_CHRISTIAN_EBOOKS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_christian_ebooks");
		internal static string	LOCALIZED_CHRISTIAN_FICTION_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_christian_fiction");
		internal static string	LOCALIZED_CHRISTIAN_LIVING_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_christian_living");
		internal static string	LOCALIZED_COMMENTARIES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_commentaries");
		internal static string	LOCALIZED_CROSS_REFERENCES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_cross_references");
		internal static string	LOCALIZED_DAILY_READING_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_daily_reading");
		internal static string	LOCALIZED_DEVOTIONALS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_devotionals");
		internal static string	LOCALIZED_DICTIONARIES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_dictionaries");
		internal static string	LOCALIZED_EBOOKS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_ebooks");
		internal static string	LOCALIZED_FAVORITES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_favorites");
		internal static string	LOCALIZED_GREEK_AND_HEBREW_TOOLS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_greek_and_hebrew_tools");
		internal static string	LOCALIZED_IMAGES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_images");
		internal static string	LOCALIZED_MAPS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_maps");
		internal static string	LOCALIZED_ORIGINAL_LANGUAGES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_original_languages");
		internal static string	LOCALIZED_OUTLINES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_outlines");
		internal static string	LOCALIZED_PRAYER_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_prayer");
		internal static string	LOCALIZED_QUICK_REFERENCE_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_quick_reference");
		internal static string	LOCALIZED_SERMONS_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_sermons");
		internal static string	LOCALIZED_STUDY_BIBLE_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_study_bible");
		internal static string	LOCALIZED_STUDY_BIBLES_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_study_bibles");
		internal static string	LOCALIZED_THEOLOGY_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_theology");
		internal static string	LOCALIZED_WORD_STUDY_CATEGORY_NAME = IoC.Get<core.melreTor.ILocalization>().Localize("lib_cat_word_study");

		/// <summary>
		/// Shared schema for all instances, left null until the first TableModel call builds it.
		/// </summary>
		internal static otTableModel mTableModel = null;
		#endregion

	}
}
