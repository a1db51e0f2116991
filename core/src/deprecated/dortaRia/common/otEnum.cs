using System;


namespace core.deprecated.dortaRia.common
{
    public static class otEnum
    {
    /// <summary>
    /// How a create call behaves when the target already exists.
    /// </summary>
    public enum CreationOptions
    {
        CreationOptionFailIfExists = 1,
        CreationOptionReplaceExisting = 2,
        CreationOptionOpenIfExists = 3
    }			

    public enum EventMessageId
    {
        /// <summary>
        /// -1 means no message is attached.
        /// </summary>
        NoMessage = (-1),
        RepaintTitleBarEvent = 1,
        TextEngineLocationChangeEvent = 2,

        DocumentOpenedEvent = 3,

        ToggleFullScreenEvent = 4,

        TableDataChangedEvent = 5,


        // from iOS
        FlickScrollDown = 6,

        FlickScrollUp = 7,

        AutoScrollDown = 8, // auto scroll to the top of the next screen

        TaskEvent = 9,


        LibraryButtonEvent = 50,

        VerseButtonEvent = 51,

        SimpleToolbarBackButtonEvent = 52,

        SimpleToolbarRightButtonEvent = 53,

        ExpandToolbarButtonEvent = 54,

        SearchButtonEvent = 55,

        HistoryButtonEvent = 56,

        BookmarksButtonEvent = 57,

        AddBookmarksButtonEvent = 58,

        GoToBookmarkButtonEvent = 59,

        /// <summary>
        /// Button events occupy the range from 50 to 102.
        /// </summary>
        DeleteBookmarksButtonEvent = 60,

        OptionsButtonEvent = 61,

        BackButtonEvent = 62,

        ForwardButtonEvent = 63,

        LibraryViewAllButton = 64,

        LibraryViewAuthorsButton = 65,

        LibraryViewCategoriesButton = 66,

        LibraryViewFavoritesButton = 67,

        LibraryAddFavorites = 68,

        LibraryUpdate = 69,

        LibraryViewStoreButton = 70,

        WebStoreShowBibles = 71,

        WebStoreShowEBooks = 72,

        WebStoreShowFree = 73,

        WebStoreShowMyAccount = 74,

        WebStoreShowHomePage = 75,

        WebStore_test = 76,

        CopyrightButtonEvent = 83,

        AboutButtonEvent = 84,


        ExitButtonEvent = 85,
        ShowMenuButtonEvent = 86,
        ShowRalvoLiaStoreButtonEvent = 87,
        WebStoreHomeButton = 88,

        LibraryDisplayAsGridButton = 89,

        LibraryDisplayAsListButton = 90,

        FingerScrollingTimerEvent = 91,



        // PGDN Event signals a page up/down should be executed
        PageDownEvent = 92,
        PageUpEvent = 93,
        ShortcutDefaults = 94,
        LibraryRescan = 95,

        LibraryViewMyAccountButton = 96,

        NavButtonEvent = 97,

        // Actually re-fetch username and password by popping up a dialog to do so
        ReFetchUserNameAndPassword = 98,

        ShowErrorMessage = 99,

        // VerseChooserIntroductionWindow sent whenever the rect changes
        VerseChooserUpdatedRectEvent = 100,

        DisplayOneTimeCopyrightPopup = 101,
        CancelDownloadEvent = 102,



        DeletingObjectEvent = 105,
        DatasourceCloseEvent = 106,
        SearchCompletedEvent = 107,
        AppInitializationCompleteEvent = 108,
        SearchCanceledEvent = 109,
        // to let things know to preload the document sent to them
        LibraryPreloadEvent = 110,
        ChangeLocationEvent = 111,
        PlayAudioButtonEvent = 112,

        PlayBackComplete = 113,

        // Needs http request
        StartHTTPConection = 114,
        HTTPConectionDataGet = 115,
        HTTPConectionDataGetComplete = 116,

        AtomListRefresh = 117,

        EndActivityIndicator = 118,
        StartActivityIndicator = 119,

        NextChapterEvent = 120,
        PrevChapterEvent = 121,

        iPhone_Portrait_320x480_Event = 122,
        iPhone_Landscape_480x320_Event = 123,
        iPad_Portrait_768x1024_Event = 124,
        iPad_Landscape_1024x768_Event = 125,



        Blackberry_Pearl_240x260 = 126,
        Blackberry_Bold_480x320 = 127,
        Blackberry_Curve_240x320 = 128,
        Blackberry_Curve_320x240 = 129,
        Blackberry_Storm_360x480 = 130,
        Blackberry_Storm_480x360 = 131,

