/*
 * Represents one stored annotation (a note, highlight, saved passage or ribbon) as a managed-data
 * row in the annotations table. It exposes that row to the UI through IAnnotation, whose async
 * members run the synchronous database work on the thread pool. Columns are read and written
 * through the typed Get_/Set_ accessors. Links to categories, highlighters, tags and locations
 * live in mapping tables whose column names are found lazily from the data model and cached in
 * static fields. SetLocationAsDocumentLocation and SetLocationAsVerseLocation both place the
 * annotation through AppendLocation, which derives a location id, stores and associates an
 * otAnnotationLocation, and can refresh the older deprecated location columns.
 * GetAnnotationLocations is the shared query that filters those locations and orders them for the
 * current book.
 */
using System;
using System.Collections.Generic;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.image;
using core.talleVia.json;
using core.talleVia.logging;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.melreTor;
using core.melreTor.workspaces;
using core.sybeTor.location;
using core.sybeTor.util;
using core.sybeTor.ePub;
using core.sybeTor.ePub.util;
using core.sybeTor.ePub.index;
using core.sybeTor.library;
using core.sybeTor.bibleInfo;
using core.pelmeTia;
namespace core.sybeTor
{
namespace annotations
{
/// <summary>
/// Every instance needs an otAnnotationManager: the manager's data context backs the row, and the
/// manager resolves the related categories, highlighters, locations and tags.
/// </summary>
internal class otAnnotation: otManagedData, IAnnotation, IContentTabRootObject
{
// BEGIN Data Accessors
    public async System.Threading.Tasks.Task<IVerseRange> GetVerseRangeAsync()
    {
        // Runs the location lookup off the calling thread because GetMainActiveAnnotationLocation
        // queries the database. If the annotation has no valid location for the current book,
        // location is null and the range is null.
        return await System.Threading.Tasks.Task.Run(
                () =>
                {
                    // GetMainActiveAnnotationLocation drops locations that are not valid for the
                    // current book version and takes the earliest block, so the range describes
                    // the first visible placement.
                    otAnnotationLocation location = GetMainActiveAnnotationLocation();
                    if (location == null) return null;
                    otVerseLocation l_start = location.GetDocumentLocation().GetVerseLocation();
                    // A location without an end verse is treated as a one-verse range by reusing
                    // the start verse; if the start verse is also null, the check below returns
                    // null.
                    otVerseLocation l_end = location.GetEndLocation().GetVerseLocation() ?? l_start;

                    if (l_start == null || l_end == null) return null;

                    var start = new otBCV(l_start);
                    var end = new otBCV(l_end);
                    return new otVerseRange(start, end);
                });
    }

    /// <summary>
    /// Backing value for LocationString; it starts empty and is replaced only when a
    /// GetVerseRangeAsync lookup completes.
    /// </summary>
    private string _locationString = string.Empty;
    public string LocationString
    {
        get
        {
            // Each read starts a new background lookup and returns at once the value stored by the
            // previous lookup, so the first read yields an empty string. When the lookup finishes,
            // SetProperty receives the field by reference, the formatted range (or an empty string
            // when there is no range) and the property name, so a bound view can pick up the real
            // text.
            GetVerseRangeAsync().ContinueWith(
            t =>
            SetProperty(
                ref _locationString,
                t.Result?.AsString(false) ?? string.Empty,
                "LocationString"), System.Threading.CancellationToken.None);
            return _locationString;
        }
    }

    public string DocumentTitle
    {
        get
        {
            // Looks the book up by the product id from GetProductId, which runs a location query
            // on every read; an unknown product gives an empty title.
            var doc = otLibrary.Instance().GetDocumentFromProductId(this.GetProductId());
            return doc?.Title ?? string.Empty;
        }
    }

    public bool IsInvalid
    {
        // True when any linked location was marked invalid for exactly the document timestamp the
        // library currently holds; see IsInvalidForCurrentDocumentVersion.
        get { return IsInvalidForCurrentDocumentVersion(); }
    }

    public string Content
    {
        // A null column reads as an empty string rather than null.
        get { return (string)(GetContent() ?? string.Empty); }
        set
        {
            // SetContent writes the text (and stamps the modified date) only when it differs, but
            // Save and the change notification run on every assignment.
            SetContent(value);
            Save();
            RaisePropertyChanged();
        }
    }

    public long BrushId
    {
        get
        {
            // Returns the id stored in this row's highlighter mapping column, the same id
            // GetHighlighter uses to load the highlighter object.
            return getInt64AtColumnNamed(GetHighlighterMappingColumnName());
        }
    }

    public IAnnotationHighlighter Highlighter { get { return GetHighlighter(); } }

    public DateTimeOffset Modified
    {
        get
        {
            // The stored UTC value is loaded into an otDate and only its year, month and day are
            // kept, so the time of day is dropped. The DateTime built here has Unspecified kind,
            // which the implicit conversion to DateTimeOffset treats as local time.
            var created = new otDate(false);
            created.SetDateFromUTC(GetModifiedDate());
            return new DateTime(
                created.GetYear(),
                created.GetMonth(),
                created.GetDay());
        }
    }

    public DateTime Created
    {
        get
        {
            // Same conversion as Modified: the stored UTC creation value is reduced to its
            // calendar date.
            var created = new otDate(false);
            created.SetDateFromUTC(GetCreatedDate());
            return new DateTime(
                created.GetYear(),
                created.GetMonth(),
                created.GetDay());
        }
    }

    async System.Threading.Tasks.Task<IAnnotationCategory> IAnnotation.GetCategoryAsync()
    {
        // Each async accessor only runs its synchronous counterpart on the thread pool; the
        // explicitly implemented ones are reachable only through IAnnotation.
        return await System.Threading.Tasks.Task.Run(() => GetCategory());
    }

    async System.Threading.Tasks.Task<IAnnotationHighlighter> IAnnotation.GetHighlighterAsync()
    {
        return await System.Threading.Tasks.Task.Run(() => GetHighlighter());
    }

    public async System.Threading.Tasks.Task SetHighlighterAsync(IAnnotationHighlighter highlighter)
    {
        await System.Threading.Tasks.Task.Run(() =>
        {
            // A null highlighter passes through the cast and clears the link, because
            // SetHighlighter stores -1; an IAnnotationHighlighter of another concrete type throws
            // InvalidCastException. SetHighlighter itself already calls Save before this Save.
            SetHighlighter((otAnnotationHighlighter)highlighter);
            Save();
        });
    }

    public async System.Threading.Tasks.Task SetCategoryAsync(long id)
    {
        // SetCategoryId only creates the association through the manager; no Save of this row
        // follows.
        await System.Threading.Tasks.Task.Run(() => SetCategoryId(id));
    }

    public async System.Threading.Tasks.Task<IAnnotationLocation> GetMainActiveAnnotationLocationAsync()
    {
        return await System.Threading.Tasks.Task.Run(() => GetMainActiveAnnotationLocation());
    }

    public string IconString
    {
        get
        {
            // Highlight, bookmark and ribbon annotations get fixed icon names whatever the icon
            // column holds. Notes and any other type id fall through to GetIconString, which
            // replaces a null or numeric value with the default note icon.
            switch (AnnotationTypeId)
            {
                case ANNOTATIONS_HIGHLIGHT_TYPE_ID:
                    return "Annotation_Inline_Highlight_Note_Icon.png";
                case ANNOTATIONS_BOOKMARK_TYPE_ID:
                    return "Annotation_Inline_Bookmark_Note_Icon.png";
                case ANNOTATIONS_RIBBON_TYPE_ID:
                    return "Annotation_Inline_Bookribbon_Note_Icon.png";
                default:
                    return (string)(GetIconString() ?? "Annotation_Inline_Default_Note_Icon.png");
            }
        }
        set
        {
            // Unlike the Title and Content setters, this setter does not call Save.
            SetIconString(value);
            RaisePropertyChanged();
        }
    }

    public void SetCategoryId(long categoryId)
    {
        // Builds a category wrapper for the given id without checking that the row exists, then
        // links it through the manager.
        var category = new otAnnotationCategory(categoryId, mManager);
        mManager.AssociateManagedDataObjects(this, category);
    }

    public long AnnotationTypeId { get { return GetAnnotationTypeId(); } }
    public string Title
    {
        // GetTitle turns the missing-title marker back into an empty string, and a null column
        // also reads as empty.
        get { return (string)(GetTitle() ?? string.Empty); }
        set
        {
            // SetTitle truncates overlong titles and stores the marker for empty ones before the
            // change check in SetString_Title runs.
            SetTitle(value);
            Save();
            RaisePropertyChanged();
        }
    }
    public long ProductID
    {
        get { return GetProductId(); }
    }

    public async System.Threading.Tasks.Task<bool> AddTagAsync(IAnnotationUserTag tag)
    {
        // The cast requires the concrete tag type; AddTag also returns true when the tag was
        // already attached.
        return await System.Threading.Tasks.Task.Run(() => AddTag((otAnnotationUserTag)tag));
    }

    async System.Threading.Tasks.Task<bool> IAnnotation.RemoveTagAsync(IAnnotationUserTag tag)
    {
        // RemoveTag returns false when no mapping row linked this annotation and tag.
        return await System.Threading.Tasks.Task.Run(
            () => RemoveTag((otAnnotationUserTag)tag));
    }
    async System.Threading.Tasks.Task<IList<IAnnotationUserTag>> IAnnotation.GetTagsAsync()
    {
        // SafeToList converts the otArray of concrete tags into a list typed as
        // IAnnotationUserTag.
        return await System.Threading.Tasks.Task.Run(
            () =>
                GetTags().SafeToList<otAnnotationUserTag, IAnnotationUserTag>(false));
    }

