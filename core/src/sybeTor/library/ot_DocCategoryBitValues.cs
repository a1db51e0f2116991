/*
 * Names each document-type bit of a document's categories after an otLibraryCategory usage flag,
 * so each enum value is that flag's own value.
 */
namespace core.sybeTor.library
{
	/// <summary>
	/// Document type bits of a document's user categories (the otLibraryCategory.Usage_* flags).
	/// </summary>
	internal enum ot_DocCategoryBitValues : long
	{
		OT_DOC_TYPE_BIBLE = otLibraryCategory.Usage_Bible,
		OT_DOC_TYPE_COMMENTARY = otLibraryCategory.Usage_Commentary,
		OT_DOC_TYPE_COMMENTARY2 = otLibraryCategory.Usage_StudyBible,
		OT_DOC_TYPE_COMMENTARY3 = otLibraryCategory.Usage_TranslatorNotes,
		OT_DOC_TYPE_DICTIONARY = otLibraryCategory.Usage_Dictionary,
		OT_DOC_TYPE_ORIGINAL_LANG = otLibraryCategory.Usage_OriginalLanguages,
		OT_DOC_TYPE_DEVOTIONAL = otLibraryCategory.Usage_DailyDevotional,
		OT_DOC_TYPE_DEVOTIONAL2 = otLibraryCategory.Usage_DailyReading,
		OT_DOC_TYPE_CROSS_REF = otLibraryCategory.Usage_CrossReferences,
		/// <summary>
		/// Shares its value with OT_DOC_TYPE_CROSS_REF, so both names stand for one bit, and
		/// turning that value back into a name may give either one.
		/// </summary>
		OT_DOC_TYPE_CROSS_REF2 = otLibraryCategory.Usage_CrossReferences,
		OT_DOC_TYPE_IMAGE = otLibraryCategory.Usage_Images,
		OT_DOC_TYPE_MAP = otLibraryCategory.Usage_MapAtlas,
		OT_DOC_TYPE_VIDEO = otLibraryCategory.Usage_Video,
	}
}