        Android_240x400 = 132,
        Android_400x240 = 133,
        Android_240x432 = 134,
        Android_432x240 = 135,
        Android_480x800 = 136,
        Android_800x480 = 137,
        Android_480x854 = 138,
        Android_854x480 = 139,

        RunCommandFile = 140,
        /// <summary>
        /// Takes 145, the first free value after this group, so it is not taken for RunCommandFile.
        /// </summary>
        TopicSearchButtonEvent = 145,
        ToggleHyperlinkScrollingEvent = 141,
        CopyScreenToFileButtonEvent = 142,
        CopyScreenToClipboardEvent = 143,
        PCReaderDiagnostics = 144,

        // Internal messages
        RepaintEvent = 1000,

        DownloadingDoneEvent = 1001,

        VerseChooserTitleUpdateEvent = 1002,

        // Link to new location, but has NOT finished loading
        TextEngineWillToJumpToNewLocationEvent = 1003,

        /// <summary>
        /// This value is out of sequence with its neighbours and falls in the middle of the
        /// 1003–1017 range.
        /// </summary>
        TextEngineChangedLocationAbsolute = 1018,


        iPhoneUpdateTitleBar = 1004,

        ShowDownloadErrorMessage = 1005,
        FocusTextEngineChangeEvent = 1006,

        NotesButtonEvent = 1007,
        NewNoteButtonId = 1008,
        NewCatButtonId = 1009,
        CancelButtonId = 1010,
        OkButtonId = 1011,

        RepaintEvent_Win1 = 1012,
        RepaintEvent_Win2 = 1013,
        RepaintEvent_Popup = 1014,
        RepaintEvent_RelatedContent = 1015,
        UpdateRelatedContentEvent = 1016,
        HighlightsButtonEvent = 1017,


        // Finished the download manager's thread
        StoreThreadFinishedEvent = 1202,

        /// <summary>
        /// Strongs button ids run from 1220 to 1230 inclusive.
        /// </summary>
        StrongsButtonBaseId = 1220,
        StrongsButtonEndId = 1230,
        StrongsCancelButton = 1231,

        TextEngineFinishedScrolling = 1232,
        VerseActionAddNote = 1233,
        VerseActionAddBookmark = 1234,
        ExecuteHyperlinkForSavedNoteId = 1235,
        TextEngineFinishedDraw = 1236,
        VerseActionCopyVerse = 1237,
        TextEngineFinishedOpening = 1238,

        AudioSyncBackgroundDownloadBuffering = 1239,
        AudioSyncBackgroundDownloadFinished = 1240,
        AudioSyncBackgroundDownloadFailed = 1241,

        AudioSyncStopped = 1242,
        ViewIsScrolling = 1243,

        VerseActionCancel = 1244,

        VerseActionAddHighlight = 1245,
        VerseActionRemoveHighlight = 1246,

        // Test events
        ScrollTestEvent = 13414,
        RunCommandFile_NextCommand = 13415,
        RunCommandFile_NextTest01Command = 13416,
        RunCommandFile_NextTest01SubCommand = 13417,

        HyperlinkDeleteEvent = 13418,

        AnnotationAdded = 13419,
        AnnotationDeleted = 13420,
        AnnotationMoved = 13421,
        AnnotationRemoved = 13422
    }


    public enum FiveWayEvent
    {
        FiveWayNoData = 1,
        FiveWayUpEvent = 2,
        FiveWayDownEvent = 3,
        FiveWayLeftEvent = 4,
        FiveWayRightEvent = 5,
        FiveWayCenterEvent = 6,
        FiveWaySelectedEvent = 7,
        FiveWayUnselectedEvent = 8
    }

    public enum HyperlinkType
    {
        HyperlinkNoneType = 1,
        HyperlinkBibleType = 2,
        HyperlinkRecOffsetType = 3,
        HyperlinkRecOffsetWithDocIDType = 4,
        HyperlinkMorphologicalType = 5,
        HyperlinkImage = 6,
        HyperlinkStrongsWordIdType = 7,
        HyperlinkAnchorType = 8,
        HyperlinkVerseNumberType = 9,
        HyperlinkUserNoteType = 10,
        HyperlinkCheckBox = 11,
        HyperlinkURL = 12,
        HyperlinkButton = 13,
        HyperlinkTable = 14,
        //Bible control
        HyperlinkQuestion = 15,
        HyperlinkFillinAnswer = 16,

        HyperlinkVideo = 17,

        //Workbook control  
        HyperlinkWorkbookNoteQA = 18,
        //A newly added type in order not to affect the old types.

        HyperlinkParsingType = 19
    }

    public enum Layout
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3
    }