    /// <summary>
    /// Raw column reads and writes for the annotation row; the public GetTitle and SetTitle add the
    /// missing-title handling on top of these.
    /// </summary>
    internal virtual otString Get_Title()
    {
        return this.getStringAtColumnNamed(ANNOTATION_TITLE_COL_WCHAR);
    }
    internal virtual void Set_Title(otString _Title)
    {
        SetString_Title(_Title);
    }
    internal void SetString_Title(otString _Title)
    {
        otString currentTitle = Get_Title();
        // Writes and stamps the modified date only when the title actually changes. The comparison
        // is case-sensitive, so a change that only differs in case is stored.
        if((currentTitle == null && _Title != null) || currentTitle != null && (!currentTitle.Equals(_Title, true)))
        {
            // Only a real change stamps the modified date, so assigning the same title again
            // leaves Modified untouched.
            SetModifiedDateAsNow();
            putStringAtColumnNamed(ANNOTATION_TITLE_COL_WCHAR, _Title);
        }
    }
    internal virtual otString GetContent()
    {
        return this.getStringAtColumnNamed(ANNOTATION_CONTENT_COL_WCHAR);
    }
    internal virtual void SetContent(otString Content)
    {
        SetStringContent(Content);
    }
    internal void SetStringContent(otString Content)
    {
        otString currentContent = GetContent();
        // Same change check as the title: case-sensitive, and null counts as a change only when
        // the new value is non-null.
        if((currentContent == null && Content != null) || currentContent != null && (!currentContent.Equals(Content, true)))
        {
            // As with the title, assigning unchanged content leaves the modified date alone.
            SetModifiedDateAsNow();
            putStringAtColumnNamed(ANNOTATION_CONTENT_COL_WCHAR, Content);
        }
    }
    internal virtual otString Get_IconString()
    {
        // The icon column can hold either an icon file name or a numeric icon id; this accessor
        // returns it raw, and GetIconString interprets it.
        return this.getStringAtColumnNamed(ANNOTATION_ICON_COL_WCHAR);
    }
    internal virtual void Set_IconString(otString _IconString)
    {
        putStringAtColumnNamed(ANNOTATION_ICON_COL_WCHAR, _IconString);
    }
    internal virtual void Set_IconString(string _IconString)
    {
        // Convenience overload that wraps the .NET string in an otString before storing it; the
        // phrase and imported-information setters follow the same pattern.
        otString icString = otString.CreateString(_IconString);
        Set_IconString(icString);
        icString = null;
    }
    /// <summary>
    /// The deprecated columns keep the older location layout: document id, book/chapter/verse and
    /// record/offset pairs, phrases and word span. set_DeprecatedLocationInfo fills them, and
    /// IsWordBasedAnnotation and GetProductId read them back.
    /// </summary>
    internal virtual long Get_DeprecatedDocId()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_DOCID_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedDocId(long _DeprecatedDocId)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_DOCID_COL_WCHAR, _DeprecatedDocId);
    }
    internal virtual long Get_DeprecatedDocIdVersion()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_DOCID_VERSION_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedDocIdVersion(long _DeprecatedDocIdVersion)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_DOCID_VERSION_COL_WCHAR, _DeprecatedDocIdVersion);
    }
    internal virtual long Get_DeprecatedDocumentType()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_DOC_TYPE_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedDocumentType(long _DeprecatedDocumentType)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_DOC_TYPE_COL_WCHAR, _DeprecatedDocumentType);
    }
    /// <summary>
    /// Book, chapter and verse begin and end hold the verse range; set_DeprecatedLocationInfo
    /// writes each side only when the matching verse location is known.
    /// </summary>
    internal virtual long Get_DeprecatedBookBegin()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_BOOK_BEGIN_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedBookBegin(long _DeprecatedBookBegin)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_BOOK_BEGIN_COL_WCHAR, _DeprecatedBookBegin);
    }
    internal virtual long Get_DeprecatedChapterBegin()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_CHAPTER_BEGIN_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedChapterBegin(long _DeprecatedChapterBegin)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_CHAPTER_BEGIN_COL_WCHAR, _DeprecatedChapterBegin);
    }
    internal virtual long Get_DeprecatedVerseBegin()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_VERSE_BEGIN_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedVerseBegin(long _DeprecatedVerseBegin)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_VERSE_BEGIN_COL_WCHAR, _DeprecatedVerseBegin);
    }
    /// <summary>
    /// Record and offset columns hold either DEPRECATED_DUMMY_RECORD_OFFSET or -1, depending on
    /// whether set_DeprecatedLocationInfo found a document id.
    /// </summary>
    internal virtual long Get_DeprecatedRecordBegin()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedRecordBegin(long _DeprecatedRecordBegin)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR, _DeprecatedRecordBegin);
    }
    internal virtual long Get_DeprecatedOffsetBegin()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_OFFSET_BEGIN_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedOffsetBegin(long _DeprecatedOffsetBegin)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_OFFSET_BEGIN_COL_WCHAR, _DeprecatedOffsetBegin);
    }
    internal virtual long Get_DeprecatedBookEnd()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_BOOK_END_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedBookEnd(long _DeprecatedBookEnd)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_BOOK_END_COL_WCHAR, _DeprecatedBookEnd);
    }
    internal virtual long Get_DeprecatedChapterEnd()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_CHAPTER_END_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedChapterEnd(long _DeprecatedChapterEnd)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_CHAPTER_END_COL_WCHAR, _DeprecatedChapterEnd);
    }
    internal virtual long Get_DeprecatedVerseEnd()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_VERSE_END_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedVerseEnd(long _DeprecatedVerseEnd)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_VERSE_END_COL_WCHAR, _DeprecatedVerseEnd);
    }
    internal virtual long Get_DeprecatedRecordEnd()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_RECORD_END_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedRecordEnd(long _DeprecatedRecordEnd)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_RECORD_END_COL_WCHAR, _DeprecatedRecordEnd);
    }
    internal virtual long Get_DeprecatedOffsetEnd()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_OFFSET_END_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedOffsetEnd(long _DeprecatedOffsetEnd)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_OFFSET_END_COL_WCHAR, _DeprecatedOffsetEnd);
    }
    /// <summary>
    /// End and start phrases are taken from the last and first location when the deprecated info is
    /// rebuilt.
    /// </summary>
    internal virtual otString Get_DeprecatedEndPhrase()
    {
        return this.getStringAtColumnNamed(ANNOTATION_DEPRECATED_END_PHRASE_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedEndPhrase(otString _DeprecatedEndPhrase)
    {
        putStringAtColumnNamed(ANNOTATION_DEPRECATED_END_PHRASE_COL_WCHAR, _DeprecatedEndPhrase);
    }
    internal virtual void Set_DeprecatedEndPhrase(string _DeprecatedEndPhrase)
    {
        otString DeprecatedEndPhrase = otString.CreateString(_DeprecatedEndPhrase);
        Set_DeprecatedEndPhrase(DeprecatedEndPhrase);
        DeprecatedEndPhrase = null;
    }
    internal virtual otString Get_DeprecatedStartPhrase()
    {
        return this.getStringAtColumnNamed(ANNOTATION_DEPRECATED_START_PHRASE_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedStartPhrase(otString _DeprecatedStartPhrase)
    {
        putStringAtColumnNamed(ANNOTATION_DEPRECATED_START_PHRASE_COL_WCHAR, _DeprecatedStartPhrase);
    }
    internal virtual void Set_DeprecatedStartPhrase(string _DeprecatedStartPhrase)
    {
        otString DeprecatedStartPhrase = otString.CreateString(_DeprecatedStartPhrase);
        Set_DeprecatedStartPhrase(DeprecatedStartPhrase);
        DeprecatedStartPhrase = null;
    }
    internal virtual long Get_DeprecatedInvalidRecovery()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedInvalidRecovery(long _DeprecatedInvalidRecovery)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_WCHAR, _DeprecatedInvalidRecovery);
    }
    /// <summary>
    /// Total word span is the sum of GetTotalWordSpan over all filtered locations, written by
    /// set_DeprecatedLocationInfo.
    /// </summary>
    internal virtual long Get_DeprecatedTotalWordSpan()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_WORD_SPAN_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedTotalWordSpan(long _DeprecatedTotalWordSpan)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_WORD_SPAN_COL_WCHAR, _DeprecatedTotalWordSpan);
    }
    internal virtual long Get_DeprecatedVersification()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_DEPRECATED_VERSIFICATION_COL_WCHAR);
    }
    internal virtual void Set_DeprecatedVersification(long _DeprecatedVersification)
    {
        putInt64AtColumnNamed(ANNOTATION_DEPRECATED_VERSIFICATION_COL_WCHAR, _DeprecatedVersification);
    }
    /// <summary>
    /// The table model gives new rows a sort index of 99999 when none is set.
    /// </summary>
    internal virtual long GetUserSortIndex()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_USER_SORT_INDEX_COL_WCHAR);
    }
    internal virtual void SetUserSortIndex(long UserSortIndex)
    {
        putInt64AtColumnNamed(ANNOTATION_USER_SORT_INDEX_COL_WCHAR, UserSortIndex);
    }
    /// <summary>
    /// Holds one of the ANNOTATIONS_*_TYPE_ID values; the table model defaults it to 1, the note
    /// type.
    /// </summary>
    internal virtual long GetAnnotationTypeId()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_TYPE_ID_COL_WCHAR);
    }
    internal virtual void SetAnnotationTypeId(long AnnotationTypeId)
    {
        putInt64AtColumnNamed(ANNOTATION_TYPE_ID_COL_WCHAR, AnnotationTypeId);
    }
    /// <summary>
    /// Created and modified dates are stored as int64 UTC values; Created and Modified turn them
    /// back into dates through otDate.SetDateFromUTC.
    /// </summary>
    internal virtual long GetCreatedDate()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_CREATED_DATE_COL_WCHAR);
    }
    internal virtual void SetCreatedDate(long CreatedDate)
    {
        putInt64AtColumnNamed(ANNOTATION_CREATED_DATE_COL_WCHAR, CreatedDate);
    }
    internal virtual long GetModifiedDate()
    {
        return this.getInt64AtColumnNamed(ANNOTATION_MODIFIED_DATE_COL_WCHAR);
    }
    internal virtual void SetModifiedDate(long ModifiedDate)
    {
        putInt64AtColumnNamed(ANNOTATION_MODIFIED_DATE_COL_WCHAR, ModifiedDate);
    }
    /// <summary>
    /// Free-form string column, stored and returned without interpretation.
    /// </summary>
    internal virtual otString GetImportedInformation()
    {
        return this.getStringAtColumnNamed(ANNOTATION_IMPORTED_INFORMATION_COL_WCHAR);
    }
    internal virtual void SetImportedInformation(otString ImportedInformation)
    {
        putStringAtColumnNamed(ANNOTATION_IMPORTED_INFORMATION_COL_WCHAR, ImportedInformation);
    }
    internal virtual void SetImportedInformation(string ImportedInformation)
    {
        otString importedInformation = otString.CreateString(ImportedInformation);
        SetImportedInformation(importedInformation);
        importedInformation = null;
    }
// END Data Accessors

    //IOBJECT constants
// BEGIN Constants

    private const string ANNOTATION_MISSING_TITLE = "__Missing_Title__";

    /// <summary>
    /// The type ids are separate single bits (1, 16, 256, 4096), so they can be OR-ed together into
    /// masks.
    /// </summary>
    internal const long ANNOTATIONS_NOTE_TYPE_ID = 1L;
    internal const string ANNOTATIONS_NOTE_TYPE_NAME = "Note";
    internal const long ANNOTATIONS_HIGHLIGHT_TYPE_ID = 16L;
    internal const string ANNOTATIONS_HIGHLIGHT_TYPE_NAME = "Highlight";
    internal const long ANNOTATIONS_BOOKMARK_TYPE_ID = 256L;
    internal const string ANNOTATIONS_BOOKMARK_TYPE_NAME = "Saved passage";
    internal const long ANNOTATIONS_RIBBON_TYPE_ID = 4096L;
    internal const string ANNOTATIONS_RIBBON_TYPE_NAME = "Ribbon";
    /// <summary>
    /// 1 | 16 | 256 = 273: a mask of the note, highlight and saved-passage types; the ribbon bit
    /// 4096 is not included.
    /// </summary>
    internal const long ANNOTATIONS_ALL_TYPE_ID = (ANNOTATIONS_NOTE_TYPE_ID | ANNOTATIONS_HIGHLIGHT_TYPE_ID | ANNOTATIONS_BOOKMARK_TYPE_ID);

    internal const long ANNOTATIONS_ROOT_CATEGORY_ID = 1L;
    /// <summary>
    /// Also passed as the log category for the duplicate-location messages in AppendLocation.
    /// </summary>
    internal const string ANNOTATIONS_ROOT_CATEGORY_NAME = "Annotations";

    /// <summary>
    /// These are static initializers, so each highlighter name is localized once, when the type is
    /// first used, and ILocalization must already be registered in IoC at that point; a later
    /// language change does not update them.
    /// </summary>
    internal static string ANNOTATIONS_DEFAULT_HIGHLIGHTER_0_NAME = IoC.Get<ILocalization>().Localize("highlighter_color_yellow");
    internal const long ANNOTATIONS_DEFAULT_HIGHLIGHTER_0_ID = 1L;
    internal static string ANNOTATIONS_DEFAULT_HIGHLIGHTER_1_NAME = IoC.Get<ILocalization>().Localize("highlighter_color_pink");
    internal const long ANNOTATIONS_DEFAULT_HIGHLIGHTER_1_ID = 2L;
    internal static string ANNOTATIONS_DEFAULT_HIGHLIGHTER_2_NAME = IoC.Get<ILocalization>().Localize("highlighter_color_purple");
    internal const long ANNOTATIONS_DEFAULT_HIGHLIGHTER_2_ID = 3L;
    internal static string ANNOTATIONS_DEFAULT_HIGHLIGHTER_3_NAME = IoC.Get<ILocalization>().Localize("highlighter_color_green");
    internal const long ANNOTATIONS_DEFAULT_HIGHLIGHTER_3_ID = 4L;
    internal static string ANNOTATIONS_DEFAULT_HIGHLIGHTER_4_NAME = IoC.Get<ILocalization>().Localize("highlighter_color_blue");
    internal const long ANNOTATIONS_DEFAULT_HIGHLIGHTER_4_ID = 5L;

    /// <summary>
    /// Table and column constants; each *_COL_ID numbers its attribute in the order TableModel adds
    /// them, from 1 to 28.
    /// </summary>
    internal const string ANNOTATION_TABLE_NAME_WCHAR = "annotations";

    internal const long ANNOTATION_TITLE_COL_ID = 1L;
    internal const string ANNOTATION_TITLE_COL_WCHAR = "title";
    internal const long ANNOTATION_ACTIVE_COL_ID = 2L;
    internal const string ANNOTATION_ACTIVE_COL_WCHAR = "active";
    internal const long ANNOTATION_CONTENT_COL_ID = 3L;
    internal const string ANNOTATION_CONTENT_COL_WCHAR = "content";
    internal const long ANNOTATION_ICON_COL_ID = 4L;
    internal const string ANNOTATION_ICON_COL_WCHAR = "icon";
    internal const long ANNOTATION_DEPRECATED_DOCID_COL_ID = 5L;
    internal const string ANNOTATION_DEPRECATED_DOCID_COL_WCHAR = "docid";
    internal const long ANNOTATION_DEPRECATED_DOCID_VERSION_COL_ID = 6L;
    internal const string ANNOTATION_DEPRECATED_DOCID_VERSION_COL_WCHAR = "docid_version";
    internal const long ANNOTATION_DEPRECATED_DOC_TYPE_COL_ID = 7L;
    internal const string ANNOTATION_DEPRECATED_DOC_TYPE_COL_WCHAR = "document_type";
    internal const long ANNOTATION_DEPRECATED_BOOK_BEGIN_COL_ID = 8L;
    internal const string ANNOTATION_DEPRECATED_BOOK_BEGIN_COL_WCHAR = "book_begin";
    internal const long ANNOTATION_DEPRECATED_CHAPTER_BEGIN_COL_ID = 9L;
    internal const string ANNOTATION_DEPRECATED_CHAPTER_BEGIN_COL_WCHAR = "chapter_begin";
    internal const long ANNOTATION_DEPRECATED_VERSE_BEGIN_COL_ID = 10L;
    internal const string ANNOTATION_DEPRECATED_VERSE_BEGIN_COL_WCHAR = "verse_begin";
    internal const long ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_ID = 11L;
    internal const string ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR = "record_begin";
    internal const long ANNOTATION_DEPRECATED_OFFSET_BEGIN_COL_ID = 12L;
    internal const string ANNOTATION_DEPRECATED_OFFSET_BEGIN_COL_WCHAR = "offset_begin";
    internal const long ANNOTATION_DEPRECATED_BOOK_END_COL_ID = 13L;
    internal const string ANNOTATION_DEPRECATED_BOOK_END_COL_WCHAR = "book_end";
    internal const long ANNOTATION_DEPRECATED_CHAPTER_END_COL_ID = 14L;
    internal const string ANNOTATION_DEPRECATED_CHAPTER_END_COL_WCHAR = "chapter_end";
    internal const long ANNOTATION_DEPRECATED_VERSE_END_COL_ID = 15L;
    internal const string ANNOTATION_DEPRECATED_VERSE_END_COL_WCHAR = "verse_end";
    internal const long ANNOTATION_DEPRECATED_RECORD_END_COL_ID = 16L;
    internal const string ANNOTATION_DEPRECATED_RECORD_END_COL_WCHAR = "record_end";
    internal const long ANNOTATION_DEPRECATED_OFFSET_END_COL_ID = 17L;
    internal const string ANNOTATION_DEPRECATED_OFFSET_END_COL_WCHAR = "offset_end";
    internal const long ANNOTATION_DEPRECATED_START_PHRASE_COL_ID = 18L;
    internal const string ANNOTATION_DEPRECATED_START_PHRASE_COL_WCHAR = "start_phrase";
    internal const long ANNOTATION_DEPRECATED_END_PHRASE_COL_ID = 19L;
    internal const string ANNOTATION_DEPRECATED_END_PHRASE_COL_WCHAR = "end_phrase";
    internal const long ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_ID = 20L;
    internal const string ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_WCHAR = "invalid_recovery";
    internal const long ANNOTATION_DEPRECATED_WORD_SPAN_COL_ID = 21L;
    internal const string ANNOTATION_DEPRECATED_WORD_SPAN_COL_WCHAR = "total_word_span";
    internal const long ANNOTATION_DEPRECATED_VERSIFICATION_COL_ID = 22L;
    internal const string ANNOTATION_DEPRECATED_VERSIFICATION_COL_WCHAR = "versification";
    internal const long ANNOTATION_CREATED_DATE_COL_ID = 23L;
    internal const string ANNOTATION_CREATED_DATE_COL_WCHAR = "created_date";
    internal const long ANNOTATION_MODIFIED_DATE_COL_ID = 24L;
    internal const string ANNOTATION_MODIFIED_DATE_COL_WCHAR = "modified_date";
    internal const long ANNOTATION_DELETED_DATE_COL_ID = 25L;
    internal const string ANNOTATION_DELETED_DATE_COL_WCHAR = "deleted_date";
    internal const long ANNOTATION_USER_SORT_INDEX_COL_ID = 26L;
    internal const string ANNOTATION_USER_SORT_INDEX_COL_WCHAR = "user_sort_index";
    internal const long ANNOTATION_TYPE_ID_COL_ID = 27L;
    internal const string ANNOTATION_TYPE_ID_COL_WCHAR = "annotation_type_id";
    internal const long ANNOTATION_IMPORTED_INFORMATION_COL_ID = 28L;
    internal const string ANNOTATION_IMPORTED_INFORMATION_COL_WCHAR = "imported_information";

    /// <summary>
    /// SetLocationAsDocumentLocation posts the added-data notification after a successful append.
    /// </summary>
    internal const string ANNOTATIONS_DELETED_DATA_NOTIFICATION_WCHAR = "DeletedAnnotationData";
    internal const string ANNOTATIONS_ADDED_DATA_NOTIFICATION_WCHAR = "AddedAnnotationData";

    /// <summary>
    /// Titles longer than this are truncated by SetTitle.
    /// </summary>
    internal const int ANNOTATIONS_MAX_TITLE_LENGTH = 200;

    /// <summary>
    /// Placeholder record/offset value written by set_DeprecatedLocationInfo; because it is
    /// positive, IsWordBasedAnnotation reports true once a document id is also set.
    /// </summary>
    internal const long DEPRECATED_DUMMY_RECORD_OFFSET = 10L;
    internal const long DEPRECATED_DUMMY_DOCID_VERSION = 0L;

    //------------------ not orm persisted --------------------
    internal static otString ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME = null;
    /// <summary>
    /// Mapping names filled lazily from the data model: the tag names by
    /// BuildAnnotationsToTagMappingTableStrings, and the category and highlighter columns by their
    /// own getters. Null means not resolved yet.
    /// </summary>
    internal static otString MAPPING_TO_TAGS_COLUMN_NAME = null;
    internal static otString MAPPING_TO_ANNOTATIONS_COLUMN_NAME = null;
    internal static otString ANNOTATION_TO_CATEGORY_MAPPING_COLUMN_NAME = null;
    internal static otString ANNOTATION_TO_HIGHLIGHTER_MAPPING_COLUMN_NAME = null;
    /// <summary>
    /// Lazily built table model shared by all instances; GetTableName reads it directly and relies
    /// on the constructor's TableName() call having built it.
    /// </summary>
    internal static otTableModel mTableModel = null;
    /// <summary>
    /// Cached SELECT text built on first call by AllColumnsQuery.
    /// </summary>
    static otString mAllColumnsQuery = null;

// END Constants

// BEGIN Member data
    IVerseRange _verseRange;
    private ot_DeprecatedBookLocation m_DeprecatedCachedLocation;
    private ot_DeprecatedBookLocation m_DeprecatedCachedEndLocation;
    /// <summary>
    /// Holds the first non-null result of GetHighlighter for GetCachedHighlighter.
    /// </summary>
    private otAnnotationHighlighter mCachedHighlighter;

    /// <summary>
    /// Accessor taken from the manager's data context; set_DeprecatedLocationInfo writes nothing
    /// unless it is set.
    /// </summary>
    private otSyncDataAccessor mAccessor;
    /// <summary>
    /// Manager used to resolve related categories, highlighters, tags and locations, and to open
    /// transactions.
    /// </summary>
    private otAnnotationManager mManager;
    private int mIsWordBased;

// END Member data

// BEGIN Member methods

    public otAnnotation(long iuid, otAnnotationManager manager) :
    base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
    {
        mManager = manager;
        m_DeprecatedCachedLocation = null;
        m_DeprecatedCachedEndLocation = null;
        mCachedHighlighter = null;
        // The accessor is cached once here, at construction.
        mAccessor = manager.GetManagedDataContext().GetAccessor();
        mIsWordBased = -1;
    }

    /**
     * Creates the annotation described by a content tab data string.
     */
    public static otAnnotation CreateFromDataString(otString dataString)
    {
        otAnnotation annotation = null;
        otDictionary values = new otDictionary();
        // Parses the string produced by GetDataStringForContentTab, for example
        // "Class:Annotation|id:42", splitting pairs on "|" and keys from values on ":". Only the
        // id entry is used, and the result is null when that entry is absent or not held as an
        // otInt64.
        values.AddKeyValuePairsFromDelimitedString(dataString.ToOTMutableString(), "|", ":");
        otInt64 annotationId = values.GetValueForKey("id") as otInt64;
        if (annotationId != null)
        {
            // The annotation is created through the shared manager instance, not a caller-supplied
            // manager.
            annotation = otAnnotationManager.Instance().CreateExistingManagedAnnotationHavingId(annotationId.GetValue());
        }
        return annotation;
    }