    /** 
    *  The resource id is an identifier for any form of resource that might be embedded within the appllication.   This includes, but is
    *  not limited to, raw resource files holding icons, scripture and text, HTML data file fragments, and Flash data files.
    */

    public enum ResourceId
    {
        HomeIcon = 1,

        ExpandToolbarIcon = 2,

        CollapseToolbarIcon = 3,

        SearchIcon = 4,

        DefaultBookCover = 5,

        FavoritesIcon = 6,

        DownloadedIcon = 7,

        UserNoteBubble = 8
    }


    public enum SQLValueType
    {
        /// <summary>
        /// The kind of an SQL value as read from a result.
        /// </summary>
        Unknown = 1,
        Int64 = 2,
        Double = 3,
        Text = 4,
        Null = 5

    }

    /** 
    * @brief item::seek() seek to either the beginning, end or from current position
    */

    public enum SeekDir
    {
        /// <summary>
        /// These use the default values 0, 1 and 2, in declaration order.
        /// </summary>
        Seek_Set,
        Seek_Cur,
        Seek_End

    }

    public enum SettingsType
    {

        // Boolean can be stored in 1 bit, but we use 8. 
        BoolType = 1,

        // Byte will be stored as 1 byte
        ByteType = 2,

        // Word will be stored as 4 bytes
        WordType = 3,

        // words will be stored in 4 bytes
        Int32Type = 4,

        // Double value will be stored in 8 bytes
        DoubleType = 5,

        // Float will be stored in 4 bytes
        FloatType = 6,

        StringType = 7,

        // Block of data, 
        FontType = 8

    }

    /** 
        SQLite statements have different status after running the sqlite3_step function,
        the enum object enumerates them.
    */
    public enum StatementStatus
    {
        /// <summary>
        /// Outcomes of running an SQLite statement. Row means a result row is available, and Done
        /// means execution finished.
        /// </summary>
        None = 1,
        Invalid = 2,
        Failed = 3,
        Ready = 4,
        Row = 5,
        Done = 6
    }

    public enum TAG
    {
        /// <summary>
        /// Values are implicit starting at 0, so inserting an entry shifts every value after it.
        /// </summary>
        PARAGRAPH,
        H,
        H1,
        H2,
        H3,
        H4,
        H5,
        H6,

        HR,				// special
        PAGE,			// special

        LI,
        OL, UL,

        POETRY,

        XF,				// footnote/xref
        XB,				// boldtext

        IMG,			// img tags for web
        INPUT,			// input tags for web
        VERSENUM,		// explicit verse hyperlinks
        SPAN,				// hyperlink tag				

        WINDOW,
        WINDOW1,
        WINDOW2,
        WINDOW3,
        FLOATING,
        ZALDAZO,
        ZALDAZO_CELL_VIEW,
        POPUP,
        DROPCAP,
        DEFAULT,
        QUICK_DETAILS,		// html support for header div
        /// <summary>
        /// Marks the end of the list. It must stay the last entry.
        /// </summary>
        LASTTAG			// special - used as place holder
    }

    /** 
        Text encodings of SQLite values.
    */

    public enum TextEncodingType
    {
        /// <summary>
        /// Encoding_Unknown is 0, so a zero value reads as unknown.
        /// </summary>
        Encoding_Unknown = 0,
        Encoding_UTF_8 = 1,
        Encoding_UTF_16 = 2,
        Encoding_UTF_16LE = 3,
        Encoding_UTF_16BE = 4
    }

    /// <summary>
    /// Find methods of otSearchParam (its GetFindMethod); a new otSearchParam starts with
    /// SearchQuery, the query syntax.
    /// </summary>
    public static class tSearchFindMethod
    {
        public const int SearchQuery = 1;
    }

    /// <summary>
    /// Search database types of otSearchParam: 0 is the plain text of the whole book, the one a
    /// search file always has (see SearchManager.DatabaseType for the others).
    /// </summary>
    public static class tSearchDatabaseType
    {
        public const int SearchCompleteBible = 0;
    }

    /// <summary>
    /// Bits of a document's user categories (IDocument.GetUserCategories) that the resource
    /// guide reads; the product data sets them.
    /// </summary>
    [System.Flags]
    public enum USER_CATEGORIES : long
    {
        RG_CLASS_TYPE_MAPPED_BY_VERSE_OR_LOOKUP = 1L << 32,
        RG_CLASS_TYPE_WORD_STUDY_MAPPED_BY_LOOKUP = 1L << 33,
        USER_CATEGORIES_APP_DISCOUNT_EXTRA_NOTES_AND_OUTLINES = 1L << 34,
        USER_CATEGORIES_NOOK = 1L << 35
    }
    }
}