/*
     * Icon for the annotation
     */
    public virtual otString GetIconString()
    {
        // Numeric values are treated as unset as well, so this method returns a file name and
        // never an icon number.
        otString retval = Get_IconString();
        if (retval == null || retval.IsNumber())
        {
            retval = otString.CreateString("Annotation_Inline_Default_Note_Icon.png");
        }
        return retval;
    }

    /**
     * Icon for the annotation
     */
    public virtual void SetIconString(otString iconString)
    {
        // Stores the value as given, numbers included; reading it back through GetIconString turns
        // a number into the default icon name.
        Set_IconString(iconString);
    }


    // Public static

    /**
     * @return A string containing column name to use to identify the column that the id of annotation objects reside in when in a mapping table
     */
    public static otString GetAnnotationsToTagMappingColNameString()
    {
        // Resolves the mapping names first; the result stays null if the data model is
        // unavailable.
        BuildAnnotationsToTagMappingTableStrings();
        return MAPPING_TO_ANNOTATIONS_COLUMN_NAME;
    }

    /**
     * Generates and saves the global static strings: ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME, MAPPING_TO_TAGS_COLUMN_NAME, and
     * MAPPING_TO_ANNOTATIONS_COLUMN_NAME
     */
    public static void BuildAnnotationsToTagMappingTableStrings()
    {
        otAnnotationManager manager = otAnnotationManager.Instance();
        // Resolution is retried until all three names are set, so a call made before the manager
        // or data model exists leaves them null for a later call.
        if (ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME == null || MAPPING_TO_TAGS_COLUMN_NAME == null ||
            MAPPING_TO_ANNOTATIONS_COLUMN_NAME == null
        )
            if (manager != null)
            {
                otDataModel model = otAnnotationManager.DataModel();
                if (model != null)
                {
                    otTableModel tableModel = model.GetTableModel(TableName());
                    otArray<otTableModelRelationship> relationships = tableModel.GetAllRelationships();
                    if (relationships != null)
                    {
                        int count = relationships.Length();
                        for (int i = 0; i < count; i++)
                        {
                            otTableModelRelationship relationship = relationships.GetAt(i);

                            // Every relationship from annotations to user tags is visited without
                            // stopping, so if several match, the last one wins. The table name and
                            // the tag column come from the inverse side, and the annotation column
                            // comes from the forward side.
                            if (relationships != null && relationship.GetDestinationTable() != null &&
                                relationship.GetDestinationTable().GetTableName().Equals(otAnnotationUserTag.TableName(),
                                                                                         true)
                            )
                            {
                                otTableModelRelationship inverseRelationship = relationship.GetInverseRelationship();
                                ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME =
                                    inverseRelationship.GetToManyInverseMappingTableName();
                                MAPPING_TO_TAGS_COLUMN_NAME =
                                    inverseRelationship.GetToManyAndInverseMappingTableIdColName();
                                MAPPING_TO_ANNOTATIONS_COLUMN_NAME =
                                    relationship.GetToManyAndInverseMappingTableIdColName();
                            }
                        }
                    }
                }
            }
    }
    // Overridden methods
    public override otString GetTableName()
    {
        // Reads the static model directly; the constructor's TableName() call has built it before
        // any instance exists.
        return mTableModel.GetTableName();
    }
    /**************************** static Methods ****************************/
    public static otString TableName()
    {
        // Goes through TableModel, so the first call builds the model.
        return TableModel().GetTableName();
    }
    public static otTableModel TableModel()
    {
        // Built once, on the first call. Each attribute is created, configured and added in the
        // column order of the *_COL_ID constants.
        if (mTableModel == null)
        {
            mTableModel = new otTableModel(ANNOTATION_TABLE_NAME_WCHAR);

            otTableModelAttribute attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_TITLE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_ACTIVE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            // New rows default to active.
            attribute.SetDefaultValue(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_CONTENT_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            // Content defaults to an empty string rather than null.
            otString defaultValue = otString.CreateString("");
            attribute.SetDefaultValue(defaultValue);
            defaultValue = null;
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_ICON_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_DOCID_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_DOCID_VERSION_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_DOC_TYPE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_BOOK_BEGIN_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_CHAPTER_BEGIN_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_VERSE_BEGIN_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_OFFSET_BEGIN_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_BOOK_END_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_CHAPTER_END_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_VERSE_END_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_RECORD_END_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_OFFSET_END_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_START_PHRASE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_END_PHRASE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_WORD_SPAN_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DEPRECATED_VERSIFICATION_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_CREATED_DATE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            // Created and modified dates are the only required columns in this table.
            attribute.SetOptional(false);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_MODIFIED_DATE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(false);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_DELETED_DATE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            // The deleted date defaults to zero.
            attribute.SetDefaultValue(0L);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_USER_SORT_INDEX_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetDefaultValue(99999L);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_TYPE_ID_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            // The type id defaults to 1, ANNOTATIONS_NOTE_TYPE_ID.
            attribute.SetDefaultValue(1L);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_IMPORTED_INFORMATION_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;
        }
        return mTableModel;
    }

    public static otString GetCategoryMappingColumnName()
    {
        // Resolved once, from the relationship whose destination is the categories table. The
        // inverse side's id column names the column on this annotation row that holds the category
        // id, which GetCategory reads. It stays null, and is searched for again on the next call,
        // if there is no model or no matching relationship with an inverse.
        if (ANNOTATION_TO_CATEGORY_MAPPING_COLUMN_NAME == null)
        {
            otDataModel model = otAnnotationManager.DataModel();
            if (model != null)
            {
                otTableModel tableModel = model.GetTableModel(TableName());
                otArray<otTableModelRelationship> relationships = tableModel.GetAllRelationships();

                if (relationships != null)
                {
                    int count = relationships.Length();
                    for (int i = 0; i < count; i++)
                    {
                        otTableModelRelationship relationship = relationships.GetAt(i);

                        if (relationships != null && relationship.GetDestinationTable() != null &&
                            relationship.GetDestinationTable().GetTableName().Equals(
                                otAnnotationCategory.TableName(), true)
                        )
                        {
                            otTableModelRelationship inverseRelationship = relationship.GetInverseRelationship();
                            if (inverseRelationship != null)
                            {
                                ANNOTATION_TO_CATEGORY_MAPPING_COLUMN_NAME =
                                    inverseRelationship.GetToManyAndInverseMappingTableIdColName();
                                break;
                            }
                        }
                    }
                }
            }
        }
        return ANNOTATION_TO_CATEGORY_MAPPING_COLUMN_NAME;
    }
    public static otString GetHighlighterMappingColumnName()
    {
        // Same lookup as GetCategoryMappingColumnName, against the highlighters table; the result
        // names the column that GetHighlighter, SetHighlighter and BrushId use on this row.
        if (ANNOTATION_TO_HIGHLIGHTER_MAPPING_COLUMN_NAME == null)
        {
            otDataModel model = otAnnotationManager.DataModel();
            if (model != null)
            {
                otTableModel tableModel = model.GetTableModel(TableName());
                otArray<otTableModelRelationship> relationships = tableModel.GetAllRelationships();

                if (relationships != null)
                {
                    int count = relationships.Length();
                    for (int i = 0; i < count; i++)
                    {
                        otTableModelRelationship relationship = relationships.GetAt(i);

                        if (relationships != null && relationship.GetDestinationTable() != null &&
                            relationship.GetDestinationTable().GetTableName().Equals(
                                otAnnotationHighlighter.TableName(), true)
                        )
                        {
                            otTableModelRelationship inverseRelationship = relationship.GetInverseRelationship();
                            if (inverseRelationship != null)
                            {
                                ANNOTATION_TO_HIGHLIGHTER_MAPPING_COLUMN_NAME =
                                    inverseRelationship.GetToManyAndInverseMappingTableIdColName();
                                break;
                            }
                        }
                    }
                }
            }
        }
        return ANNOTATION_TO_HIGHLIGHTER_MAPPING_COLUMN_NAME;
    }
    // Public
    // Getters and Setters
    /**
     * @return The category for this annotation, which could be the root annotation category.
     */
    public virtual otAnnotationCategory GetCategory()
    {
        otAnnotationCategory category = null;

        // A zero or negative id means no category link; a missing manager also yields null.
        long categoryId = getInt64AtColumnNamed(GetCategoryMappingColumnName());
        if (categoryId > 0 && mManager != null)
        {
            category = mManager.CreateExistingManagedCategoryHavingId(categoryId);
        }

        return category;
    }

    public static otString GetTypeNameForId(long typeId, bool pluralForm)
    {
        otMutableString outString = otMutableString.CreateMutableString();

        // Ids must match exactly, so a combined mask such as ANNOTATIONS_ALL_TYPE_ID (273) falls
        // to the generic annotation wording.
        if (pluralForm)
        {
            if (typeId == ANNOTATIONS_BOOKMARK_TYPE_ID)
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_bookmarks"));
            }
            else if (typeId == ANNOTATIONS_NOTE_TYPE_ID)
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_notes"));
            }
            else if (typeId == ANNOTATIONS_HIGHLIGHT_TYPE_ID)
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_highlights"));
            }
            else if (typeId == ANNOTATIONS_RIBBON_TYPE_ID)
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_book_ribbons"));
            }
            else
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_annotations"));
            }
        }
        else
        {
            if (typeId == ANNOTATIONS_BOOKMARK_TYPE_ID)
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_bookmark"));
            }
            else if (typeId == ANNOTATIONS_NOTE_TYPE_ID)
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_note"));
            }
            else if (typeId == ANNOTATIONS_HIGHLIGHT_TYPE_ID)
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_highlight"));
            }
            else if (typeId == ANNOTATIONS_RIBBON_TYPE_ID)
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_book_ribbon"));
            }
            else
            {
                outString.Strcpy(IoC.Get<ILocalization>().Localize("ann_type_name_annotation"));
            }
        }
        return outString.ToOTString();
    }

    public virtual otString GetIconImageName()
    {
        otString retval = GetIconString();

        if (retval != null && retval.Length() > 0)
        {
            // A numeric string equal to 113 maps to the default note SVG, any other number is
            // returned unchanged, and a non-numeric value is returned as an icon name.
            otInt64 iconId = retval.ToOTInt64();
            if (iconId != null)
            {
                const int DEFAULT_ANNOTATION_ICON_ID = 113;
                if ((int)iconId.GetValue() == DEFAULT_ANNOTATION_ICON_ID)
                {
                    retval = otString.CreateString("default_note.svg");
                }
            }
            else // we will assume its the name of an icon
            {
                return retval;
            }
        }
        return retval;
    }


    public virtual otString GetTitle()
    {
        otString title = Get_Title();
        // Stricmp ignores case, so a stored title that matches the marker in any case reads as
        // empty.
        if (title != null && core.talleVia.types.otStringUtilities.Stricmp(title, ANNOTATION_MISSING_TITLE) == 0)
        {
            title = otString.StringWithWChars("");
        }
        return title;
    }

    /**
     * @param title Title for the annotation
     */
    public virtual void SetTitle(otString title)
    {
        // Titles over ANNOTATIONS_MAX_TITLE_LENGTH are truncated before storing.
        if (title != null && title.Length() > ANNOTATIONS_MAX_TITLE_LENGTH)
        {
            title = title.Substring(0, ANNOTATIONS_MAX_TITLE_LENGTH - 1);
        }
        if (title != null && title.Length() > 0)
        {
            Set_Title(title);
        }
        else
        {
            // A null or empty title is stored as the missing-title marker, which GetTitle turns
            // back into an empty string.
            Set_Title(otString.StringWithWChars(ANNOTATION_MISSING_TITLE));
        }
    }
    /**
     * @return The icon associated with the annotation
     */
    public virtual otImage GetIcon()
    {
        otImage image = null;
        otMutableString iconName = otMutableString.CreateMutableString();

        //Annotation default icon
        switch (GetAnnotationTypeId())
        {
            // Notes use the stored icon. A name goes to the named-image lookup below, 113 selects
            // the default note icon, and any other number is fetched directly from the image
            // manager by id.
            case ANNOTATIONS_NOTE_TYPE_ID:
                otString iconStringToUse = GetIconString();
                if (iconStringToUse != null && iconStringToUse.Length() > 0)
                {
                    otInt64 iconId = iconStringToUse.ToOTInt64();
                    if (iconId == null)
                    {
                        iconName.Append(iconStringToUse);
                    }
                    else
                    {
                        int icon = (int)iconId.GetValue();
                        const int DEFAULT_ANNOTATION_ICON_ID = 113;
                        if (icon == DEFAULT_ANNOTATION_ICON_ID)
                        {
                            iconName.Append("Annotation_Inline_Default_Note_Icon.png");
                        }
                        else
                        {
                            image = otImageManager.Instance().GetImageForId(icon);
                        }
                    }
                }
                break;

            // Highlight, bookmark and ribbon types use fixed icon names; any other type id leaves
            // the name empty and ends in the default icon.
            case ANNOTATIONS_HIGHLIGHT_TYPE_ID:
                iconName.Append("Annotation_Inline_Highlight_Note_Icon.png");
                break;

            case ANNOTATIONS_BOOKMARK_TYPE_ID:
                iconName.Append("Annotation_Inline_Bookmark_Note_Icon.png");
                break;

            case ANNOTATIONS_RIBBON_TYPE_ID:
                iconName.Append("grid_ribbon.png");
                break;
        }

        // Named images are cached in the image manager, keyed by the platform string of their
        // name; on a miss the image is loaded and handed to the cache.
        if ((image == null) && iconName.Length() > 0)
        {
            image = otImageManager.Instance().GetImageForHash(iconName.ToPlatformString());
            if (image == null)
            {
                image = otImage.GetNamedImage(iconName);
                otImageManager.Instance().AddImageForHash_TransferOwnership(iconName.ToPlatformString(), image);
            }
        }
        // Final fallback, also reached when an id lookup or a named load produced no image.
        if (image == null)
        {
            iconName.Clear();
            iconName.Append("Annotation_Inline_Default_Note_Icon.png");

            image = otImageManager.Instance().GetImageForHash(iconName.ToPlatformString());
            if (image == null)
            {
                image = otImage.GetNamedImage(iconName);
                otImageManager.Instance().AddImageForHash_TransferOwnership(iconName.ToPlatformString(), image);
            }
        }
        iconName = null;

        return image;
    }


    public virtual int GetIconId()
    {
        int iconId = 0;
        otString iconString = GetIconString();
        if (iconString != null && iconString.ToOTInt64() != null)
        {
            // GetIconString returns a file name in most cases, so the conversion result is
            // checked before this line and a non-numeric string leaves the id at 0.
            iconId = (int)iconString.ToOTInt64().GetValue();
        }

        return iconId;
    }

    /*
     * Annotation type ID
     */
    public virtual string GetAnnotationTypeString()
    {
        // Starts with the generic type word and replaces it for the four known type ids; each
        // comparison reads the type column again.
        string type = IoC.Get<ILocalization>().Localize("annotation_type_annotation");

        if (GetAnnotationTypeId() == ANNOTATIONS_BOOKMARK_TYPE_ID)
        {
            type = IoC.Get<ILocalization>().Localize("annotation_type_bookmark");
        }
        else if (GetAnnotationTypeId() == ANNOTATIONS_NOTE_TYPE_ID)
        {
            type = IoC.Get<ILocalization>().Localize("annotation_type_note");
        }
        else if (GetAnnotationTypeId() == ANNOTATIONS_HIGHLIGHT_TYPE_ID)
        {
            type = IoC.Get<ILocalization>().Localize("annotation_type_highlight");
        }
        else if (GetAnnotationTypeId() == ANNOTATIONS_RIBBON_TYPE_ID)
        {
            type = IoC.Get<ILocalization>().Localize("annotation_type_ribbon");
        }

        return type;
    }

    public virtual otString GetContentWithXBTagsAddedForVerseReferences()
    {
        otString content = GetContent();
        return GetContentWithXBTagsAddedForVerseReferences(content);
    }

    public virtual otString GetContentWithXBTagsAddedForVerseReferences(otString content)
    {
        // Null content returns null rather than an empty string.
        if (content != null)
        {
            otMutableString mcontent = content.ToOTMutableString();
            // Verse references are parsed from the start of the content.
            otVerseReferenceParser.GetInstance().Parse(mcontent, 0);
            return mcontent.ToOTString();
        }
        return null;
    }

    // Implemented Methods

    public virtual otAnnotationHighlighter GetHighlighter()
    {
        otAnnotationHighlighter highlighter = null;

        // The id comes from this row's highlighter mapping column; zero or negative means no
        // highlighter.
        long highlighterId = getInt64AtColumnNamed(GetHighlighterMappingColumnName());
        if (highlighterId > 0 && mManager != null)
        {
            highlighter = mManager.CreateExistingManagedHighlighterHavingId(highlighterId);
        }
        return highlighter;
    }

    public virtual void SetHighlighter(otAnnotationHighlighter highlighter)
    {
        // Null clears the link by storing -1, which GetHighlighter treats as no highlighter; the
        // change is saved at once.
        long highlighterId = highlighter != null ? highlighter.GetObjectId() : -1;
        putInt64AtColumnNamed(GetHighlighterMappingColumnName(), highlighterId);
        Save();
    }

    public virtual otAnnotationHighlighter GetCachedHighlighter()
    {
        // Only a non-null result is kept, so an annotation without a highlighter queries again on
        // each call. The cached object is passed to SetLockedToCachedValues, which in
        // otAnnotationHighlighter resets that object's cached name, active and brush fields.
        if (mCachedHighlighter == null)
        {
            mCachedHighlighter = GetHighlighter();
            if (mCachedHighlighter != null)
            {
                mCachedHighlighter.SetLockedToCachedValues(true);
            }
        }
        return mCachedHighlighter;
    }

    public static otString AllColumnsQuery()
    {
        if (mAllColumnsQuery == null)
        {
            // The positional %1$@ placeholder takes the table name, giving "SELECT * FROM
            // annotations WHERE rowid = ?", with the rowid left as a parameter.
            mAllColumnsQuery = otString.StringWithFormat("SELECT * FROM %1$@ WHERE rowid = ?", TableName().ToPlatformString());
        }
        return mAllColumnsQuery;
    }

    /**
     * Sets the location of this annotation with a document location. If only a start location is passed, then the end location will be set to the same. This method will also optionally set the deprecated fields for those working with older code which depends on the deprecated location info.
     *
     * @param startLocation
     * @param endLocation
     * @param setDeprecatedItems
     * @return
     */
    public virtual bool SetLocationAsDocumentLocation(otDocumentLocation startLocation, otDocumentLocation endLocation, bool setDeprecatedItems)
    {
        bool result = false;
        if (startLocation == null)
        {
            // A null start is an error, while a null end produces a single-point location.
            throw new otArgumentNullException("startLocation");
        }

        if (endLocation == null)
        {
            endLocation = startLocation;
        }

        // Both word and verse forms are derived. The verse forms are passed on to AppendLocation,
        // and the word forms decide whether anything is stored.
        otVerseLocation startVerseLocation = startLocation.CreateVerseLocation();
        otVerseLocation endVerseLocation = endLocation.CreateVerseLocation();
        otEPubWordLocation startWordLocation = startLocation.CreateWordLocation();
        otEPubWordLocation endWordLocation = endLocation.CreateWordLocation();

        // actual text needed for all of this - so we can get word id's and printed versions of the text
        otDocument doc = (startWordLocation == null) ? null : otLibrary.Instance().GetDocumentFromProductId(startWordLocation.GetProductId());

        // Only word-based input is stored here: without both word locations and a library
        // document, result stays false and no notification is posted.
        if (startWordLocation != null && endWordLocation != null && doc != null)
        {
            if (startWordLocation.GetBlockId() == endWordLocation.GetBlockId())
            {
                // Start and end in the same block give one location with index 0.
                result = AppendLocation(doc, startWordLocation, endWordLocation, startVerseLocation, endVerseLocation, 0, setDeprecatedItems);
            }
            else
            {
                // foreach block - we will need to split out if the start and end locations are in different blocks

                long productId = startWordLocation.GetProductId();
                // An annotation spanning several blocks is split into one location per block, each
                // with its own word range and index. Example: start at block 4 word 10, end at
                // block 6 word 3, with 20 words in block 4, gives block 4 words 10-19 (index 0),
                // all of block 5 (index 1) and block 6 words 0-3 (index 2).
                otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(productId);
                long locationIndex = 0;

                // Without the main ePub resource nothing is appended and the call returns false.
                if (resource != null)
                {
                    otEPubBlockIndex index = resource.GetBlockIndex();
                    otEPubBibleInfo infoForDocument = resource.GetVerseData();

                    for (long blockCounter = startWordLocation.GetBlockId(); blockCounter <= endWordLocation.GetBlockId(); blockCounter++)
                    {
                        otEPubBlockElement block = index.GetBlockWithBlockId(blockCounter);
                        otVerseLocation curStartVerseLocation = startVerseLocation;
                        otVerseLocation curEndVerseLocation = endVerseLocation;
                        // Index of the block's last word; word positions here are inclusive.
                        long lastWordIndex = (long)block.GetNumWordsInBlock() - 1;
                        long curStartWord = 0;
                        long curEndWord = 0;

                        if (blockCounter == startWordLocation.GetBlockId())
                        {
                            // With verse data, the first block ends at the verse of its last word
                            // instead of the overall end verse.
                            if (resource.HasVerseData())
                            {
                                otEPubWordLocation endOfBlockWordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, blockCounter, (long)lastWordIndex);
                                curEndVerseLocation = infoForDocument.GetVerseAtWordLocation(endOfBlockWordLocation);
                            }

                            curStartWord = startWordLocation.GetWordCountInBlock();
                            curEndWord = lastWordIndex;
                        }
                        else if (blockCounter == endWordLocation.GetBlockId())
                        {
                            // Likewise, the last block starts at the verse of its first word.
                            if (resource.HasVerseData())
                            {
                                otEPubWordLocation startOfBlockWordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, blockCounter, 0);
                                curStartVerseLocation = infoForDocument.GetVerseAtWordLocation(startOfBlockWordLocation);
                            }

                            curStartWord = 0;
                            curEndWord = (long)endWordLocation.GetWordCountInBlock();
                        }
                        else
                        {
                            // Middle blocks take both verses from their own first and last words.
                            if (resource.HasVerseData())
                            {
                                otEPubWordLocation startOfBlockWordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, blockCounter, 0);
                                otEPubWordLocation endOfBlockWordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, blockCounter, lastWordIndex);

                                curStartVerseLocation = infoForDocument.GetVerseAtWordLocation(startOfBlockWordLocation);
                                curEndVerseLocation = infoForDocument.GetVerseAtWordLocation(endOfBlockWordLocation);
                            }

                            curStartWord = 0;
                            curEndWord = (long)lastWordIndex;
                        }

                        otEPubWordLocation curStartWordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, blockCounter, (long)curStartWord);
                        otEPubWordLocation curEndWordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, blockCounter, (long)curEndWord);

                        // Only the last block passes the deprecated flag on, so the deprecated
                        // summary is built once, after the earlier blocks' locations have been
                        // appended.
                        bool shouldSetDeprecated = (blockCounter == endWordLocation.GetBlockId());

                        // result is overwritten for each block, so the return value and the
                        // notification reflect the last block's append.
                        result = AppendLocation(doc, curStartWordLocation, curEndWordLocation, curStartVerseLocation, curEndVerseLocation, locationIndex++, shouldSetDeprecated && setDeprecatedItems);
                    }
                }
            }
        }

        if (result)
        {
            // Posted with the manager as the sender and this annotation as the object.
            otNotificationCenter.Instance().PostNotification(mManager, ANNOTATIONS_ADDED_DATA_NOTIFICATION_WCHAR, this);
        }

        return result;
    }

    /**
     * Updates the deprecated location fields from the current locations of this annotation.
     * @return YES if the deprecated location fields were saved
     */

    public virtual bool Update_DeprecatedLocationInfo()
    {
        // Uses the filtered, block-ordered locations: the start comes from the first and the end
        // from the last, so a multi-block annotation is summarized as one span.
        otArray<otAnnotationLocation> locations = GetAnnotationLocations(true);
        if (locations != null && locations.Length() > 0)
        {
            otAnnotationLocation first = locations.GetFirst();
            otAnnotationLocation last = locations.GetLast();
            otDocumentLocation startLocation = first.GetDocumentLocation();
            otDocumentLocation endLocation = last.GetEndLocation();
            // The document comes from the first location's product; a null document still lets the
            // verse columns be written.
            otDocument doc = otLibrary.Instance().GetDocumentFromProductId(first.GetProductId());

            return set_DeprecatedLocationInfo(doc, startLocation.GetWordLocation(), endLocation.GetWordLocation(), startLocation.GetVerseLocation(), endLocation.GetVerseLocation());
        }
        return false;
    }

    /*
     * Sets the deprecated db fields when appending a location
     */
    private bool set_DeprecatedLocationInfo(otDocument doc, otEPubWordLocation startWordLocation, otEPubWordLocation endWordLocation, otVerseLocation startVerseLocation, otVerseLocation endVerseLocation)
    {
        bool result = false;
        if (mAccessor != null)
        {
            // Verse columns are written only for the sides that are known; an unknown side keeps
            // its earlier values.
            if (startVerseLocation != null)
            {
                Set_DeprecatedBookBegin((startVerseLocation != null) ? startVerseLocation.GetBook() : -1);
                Set_DeprecatedChapterBegin((startVerseLocation != null) ? startVerseLocation.GetChapter() : -1);
                Set_DeprecatedVerseBegin((startVerseLocation != null) ? startVerseLocation.GetVerse() : -1);
            }

            if (endVerseLocation != null)
            {
                Set_DeprecatedBookEnd((endVerseLocation != null) ? endVerseLocation.GetBook() : -1);
                Set_DeprecatedChapterEnd((endVerseLocation != null) ? endVerseLocation.GetChapter() : -1);
                Set_DeprecatedVerseEnd((endVerseLocation != null) ? endVerseLocation.GetVerse() : -1);
            }

            long documentId = 0;
            // Word-based input with a known document records the document's deprecated id plus
            // phrase and word-span data.
            if (startWordLocation != null && endWordLocation != null && doc != null)
            {
                documentId = doc.Get_DeprecatedDocId();

                // Locations are read again here; AppendLocation reaches this path only after its
                // location has been saved and associated.
                otArray<otAnnotationLocation> locations = GetAnnotationLocations(true);
                if (locations != null && locations.Length() > 0)
                {
                    otAnnotationLocation first = locations.GetFirst();
                    otAnnotationLocation last = locations.GetLast();

                    long totalWordsInAnnotation = 0;

                    for (int i = 0; i < locations.Length(); i++)
                    {
                        // Example: two locations spanning 10 and 4 words give a total of 14.
                        totalWordsInAnnotation += locations.GetAt(i).GetTotalWordSpan();
                    }

                    Set_DeprecatedStartPhrase(first.GetStartPhrase());
                    Set_DeprecatedEndPhrase(last.GetEndPhrase());
                    Set_DeprecatedTotalWordSpan(totalWordsInAnnotation);
                }
                else
                {
                    // No locations despite word input: the document id is reset to 0 and a warning
                    // is logged, so the record/offset columns below become -1.
                    documentId = 0;
                    otString errorMessage = otString.CreateStringWithFormat("This annotation failed to set the deprecated word based location info when we expected it to have that info. AnnId: %1$lld", GetObjectId());
                    otLogger.Instance().LogWarning(errorMessage);
                }
            }
            Set_DeprecatedDocId(documentId);
            // The version column receives DEPRECATED_DUMMY_DOCID_VERSION (0) in both cases.
            Set_DeprecatedDocIdVersion(DEPRECATED_DUMMY_DOCID_VERSION);

            // A positive document id gets the placeholder value 10 for record and offset on both
            // ends, which makes IsWordBasedAnnotation report true; otherwise -1 marks them as
            // absent.
            if (documentId > 0)
            {
                const long DUMMY_RECORD_OFFSET = DEPRECATED_DUMMY_RECORD_OFFSET;

                Set_DeprecatedRecordBegin(DUMMY_RECORD_OFFSET);
                Set_DeprecatedOffsetBegin(DUMMY_RECORD_OFFSET);

                Set_DeprecatedRecordEnd(DUMMY_RECORD_OFFSET);
                Set_DeprecatedOffsetEnd(DUMMY_RECORD_OFFSET);
            }
            else
            {
                Set_DeprecatedRecordBegin(-1);
                Set_DeprecatedOffsetBegin(-1);

                Set_DeprecatedRecordEnd(-1);
                Set_DeprecatedOffsetEnd(-1);
            }

            // The method returns the result of saving the row.
            result = Save();
        }
        return result;
    }

    /**
     * Appends a location to this annotation
     *
     * @param doc  The book/document of the annotation, may be null but must not have a set productId if null.
     * @param startWordLocation  The starting word location of an annotation. All positions are inclusive.
     * @param endWordLocation    The ending word location of an annotation. All positions are inclusive.
     * @param startVerseLocation The verse location representation of the startWordLocation.
     * @param endVerseLocation   The verse location representation of the endWordLocation.
     * @return YES if the location was saved and associated with this annotation.
     */
    public virtual bool AppendLocation(otDocument doc, otEPubWordLocation startWordLocation, otEPubWordLocation endWordLocation, otVerseLocation startVerseLocation, otVerseLocation endVerseLocation, long locationIndex, bool setDeprecatedInfo)
    {
        bool result = false;
        // Requires either a complete verse range, or a document with a positive product id and
        // both word ends; any other input returns false without logging.
        if ((startVerseLocation != null && endVerseLocation != null) || (doc != null && doc.GetProductId() > 0 && startWordLocation != null && endWordLocation != null))
        {
            long newLocationId = -1;
            // Word data takes precedence over verse data when choosing how the id is derived.
            if (doc != null && doc.GetProductId() > 0 && startWordLocation != null && endWordLocation != null)
            {
                // The id is computed from the annotation id, the start block hash, the start and
                // end word counts and the location index.
                if (startWordLocation.GetBlockHash() != null && startWordLocation.GetBlockHash().Length() > 0)
                {
                    newLocationId = otAnnotationLocation.GetIUIDForWordBaseAnnotation(GetObjectId(), startWordLocation.GetBlockHash().ToOTString(), startWordLocation.GetWordCountInBlock(), endWordLocation.GetWordCountInBlock(), locationIndex);
                }
                else if (startWordLocation.GetBlockId() == -1 && startWordLocation.GetWordCountInBlock() == -1 && endWordLocation.GetBlockId() == -1 && endWordLocation.GetWordCountInBlock() == -1)
                {
                    //In the wild case where locations are still -1 we will create some ids that don't specify any of the location(blochk hash ==0).
                    newLocationId = core.sybeTor.annotations.otAnnotationLocation.GetIUIDForWordBaseAnnotation(GetObjectId(), otString.StringWithWChars(""), startWordLocation.GetWordCountInBlock(), endWordLocation.GetWordCountInBlock(), locationIndex);
                }
                else
                {
                    // Any other case leaves the id at -1, which later logs a generic failure.
                    otLogger.Instance().LogError("Updating annotation failed due to missing block hash on start location.");
                }
            }
            else if (startVerseLocation != null && endVerseLocation != null)
            {
                // A verse-based id is computed from the annotation id and the start and end book,
                // chapter and verse.
                newLocationId = otAnnotationLocation.GetIUIDForVerseBaseAnnotationAt(GetObjectId(), startVerseLocation.GetBook(), startVerseLocation.GetChapter(), startVerseLocation.GetVerse(), endVerseLocation.GetBook(), endVerseLocation.GetChapter(), endVerseLocation.GetVerse());
            }

            if (newLocationId > 0)
            {
                bool bShouldCreateNewObject = false;
                // First looks for a location already stored under this id.
                otAnnotationLocation newLocation = otAnnotationManager.Instance().CreateExistingManagedAnnotationLocationHavingId(newLocationId);

                if (newLocation != null)
                {
                    // bShouldCreateNewObject becomes true when the location already exists; it
                    // then selects the logging branch below instead of the field setup.
                    bShouldCreateNewObject = true;
                }
                else
                {
                    newLocation = otAnnotationManager.Instance().CreateNewManagedAnnotationLocationWithId(newLocationId);
                }
                if (newLocation != null)
                {
                    if (startVerseLocation != null && endVerseLocation != null)
                    {
                        // The verse range is set on both new and existing locations.
                        newLocation.SetVerseRange(startVerseLocation, endVerseLocation);
                    }

                    bool bNeedsTextListFetch = false;

                    if (doc != null && doc.GetProductId() > 0)
                    {
                        // Set the product id - This is the product that the word/verse information relates to
                        long productId = doc.GetProductId();
                        if (!bShouldCreateNewObject)
                        {
                            // For a new location, word fields are filled only if both ends carry a
                            // block id and a block hash longer than one character.
                            newLocation.SetLocationIndex(locationIndex);

                            if (startWordLocation.GetBlockId() != -1 && endWordLocation.GetBlockId() != -1 && startWordLocation.GetBlockHash() != null && startWordLocation.GetBlockHash().Length() > 1 &&
                                endWordLocation.GetBlockHash() != null && endWordLocation.GetBlockHash().Length() > 1)
                            {
                                bNeedsTextListFetch = true;
                                newLocation.SetBlockHash(startWordLocation.GetBlockHash().ToOTString());

                                long startWord = startWordLocation.GetWordCountInBlock();
                                long endWord = endWordLocation.GetWordCountInBlock();
                                newLocation.SetWordIndexBegin(startWord);
                                newLocation.SetWordIndexEnd(endWord);
                                newLocation.SetProductId(productId);
                                newLocation.SetProductTimestamp(doc.GetTimeStamp());
                                // Word positions are inclusive, so words 3 through 7 span (7 - 3)
                                // + 1 = 5.
                                newLocation.SetTotalWordSpan((endWord - startWord) + 1);
                            }
                            else
                            {
                                newLocation.SetProductTimestamp(doc.GetTimeStamp());
                                newLocation.SetProductId(productId);
                                // Without usable block data, the location is recorded against the
                                // document's timestamp and also takes that timestamp as its
                                // invalid-recovery value; IsInvalidForCurrentDocumentVersion then
                                // reports it invalid while the document keeps that timestamp.
                                newLocation.SetInvalidRecovery(doc.GetTimeStamp());
                            }
                        }
                        else
                        {
                            // An existing location counts as valid when its invalid-recovery value
                            // is 0; a valid duplicate logs a warning and an invalid one logs an
                            // error.
                            bool validMarker = newLocation.GetInvalidRecovery() == 0;
                            string annotationTitle;

                            if (GetTitle() != null)
                            {
                                annotationTitle = GetTitle().ToPlatformString();
                            }
                            else
                            {
                                annotationTitle = "(null)";
                            }
                            otString errorMessage = otString.CreateStringWithFormat("Annotation location %1$lli for annotation %2$lli:%3$@ in document %4$lli version %5$lli already exists and is %6$@.", newLocationId, GetObjectId(), annotationTitle, productId, doc.GetTimeStamp(), validMarker ? "valid" : "invalid");

                            if (validMarker)
                            {
                                otLogger.Instance().LogWarning(errorMessage, ANNOTATIONS_ROOT_CATEGORY_NAME);
                            }
                            else
                            {
                                otLogger.Instance().LogError(errorMessage, ANNOTATIONS_ROOT_CATEGORY_NAME);
                            }
                        }

                        // Add this new annotation to this version of the document. The object id of the annotation and the
                        // version of the otPub are added to the version info of the text for that document.
                        otAnnotationLocationVersionInfo.AddVersionInfoForLocationAndProductTimestamp(newLocation.GetObjectId(), doc.GetTimeStamp());
                    }

                    // Success needs both the save and the link to this annotation; the && skips
                    // the link when the save fails.
                    if (newLocation.Save() && otAnnotationManager.Instance().AssociateManagedDataObjects(newLocation, this))
                    {
                        result = true;
                        if (bNeedsTextListFetch)
                        {
                            // The id and flag are copied into locals so the background task
                            // depends only on them. The phrase lookup runs off the calling thread
                            // and this method returns true before it finishes; a failure there is
                            // only logged.
                            long annotationLocationId = newLocation.GetObjectId();
                            bool setDeprecated = setDeprecatedInfo;
                            System.Threading.Tasks.Task.Run(
                                () =>
                                {
                                    if (!otAnnotationLocation.AttemptToSetStartAndEndPhrase(annotationLocationId, setDeprecated))
                                    {
                                        otLogger.Instance().LogError(otString.StringWithFormat("Failed to set phrase start/end on annotation location %1$lli", annotationLocationId));
                                    }
                                });
                        }
                        else if (setDeprecatedInfo)
                        {
                            // Without a text fetch, the deprecated columns are refreshed
                            // synchronously when requested.
                            Update_DeprecatedLocationInfo();
                        }
                    }
                }
            }
            else
            {
                // Reached when no id could be derived.
                otLogger.Instance().LogError("Failed to append annotation location.");
            }
        }
        return result;
    }

    public virtual bool SetLocationAsVerseLocation(otVerseLocation startLocation, otVerseLocation endLocation)
    {
        if (startLocation == null)
        {
            // Same null rules as SetLocationAsDocumentLocation.
            throw new otArgumentNullException("startLocation");
        }

        if (endLocation == null)
        {
            endLocation = startLocation;
        }

        // No document or word data is passed, so AppendLocation uses the verse-based id, skips the
        // product fields and refreshes the deprecated columns synchronously. Unlike
        // SetLocationAsDocumentLocation, no added-data notification is posted.
        return AppendLocation(null, null, null, startLocation, endLocation, 0, true);
    }

    public virtual bool SetLocationAsVerseLocation(otVerseLocation verseLocation)
    {
        return SetLocationAsVerseLocation(verseLocation, null);
    }



    /**
     * Provides code with a way to determine if the annotation has word level information.
     *
     * @return
     */
    public virtual bool IsWordBasedAnnotation()
    {
        // The three deprecated column reads run inside one manager transaction.
        mManager.beginTransaction();
        long documentID = Get_DeprecatedDocId();
        long startLocation = Get_DeprecatedRecordBegin();
        long startOffset = Get_DeprecatedOffsetBegin();
        // Making assumption: if document ID is valid, start and end will be valid.
        bool result = (documentID > 0) && ((startLocation > 0) && (startOffset > 0));
        mManager.endTransaction();
        return result;
    }

    /**
     * @param start
     * @param end
     * @return returns YES if this annotation falls within the location range provided by start and end
     */
    public virtual bool OccursInLocationRange(otDocumentLocation start, otDocumentLocation end)
    {
        // Null bounds, or a product without a main ePub resource, never match.
        if (start == null || end == null)
        {
            return false;
        }
        bool result = false;

        otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
        if (resource == null)
        {
            return false;
        }

        bool bIsWordBase = IsWordBasedAnnotation();
        // A check is made only if the book has verse data or the annotation is word-based;
        // otherwise the result is false.
        if (resource.HasVerseData() || bIsWordBase)
        {
            // Uses the block-ordered locations that are valid for the current book version.
            otArray<otAnnotationLocation> locations = GetAnnotationLocations(true, false);

            otVerseLocation startVerse = start.GetVerseLocation();
            otVerseLocation endVerse = end.GetVerseLocation();

            otEPubWordLocation startWordLocation = start.GetWordLocation();
            otEPubWordLocation endWordLocation = end.GetWordLocation();

            if (locations != null && locations.Length() > 0)
            {
                for (int i = 0; i < locations.Length(); i++)
                {
                    otAnnotationLocation loc = locations.GetAt(i);

                    // Verse-based annotations are tested for verse overlap and word-based ones for
                    // word overlap; the loop stops at the first overlapping location.
                    if (!bIsWordBase)
                    {
                        result = loc.OverlapsLocationRange(startVerse, endVerse);
                    }
                    else
                    {
                        result = loc.OverlapsLocationRange(startWordLocation, endWordLocation);
                    }

                    if (result)
                    {
                        break;
                    }
                }
            }
        }

        return result;
    }

    public virtual bool IsInvalidForCurrentDocumentVersion()
    {
        // Compares against the document mapped to the annotation's product; a missing document, or
        // no linked locations, gives false.
        var doc = otLibrary.Instance().GetDocumentFromProductId(this.GetProductId());

        // Looks at every linked location id, not at the filtered list, so locations that
        // GetAnnotationLocations hides still count.
        otArray<otInt64> aLocIds = mManager.GetAssociatedObjectIds(this, otAnnotationLocation.TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);
        if (aLocIds != null && doc != null)
        {
            for (int i = 0; i < aLocIds.Length(); i++)
            {
                otAnnotationLocation loc = new otAnnotationLocation(aLocIds.GetAt(i).GetValue(), mManager);
                long productTimestampForLocation = loc.GetProductTimestamp();
                long currentProductTimestamp = doc.GetTimeStamp();
                long invalidRecoverRevision = loc.GetInvalidRecovery();

                const int INVALID_ANNOTATION_TIMESTAMP_VALUE = 0;

                // Example: document timestamp 500, location timestamp 500 and invalid-recovery 500
                // (as AppendLocation writes when block data is missing) gives true; once the
                // document moves to timestamp 600, the same location no longer matches.
                if (productTimestampForLocation == currentProductTimestamp && invalidRecoverRevision > INVALID_ANNOTATION_TIMESTAMP_VALUE)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /**
     * Obtains a list of locations associated with this annotation. Method assumes all locations are acceptable.
     *
     * @return An array of otAnnotationLocation objects
     */
    public virtual otArray<otAnnotationLocation> GetAnnotationLocations(bool filterAndSortedBasedOnCurrentOtPub)
    {
        // The default excludes word-based locations that are not valid for the current book
        // version.
        return GetAnnotationLocations(filterAndSortedBasedOnCurrentOtPub, false);
    }

    /**
     * Obtains list of available locations for this annotation.
     *
     * @param filterAndSortedBasedOnCurrentOtPub Should the annotations be filtered to only include annotations available for the current book opened by the user. Additionally, sort locations according to document order meaning the first location listed will have an ID greater than the location with subsequent locations meaning the the annotation's location will be sorted according to the order they appear in a document.
     * @param includeInvalid Should word based locations be included without checking that they are valid for the current book version.
     * @return An array of otAnnotationLocation objects
     */
    public virtual otArray<otAnnotationLocation> GetAnnotationLocations(bool filterAndSortedBasedOnCurrentOtPub, bool includeInvalid)
    {
        // The mapping strings give the location-table column that holds the annotation id.
        otManagedDataMappingTableStrings mappingStrings = mManager.GetMappingTableStringsForTables(TableName(), otAnnotationLocation.TableName());
        // Selects this annotation's location ids, skipping those whose syncable-item row has
        // deleted set; IFNULL treats a missing syncable row as not deleted.
        otString query = otString.CreateStringWithFormat("SELECT id FROM %1$@ WHERE %2$@ = %3$lli AND IFNULL((SELECT %4$@ FROM %5$@ WHERE %6$@ = %7$@.%8$@), 0) = 0", otAnnotationLocation.TableName().ToPlatformString(), mappingStrings.GetLeftMappingColName().ToPlatformString(), GetObjectId(), "deleted", "__0_syncable_items__", "id", otAnnotationLocation.TableName().ToPlatformString(), "syncable_item_id");
        otArray<otSQLRow> allLocationsRows = mManager.GetManagedDataContext().GetAccessor().CreateRowsArrayFromQueryNonVirtualized(query, null);
        query = null;

        otMutableArray<otAnnotationLocation> locationsArray = null;
        // Timestamp of the current book. It is looked up once, from the first word-based
        // location's product, and then used for all locations; -1 means not found yet.
        long localTimestamp = -1;
        if (allLocationsRows != null)
        {
            for (int i = 0; i < allLocationsRows.Length(); i++)
            {
                bool shouldSort = false;
                bool shouldAppend = false;
                otAnnotationLocation loc = new otAnnotationLocation(allLocationsRows.GetAt(i).GetValueAsIntegerForColumnAtIndex(0), mManager);
                bool bIsWordBase = loc.IsWordBasedLocation();
                // Locations with neither word nor BCV data are dropped.
                if (bIsWordBase || loc.HasBCVData())
                {
                    if (bIsWordBase && filterAndSortedBasedOnCurrentOtPub)
                    {
                        // If the document is not found, the timestamp stays -1 and the lookup is
                        // repeated for the next word-based location.
                        if (localTimestamp == -1)
                        {
                            otDocument doc = otLibrary.Instance().GetDocumentFromProductId(loc.GetProductId());
                            if (doc != null)
                            {
                                localTimestamp = doc.GetTimeStamp();
                            }
                        }

                        if (!includeInvalid)
                        {
                            // A word-based location is kept only if one of its version-info rows
                            // names the current book timestamp as valid; a location with no
                            // version rows is dropped.
                            otArray<otInt64> locVersions = mManager.GetAssociatedObjectIds(loc, otAnnotationLocationVersionInfo.TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);
                            if (locVersions != null && locVersions.Length() > 0)
                            {
                                for (int j = 0; !shouldAppend && j < locVersions.Length(); j++)
                                {
                                    otInt64 alvID = locVersions.GetAt(j);
                                    if (alvID != null && alvID.GetValue() > 0)
                                    {
                                        otAnnotationLocationVersionInfo alv = new otAnnotationLocationVersionInfo(alvID.GetValue(), mManager);
                                        if (alv.GetValidProductTimestamp() == localTimestamp)
                                        {
                                            shouldAppend = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            shouldAppend = true;
                        }
                    }
                    else
                    {
                        // Verse-only locations, and every location when not filtering, are kept as
                        // they are.
                        shouldAppend = true;
                    }

                    if (shouldAppend)
                    {
                        if (locationsArray == null)
                        {
                            // The array is created lazily, so the method returns null, not an
                            // empty array, when nothing qualifies.
                            locationsArray = new otMutableArray<otAnnotationLocation>();
                        }

                        if (bIsWordBase && filterAndSortedBasedOnCurrentOtPub && loc.GetDocumentLocation() != null)
                        {
                            otEPubWordLocation aLoc = (otEPubWordLocation)loc.GetDocumentLocation().GetWordLocation();
                            if (aLoc != null)
                            {
                                otString bHash = aLoc.GetBlockHash();
                                // When sorting, word locations whose block hash is missing or only
                                // one character long are skipped entirely.
                                if (bHash == null || bHash.Length() <= 1)
                                {
                                    continue;
                                }
                                // Insertion sort by block id: the location goes before the first
                                // kept entry with a larger block id, comparing only entries whose
                                // document location is an otEPubWordLocation. Example: kept blocks
                                // [3, 8] and a new block 5 give [3, 5, 8]; equal block ids keep
                                // query order.
                                for (int j = 0; j < locationsArray.Length(); j++)
                                {
                                    otEPubWordLocation testLoc = locationsArray.GetAt(j).GetDocumentLocation() as otEPubWordLocation;
                                    if (testLoc != null && aLoc.GetBlockId() < testLoc.GetBlockId())
                                    {
                                        locationsArray.InsertAt(loc, j);
                                        shouldSort = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!shouldSort)
                        {
                            // If no larger block was found, or no sorting is wanted, the location
                            // is appended at the end.
                            locationsArray.Append(loc);
                        }
                    }
                }
                loc = null;
            }
        }

        return locationsArray;
    }

    /**
     * Obtains the main location from the sorted active list of locations for this annotation
     *
     * @return An instance of an otAnnotationLocation object
     */
    public virtual otAnnotationLocation GetMainActiveAnnotationLocation()
    {
        return GetMainActiveAnnotationLocation(false);
    }
    public virtual otAnnotationLocation GetMainActiveAnnotationLocation(bool includeInvalid)
    {
        otAnnotationLocation location = null;
        // The head of the filtered, block-ordered list, which is the earliest block in the current
        // book; null when nothing qualifies.
        otArray<otAnnotationLocation> locations = GetAnnotationLocations(true, includeInvalid);
        if (locations != null && locations.Length() > 0)
        {
            location = locations.GetAt(0);
        }

        return location;
    }

    /**
     * Obtains the main document location from the sorted active list of locations for this annotation.
     *
     * @return The head annotation location's document location object.
     */
    public virtual otDocumentLocation GetMainActiveDocumentLocation()
    {
        otAnnotationLocation firstLocation = GetMainActiveAnnotationLocation();
        if (firstLocation != null)
        {
            return firstLocation.GetDocumentLocation();
        }

        return null;
    }

    /**
     * Obtains last location of the first location based on the sorted active list of locations for this annotation
     *
     * @return
     */
    public virtual otDocumentLocation GetMainActiveEndDocumentLocation()
    {
        // Returns the end of the first location only, not of the last location of a multi-block
        // annotation.
        otAnnotationLocation firstLocation = GetMainActiveAnnotationLocation();
        if (firstLocation != null)
        {
            return firstLocation.GetEndLocation();
        }

        return null;
    }

    /**
     * Retrieves only the verse location start location of this annotation
     * @return The best primary start verse location available for this location, may even use document location.
     */
    public virtual otVerseLocation GetVerseLocation()
    {
        // Unfiltered and unsorted, invalid locations included; only the first location in query
        // order is consulted, and it must carry BCV data.
        otArray<otAnnotationLocation> locations = GetAnnotationLocations(false, true);
        otAnnotationLocation firstLocation = (locations != null && locations.Length() > 0) ? locations.GetAt(0) : null;
        otDocumentLocation firstLoc = (firstLocation != null && firstLocation.HasBCVData()) ? firstLocation.GetDocumentLocation() : null;

        if (firstLoc != null)
        {
            return firstLoc.GetVerseLocation();
        }

        return null;
    }

    public virtual void SetModifiedDateAsNow()
    {
        // Stamps the device's current UTC time; the title and content setters call this only on an
        // actual change.
        var nowTime = (int)otDevice.Instance().GetUTCTime();
        SetModifiedDate(nowTime);
    }

    public virtual bool HasTag(otAnnotationUserTag tag)
    {
        if (tag != null)
        {
            // Queries the tag mapping table for a row holding both this annotation and the tag;
            // the right column holds the tag id and the left column the annotation id.
            otManagedDataMappingTableStrings mappingTableStrings = otAnnotationManager.Instance().GetMappingTableStringsForTables(TableName(), otAnnotationUserTag.TableName());
            otString mappingTable = mappingTableStrings.GetMappingTableName();
            otFetchRequest request = new otFetchRequest(mappingTable);
            otString tagCol = mappingTableStrings.GetRightMappingColName();
            otString annotationCol = mappingTableStrings.GetLeftMappingColName();
            request.SetSelectStatement(otString.StringWithFormat("SELECT * FROM %1$@ WHERE %2$@ = %3$lli AND %4$@ = %5$lli", mappingTable.ToPlatformString(),
            tagCol.ToPlatformString(), tag.GetObjectId(), annotationCol.ToPlatformString(), GetObjectId()), null);

            // The false argument is passed through to PerformFetchRequest; AddTag runs the same
            // pair lookup with true.
            otArray<otInt64> results = otAnnotationManager.Instance().GetManagedDataContext().PerformFetchRequest(request, false);
            request = null;
            if (results != null && results.Length() > 0)
            {
                return true;
            }
        }
        return false;
    }

    public virtual otArray<otAnnotationUserTag> GetTags()
    {
        otMutableArray<otAnnotationUserTag> tags = null;

        // Makes sure the mapping table and column names are resolved.
        BuildAnnotationsToTagMappingTableStrings();
        otFetchRequest request = new otFetchRequest();
        request.SetTableName(ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME);

        otMutableString predStr = otMutableString.CreateMutableString(MAPPING_TO_ANNOTATIONS_COLUMN_NAME);
        predStr.Append(" = ? ");

        otSQLArgs predArgs = new otSQLArgs();
        predArgs.AddInt64(GetObjectId());

        // Create the predicate and add it to the fetch request
        otFetchPredicate predicate = new otFetchPredicate(predStr, predArgs);
        request.SetPredicate(predicate);
        predicate = null;
        predArgs = null;

        otManagedDataContext mgrContext = mManager.GetManagedDataContext();
        otAnnotationManager localManager = mManager;
        if (mgrContext != null && localManager != null)
        {
            // Returns the ids of this annotation's mapping rows; each row is loaded to read its
            // tag id.
            otArray<otInt64> annIds = mgrContext.PerformFetchRequest(request);

            if (annIds != null)
            {
                int count = annIds.Length();
                for (int i = 0; i < count; i++)
                {
                    otInt64 id = annIds.GetAt(i);
                    if (id != null)
                    {
                        otManagedData mappingObj = mgrContext.CreateExistingManagedDataHavingIdInTable(id.GetValue(), ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME, mManager);
                        if (mappingObj != null)
                        {
                            long tagId = mappingObj.getInt64AtColumnNamed(MAPPING_TO_TAGS_COLUMN_NAME);
                            otAnnotationUserTag tag = localManager.CreateExistingManagedUserTagHavingId(tagId);
                            // Created lazily, so an annotation with no tags yields null rather
                            // than an empty array.
                            if (tags == null)
                            {
                                tags = new otMutableArray<otAnnotationUserTag>();
                            }
                            tags.Append(tag);
                            tag = null;
                        }
                        mappingObj = null;
                    }
                }
            }
        }

        request = null;

        return tags;
    }

    public virtual bool RemoveTag(otAnnotationUserTag tag)
    {
        bool result = false;

        BuildAnnotationsToTagMappingTableStrings();

        if (tag != null && mManager != null)
        {
            otFetchRequest request = new otFetchRequest();
            request.SetTableName(ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME);

            otMutableString predStr = otMutableString.CreateMutableString(MAPPING_TO_ANNOTATIONS_COLUMN_NAME);
            predStr.Append(" = ? AND ");
            predStr.Append(MAPPING_TO_TAGS_COLUMN_NAME);
            predStr.Append(" = ? ");

            otSQLArgs predArgs = new otSQLArgs();
            predArgs.AddInt64(GetObjectId());
            predArgs.AddInt64(tag.GetObjectId());

            // Create the predicate and add it to the fetch request
            otFetchPredicate predicate = new otFetchPredicate(predStr, predArgs);
            request.SetPredicate(predicate);
            predicate = null;
            predArgs = null;

            otManagedDataContext mgrContext = mManager.GetManagedDataContext();
            if (mgrContext != null)
            {
                // Every mapping row for this annotation and tag is removed; the result is true if
                // at least one removal succeeded and false when none existed.
                otArray<otInt64> annIds = mgrContext.PerformFetchRequest(request);

                if (annIds != null)
                {
                    int count = annIds.Length();
                    for (int i = 0; i < count; i++)
                    {
                        otInt64 mappingId = annIds.GetAt(i);
                        if (mappingId != null)
                        {
                            // this will return after all the mapping rows have been removed regardless of their return values.
                            if (mgrContext.RemoveMappingTableRowHavingId(mappingId.GetValue(), ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            request = null;
        }

        return result;
    }

    public virtual bool AddTag(otAnnotationUserTag tag)
    {
        bool result = false;

        BuildAnnotationsToTagMappingTableStrings();

        if (tag != null && mManager != null)
        {
            // first let's check if we already have it, we should really just check if we have it in our list of tags.
            if (!HasTag(tag))
            {
                // Not attached yet: first try to restore an earlier mapping row for the same pair,
                // and create a new row only if that does not succeed.
                otManagedDataContext mgrContext = mManager.GetManagedDataContext();
                if (mgrContext != null)
                {
                    otFetchRequest request = new otFetchRequest();
                    otMutableString predStr = otMutableString.CreateMutableString(256);
                    predStr.Append(MAPPING_TO_TAGS_COLUMN_NAME);
                    predStr.Append(" == ? AND ");
                    predStr.Append(MAPPING_TO_ANNOTATIONS_COLUMN_NAME);
                    predStr.Append(" == ? ");

                    otSQLArgs predArgs = new otSQLArgs();
                    predArgs.AddInt64(tag.GetObjectId());
                    predArgs.AddInt64(GetObjectId());

                    // Create the predicate and add it to the fetch request
                    otFetchPredicate predicate = new otFetchPredicate(predStr, predArgs);
                    request.SetTableName(ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME);
                    request.SetPredicate(predicate);
                    otManagedDataContext mContext = mManager.GetManagedDataContext();
                    if (mContext != null)
                    {
                        // The true argument and the undelete call below let an earlier mapping row
                        // for this pair be restored instead of adding a second row.
                        otArray<otInt64> results = mContext.PerformFetchRequest(request, true);
                        if (results != null && results.Length() > 0)
                        {
                            otInt64 managedId = results.GetAt(0);
                            if (managedId != null)
                            {
                                otManagedData deletedMappingRow = mContext.CreateExistingManagedDataHavingIdInTable(managedId.GetValue(), ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME, true, mManager);
                                if (deletedMappingRow != null)
                                {
                                    result = mContext.UndeleteExistingManagedData(deletedMappingRow);
                                }
                                deletedMappingRow = null;
                            }
                        }
                    }
                    request = null;
                    predArgs = null;
                    predicate = null;

                    if (!result)
                    {
                        // New mapping row with a generated id; the result is whether saving that
                        // row, which holds both ids, succeeded.
                        long mapRowId = mgrContext.CreateNewManagedDataWithGeneratedIdInTable(ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME);
                        if (mapRowId > 0)
                        {
                            otManagedData mcMap = new otManagedData(mapRowId, ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME, mManager.GetManagedDataContext());

                            mcMap.putInt64AtColumnNamed(MAPPING_TO_TAGS_COLUMN_NAME, tag.GetObjectId());
                            mcMap.putInt64AtColumnNamed(MAPPING_TO_ANNOTATIONS_COLUMN_NAME, GetObjectId());
                            result = mcMap.Save();
                        }
                    }
                }
            }
            else
            {
                // A tag that is already attached counts as success without any write.
                result = true;
            }
        }
        return result;
    }

    public virtual otString GetTypeName(bool pluralForm)
    {
        return GetTypeNameForId(GetAnnotationTypeId(), pluralForm);
    }

    /**
     * @return The product id of the first location, or the one derived from the deprecated document id.
     */
    public virtual long GetProductId()
    {
        long productId = -1;
        // Product of the first location in query order, unfiltered. With no locations, the
        // deprecated document id is converted instead, and -1 remains if both are missing.
        otArray<otAnnotationLocation> locations = GetAnnotationLocations(false);
        if (locations != null && locations.Length() > 0)
        {
            otAnnotationLocation firstLocation = locations.GetAt(0);
            if (firstLocation != null)
            {
                productId = firstLocation.GetProductId();
            }
        }
        if (productId <= 0 && Get_DeprecatedDocId() > 0)
        {
            productId = LibraryIdentifierConverter.GetProductIdFrom_DeprecatedDocId(Get_DeprecatedDocId());
        }
        return productId;
    }

    public virtual otArray<otString> GetNotificationsWhichUpdateData()
    {
        return null;
    }

    public virtual otString GetNameForContentTab()
    {
        return otString.CreateString("Annotation");
    }

    public virtual int GetContentFlags()
    {
        return otWorkspaceContextManager.WORKSPACE_CONTEXT_USER_NOTE_CONTENT_TYPE;
    }

    public virtual otString GetDataStringForContentTab()
    {
        // The format CreateFromDataString reads back; for example, object id 42 gives
        // "Class:Annotation|id:42".
        return otString.StringWithFormat("Class:Annotation|id:%1$lld", GetObjectId());
    }

    public void InitFromDataString(otString dataString)
    {
    }

    public virtual IJsonValue ToJsonValue()
    {
        IJsonObject jsonObj = otJsonUtility.CreateObject();
        jsonObj.AddInt64("id", GetObjectId());

        // Highlights list every location without filtering; other types use the locations valid
        // for the current book, in block order.
        otArray<otAnnotationLocation> locations = GetAnnotationLocations(GetAnnotationTypeId() != ANNOTATIONS_HIGHLIGHT_TYPE_ID);
        otMutableArray<otLocationRange> ranges = new otMutableArray<otLocationRange>();
        if (locations != null)
        {
            int count = locations.Length();
            for (int i = 0; i < count; i++)
            {
                otAnnotationLocation location = locations.GetAt(i);
                // Each location becomes a start/end range in the "locations" array, which is empty
                // when there are none.
                otLocationRange range = new otLocationRange(location.GetDocumentLocation(), location.GetEndLocation());
                ranges.Append(range);
                range = null;
            }
        }
        jsonObj.AddArray("locations", ranges.ToJsonValue() as IJsonArray);
        ranges = null;

        otAnnotationHighlighter highlighter = GetHighlighter();
        if (highlighter != null)
        {
            // highlighterId is left out when no highlighter is linked.
            jsonObj.AddInt64("highlighterId", highlighter.GetObjectId());
        }
        return jsonObj;
    }
// END Member methods
}
}
}
