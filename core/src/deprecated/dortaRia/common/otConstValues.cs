/*
 * Gathers the numeric codes this code base works with as compile-time constants. They cover error
 * and sync results, sizes of binary headers and records, OTML tag numbers, tag numbers for stored
 * settings, Hebrew Unicode characters and many small option values. Nothing is computed at run
 * time: each value is a literal or a constant expression such as 1<<30, so every use comes down to
 * a comparison or a bit test against these numbers. Some groups are single-bit flags combined with
 * bitwise OR. Others are plain enumerations or contiguous numeric ranges, such as the OTML tag
 * space, where each end tag listed is its start tag plus 500. The same number recurs across
 * groups, so a value such as 1 or 200 only has meaning together with the group it came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace core.deprecated.dortaRia.common
{
    /// <summary>
    /// Pure holder of values: it declares no constructor logic, fields with state or methods, only
    /// const members. C# makes const members implicitly static and copies their values into each
    /// expression that reads them at compile time. A changed value therefore reaches the code that
    /// uses it only when that code is rebuilt. Members are read as otConstValues.NAME.
    /// </summary>
    class otConstValues
    {
        // Misc Constants

        internal const int SQLITE_DATABASE_ERROR = 1<<(30); // pick high bits to not conflict with iPhone CoreData's use of bits
        // Constants for indicating if projectors story attributes are specified in one or all of em, pt, etc.

        internal const int CharstyleFlagIndex_SizeAsPercentage = 0;
        /// <summary>
        /// Positions 0, 1 and 2 name the unit in which a character style gives its size:
        /// percentage, then em, then pt. The order differs from the paragraph indices below, where
        /// PX comes first. An index taken from one group must therefore not be used to read another
        /// group's flags.
        /// </summary>
        internal const int CharstyleFlagIndex_SizeAsEM = 1;
        internal const int CharstyleFlagIndex_SizeAsPT = 2;

        // Constants for indicating which values in paragraph style flag are to be used

        internal const int ParagraphStyleFlagIndex_IndentAsPX = 0;
        /// <summary>
        /// Paragraph indices follow one formula: index = property × 3 + unit, with unit 0 for PX, 1
        /// for Percentage and 2 for EM. The properties are numbered 0 to 9 in this order: Indent,
        /// LeftMargin, RightMargin, TopMargin, BottomMargin, LeftPadding, RightPadding, TopPadding,
        /// BottomPadding, ColumnSpacing. For example, TopPadding is property 7, so TopPadding
        /// AsPercentage = 7 × 3 + 1 = 22, and RightPadding AsEM = 6 × 3 + 2 = 20.
        /// </summary>
        internal const int ParagraphStyleFlagIndex_IndentAsPercentage = 1;
        internal const int ParagraphStyleFlagIndex_IndentAsEM = 2;
        internal const int ParagraphStyleFlagIndex_LeftMarginAsPX = 3;
        internal const int ParagraphStyleFlagIndex_LeftMarginAsPercentage = 4;
        internal const int ParagraphStyleFlagIndex_LeftMarginAsEM = 5;
        internal const int ParagraphStyleFlagIndex_RightMarginAsPX = 6;
        internal const int ParagraphStyleFlagIndex_RightMarginAsPercentage = 7;
        internal const int ParagraphStyleFlagIndex_RightMarginAsEM = 8;
        /// <summary>
        /// Margins take indices 3 to 14 (properties 1 to 4) and paddings take 15 to 26 (properties
        /// 5 to 8). Any new property has to take the next whole triple for the × 3 formula to keep
        /// holding.
        /// </summary>
        internal const int ParagraphStyleFlagIndex_TopMarginAsPX = 9;
        internal const int ParagraphStyleFlagIndex_TopMarginAsPercentage = 10;
        internal const int ParagraphStyleFlagIndex_TopMarginAsEM = 11;
        internal const int ParagraphStyleFlagIndex_BottomMarginAsPX = 12;
        internal const int ParagraphStyleFlagIndex_BottomMarginAsPercentage = 13;
        internal const int ParagraphStyleFlagIndex_BottomMarginAsEM = 14;
        internal const int ParagraphStyleFlagIndex_LeftPaddingAsPX = 15;
        internal const int ParagraphStyleFlagIndex_LeftPaddingAsPercentage = 16;
        internal const int ParagraphStyleFlagIndex_LeftPaddingAsEM = 17;
        internal const int ParagraphStyleFlagIndex_RightPaddingAsPX = 18;
        internal const int ParagraphStyleFlagIndex_RightPaddingAsPercentage = 19;
        internal const int ParagraphStyleFlagIndex_RightPaddingAsEM = 20;
        internal const int ParagraphStyleFlagIndex_TopPaddingAsPX = 21;
        internal const int ParagraphStyleFlagIndex_TopPaddingAsPercentage = 22;
        internal const int ParagraphStyleFlagIndex_TopPaddingAsEM = 23;
        internal const int ParagraphStyleFlagIndex_BottomPaddingAsPX = 24;
        internal const int ParagraphStyleFlagIndex_BottomPaddingAsPercentage = 25;
        internal const int ParagraphStyleFlagIndex_BottomPaddingAsEM = 26;
        /// <summary>
        /// ColumnSpacing is property 9, the last one, so its triple 27 to 29 holds the highest
        /// index. The group spans 30 positions, 0 through 29.
        /// </summary>
        internal const int ParagraphStyleFlagIndex_ColumnSpacingAsPX = 27;
        internal const int ParagraphStyleFlagIndex_ColumnSpacingAsPercentage = 28;
        internal const int ParagraphStyleFlagIndex_ColumnSpacingAsEM = 29;

        // Constants for indicating which values in background style are to be used

        internal const int BackgroundStyleFlagIndex_SizeAsPercentage = 0;
        /// <summary>
        /// Background sizes reuse the character-style order for 0 and 1 (percentage, then em) but
        /// put PX, not pt, at index 2.
        /// </summary>
        internal const int BackgroundStyleFlagIndex_SizeAsEM = 1;
        internal const int BackgroundStyleFlagIndex_SizeAsPX = 2;

        // Constants for indicating which values in textShadow style are to be used

        internal const int TextShadowStyleFlagIndex_SizeAsPercentage = 0;
        /// <summary>
        /// Text shadow sizes use exactly the background numbering, so index 2 means PX in both
        /// groups.
        /// </summary>
        internal const int TextShadowStyleFlagIndex_SizeAsEM = 1;
        internal const int TextShadowStyleFlagIndex_SizeAsPX = 2;

        // Constants for attribute style information

        internal const int ATTRIBUTE_UNDEFINED = -4000;
        /// <summary>
        /// ATTRIBUTE_UNDEFINED above is −4000. That is below every other value in this group, most
        /// of which are 0, 1 or 2, so it cannot be mistaken for a real choice such as INVISIBLE (0)
        /// or REPEAT (0).
        /// </summary>
        internal const int LOWEST_PRIORITY = 1000;
        /// <summary>
        /// Text directions start at 1, so a value of 0 matches neither LEFT_TO_RIGHT nor
        /// RIGHT_TO_LEFT.
        /// </summary>
        internal const int TEXT_DIRECTION_LEFT_TO_RIGHT = (1);
        internal const int TEXT_DIRECTION_RIGHT_TO_LEFT = (2);
        /// <summary>
        /// Superscript and subscript also start at 1; a value of 0 selects neither.
        /// </summary>
        internal const int SUPERSCRIPT = (1);
        internal const int SUBSCRIPT = (2);
        /// <summary>
        /// Here the off state is 0: INVISIBLE is zero, so an int field left at its default value
        /// reads as INVISIBLE, not VISIBLE.
        /// </summary>
        internal const int VISIBLE = (1);
        internal const int INVISIBLE = (0);
        /// <summary>
        /// The repeat modes carry the names of the CSS background-repeat keywords repeat, repeat-x
        /// and repeat-y. REPEAT is 0, so a field left at zero selects REPEAT.
        /// </summary>
        internal const int REPEAT = (0);
        internal const int REPEAT_X = (1);
        internal const int REPEAT_Y = (2);
        /// <summary>
        /// The attachment values carry the CSS background-attachment names. ATTACHMENT_SCROLL is 0,
        /// which matches scroll being the initial value of that property in CSS.
        /// </summary>
        internal const int ATTACHMENT_SCROLL = (0);
        internal const int ATTACHMENT_FIXED = (1);
        /// <summary>
        /// Stylesheet sources rise from 0 to 2: default, category, document. USE_DEFAULT_CSS is the
        /// zero value.
        /// </summary>
        internal const int USE_DEFAULT_CSS = (0);
        internal const int USE_CATEGORY_CSS = (1);
        internal const int USE_DOCUMENT_CSS = (2);
        // code cap/version definitions

        internal const int ReaderFeatureBuildNumber_Minimum = ( 0 );
        internal const int otDocHeader12_SubHeader_LowestNumberSupported = ( 14 );

        //  Features for 6.0

        internal const int FeatureSetIndex_Outlines = ( 0 );
        internal const int FeatureSetIndex_Images = ( 1 );
        internal const int FeatureSetIndex_TOC = ( 2 );
        internal const int FeatureSetIndex_Tables = ( 3 );
        internal const int FeatureSetIndex_BiblicalGreek = ( 4 );
        internal const int FeatureSetIndex_BiblicalHebrew = ( 5 );
        internal const int FeatureSetIndex_StrongsNumbers = ( 6 );
        internal const int FeatureSetIndex_DailyDevotionals = ( 7 );
        internal const int FeatureSetIndex_Dictionaries = ( 8 );

        // otError Returns Ordinal

        /** No Error */
        internal const int ERROR_NONE = ( 0 );

        /** Unknown */
        internal const int ERROR_UNKNOWN = ( 1 );

        /// <summary>
        /// Ordinals 2 through 9 carry no name here. The network, download and file codes run from
        /// 10 to 29 with no gaps. ERROR_NONE is the only zero in this list, so any nonzero ordinal
        /// from it names a failure or a cancellation.
        /// </summary>
        internal const int ERROR_WEBSTORE_CANNOT_GET_ACCESS_SERVER = ( 10 );

        internal const int ERROR_WEBDATA_SQL_QUERY_ERROR = ( 11 );

        internal const int ERROR_WEBDATA_INVALID_LOGIN = ( 12 );

        internal const int ERROR_WEBDATA_TEXT_SPECIFIC_ERROR = ( 13 );

        internal const int ERROR_WEBDATA_AUTHORIZATION_REQUIRED = ( 14 );

        internal const int ERROR_NO_DATA_IN_MY_ACCOUNT = ( 15 );

        /// <summary>
        /// A cancelled download, 16, has its own ordinal in the same run as the download failures
        /// 18 and 26. It can be told apart from them only by its value.
        /// </summary>
        internal const int ERROR_DOWNLOAD_CANCELED = ( 16 );

        internal const int ERROR_BLACKBERRY_PERMISSIONS_ERROR = ( 17 );

        internal const int ERROR_IN_DOWNLOAD = ( 18 );

        internal const int ERROR_NO_MEDIA_CARD = ( 19 );

        internal const int ERROR_WEB_STORE_CONTENT_LENGTH_NOT_SUPPORTED = ( 20 );

        internal const int ERROR_CAN_NOT_OPEN_FILE_TO_WRITE_TO = ( 21 );

        internal const int ERROR_WEBSTORE_CANNOT_ACCESS_INTERNET = ( 22 );

        internal const int ERROR_WEBSTORE_CANNOT_GET_ACCESS_SERVER_INTERNET_OK = ( 23 );

        internal const int ERROR_WEBSTORE_BAD_URL = ( 24 );

        internal const int ERROR_WEBSTORE_URL_NOT_FOUND = ( 25 );

        internal const int ERROR_BAD_DOWNLOAD = ( 26 );

        internal const int ERROR_WEBSTORE_AUTH_FAILED = ( 27 );

        internal const int ERROR_INTERNAL_SERVER_ERROR = ( 28 );

        internal const int ERROR_COULD_NOT_OPEN_FILE = ( 29 );

        /// <summary>
        /// 202 and 204 sit between the LibDocRecord codes declared further down (200, 201, 203, 206
        /// to 216, 220 and 221). All of them share one 200 range, so a new code there must take a
        /// number none of them uses, such as 205 or 217.
        /// </summary>
        internal const int DB_ERROR_CREATING_SEARCH_RESULTS = ( 202 );

        /// <summary>
        /// 204 falls inside the same 200 range as the database-version codes further down, not in a
        /// separate block.
        /// </summary>
        internal const int DB_ERROR_otTextStream_WRONG_MODE = (204);



        // ------ Synchronization Constants ------

        // --- All Returns
        internal const int OT_SYNC_ERROR_NONE = (0);

        // --- All Non-Errors
        internal const int OT_SYNC_SUCCESSFUL = (0x400);
        /// <summary>
        /// Sync results are grouped by numeric band rather than by single bits: 0x400 to 0x40F for
        /// completed runs, 0x80F for the lone client failure, 0x1001 to 0x100D for failures, 0x2001
        /// for waiting, 0x3001 to 0x3010 for server status, 0xA010 for the fixup code and 0xB002 to
        /// 0xB003 for events. CANCELED is 0x40C, or 1036, so it sits in the completed-run band
        /// beside SUCCESSFUL.
        /// </summary>
        internal const int OT_SYNC_CANCELED = (0x40C);
        /// <summary>
        /// PARTIAL, 0x40F (1039), is in the same band as SUCCESSFUL, 0x400 (1024). A partial run is
        /// therefore filed with the non-errors, not with the failures that start at 0x80F (2063).
        /// </summary>
        internal const int OT_SYNC_PARTIAL = (0x40F);

        // --- All Client (Phone) Errors
        internal const int OT_SYNC_CLIENT_FAILED = (0x80F);

        // --- All Server Errors
        internal const int OT_SYNC_SERVER_ERROR_AUTHENTICATE_FAILED = (0x1001);
        /// <summary>
        /// Failure codes count up by one from 0x1001 (4097): authentication 0x1001, connection
        /// 0x1002, invalid response 0x1003.
        /// </summary>
        internal const int OT_SYNC_SERVER_ERROR_CONNECTION_FAILED = (0x1002);
        internal const int OT_SYNC_SERVER_ERROR_INVALID_RESPONSE = (0x1003);
        /// <summary>
        /// From here on the 0x100x band also holds codes named CLIENT_FAILED. A value between
        /// 0x1001 and 0x100D does not by itself say which side failed; only the name of the
        /// specific code does.
        /// </summary>
        internal const int OT_SYNC_CLIENT_FAILED_DATASTORE_VALIDATION = (0x1004);
        internal const int OT_SYNC_CLIENT_FAILED_INVALID_SYNCABLE_ENCOUNTERED = (0x1005);
        internal const int OT_SYNC_CLIENT_FAILED_INVALID_SERVER_RESPONSE = (0x1006);
        internal const int OT_SYNC_CLIENT_FAILED_SERVER_EXCEPTION_ENCOUNTERED = (0x1007);
        internal const int OT_SYNC_CLIENT_FAILED_INVALID_SYNC_TABLE_ENCOUNTERED = (0x1008);
        internal const int OT_SYNC_CLIENT_FAILED_UNABLE_TO_PARSE_XML = (0x1009);
        /// <summary>
        /// 0x100A is 4106. The band uses the hex digits A to D for its last four codes, so the next
        /// value free after 0x100D (4109) is 0x100E.
        /// </summary>
        internal const int OT_SYNC_SERVER_ERROR_MISSING_CRITICAL_INFORMATION_IN_RESPONSE = (0x100A);
        internal const int OT_SYNC_CLIENT_FAILED_INVALID_TABLE_VERSION = (0x100B);
        internal const int OT_SYNC_CLIENT_FAILED_INVALID_CUSTOMER_STORE = (0x100C);
        internal const int OT_SYNC_CLIENT_FAILED_DIRTY_ITEMS_NOT_PUSHED = (0x100D);

        // --- All Client Waiting States
        internal const int OT_SYNC_CLIENT_WAITING_FOR_CONFLICT_RESOLUTION = (0x2001);

        // --- All Server Status Responses
        internal const int OT_SYNC_SERVER_STATUS_ONLINE = (0x3001);
        /// <summary>
        /// Server status values start at ONLINE, 0x3001 (12289), then jump to OFFLINE 0x300A,
        /// CUSTOMER_LOCKED 0x300B and UNKNOWN 0x300F. No status here takes 0x3002 to 0x3009.
        /// </summary>
        internal const int OT_SYNC_SERVER_STATUS_OFFLINE = (0x300A);
        internal const int OT_SYNC_SERVER_STATUS_CUSTOMER_LOCKED = (0x300B);
        internal const int OT_SYNC_SERVER_STATUS_UNKNOWN = (0x300F);
        /// <summary>
        /// 0x3010 (12304) is one past UNKNOWN's 0x300F, so the protocol mismatch still falls in the
        /// 0x30xx status band.
        /// </summary>
        internal const int OT_SYNC_SERVER_PROTOCOL_MISMATCH = (0x3010);

        /// <summary>
        /// 0xA010 (40976) is the only named code in the 0xA000 band. The unused-number list below
        /// marks 0xA002 to 0xA008 as free in that band.
        /// </summary>
        internal const int OT_SYNC_SERVER_FIXUP_FOR_EVERNOTE_ISSUE_0 = (0xA010);

        // --- otSyncState Events
        internal const int OT_SYNC_PULLED_FROM_SERVER_EVENT = (0xB002);
        /// <summary>
        /// Event codes start at 0xB002 (45058); pulled comes one below pushed, and no event here
        /// takes 0xB001.
        /// </summary>
        internal const int OT_SYNC_PUSHED_TO_SERVER_EVENT = (0xB003);

        // otCheckState
        internal const int OT_CHECK_STATE_NONE_COMPLETE = 0;
        /// <summary>
        /// Check states rise with completeness: 0 for none, 1 for some, 2 for all. A larger value
        /// means more items are complete, and zero is the state with nothing complete.
        /// </summary>
        internal const int OT_CHECK_STATE_SOME_COMPLETE = 1;
        internal const int OT_CHECK_STATE_ALL_COMPLETE = 2;
        /*  ---  unused numbers ---
    0x4000
    0x5001
    0x7001
    0x8001
    0x9001
    0xA002 - 0xA008

    ------------------------- */

        
        /***** LibDocRecord can return the following errors   */
        internal const int DB_INCOMPATIBLE_VERSION = ( 200 ); /* 4352 for BR */
        /// <summary>
        /// 201 follows 200 above. Together with 203 below, these are the LibDocRecord codes,
        /// interleaved with 202 and 204 from the error list above.
        /// </summary>
        internal const int DB_INCOMPATIBLE_DICTIONARY_INFO = ( 201 );

        /*  earlier code did not know how to open a file */
        internal const int DB_CANNOT_OPEN_FILE = ( 203 );


        // Older BR40 Error Codes that don't map propery
        internal const int DB_INCOMPATIBLE_DB_INFO_1 = ( 206 );
        /// <summary>
        /// Six numbered variants, 206 through 211, in order. 205 falls between the LibDocRecord
        /// codes and these and is not used by either run.
        /// </summary>
        internal const int DB_INCOMPATIBLE_DB_INFO_2 = ( 207 );
        internal const int DB_INCOMPATIBLE_DB_INFO_3 = ( 208 );
        internal const int DB_INCOMPATIBLE_DB_INFO_4 = ( 209 );
        internal const int DB_INCOMPATIBLE_DB_INFO_5 = ( 210 );
        internal const int DB_INCOMPATIBLE_DB_INFO_6 = ( 211 );

        // for BR40 products
        internal const int DB_INCOMPATIBLE_BR40_VERSION = ( 212 );
        /// <summary>
        /// 212 and 213 continue straight after the six variants above. The two upgrade codes that
        /// follow take 214 and 215.
        /// </summary>
        internal const int DB_INCOMPATIBLE_BR30_VERSION = ( 213 );
        internal const int DB_INCOMPATIBLE_BR40_FEATURE_NEED_TO_UPGRADE_READER = ( 214 );
        internal const int DB_INCOMPATIBLE_BR40_FEATURE_NEED_TO_UPGRADE_RESOURCE = ( 215 );
        /// <summary>
        /// 216 closes this run. 217 to 219 are skipped, and the data-source pair resumes at 220.
        /// </summary>
        internal const int ERROR_DB_null = ( 216 );

        /// <summary>
        /// Two data-source variants, 220 and 221; these are the highest codes in the 200 range.
        /// </summary>
        internal const int DB_INCOMPATIBLE_DB_DATA_SOURCE_1 = (220);
        internal const int DB_INCOMPATIBLE_DB_DATA_SOURCE_2 = (221);

        /** The User left the search string empty */
        internal const int ERROR_SEARCH_SYNTAX_EMPTY_SEARCH_STRING = ( 300 );

        /** No End Paren found */
        internal const int ERROR_SEARCH_SYNTAX_MISSING_END_PAREN = ( 301 );

        /** Invalid AND Order Option */
        internal const int ERROR_SEARCH_SYNTAX_INVALID_AND_ORDER_OPTION = ( 302 );

        /** OTHER Option not supported */
        internal const int ERROR_SEARCH_SYNTAX_WITHIN_VERSE_NOT_SUPPORTED = ( 303 );

        /** Invalid AND WITHIN Option */
        internal const int ERROR_SEARCH_SYNTAX_INVALID_AND_WITHIN_OPTION = ( 304 );

        /** WITHIN Range = Not A Number  */
        internal const int ERROR_SEARCH_SYNTAX_WITHIN_RANGE_NOT_A_NUMBER = ( 305 );

        /** Invalid Search String Syntax */
        internal const int ERROR_SEARCH_SYNTAX_INVALID_SYNTAX = ( 306 );

        /** Invalid Boolean Option */
        internal const int ERROR_SEARCH_SYNTAX_INVALID_BOOLEAN_OPTION = ( 307 );

        /** Internal Error Performing Search (coding error) */
        internal const int ERROR_SEARCH_INTERNAL_ERROR = ( 308 );

        /** Could not find the next tag (never should happen) */
        internal const int XML_PARSE_ERROR_COULD_NOT_FIND_NEXT_TAG = ( 400 );

        /** Incomplete xml attribute at the end of the file ( never should happen ) */
        internal const int XML_PARSE_ERROR_INCOMPLETE_ATTRIBUTE = ( 401 );

        /** No end tag for existing start tag */
        internal const int XML_PARSE_ERROR_NO_END_TAG = ( 402 );

        /** Start and End Tag Name mismatch */
        internal const int XML_PARSE_ERROR_MISSMATCH_START_END_TAGS = ( 403 );

        /** No Login credentials passed to otBackupServer */
        internal const int ERROR_BACKUP_SERVER_MISSING_CREDENTIALS = ( 500 );

        /** Invalid Login credentials passed to otBackupServer */
        internal const int ERROR_BACKUP_SERVER_INVALID_OT_CREDENTIALS = ( 501 );

        /** Invalid user Login credentials passed to otBackupServer */
        internal const int ERROR_BACKUP_SERVER_INVALID_USER_CREDENTIALS = ( 502 );

        /** Could not connect to BackupService */
        internal const int ERROR_BACKUP_SERVER_CONNECTION_FAILED = ( 503 );

        /** Push to the BackupService Failed */
        internal const int ERROR_BACKUP_SERVER_PUSH_FAILED = ( 504 );

        /** No Server target available to push/pull from */
        internal const int ERROR_BACKUP_SERVER_INVALID = ( 505 );

        /** otBackupServer not connected to a server yet to push/pull from */
        internal const int ERROR_BACKUP_SERVER_NOT_CONNECTED = ( 506 );

        /// <summary>
        /// Error ordinals are grouped by hundreds, so the hundreds digit names the subsystem: 3xx
        /// for search syntax (300 to 308), 4xx for XML parsing (400 to 403) and 5xx for the backup
        /// server (500 to 507). For example, 503 is a backup-server connection failure and 402 an
        /// XML start tag with no end tag.
        /// </summary>
        internal const int ERROR_BACKUP_SERVER_TOO_MANY_RETIES = ( 507 );


        // Dictionary related defines

        internal const int tDocHeader_SIZE = ( 78 );
        /// <summary>
        /// Upper limits on how many dictionaries and jump tables a document header counts: 20 text
        /// dictionaries, 40 TOC dictionaries, 40 anchor dictionaries and 20 jump tables.
        /// tDocHeader_SIZE above is 78.
        /// </summary>
        internal const int MAX_TEXT_DICTIONARIES = ( 20 );
        internal const int MAX_TOC_DICTIONARIES = ( 40 );
        internal const int MAX_ANCHOR_DICTIONARIES = ( 40 );
        internal const int MAX_NUMBER_JUMP_TABLES = ( 20 );
        internal const int DictionaryHeaderVersion = ( 1 );
        /// <summary>
        /// Dictionary words are limited to 256; DictionaryHeaderVersion above is 1.
        /// </summary>
        internal const int MAX_SIZE_DICTIONARY_WORD = ( 256 );

        /// <summary>
        /// DictionaryHeader_SIZE (404) and the sizes after it give fixed lengths: a header info
        /// block of 16, a jump-table array of 8, spare areas of 200 and 16, and record offset table
        /// entries of 8.
        /// </summary>
        internal const int DictionaryHeader_SIZE = ( 404 );
        internal const int DictionaryHeaderInfo_SIZE = ( 16 );
        internal const int DictionaryHeader_SizeJumpTableArray = ( 8 );
        internal const int DictionaryHeader_Spare_Size = ( 200 );
        internal const int DictionaryHeader_UnusedSpare = ( 16 );
        /// <summary>
        /// Record offset table entries and record layouts are both 8 long (see otRecordLayout_SIZE
        /// below).
        /// </summary>
        internal const int RecordOffsetTableEntry_Size = ( 8 );
        /// <summary>
        /// The whole header is 954 and its first half 674, so the second half is 954 − 674 = 280.
        /// Changing either value moves the split between the halves.
        /// </summary>
        internal const int otDocHeader12_SIZE = (954);           // added 46
        internal const int otDocHeader12_SIZE_FirstHalf = (674);  // 45
        internal const int otRecordLayout_SIZE = (8);
        internal const int otAdditionalInfo_SIZE = (84);
        internal const int otAdditionalFileInfo_SIZE = (208);
        /// <summary>
        /// 400 record sections per header, each paired with an 8-long record layout entry.
        /// </summary>
        internal const int otDocHeader12_NUMBER_RECORD_SECTIONS = (400);

        /// <summary>
        /// Widths used inside the additional info structures: 40 for the info type text and 16 for
        /// each info entry.
        /// </summary>
        internal const int SIZE_AdditionalInfo_InfoType = ( 40 );
        internal const int SIZE_AdditionalInfo = ( 16 );        // 12 for what is written out + 4 bytes of pure padding
        internal const int SIZE_AdditionalFileInfo = ( 6 ); //  2+4 byte offsets

        /// <summary>
        /// SIZE_FULL_DOC_HEADER is 6746, far larger than the 954 of otDocHeader12_SIZE, so the two
        /// measure different things and must not be swapped.
        /// </summary>
        internal const int SIZE_FULL_DOC_HEADER = ( 6746 );
        /// <summary>
        /// Header text field widths: full title 70, abbreviated title 35 (half the full title),
        /// author 40 and publisher 40.
        /// </summary>
        internal const int SIZE_otDocHeader12_FullTitle = ( 70 );
        internal const int SIZE_otDocHeader12_AbbrevTitle = ( 35 );
        internal const int SIZE_otDocHeader12_Author = ( 40 );
        internal const int SIZE_otDocHeader12_Publisher = (40);

        /// <summary>
        /// 64000 records stays below 65536, so a record number in this range fits an unsigned
        /// 16-bit value.
        /// </summary>
        internal const int MAX_NUMBER_RECORDS = (64000);
        /// <summary>
        /// The byte and short sizes pair up: 30000 16-bit units × 2 bytes = 60000 bytes, for both
        /// general and text records.
        /// </summary>
        internal const int RECORD_SIZE_BYTE = ( 60000 );
        internal const int RECORD_SIZE_SHORT = ( 30000 );
        internal const int TEXT_RECORD_SIZE_BYTE = ( 60000 );
        internal const int TEXT_RECORD_SIZE_SHORT = ( 30000 );
        /// <summary>
        /// Up to 300 text records per group; offset line breaks are capped at 5.
        /// </summary>
        internal const int MAX_TEXT_RECORD_GROUP_SIZE = ( 300 );
        internal const int MAX_NUMBER_OFFSET_LINE_BREAKS = 5;

        /// <summary>
        /// The last-location record is given 100, far below the 60000 of ordinary records.
        /// </summary>
        internal const int RECORD_SIZE_LastLocation = ( 100 );

        // otMacDictionaryBuilder.iphonedictionaryencode_BookEntry offsets

        internal const int SimpleVerseNavBuilderencode_HeaderInfo = 154;
        /// <summary>
        /// Four consecutive offsets, 154 to 157, in the order header info, book and record,
        /// preface, intro.
        /// </summary>
        internal const int SimpleVerseNavBuilderencode_book_and_record = 155;
        internal const int SimpleVerseNavBuilderencode_Preface_offset = 156;
        internal const int SimpleVerseNavBuilderencode_Intro_offset = 157;

        // otDataFileIndexConvert-2.TextItemDefs
        internal const int PreprocessOTML_NoErrors = ( 0 );
        /// <summary>
        /// Preprocess results: 0 for no errors and 1 for errors; 2 names a third outcome, separate
        /// from both.
        /// </summary>
        internal const int PreprocessOTML_Errors = ( 1 );
        internal const int PreprocessOTML_Br40_OTML_UTF_8_Compatable = (2);

        /// <summary>
        /// otString uses an increment of 32; the string pool further down holds 256.
        /// </summary>
        internal const int otString_SIZE_INC = ( 32 );

        //////////////////////////////////////////////////////////////////////////////
        internal const int dmHdrAttrResDB = 0x0001;   /*  Resource database */
        /// <summary>
        /// Header attribute flags are single bits, 0x0001 through 0x0800 plus 0x8000, so several
        /// are combined with | and tested with &amp;. For example, ReadOnly | Hidden = 0x0002 |
        /// 0x0100 = 0x0102, and (0x0102 &amp; dmHdrAttrHidden) != 0 detects the hidden bit.
        /// </summary>
        internal const int dmHdrAttrReadOnly = 0x0002;   /*  Read Only database */
        internal const int dmHdrAttrAppInfoDirty = 0x0004;   /*  Set if Application Info block is dirty. Optional. */
        internal const int dmHdrAttrBackup = 0x0008;   /*  Set if database should be backed up to PC  if no corresponding */
        internal const int dmHdrAttrOKToInstallNewer = 0x0010;   /*  Tells system OK to install newer version if currently open. */
        internal const int dmHdrAttrResetAfterInstall = 0x0020;   /*  Device requires reset after this database is installed. */
        internal const int dmHdrAttrCopyPrevention = 0x0040;   /*  Copy prevention */
        internal const int dmHdrAttrStream = 0x0080;   /*  Used for file stream implementation */
        internal const int dmHdrAttrHidden = 0x0100;   /*  Hidden database */
        internal const int dmHdrAttrLaunchableData = 0x0200;   /*  Data database launchable. */
        internal const int dmHdrAttrRecyclable = 0x0400;   /*  Recyclable database */
        internal const int dmHdrAttrBundle = 0x0800;   /*  Database bundled with application */
        /// <summary>
        /// 0x8000 is bit 15, the top bit of a 16-bit field; as an int it is the positive value
        /// 32768.
        /// </summary>
        internal const int dmHdrAttrOpen = 0x8000;   /*  Database is currently open in some process */
        /// <summary>
        /// The two encryption bits, 0x2000 and 0x4000, are bits 13 and 14, between Bundle (0x0800)
        /// and Open (0x8000). 0x1000 is not used in this group.
        /// </summary>
        internal const int dmHdrAttOt_Compressed_Text_Encrypted = 0x2000;
        internal const int dmHdrAttOt_IconsForDocText_Encrypted = 0x4000;
        /// <summary>
        /// All_Encrypted is the OR of the two bits above: 0x2000 | 0x4000 = 0x6000. Testing (attr
        /// &amp; 0x6000) == 0x6000 requires both bits, while (attr &amp; 0x6000) != 0 accepts
        /// either one.
        /// </summary>
        internal const int dmHdrAttOt_All_Encrypted = 0x6000;

        /* Definitions for the usage of each record */
        internal const int recordUsage_None = ( 0 );
        internal const int recordUsage_DocHeader = 2;
        internal const int recordUsage_CopyrightAscii = ( 3 );
        internal const int recordUsage_CopyrightEncoded = ( 4 );
        internal const int recordUsage_LastLocation = ( 5 );
        internal const int recordUsage_SpareIconHolder = ( 6 );
        internal const int recordUsage_ShortCopyrightAsciiPopup = ( 7 );


        /// <summary>
        /// Each dictionary kind has a jump-table companion one number away: text 10 and 11, TOC 23
        /// and 24, anchor 47 and 46. For anchors the jump table takes the lower number.
        /// </summary>
        internal const int recordUsage_TextDictionary = 10;
        internal const int recordUsage_TextDictionaryJumpTable = 11;
        internal const int recordUsage_Compressed_Text = ( 12 );
        internal const int recordUsage_Compressed_PublisherNotes = ( 13 );
        internal const int recordUsage_Compressed_CrossReferences = ( 14 );
        internal const int recordUsage_Compressed_AuxInfo = 15;
        /// <summary>
        /// Uncompressed text is 16, four above compressed text at 12; publisher notes, cross
        /// references and aux info fill 13 to 15 between them.
        /// </summary>
        internal const int recordUsage_Uncompressed_Text = 16;
        internal const int recordUsage_TocData = 20;
        internal const int recordUsage_VerseNavigation = 21;
        internal const int recordUsage_DictionaryNavigation = 22;
        internal const int recordUsage_TocDictionary = 23;
        /// <summary>
        /// TOC data is 20, the TOC dictionary 23 and its jump table 24; navigation kinds take 21
        /// and 22 between them, and the search index follows at 25.
        /// </summary>
        internal const int recordUsage_TocDictionaryJumpTable = 24;
        internal const int recordUsage_SearchIndex = 25;
        /// <summary>
        /// Calendar navigation: daily 30, twice daily 31, weekly 32.
        /// </summary>
        internal const int recordUsage_CalendarNavigation_Daily = 30;
        internal const int recordUsage_CalendarNavigation_TwoPerDay = 31;
        internal const int recordUsage_CalendarNavigation_Weekly = 32;
        internal const int recordUsage_ProductDescription = 33;
        internal const int recordUsage_IconsForDocText = 34;
        internal const int recordUsage_IconsForDocDescriptions = 35;
        internal const int recordUsage_IconsForCoverImage = 36;
        /// <summary>
        /// Personal notes, bookmarks and highlights take 40, 41 and 42, directly before map data at
        /// 43.
        /// </summary>
        internal const int recordUsage_PersonalNotes = ( 40 );
        internal const int recordUsage_PersonalBookmarks = ( 41 );
        internal const int recordUsage_PersonalHighlighting = ( 42 );
        internal const int recordUsage_MapAtlasData = ( 43 );
        internal const int recordUsage_DocHeader_CompactScanExtraInfo = ( 44 );
        internal const int recordUsage_AnchorTable = ( 45 );
        internal const int recordUsage_AnchorDictionaryJumpTable = ( 46 );
        internal const int recordUsage_AnchorDictionary = ( 47 );
        /// <summary>
        /// 48 is the highest record usage code.
        /// </summary>
        internal const int recordUsage_CheckboxData = ( 48 );

        //  special_flags flags
        internal const int SpecialFlags_PopupShortCopyrightOnFirstTimeUsage = (1<<0);
        /// <summary>
        /// Special flags occupy bits 0 to 7 (1 to 128), so the whole set fits in one byte. For
        /// example, HasExtraHeaderInfo | OpenTOCOnLoad = 2 | 16 = 18.
        /// </summary>
        internal const int SpecialFlags_HasExtraHeaderInfo = (1<<1);
        internal const int SpecialFlags_HasExtraDocHeader12Info = (1<<2);
        internal const int SpecialFlags_DownloadProductOnFirstLoad = (1<<3);
        internal const int SpecialFlags_OpenTOCOnLoad = (1<<4);
        internal const int SpecialFlags_UseLargerDBNavData = (1<<5);
        /// <summary>
        /// The spare names count from 1 while their shifts count from 0: Spare7 is 1&lt;&lt;6 (64)
        /// and Spare8 is 1&lt;&lt;7 (128).
        /// </summary>
        internal const int SpecialFlags_Spare7 = (1<<6);
        internal const int SpecialFlags_Spare8 = (1<<7);


        /// <summary>
        /// Pool and growth sizes: 32 locations, 15 collections and queue steps of 10.
        /// </summary>
        internal const int MAX_LOCATION_POOL_SIZE = 32;
        internal const int NUM_COLLECTIONS_IN_POOL = 15;
        internal const int QUEUE_SIZE_INC = 10;

        //otData
        internal const int MAX_USER_ANNOTATION_ENTRY_POOL_SIZE = 30;
        /// <summary>
        /// The string pool holds 256; the user annotation entry pool above holds 30.
        /// </summary>
        internal const int otString_POOL_SIZE = ( 256 );
        /// <summary>
        /// Style stacks are limited to 8 levels and rendering styles to a pool of 10; the line-info
        /// increment is 50.
        /// </summary>
        internal const int MAX_STYLE_STACK_DEEPTH = ( 8 );
        internal const int MAX_RENDERING_STYLE_POOL_SIZE = ( 10 );
        internal const int LINE_INFO_INC_AMOUNT = ( 50 );

        //iphoneAppData.cpp - when an entry is deleted it is marked as invalid. We don't remove it all
        // together so that existing location entries don't need to be converted
        // We use our registered context pool - there is also an iphonSearchManager that uses it as well
        internal const int MAX_WORD_CONTEXT_POOL_SIZE = ( 500 );
        /// <summary>
        /// The second word-context pool size is twice the first: 1000 against 500.
        /// </summary>
        internal const int MAX_WORD_CONTEXT_POOL_SIZE_IPAD = ( 1000 );

        // otApplicationData
        internal const int DS_MODE_READ = ( 1 );
        /// <summary>
        /// Read and write modes are 1 and 2, two distinct bits.
        /// </summary>
        internal const int DS_MODE_WRITE = ( 2 );

        internal const int MSG_INC_SIZE = ( 1000 );
        /// <summary>
        /// Message types: ERROR is 0, WARNING 1 and INFO 2, so a type left at zero reads as ERROR.
        /// MSG_INC_SIZE above is 1000.
        /// </summary>
        internal const int ERROR_MSG_TYPE = ( 0 );
        internal const int WARNING_MSG_TYPE = ( 1 );
        internal const int INFO_MSG_TYPE = ( 2 );

        internal const int TOOLBAR_HEIGHT = ( 30 );
        //20 original
        internal const int STATUSBAR_HEIGHT = ( 24 );
        //16 original
        internal const int MAINSCREEN_TOOLBAR_LEFT_SPACE = ( 60 );
        internal const int MAINSCREEN_TOOLBAR_RIGHT_SPACE = ( 60 );
        internal const int SIMPLE_TOOLBAR_LEFT_SPACE = ( 60 );
        internal const int MAINSCREEN_TOOLBAR_BUTTON_BORDER = ( 2 );
        internal const int SIMPLE_TOOLBAR_BUTTON_BORDER = ( 2 );
        internal const int LABEL_SIDE_SPACE = ( 5 );

        /// <summary>
        /// Layout values run from 0 (none) to 5 (center).
        /// </summary>
        internal const int LAYOUT_NONE = ( 0 );
        internal const int LAYOUT_LEFT = ( 1 );
        internal const int LAYOUT_RIGHT = ( 2 );
        internal const int LAYOUT_TOP = ( 3 );
        internal const int LAYOUT_BOTTOM = ( 4 );
        internal const int LAYOUT_CENTER = ( 5 );
        /// <summary>
        /// Positions are negative and count down from IS_POSITION, which equals POSITION_LEFT
        /// (−102): RIGHT −103, TOP −104, BOTTOM −105, CENTER −106 = −102 − 4. Because they are
        /// negative, none of them equals a LAYOUT_ value (0 to 5).
        /// </summary>
        internal const int IS_POSITION = -102;
        internal const int POSITION_LEFT = ( -102 );
        internal const int POSITION_RIGHT = ( -103 );
        internal const int POSITION_TOP = ( -104 );
        internal const int POSITION_BOTTOM = ( -105 );
        internal const int POSITION_CENTER = ( -106 );






        // otDocHeader12
        internal const int otDocHeader12_RECORD_NUMBER = (0);  // the first record is always the header

        // otDocHeader12.kasprodIddd - ordinals referring to the profuct id field

        internal const int otDocHeader12_ProductId_SearchResults = (21047);
        /// <summary>
        /// Product ids 21047 and 21048. The window and popup variants follow at 21049 to 21054.
        /// </summary>
        internal const int otDocHeader12_ProductId_Morph = (21048);

        /// <summary>
        /// Search results use 21049, 21050 and 21051 for win1, win2 and popup. The morph set
        /// repeats the pattern three higher, 21052 to 21054, so morph win1 = 21049 + 3.
        /// </summary>
        internal const int otDocHeader12_ProductId_SearchResults_win1 = (21049);
        internal const int otDocHeader12_ProductId_SearchResults_win2 = (21050);
        internal const int otDocHeader12_ProductId_SearchResults_popup = (21051);
        internal const int otDocHeader12_ProductId_Morph_win1 = (21052);
        internal const int otDocHeader12_ProductId_Morph_win2 = (21053);
        internal const int otDocHeader12_ProductId_Morph_popup = (21054);

        /// <summary>
        /// A second pair, 21698 and 21699, separate from the run above; the 4 that follows is the
        /// signature width.
        /// </summary>
        internal const int otDocHeader12_ProductId_SystemDictionary = (21698);
        internal const int otDocHeader12_ProductId_Morph_quickDetails = (21699);
        internal const int otDocHeader12_SIZE_Signature01 = (4);

        // otDocHeader12.kawVersionHeader
        internal const int otDocHeader12_Version_Header_12 = (0x0018);

        // otDocHeader12.kawCompressionVersion
        internal const int otDocHeader12_CompressionVersion_12 = (0x000c);

        // SIZE_FeatureSetVersionNumbers
        internal const int SIZE_FeatureSetVersionNumbers = ( 30 );

        /// <summary>
        /// Encoding types are single bits, 0x01, 0x02 and 0x04, so two of them OR to a distinct
        /// value: UTF_8 | UTF_16 = 0x03.
        /// </summary>
        internal const int EncodingType_UTF_8 = ( 0x01 );
        internal const int EncodingType_UTF_16 = ( 0x02 );
        internal const int EncodingType_ISO_8859 = ( 0x04 );

        // BookDescriptionInfoType
        internal const int AdditionalInfo_ShortEnglishName = 1;
        /// <summary>
        /// Book description info types start at 1; 0 names no type.
        /// </summary>
        internal const int AdditionalInfo_LongEnglishName = 2;
        internal const int AdditionalInfo_Author = 3;
        internal const int AdditionalInfo_Publisher = 4;
        internal const int AdditionalInfo_Description = 5;

        // CreationLocation
        internal const int CreationLocation_otDocBuilder = 1;
        /// <summary>
        /// Creation locations start at 1 and run to 3.
        /// </summary>
        internal const int CreationLocation_Desktop = 2;
        internal const int CreationLocation_BibleReader = 3;

        /// <summary>
        /// Default maxima for the document builder: 10 errors and 500 warnings.
        /// </summary>
        internal const int Default_mDocBuilderMaxErrors = 10;
        internal const int Default_mDocBuilderMaxWarnings = 500;
        //By tag enum
        internal const int DocBuilder_EndConvert30FontTag = ( 0 ); //<f>
        /// <summary>
        /// The four builder tag ordinals run from 0 to 3.
        /// </summary>
        internal const int DocBuilder_StartConvert30GreekTag = ( 1 ); //<g>
        internal const int DocBuilder_StartConvert30HebrewTag = ( 2 ); //<h>
        internal const int DocBuilder_StartConvert30TransliterationTag = ( 3 ); //<i>

        // SIZE_AdditionalFileInfo
        internal const int SIZE_AdditionalFileInfo_FileNameSize = ( 40 );
        internal const int SIZE_AdditionalFileInfo_TitleSize = ( 60 );
        internal const int SIZE_SpareOtDocHeader = ( 90 ); // 208-(40+60+1+2+1+16=118)


        // creator and type if for database header
        // "BIBC"
        internal const int DB12_CREATOR_ID = 0x42494243;
        // "DATA"
        internal const int DB12_PALM_TYPE_ID = 0x44415441;

        // "BIR0" 
        internal const int BR30_CREATOR_ID_BIR0 = 0x42495230;
        // "BIBE"
        internal const int BR30_CREATOR_ID_BIBE = 0x42494245;
        // "BIR9"
        internal const int BR30_CREATOR_ID_BIR9 = 0x42495239;
        // "BIBB"
        internal const int BR30_CREATOR_ID_BIBB = 0x42494242;
        // "BIB6"
        internal const int BR30_CREATOR_ID_BIB6 = 0x42494236;
        // "BIB8"
        internal const int BR30_CREATOR_ID_BIB8 = 0x42494238;
        // "BIB9"
        internal const int BR30_CREATOR_ID_BIB9 = 0x42494239;
        // "LXX1"
        internal const int BR30_CREATOR_ID_LXX1 = 0x4C585831;
        // "KJV6"
        internal const int BR30_CREATOR_ID_KJV6 = 0x4B4A5636;
        // "KJV3"
        internal const int BR30_CREATOR_ID_KJV3 = 0x4B4A5633;
        // "EBOK"
        internal const int BR30_CREATOR_ID_EBOK = 0x45424F4B;
        // "BBMP"
        internal const int BR30_CREATOR_ID_BBMP = 0x42424D50;
        // "BB15"
        internal const int BR30_CREATOR_ID_BB15 = 0x42423135;
        // "J101"
        internal const int BR30_CREATOR_ID_J101 = 0x4A313031;


        //================================================================
        // Book Descriptions Usages

        internal const int Usage_Unknown = (0x0000);
        /// <summary>
        /// Usage flags are single bits from 0x0001 (bit 0) up to 0x4000000 (bit 26); Usage_Unknown
        /// is 0 and has no bit set. A usage that is both Bible and Commentary is 0x0001 | 0x0002 =
        /// 0x0003, and (usage &amp; Usage_Dictionary) != 0 tests for one kind.
        /// </summary>
        internal const int Usage_Bible = (0x0001);
        internal const int Usage_Commentary = (0x0002);
        internal const int Usage_Dictionary = (0x0004);
        internal const int Usage_eBook = (0x0008);
        internal const int Usage_CrossReferences = (0x0010);
        internal const int Usage_DailyDevotional = (0x0020);
        internal const int Usage_TranslatorNotes = (0x0040);
        internal const int Usage_Versified = (0x0080);
        internal const int Usage_MapAtlas = (0x0080);
        internal const int Usage_TimeLine = (0x0100);
        internal const int Usage_StudyBible = (0x0200);
        internal const int Usage_HiddenFile = (0x0400);
        internal const int Usage_OriginalLanguages = (0x0800);
        internal const int Usage_BibleStudyTools = (0x1000);
        internal const int Usage_DailyReading = (0x2000);
        internal const int Usage_Audio = (0x4000);
        internal const int Usage_Video = (0x8000);
        /// <summary>
        /// From Images, 0x10000 (bit 16), onward the flags no longer fit in 16 bits, so a field
        /// holding them needs at least 32.
        /// </summary>
        internal const int Usage_Images = (0x10000);
        internal const int Usage_Sermons = (0x20000);
        internal const int Usage_SearchResults = ( 0x40000 );
        internal const int Usage_UserOptions = ( 0x80000 );
        internal const int Usage_Outlines = ( 0x100000 );
        internal const int Usage_Academic = ( 0x200000 );
        internal const int Usage_WordStudy = ( 0x400000 );
        internal const int Usage_Charts = ( 0x800000 );
        internal const int Usage_Favorites = ( 0x1000000 );
        internal const int Usage_RecentlyOpened = ( 0x2000000 );
        /// <summary>
        /// 0x4000000 is 67108864, bit 26; bits 27 to 30 remain before the int sign bit.
        /// </summary>
        internal const int Usage_Apparatus = ( 0x4000000 );


        /// <summary>
        /// The first six categories are bits 0 to 5, 0x0001 to 0x0020; Unknown is 0.
        /// </summary>
        internal const int UserCategory02_Unknown = (0x0000 );      /* nothing previous */
        internal const int UserCategory02_KjvStrongsLinks = (0x0001);  /* Old B30(and earlier) bitmask flag for KJV StrongsLinks */
        internal const int UserCategory02_NasbStrongsLinks = (0x0002);  /* Old B30(and earlier) bitmask flag for NASB StrongsLinks */
        internal const int UserCategory02_QuickReference = (0x0004);  /* Old B30 bitmask for C9 and KA */
        internal const int UserCategory02_Theology = (0x0008);      /* Old B30 bitmask for CB */
        internal const int UserCategory02_BibleStudyGuide = (0x0010);  /* Old B30 bitmask flag for CC */
        internal const int UserCategory02_ChristianFiction = (0x0020); /* Old B30 bitmask for CD */

        //New bitmask expansions
        //Offset from CD
        //Base CE (for transition no bits set in old bible readers should yield CE)
        internal const int UserCategory02_KjvStrongsDictionary = (0x0040);  /* 0000 0000 0000 0100 0000 */
        /// <summary>
        /// The later categories continue at bit 6 (0x0040) and reach bit 15 (0x8000), so the whole
        /// set fits in 16 bits.
        /// </summary>
        internal const int UserCategory02_NasbStrongsDictionary = (0x0080);  /* 0000 0000 0000 1000 0000 */
        internal const int UserCategory02_ChristianLiving = (0x0100);/* 0000 0000 0001 0000 0000 */
        internal const int UserCategory02_ChurchAndPastoral = (0x0200);
        internal const int UserCategory02_HistoryAndCulture = (0x0400);
        internal const int UserCategory02_Biographical = (0x0800);
        internal const int UserCategory02_Prayer = (0x1000);
        internal const int UserCategory02_ChildrenAndTeens = (0x2000);
        internal const int UserCategory02_Apologetics = (0x4000);
        /// <summary>
        /// 0x8000 is 32768, the top bit of a 16-bit value.
        /// </summary>
        internal const int UserCategory02_StrongsNumbers = (0x8000);  /*  1000 0000 0000 0000 */

        /// <summary>
        /// English through BiblicalHebrew are the single bits 1, 2, 4, 8, 0x10 and 0x20.
        /// </summary>
        internal const int USER_LANGUAGE_CATEGORY_English = 1;
        internal const int USER_LANGUAGE_CATEGORY_Spanish = 2;
        internal const int USER_LANGUAGE_CATEGORY_German = 4;
        internal const int USER_LANGUAGE_CATEGORY_French = 8;
        internal const int USER_LANGUAGE_CATEGORY_BiblicalGreek = 0x10;
        internal const int USER_LANGUAGE_CATEGORY_BiblicalHebrew = 0x20;
        internal const int USER_LANGUAGE_CATEGORY_Arabic = 0x30;
        internal const int USER_LANGUAGE_CATEGORY_Chinese = 0x40;

        // AdditionalFileInfoType
        internal const int AdditionalFileInfo_NotesFile = 1;
        /// <summary>
        /// Additional file kinds 1 to 3; 0 names none.
        /// </summary>
        internal const int AdditionalFileInfo_HebrewStrongs = 2;
        internal const int AdditionalFileInfo_GreekStrongs = 3;

        /// <summary>
        /// Category tag 1; the search-results-from-file-name info is 4.
        /// </summary>
        internal const int DocHeaderExtraInfo_Category_Tag = 1;
        internal const int AdditionalInfo_SearchResultsFromFileName = 4;

        // Text Record structures and defs

        internal const int SIZE_TextRecordHeader_SHORT = ( 6 );
        /// <summary>
        /// 60000, the same value as RECORD_SIZE_BYTE and TEXT_RECORD_SIZE_BYTE.
        /// </summary>
        internal const int MAX_BITMAP_SEGMENT_SIZE = ( 60000 );
        internal const int MaxSize_PopupShortCopyrightOnFirstTimeUsageText = ( 800 );

        //otml tags

        internal const int LOCATION_MARKER_VERSE = ( 0x0001 );
        internal const int LOCATION_MARKER_VERSE_LEN = ( 2/*1+1*/ ); // one for maker and one for byte align 
        /// <summary>
        /// The start-tag range opens at 1, the same value as LOCATION_MARKER_VERSE just above.
        /// </summary>
        internal const int BEGIN_START_TAG_RANGE = ( 0x0001 );
        /// <summary>
        /// Tag numbers divide the 16-bit space into ranges: 1 to 499 for start tags, 500 to 999 for
        /// end tags and 1000 to 1999 for tag properties. Every end tag listed below equals its
        /// start tag plus BEGIN_END_TAG_RANGE (500). For example, bold starts at 0x0002 and ends at
        /// 0x01F6 = 2 + 500 = 502.
        /// </summary>
        internal const int OTML_START_BOLD_TAG = ( 0x0002 );
        internal const int OTML_START_ITALIC_TAG = ( 0x0003 );
        internal const int OTML_START_PARAGRAPH_TAG = ( 0x0004 );
        internal const int OTML_START_BR_TAG = ( 0x0005 );
        internal const int OTML_START_HEADING1_TAG = ( 0x0006 );
        internal const int OTML_START_HEADING2_TAG = ( 0x0007 );
        internal const int OTML_START_HEADING3_TAG = ( 0x0008 );
        internal const int OTML_START_HEADING4_TAG = ( 0x0009 );
        internal const int OTML_START_HEADING5_TAG = ( 0x000A );
        internal const int OTML_START_HEADING6_TAG = ( 0x000B );
        /// <summary>
        /// Heading alignment: the HALIGN attribute number is 1, and its values are LEFT 1, CENTER 2
        /// and RIGHT 3. Page vertical alignment further down follows the same pattern, an attribute
        /// 1 with values 1 to 3.
        /// </summary>
        internal const int OTML_HEADING_HALIGN = ( 1 );
        internal const int OTML_HEADING_HALIGN_LEFT = ( 1 );
        internal const int OTML_HEADING_HALIGN_CENTER = ( 2 );
        internal const int OTML_HEADING_HALIGN_RIGHT = ( 3 );
        /// <summary>
        /// Start tags run consecutively from 2 to 0x11 (17). The next ones are 0x13 and 0x14, and
        /// no start tag here takes 0x12.
        /// </summary>
        internal const int OTML_START_VERSENUM_TAG = ( 0x000C );
        internal const int OTML_START_CENTER_TAG = ( 0x000D );
        internal const int OTML_START_JESUS_WORDS_TAG = ( 0x000E );
        internal const int OTML_START_SUB_TAG = ( 0x000F );
        internal const int OTML_START_SUP_TAG = ( 0x0010 );
        internal const int OTML_START_SMALL_CAPS_TAG = ( 0x0011 );

        // This is to be also used in the mLocation-used by other books also
        internal const int OTML_VERSE_LOCATION_MARKER = ( 0x0013 );
        internal const int OTML_VERSE_LOCATION_MARKER_LEN = ( 3 ); // +1 for align

        // Updating OTML (DTD) for OTML 2.0
        internal const int OTML_START_XRO_TAG = ( 0x0014 );
        /// <summary>
        /// 0x15 (21) ends at 0x209 (521), one past the plain cross-reference end 0x208 (520).
        /// </summary>
        internal const int OTML_START_XRO_WITH_DEPRECATED_DOCID_TAG = ( 0x0015 );
        // bits 4-7. up to 15 xrefs
        // 1-can select same verse (for under strongs)
        // 2-can only select to bible locations
        // 3-pop note, but can't select to other notes. Jump tables just store non-clickable as default off.
        internal const int OTML_XRO_TYPE_PubNote = ( 0X0001 );
        /// <summary>
        /// Cross-reference types 1 to 7. If placed in bits 4 to 7, as the comment above describes,
        /// a type can be 1 to 15, and type 5 occupies 5 &lt;&lt; 4 = 0x50.
        /// </summary>
        internal const int OTML_XRO_TYPE_Navigation = ( 0X0002 );
        internal const int OTML_XRO_TYPE_PubNoteNoLink = ( 0x0003 );
        internal const int OTML_XRO_TYPE_KjvStrongs = ( 0x0004 );
        internal const int OTML_XRO_TYPE_NasbStrongs = ( 0x0005 );
        internal const int OTML_XRO_TYPE_CwsbMorphology = ( 0x0006 );
        internal const int OTML_XRO_TYPE_CwsbStrongs = ( 0x0007 );

        // Updating OTML (DTD) for OTML 2.0
        internal const int OTML_START_FONT_TAG = ( 0x0016 );

        //These types should only be used if word is specified in a script font (i.e greek, hebrew)
        internal const int OTML_FONT_TYPE_Roman = ( 0x0001 );
        /// <summary>
        /// Font types 1 to 7. BiblicalGreek below is an alias that holds the same value, 3, as
        /// BiblicalGreekUnicode.
        /// </summary>
        internal const int OTML_FONT_TYPE_BiblicalHebrewUnicode = ( 0x0002 );
        internal const int OTML_FONT_TYPE_BiblicalGreekUnicode = ( 0x0003 );
        internal const int OTML_FONT_TYPE_BiblicalGreek = ( 0x0003 );
        internal const int OTML_FONT_TYPE_BiblicalHebrewGlyph = ( 0x0004 ); // deprecated for BR40
        internal const int OTML_FONT_TYPE_BiblicalGreekGlyph = ( 0x0005 ); // deprecated for BR40
        internal const int OTML_FONT_TYPE_ArabicUnicode = ( 0x0006 );
        internal const int OTML_FONT_TYPE_CJKUnicode = ( 0x0007 );

        // Updating OTML (DTD) for OTML 2.0
        internal const int OTML_START_MORPHOLOGY_TAG = ( 0x0017 );

        // bits 10-13. up to 15 entries
        // ignored w/o FontTag
        // MorphologyData record
        internal const int OTML_MORPHOLOGY_TYPE_GreekMounce = ( 0x0001 ); // GreekMounce
        /// <summary>
        /// Morphology types 1 to 7. Placed in bits 10 to 13, the value 7 becomes 7 &lt;&lt; 10 =
        /// 0x1C00, and that field holds values up to 15.
        /// </summary>
        internal const int OTML_MORPHOLOGY_TYPE_LXXGreek = ( 0x0002 ); // LXXGreek
        internal const int OTML_MORPHOLOGY_TYPE_WestminsterHebrew = ( 0x0003 ); // WestminsterHebrew
        internal const int OTML_MORPHOLOGY_TYPE_CWSB = ( 0x0004 ); // CWSB
        internal const int OTML_MORPHOLOGY_TYPE_HCSB = ( 0x0005 ); // HCSB
        internal const int OTML_MORPHOLOGY_TYPE_AGNT = ( 0x0006 );// AGNT
        internal const int OTML_MORPHOLOGY_TYPE_GreekMounceNew = ( 0x0007 ); // New GreekMounce9

        // no attributes
        internal const int OTML_GLYPHWORD_TAG = ( 0x0018 );

        // Updating OTML (DTD) for OTML 2.0
        internal const int OTML_START_DICTIONARY_ENTRY_TAG = ( 0x0019 );

        // Updating OTML (DTD) for OTML 2.0
        internal const int OTML_START_IMAGE_PNG_TAG = ( 0x001a );
        /// <summary>
        /// IMAGE_TAG is an alias of IMAGE_PNG_TAG, both 0x1a (26), so both share the end tag 0x20E
        /// (526).
        /// </summary>
        internal const int OTML_START_IMAGE_TAG = ( 0x001a );

        /// <summary>
        /// Image text-decoration attribute 1.
        /// </summary>
        internal const int OTML_IMAGE_TEXT_DECORATION = (1);
        /// <summary>
        /// Text box is 0x1b (27) and TOC 0x1c (28); the text box ends at 0x20F (527).
        /// </summary>
        internal const int OTML_START_TEXT_BOX_TAG = ( 0x001b );
        internal const int OTML_START_TOC_TAG = ( 0x001c );

        // Updating OTML (DTD) for OTML 2.0
        internal const int OTML_START_WORD_WRAP_POINT_TAG = ( 0x001d );
        /// <summary>
        /// List tags take 0x1e to 0x21 (30 to 33). Ordered, formatted and unformatted lists end at
        /// 530, 531 and 532.
        /// </summary>
        internal const int OTML_START_LIST_ORDERED_TAG = ( 0x001e );
        internal const int OTML_START_LIST_FORMATTED_TAG = ( 0x001f );
        internal const int OTML_START_LIST_UNFORMATTED_TAG = ( 0x0020 );
        internal const int OTML_START_LIST_ELEMENT_TAG = ( 0x0021 );

        /// <summary>
        /// URL 0x22 (34) and horizontal rule 0x23 (35) end at 0x216 (534) and 0x217 (535).
        /// </summary>
        internal const int  OTML_START_URL_TAG = ( 0x0022 );
        internal const int  OTML_START_HORIZONTAL_RULE_TAG = ( 0x0023 );
        /// <summary>
        /// Rule attributes are bits: height 1, width 2, both together 3.
        /// </summary>
        internal const int  OTML_HR_TAG_HEIGHT_ATT = (1<<0); //0x01
        internal const int  OTML_HR_TAG_WIDTH_ATT = (1<<1);  //0x02

        /// <summary>
        /// The search match tag 0x24 (36) ends at 0x218 (536).
        /// </summary>
        internal const int OTML_START_SEARCH_RESULT_MATCH = ( 0x0024 );
        /// <summary>
        /// 0x25 (37) ends at 0x219 (537).
        /// </summary>
        internal const int  OTML_START_STRONGS_TAG = ( 0x0025 ); // action information for deprecated OTML_START_STRONG_TAG

        /// <summary>
        /// Anchors 0x26 and 0x27 (38 and 39) end at 0x21A and 0x21B (538 and 539).
        /// </summary>
        internal const int OTML_START_XF_ANCHOR_WITH_DEPRECATED_DOCID_TAG = ( 0x0026 );
        internal const int OTML_START_XF_ANCHOR_TO_PUB_NOTE = ( 0x0027 );

        /// <summary>
        /// Anchor sizes: 1 for a single word, 2 for a double word.
        /// </summary>
        internal const int OTML_ANCHOR_SIZE_SINGLE_WORD = (1);
        internal const int OTML_ANCHOR_SIZE_DOUBLE_WORD = (2);

        // Updating OTML (DTD) for OTML 3.0
        internal const int OTML_START_LIST_ORDERED_Type_Unspecified = ( 0 );
        // not valid for incoming tags, but used for internal usage 
        internal const int OTML_START_LIST_ORDERED_Type_12 = ( 1 );
        // 1, 2, 3 ...
        internal const int OTML_START_LIST_ORDERED_Type_ab = ( 2 );
        // a, b, c ...
        internal const int OTML_START_LIST_ORDERED_Type_AB_ = ( 3 );
        // A, B, C ...
        internal const int OTML_START_LIST_ORDERED_Type_ii = ( 4 );
        // i, ii, iii, ...
        internal const int OTML_START_LIST_ORDERED_Type_II_ = ( 5 );
        // I, II, III, ...

        internal const int OTML_START_INPUT_TAG = ( 0x0028 );
        /// <summary>
        /// INPUT_TYPE is attribute 1, and CHECKBOX shares the value 1. The remaining input values
        /// run from 2 to 12 in one sequence.
        /// </summary>
        internal const int OTML_INPUT_TYPE = ( 1 );
        internal const int OTML_INPUT_TYPE_CHECKBOX = ( 1 );
        internal const int OTML_INPUT_CHECKBOX_QUESTION = ( 2 );
        internal const int OTML_INPUT_CHECKBOX_PARENT = ( 3 );
        internal const int OTML_INPUT_TYPE_QUESTION = ( 4 );
        internal const int OTML_INPUT_ANSWER = ( 5 );
        internal const int OTML_INPUT_CHECK_MULTI = ( 6 );
        internal const int OTML_INPUT_CHECK_MULTI_GROUP = ( 7 );
        internal const int OTML_INPUT_CHECK_ONE = ( 8 );
        internal const int OTML_INPUT_CHECK_ONE_GROUP = ( 9 );
        internal const int OTML_INPUT_FILL_IN = ( 10 );
        internal const int OTML_INPUT_FILL_IN_REC_OFFSET = ( 11 );
        /// <summary>
        /// 12 is the highest input value.
        /// </summary>
        internal const int OTML_INPUT_TYPE_ANSWER_REC_OFFSET = ( 12 );

        /// <summary>
        /// A check group holds at most 50 entries.
        /// </summary>
        internal const int CHECK_GROUP_MAX_COUNT = 50;

        // Updating OTML (DTD) for OTML 4.0
        internal const int OTML_START_PAGE_TAG = ( 0x0029 );
        /// <summary>
        /// Page vertical alignment: attribute 1, with values TOP 1, MIDDLE 2 and BOTTOM 3.
        /// </summary>
        internal const int OTML_PAGE_VALIGN = ( 1 );
        internal const int OTML_PAGE_VALIGN_TOP = ( 1 );
        internal const int OTML_PAGE_VALIGN_MIDDLE = ( 2 );
        internal const int OTML_PAGE_VALIGN_BOTTOM = ( 3 );
        /// <summary>
        /// Chapter 0x2a (42) and poetry 0x2b (43) end at 0x21E (542) and 0x21F (543).
        /// </summary>
        internal const int OTML_START_CHAPTER_TAG = ( 0x002a );
        internal const int OTML_START_POETRY_TAG = ( 0x002b );
        /// <summary>
        /// Poetry level attribute 1.
        /// </summary>
        internal const int OTML_POETRY_LEVEL_ATT = ( 1 );

        // Updating OTML (DTD) for OTML 5.0
        internal const int OTML_START_TABLE_TAG = ( 0x002c );
        //Attributes
        internal const int OTML_TABLE_ATTRIBUTE_BORDER = ( 1 );
        /// <summary>
        /// Attribute numbers restart at 1 for each tag. For a table, 1 is BORDER; for a table data
        /// cell, 1 is WIDTH. The tag decides what an attribute number means.
        /// </summary>
        internal const int OTML_TABLE_ATTRIBUTE_WIDTH = ( 2 );
        internal const int OTML_TABLE_ATTRIBUTE_CELLPADDING = ( 3 );
        internal const int OTML_TABLE_ATTRIBUTE_ALIGN = ( 4 );

        /// <summary>
        /// Row 0x2d (45) and data 0x2e (46) end at 0x221 (545) and 0x222 (546). The table itself,
        /// 0x2c (44), ends at 0x220 (544).
        /// </summary>
        internal const int OTML_START_TABLE_ROW_TAG = ( 0x002d );
        internal const int OTML_START_TABLE_DATA_TAG = ( 0x002e );
        //Attributes
        internal const int OTML_TABLE_DATA_ATTRIBUTE_WIDTH = ( 1 );
        /// <summary>
        /// Cell spans: ROWSPAN 2 and COLSPAN 3, after WIDTH 1.
        /// </summary>
        internal const int OTML_TABLE_DATA_ATTRIBUTE_ROWSPAN = ( 2 );
        internal const int OTML_TABLE_DATA_ATTRIBUTE_COLSPAN = ( 3 );

        // Updating OTML (DTD) for OTML 6.0
        internal const int OTML_START_SPAN_TAG = ( 0x0032 );
        /// <summary>
        /// The span tag jumps to 0x32 (50), leaving 0x2f to 0x31 unnamed; it ends at 0x226 (550).
        /// </summary>
        internal const int OTML_SPAN_COLOR = ( 1 );

        internal const int OTML_START_CONTENT_TAG = ( 0x0033 );
        /// <summary>
        /// Content attributes 1 to 6.
        /// </summary>
        internal const int OTML_CONTENT_ATTRIBUTE_VERSE_RANGE = ( 1 );
        internal const int OTML_CONTENT_ATTRIBUTE_TYPE = ( 2 );
        internal const int OTML_CONTENT_ATTRIBUTE_ENTITY = ( 3 );
        internal const int OTML_CONTENT_ATTRIBUTE_CAPTION = ( 4 );
        internal const int OTML_CONTENT_ATTRIBUTE_THUMBNAIL = ( 5 );
        internal const int OTML_CONTENT_CONTENTLOCATIONCUID = ( 6 );

        internal const int OTML_START_INTERLINEAR_TAG = ( 0x0034 );
        /// <summary>
        /// Interlinear attributes: gloss 1, strongs 2.
        /// </summary>
        internal const int OTML_INTERLINEAR_GLOSS = ( 1 );
        internal const int OTML_INTERLINEAR_STRONGS = ( 2 );

        internal const int OTML_START_VIDEO_TAG = ( 0x0035 );
        /// <summary>
        /// Video attributes: url 1, thumbnail 2.
        /// </summary>
        internal const int OTML_VIDEO_ATTRIBUTE_URL = ( 1 );
        internal const int OTML_VIDEO_ATTRIBUTE_THUMBNAIL = ( 2 );

        /// <summary>
        /// Interlinear verse 0x36 (54) and parse 0x37 (55) end at 0x22A (554) and 0x22B (555).
        /// </summary>
        internal const int OTML_START_INTERLINEAR_VERSE_TAG = ( 0x0036 );
        internal const int OTML_START_PARSE_TAG = ( 0x0037 );

        // Custom Tags
        internal const int OTML_START_CURRENT_HIT_SEARCH_RESULT_MATCH = ( 0x0038 );
        
        /// <summary>
        /// The paragraph-with-class, anchor and hyperlink tags jump to 0x63 to 0x66 (99 to 102),
        /// still inside the start range that ends at 499.
        /// </summary>
        internal const int OTML_START_PARAGRAPH_WITH_CLASS_TAG = ( 0x0063 );
        internal const int OTML_START_ANCHOR_TAG = ( 0x0064 );
        internal const int OTML_START_HYPERLINK_BIBLE_TAG = ( 0x0065 );
        internal const int OTML_START_HYPERLINK_BIBLE_RANGE_TAG = ( 0x0066 );
        /// <summary>
        /// 0x1f2 is 498, one below END_START_TAG_RANGE (499).
        /// </summary>
        internal const int OTML_HAS_ATTRIBUTES = ( 0x01f2 );

        /// <summary>
        /// 499 and 500 are adjacent, so the start and end ranges meet with no gap between them.
        /// </summary>
        internal const int END_START_TAG_RANGE = ( 0x01f3 );
        internal const int BEGIN_END_TAG_RANGE = ( 0x01f4 );
        /// <summary>
        /// 0x257 is 599 = 99 + 500, the end of paragraph-with-class 0x63.
        /// </summary>
        internal const int OTML_END_PARAGRAPH_WITH_CLASS_TAG = ( 0x0257 );
        /// <summary>
        /// Bold ends at 0x1F6 = 502 and italic at 0x1F7 = 503.
        /// </summary>
        internal const int OTML_END_BOLD_TAG = ( 0x01f6 );
        internal const int OTML_END_ITALIC_TAG = ( 0x01f7 );
        /// <summary>
        /// Headings 1 to 6 start at 6 to 11 and end at 0x1FA to 0x1FF, which is 506 to 511.
        /// </summary>
        internal const int OTML_END_HEADING1_TAG = ( 0x01fa );
        internal const int OTML_END_HEADING2_TAG = ( 0x01fb );
        internal const int OTML_END_HEADING3_TAG = ( 0x01fc );
        internal const int OTML_END_HEADING4_TAG = ( 0x01fd );
        internal const int OTML_END_HEADING5_TAG = ( 0x01fe );
        internal const int OTML_END_HEADING6_TAG = ( 0x01ff );
        internal const int OTML_END_VERSENUM_TAG = ( 0x0200 );
        internal const int OTML_END_CENTER_TAG = ( 0x0201 );
        internal const int OTML_END_JESUS_WORDS_TAG = ( 0x0202 );
        internal const int OTML_END_SUB_TAG = ( 0x0203 );
        internal const int OTML_END_SUP_TAG = ( 0x0204 );
        internal const int OTML_END_SMALL_CAPS_TAG = ( 0x0205 );
        /// <summary>
        /// 0x208 is 520 = 20 + 500, the end of the cross-reference tag 0x14.
        /// </summary>
        internal const int OTML_END_XRO_TAG = ( 0x0208 );
        internal const int OTML_END_XRO_WITH_DEPRECATED_DOCID_TAG = ( 0x0209 );
        /// <summary>
        /// 0x21C (540) ends input 0x28 (40). It is listed before font 0x20A (522), so the end tags
        /// are not in numeric order, and finding a free value means checking them all.
        /// </summary>
        internal const int OTML_END_INPUT_TAG = ( 0x021c );
        internal const int OTML_END_PAGE_TAG = ( 0x021d );
        internal const int OTML_END_FONT_TAG = ( 0x020a );
        internal const int OTML_END_MORPHOLOGY_TAG = ( 0x020b );

        /// <summary>
        /// 0x20D is 525 = 25 + 500, the end of the dictionary entry tag 0x19.
        /// </summary>
        internal const int OTML_END_DICTIONARY_ENTRY_TAG = ( 0x020d );
        internal const int OTML_END_IMAGE_PNG_TAG = ( 0x020e );
        internal const int OTML_END_TEXT_BOX_TAG = ( 0x020f );
        internal const int OTML_END_LIST_ORDERED_TAG = ( 0x0212 );
        internal const int OTML_END_LIST_FORMATTED_TAG = ( 0x0213 );
        internal const int OTML_END_LIST_UNFORMATTED_TAG = ( 0x0214 );

        internal const int OTML_END_URL_TAG = ( 0x0216 );
        internal const int OTML_END_HORIZONTAL_RULE_TAG = ( 0x0217 );

        internal const int OTML_END_SEARCH_RESULT_MATCH = ( 0x0218 );
        internal const int OTML_END_STRONGS_TAG = ( 0x0219 );

        internal const int OTML_END_XF_ANCHOR_WITH_DEPRECATED_DOCID_TAG = (0x021a);
        internal const int OTML_END_XF_ANCHOR_TO_PUB_NOTE = (0x021b);

        internal const int OTML_END_CHAPTER_TAG = ( 0x021e );
        internal const int OTML_END_POETRY_TAG = ( 0x021f );

        internal const int OTML_END_SPAN_TAG = ( 0x0226 );

        /// <summary>
        /// Anchor and hyperlink ends 0x258 to 0x25A are 600 to 602: starts 100 to 102 plus 500.
        /// </summary>
        internal const int OTML_END_ANCHOR_TAG = ( 0x0258 );
        internal const int OTML_END_HYPERLINK_BIBLE_TAG = ( 0x0259 );
        internal const int OTML_END_HYPERLINK_BIBLE_RANGE_TAG = ( 0x025a );

        internal const int OTML_END_TABLE_TAG = ( 0x0220 );
        internal const int OTML_END_TABLE_ROW_TAG = ( 0x0221 );
        internal const int OTML_END_TABLE_DATA_TAG = ( 0x0222 );

        /// <summary>
        /// 0x227 is 551 = 51 + 500, the end of content (0x33); interlinear, 0x34, ends at 552.
        /// </summary>
        internal const int OTML_END_CONTENT_TAG = ( 0x0227 );
        internal const int OTML_END_INTERLINEAR_TAG = ( 0x0228 );
        internal const int OTML_END_INTERLINEAR_VERSE_TAG = ( 0x022a );
        internal const int OTML_END_PARSE_TAG = ( 0x022b );

        /// <summary>
        /// 0x22C (556) closes the current-hit tag 0x38 (56).
        /// </summary>
        internal const int OTML_END_CURRENT_HIT_SEARCH_RESULT_MATCH = ( 0x022c );

        /// <summary>
        /// 0x3e7 is 999, which ends the end-tag range. Tag properties take 0x3e8 to 0x7cf, which is
        /// 1000 to 1999.
        /// </summary>
        internal const int END_END_TAG_RANGE = ( 0x03e7 );
        internal const int BEGIN_TAG_PROPERTIES_RANGE = ( 0x03e8 );
        internal const int END_TAG_PROPERTIES_RANGE = ( 0x07cf );

        /// <summary>
        /// CLASS 0x3ed (1005) and ID 0x3ee (1006) fall inside the property range.
        /// </summary>
        internal const int CLASS_PROPERTY = ( 0x03ed );
        internal const int ID_PROPERTY = ( 0x03ee );

        // Addition for otString

        internal const int TWO_BYTE_STARTING_TEXT_WORD_ID = ( 0x0bb8 );
        /// <summary>
        /// Two-byte word ids run from 0xbb8 (3000), one past the reserved section that ends at
        /// 2999, to 0xE66E (58990). That is 58990 − 3000 + 1 = 55991 ids.
        /// </summary>
        internal const int TWO_BYTE_END_TEXT_WORD_ID = ( 0xE66E );

        internal const int FOUR_BYTE_STARTING_TEXT_WORD_ID = ( 0x7000 );
        /// <summary>
        /// Four-byte ids span 0x7000 to 0x8000, which is 28672 to 32768.
        /// </summary>
        internal const int FOUR_BYTE_END_TEXT_WORD_ID = ( 0x8000 );

        // Untouched text ranges (pure ascii with minimal punctation)
        internal const int START_LITERAL_SECTION = ( 60000 );
        /// <summary>
        /// The literal section runs from 60000 to 60255; END − START = 255, so it holds 256 values,
        /// one for each byte value.
        /// </summary>
        internal const int END_LITERAL_SECTION = ( (60000+255) );
        /// <summary>
        /// No-space literals take 60256 to 60511, also 256 values, directly after the plain
        /// literals.
        /// </summary>
        internal const int START_LITERAL_SECTION_NO_SPACE_BEFORE = ( (60000+256) );
        internal const int END_LITERAL_SECTION_NO_SPACE_BEFORE = ( (60000+511) );
        /// <summary>
        /// NO_SPACE_BEFORE_WORD is 60611; the values 60512 to 60610 lie between it and the literal
        /// range.
        /// </summary>
        internal const int NO_SPACE_BEFORE_WORD = ( (60000+611) );
        // word should be around 9 bits

        internal const int START_LITERAL_VERSE_NUMBER = ( (60000+612) );
        /// <summary>
        /// Literal verse numbers take 60612 to 60867, 256 values. 60867 + 1 = 60868 = 0xEDC4, where
        /// reserved section 2 begins.
        /// </summary>
        internal const int END_LITERAL_VERSE_NUMBER = ( (60000+867) );

        // WORD_RESERVED_WORD_SECTION_1
        internal const int BEGIN_RESERVED_WORD_SECTION_1 = ( 0x07D0 );
        /// <summary>
        /// Reserved section 1 is 0x7D0 to 0xBB7, which is 2000 to 2999, right after the properties
        /// range ends at 1999.
        /// </summary>
        internal const int END_RESERVED_WORD_SECTION_1 = ( 0x0bb7 );

        // WORD_RESERVED_WORD_SECTION_2
        internal const int BEGIN_RESERVED_WORD_SECTION_2 = ( 0xEDC4 );
        /// <summary>
        /// 0xFFFF is 65535, the largest 16-bit value. Taken together, the ranges are 1 to 499 for
        /// start tags, 500 to 999 for end tags, 1000 to 1999 for properties, 2000 to 2999 reserved,
        /// 3000 to 58990 for words, 60000 to 60867 for literals and verse numbers, and 60868 to
        /// 65535 reserved.
        /// </summary>
        internal const int END_RESERVED_WORD_SECTION_2 = ( 0xFFFF );

        // otKeyPressBuilder-Key Codes
        internal const int KEY_5WAY_UP = ( 0x1001 );
        /// <summary>
        /// Key codes count up by one from 0x1001 (4097) to 0x1016 (4118).
        /// </summary>
        internal const int KEY_5WAY_DOWN = ( 0x1002 );
        internal const int KEY_5WAY_LEFT = ( 0x1003 );
        internal const int KEY_5WAY_RIGHT = ( 0x1004 );
        internal const int KEY_5WAY_CENTER = ( 0x1005 );
        internal const int KEY_FIND_BUTTON = ( 0x1006 );
        internal const int KEY_BACK = ( 0x1007 );
        internal const int KEY_TAB = ( 0x1008 );
        internal const int KEY_CONTROL = ( 0x1009 );
        internal const int KEY_INSERT = ( 0x100a );
        internal const int KEY_HOME = ( 0x100b );
        internal const int KEY_PGUP = ( 0x100c );
        internal const int KEY_PGDN = ( 0x100d );
        internal const int KEY_ESCAPE = ( 0x100e );
        internal const int KEY_DELETE = ( 0x100f );
        internal const int KEY_END = ( 0x1010 );
        internal const int KEY_BACKSPACE = ( 0x1011 );
        internal const int KEY_SPACE = ( 0x1012 );
        internal const int KEY_ENTER = ( 0x1013 );
        internal const int KEY_SYMBOL = ( 0x1014 );
        internal const int KEY_VOL_UP = ( 0x1015 );
        internal const int KEY_VOL_DN = ( 0x1016 );
        /// <summary>
        /// 0xffff (65535) stands apart from the 0x10xx run of key codes.
        /// </summary>
        internal const int KEY_UNKNOWN = ( 0xffff );

        /// <summary>
        /// The ALIGN_ values start at 0 (LEFT 0, CENTER 1, RIGHT 2), unlike OTML_HEADING_HALIGN_
        /// (LEFT 1, CENTER 2, RIGHT 3), so values from the two sets must not be mixed. MAX_FRAMES
        /// above is 3.
        /// </summary>
        internal const int MAX_FRAMES = ( 3 );
        internal const int ALIGN_LEFT = ( 0 );
        internal const int ALIGN_CENTER = ( 1 );
        internal const int ALIGN_RIGHT = ( 2 );
        /// <summary>
        /// One screen is rendered at a time, three in page mode.
        /// </summary>
        internal const int NUM_SCREENS_TO_RENDER_AT_TIME = (1);
        internal const int NUM_SCREENS_TO_RENDER_AT_TIME_IN_PAGE_MODE = (3);

        // otVerseChooser.cpp
        internal const int VC_SCREEN_BOOK = ( 1 );
        /// <summary>
        /// Verse chooser screens 1 to 3: book, chapter, verse.
        /// </summary>
        internal const int VC_SCREEN_CHAPTER = ( 2 );
        internal const int VC_SCREEN_VERSE = ( 3 );

        // otVerseChooser (Old V5.5) Data Value Constants
        // by IPhone only ?
        internal const int MAX_NUMBER_COLOR_VALUES = ( 50 );

        /// <summary>
        /// These DATA_TYPE_ values (BOOK 1, CHAPTER 2, TOC_ENTRY 3) differ from the later set
        /// (VERSE 0, DICTIONARY 1, TOC 2). The value 1 is a book in one set and a dictionary in the
        /// other.
        /// </summary>
        internal const int DATA_TYPE_BOOK = ( 1 );
        internal const int DATA_TYPE_CHAPTER = ( 2 );
        internal const int DATA_TYPE_TOC_ENTRY = ( 3 );
        /// <summary>
        /// 40 color ranges; the color value limit above is 50.
        /// </summary>
        internal const int MAX_COLOR_RANGES = ( 40 );

        // The length of the char[] length. (Use for storing ascii book/chapter/verse numbers)
        internal const int VERSE_CHOOSER_MAX_CHAR_DATA_LEN = ( 20 );

        //
        // Supported Render Type (for otVerseRenderer)
        //
        internal const int FETCH_BOOK = ( 0 );
        /// <summary>
        /// Fetch kinds run from 0 to 4: book, chapter, verse, TOC info, go to top.
        /// </summary>
        internal const int FETCH_CHAPTER = ( 1 );
        internal const int FETCH_VERSE = ( 2 );
        internal const int FETCH_TOC_INFO = ( 3 );
        internal const int FETCH_GO_TO_TOP = ( 4 );

        //
        // The otSettings.m_id supported values and what do they mean. Since I am relying on
        // otSetting keyed lookup, we need this list to make sure all Settings Managers have all
        // of the otSettings.m_ids or that they are handle optional settings.
        //
        internal const int SETTING_MANAGER_MANAGED_IDS = (10000);
        /// <summary>
        /// Setting ids 1 to 5, plus 56 below; SETTING_MANAGER_MANAGED_IDS above is 10000.
        /// </summary>
        internal const int SETTING_FONT_FACE = ( 1 );
        internal const int SETTING_FONT_SIZE = ( 2 );
        /// <summary>
        /// Font size bounds are 8 and 40.
        /// </summary>
        internal const int FONT_SIZE_LOWER_VALUE = ( 8 );
        internal const int FONT_SIZE_UPPER_VALUE = ( 40 );
        internal const int SETTING_USE_COLORS = ( 3 );
        internal const int SETTING_COLOR_ARRAY_TO_USE = ( 4 );
        internal const int SETTING_WORDS_OF_JESUS_RED = ( 5 );
        // added 5.7
        internal const int SETTING_LAST_DOCUMENT_FILE_SIZE = ( 56 );

        //
        // DICTIONARY stuff
        //

        internal const int SIZEOF_DbNavData_STRUCT = ( 17 );
        /// <summary>
        /// Compact navigation modes run from 1 to 3; 0 is not a mode. SIZEOF_DbNavData_STRUCT above
        /// is 17.
        /// </summary>
        internal const int DbNavDataHeader_CompactNavigationMode_OFF  =  (1);
        internal const int DbNavDataHeader_CompactNavigationMode_ON  =  (2);
        internal const int DbNavDataHeader_CompactNavigationMode_OFF_INCLUDE_NUM_LEAVES  =  (3);
        /// <summary>
        /// Navigation levels 0, 1 and 2 for book, chapter and verse.
        /// </summary>
        internal const int DbNavData_BOOK_Level = 0;
        internal const int DbNavData_CHAPTER_Level = 1;
        internal const int DbNavData_VERSE_Level = 2;
        /// <summary>
        /// Lengths 15, 11 and 5, listed in the same order as levels 0, 1 and 2.
        /// </summary>
        internal const int DbNavData_BOOK_Length = 15;
        internal const int DbNavData_CHAPTER_Length = 11;
        internal const int DbNavData_VERSE_Length = 5;

        //otUserAnnotation
        internal const int otUserAnnotation_POOL_SIZE = (10);


        /// <summary>
        /// Annotation entry types run from 0 to 10, with 0 for none.
        /// </summary>
        internal const int otUserAnnotationEntry_otType_none = 0;
        internal const int otUserAnnotationEntry_otType_history = (1);
        internal const int otUserAnnotationEntry_otType_bookmark = (2);
        internal const int otUserAnnotationEntry_otType_usernote = (3);
        internal const int otUserAnnotationEntry_otType_highlight = (4);
        internal const int otUserAnnotationEntry_otType_search = (5);
        internal const int otUserAnnotationEntry_otType_dailyreading = (6);
        internal const int otUserAnnotationEntry_otType_prayerlist = (7);
        internal const int otUserAnnotationEntry_otType_versememorization = (8);
        internal const int otUserAnnotationEntry_otType_flashcards = (9);
        /// <summary>
        /// BackForwardHistory (10) is a separate value from plain history (1).
        /// </summary>
        internal const int otUserAnnotationEntry_otType_BackForwardHistory = (10);

        /// <summary>
        /// Index types run from 0 to 2, with 0 for none.
        /// </summary>
        internal const int otUserAnnotationEntry_indexType_none = 0;
        internal const int otUserAnnotationEntry_indexType_RecordOffset = (1);
        internal const int otUserAnnotationEntry_indexType_BookChapterVerse = (2);


        // otDataManager constants
        internal const int OT_DATA_HeaderVersionNumber = ( 1 );

        // otDataManager Sections
        internal const int OT_DATA_otGenericSettings_SectionID_Begin = ( 100 );
        /// <summary>
        /// Reader settings begin at 300 and generic settings at 100.
        /// </summary>
        internal const int OT_DATA_otReaderSettings_SectionID_Begin = ( 300 );

        /// <summary>
        /// The section ends are 33067 and 33267. Each is a block number plus 32867 (200 + 32867 and
        /// 400 + 32867), the same offset that the per-block EndSection tags below use.
        /// </summary>
        internal const int OT_DATA_otGenericSettings_SectionID_End = ( 33067 );
        internal const int OT_DATA_otReaderSettings_SectionID_End = ( 33267 );


        /// <summary>
        /// Section ids 1 to 3 for display settings, history and user annotations.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_SectionID = ( 1 );
        internal const int OT_DATA_otHistoryAnnotation_SectionID = ( 2 );
        internal const int OT_DATA_otUserAnnotation_SectionID = ( 3 );

        /// <summary>
        /// Each pool has a Begin and an End marker with End = Begin + 1, in pairs from 4 and 5 up
        /// to 20 and 21.
        /// </summary>
        internal const int OT_DATA_Int16PoolBegin = ( 4 );
        internal const int OT_DATA_Int16PoolEnd = ( 5 );

        internal const int OT_DATA_Int32PoolBegin = ( 6 );
        internal const int OT_DATA_Int32PoolEnd = ( 7 );

        internal const int OT_DATA_BoolPoolBegin = ( 8 );
        internal const int OT_DATA_BoolPoolEnd = ( 9 );

        internal const int OT_DATA_FontPoolBegin = ( 10 );
        internal const int OT_DATA_FontPoolEnd = ( 11 );

        internal const int OT_DATA_ColorPoolBegin = ( 12 );
        internal const int OT_DATA_ColorPoolEnd = ( 13 );

        internal const int OT_DATA_StringPoolBegin = ( 14 );
        internal const int OT_DATA_StringPoolEnd = ( 15 );

        internal const int OT_DATA_LocationPoolBegin = ( 16 );
        internal const int OT_DATA_LocationPoolEnd = ( 17 );

        internal const int OT_DATA_Int32CollectionPoolBegin = ( 18 );
        internal const int OT_DATA_Int32CollectionPoolEnd = ( 19 );

        internal const int OT_DATA_Int64PoolBegin = ( 20 );
        internal const int OT_DATA_Int64PoolEnd = ( 21 );


        // Tag Constants
        internal const int OT_DATA_otDisplaySettings_mLastDocumentFileName = ( 101 );
        /// <summary>
        /// Display setting tags start at 101, in block 100, whose EndSection is 32967 = 100 +
        /// 32867. Each later block N uses tags from N + 1 upward and an EndSection of N + 32867:
        /// colors 300 → 33167, fonts 500 → 33367, search parameters 600 → 33467.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_mLastDocumentProductId = ( 102 );
        internal const int OT_DATA_otDisplaySettings_mTrackBallUpDnOption = ( 103 );
        internal const int OT_DATA_otDisplaySettings_mTrackBallLeRtOption = ( 104 );
        internal const int OT_DATA_otDisplaySettings_mHyperlinkTrackOnOff = ( 105 );
        internal const int OT_DATA_otDisplaySettings_mBlackberryNetworkOption = ( 106 );
        internal const int OT_DATA_otDisplaySettings_mIPhoneLastLibraryTab = ( 107 );
        internal const int OT_DATA_otDisplaySettings_mIPhoneLastLibraryCategory = ( 108 );
        internal const int OT_DATA_otDisplaySettings_mLastLocation = ( 109 );

        /// <summary>
        /// Font tags come per window: main 110, second window 159, popup 160.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_mFont = ( 110 );
        internal const int OT_DATA_otDisplaySettings_mColors = ( 111 );
        internal const int OT_DATA_otDisplaySettings_mShortcuts = ( 112 );
        internal const int OT_DATA_otDisplaySettings_searchParameters = ( 113 );
        internal const int OT_DATA_otDisplaySettings_mRalvoLiaAccountUserName = ( 114 );
        internal const int OT_DATA_otDisplaySettings_mRalvoLiaAccountPassword = ( 115 );
        internal const int OT_DATA_otDisplaySettings_mBaseURLForRalvoLiaStore = ( 116 );
        internal const int OT_DATA_otDisplaySettings_mGreekFont = ( 118 );
        internal const int OT_DATA_otDisplaySettings_mOneTimePopupDisplayedForProductIds = ( 119 );
        internal const int OT_DATA_otDisplaySettings_mLastOpenedBibleProductId = ( 120 );
        internal const int OT_DATA_LastLocations = ( 121 );
        internal const int OT_DATA_LibraryFavorites = ( 122 );
        internal const int OT_DATA_LibraryTabOrder = ( 123 );
        internal const int OT_DATA_otDisplaySettings_mDisplayedInitialMessageAboutDownloadingBooks = ( 124 );
        internal const int OT_DATA_otDisplaySettings_mStoreDebugStr = ( 125 );
        internal const int OT_DATA_otDisplaySettings_mOpenBibleHyperlinkInWindow = ( 126 );
        internal const int OT_DATA_otDisplaySettings_mOpenNotesHyperlinkInWindow = ( 127 );
        internal const int OT_DATA_otDisplaySettings_mLimitPopupToJustApplicableText = ( 128 );
        internal const int OT_DATA_otDisplaySettings_mOpenSearchResultHyperlinkInWindow = ( 129 );
        internal const int OT_DATA_otDisplaySettings_mShowStrongsNumbers = ( 130 );
        internal const int OT_DATA_otDisplaySettings_mOpenStrongsHyperlinkInWindow = ( 131 );
        internal const int OT_DATA_otDisplaySettings_mPopupAnimationType = ( 132 );
        internal const int OT_DATA_otDisplaySettings_mStoreDemoStr = ( 133 );
        internal const int OT_DATA_otDisplaySettings_mLastDocumentProductId_Win2 = ( 135 );
        internal const int OT_DATA_otDisplaySettings_mLastDocumentFileName_Win2 = ( 136 );
        internal const int OT_DATA_otDisplaySettings_mSplitScreenSliderYPosition = ( 137 );
        internal const int OT_DATA_otDisplaySettings_mSplitScreenSavedSliderYPosition = ( 138 );
        internal const int OT_DATA_otDisplaySettings_mSplitWindowButtonPosition = ( 140 );
        internal const int OT_DATA_otDisplaySettings_mOneTapSplitWindows = ( 141 );
        internal const int OT_DATA_otDisplaySettings_mDisplayAtomURLSettings = ( 142 );
        internal const int OT_DATA_otDisplaySettings_mSplitScreenSliderXPosition = ( 143 );
        internal const int OT_DATA_otDisplaySettings_mSplitScreenSavedSliderXPosition = ( 144 );
        internal const int OT_DATA_otDisplaySettings_mDoPageScrolling = ( 145 );
        internal const int OT_DATA_otDisplaySettings_mIPhoneLastAnnotationTab = ( 146 );
        internal const int OT_DATA_otDisplaySettings_mLockToolbars = ( 152 );
        internal const int OT_DATA_otDisplaySettings_mShowIPhoneToolbarLockButton = ( 153 );
        internal const int OT_DATA_otDisplaySettings_mPopupReflectIntensity = ( 154 );
        internal const int OT_DATA_otDisplaySettings_mLastReaderVersion = ( 155 );
        internal const int OT_DATA_otDisplaySettings_mUseScreenTapForHorizontalScrolling = ( 156 );
        // Exluded Gloss for iPhone special code path in Search and Popups
        internal const int OT_DATA_otDisplaySettings_mOpenGlossHyperlinkInWindow = ( 158 );
        internal const int OT_DATA_otDisplaySettings_mFont_Win2 = ( 159 );
        internal const int OT_DATA_otDisplaySettings_mFont_Popup = ( 160 );
        internal const int OT_DATA_otDisplaySettings_mGreekFont_Win2 = ( 161 );
        internal const int OT_DATA_otDisplaySettings_mGreekFont_Popup = ( 162 );
        internal const int OT_DATA_otDisplaySettings_mSyncStateToken = ( 165 );
        internal const int OT_DATA_otDisplaySettings_mBackupServiceUsername = ( 166 );
        internal const int OT_DATA_otDisplaySettings_mBackupServicePassword = ( 167 );
        internal const int OT_DATA_otDisplaySettings_mUniversityURL = ( 168 );
        internal const int OT_DATA_otDisplaySettings_mDefaultNoteCreated = ( 169 );
        internal const int OT_DATA_otDisplaySettings_mLogLevel = ( 170 );
        internal const int OT_DATA_otDisplaySettings_mShowWidgets = ( 171 );
        internal const int OT_DATA_otDisplaySettings_mStartNewLineAtVerse = ( 172 );
        internal const int OT_DATA_otDisplaySettings_mInitialIPhoneTitle = ( 174 );
        internal const int OT_DATA_otDisplaySettings_mUseAnimationDuringVerseChooser = ( 175 );
        internal const int OT_DATA_otDisplaySettings_mUseVerseChooserTextColors = ( 176 );
        /// <summary>
        /// Hebrew fonts take 177, 178 and 179 in the order main, second window, popup. Greek uses
        /// 118, 161 and 162 in the same order.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_mHebrewFont = ( 177 );
        internal const int OT_DATA_otDisplaySettings_mHebrewFont_Win2 = ( 178 );
        internal const int OT_DATA_otDisplaySettings_mHebrewFont_Popup = ( 179 );
        internal const int OT_DATA_otDisplaySettings_mIPhoneTopToolbarArrows = (180);
        internal const int OT_DATA_otDisplaySettings_mIPhoneBottomToolbarArrows = (181);
        internal const int OT_DATA_otDisplaySettings_LastBookshelfCategory = (182);
        internal const int OT_DATA_otDisplaySettings_AutohideSlider = (183);
        internal const int OT_DATA_otDisplaySettings_mOtNoteSyncState = (184);
        internal const int OT_DATA_otDisplaySettings_mOtBookmarkSyncState = (185);
        internal const int OT_DATA_otDisplaySettings_mOtHighlightSyncState = (186);
        internal const int OT_DATA_otDisplaySettings_mOtSyncSource = (187);
        internal const int OT_DATA_otDisplaySettings_mOtBackupServiceUsername = (188);
        internal const int OT_DATA_otDisplaySettings_mOtBackupServicePassword = (189);
        internal const int OT_DATA_otDisplaySettings_mAndroidFullScreen = (191);
        internal const int OT_DATA_otDisplaySettings_mAndroidPageSwipe = (192);
        internal const int OT_DATA_otDisplaySettings_LeftSideDrawerContentType = (190);
        internal const int OT_DATA_otDisplaySettings_NoMultiColumn = (192);
        
        /// <summary>
        /// Upgrade-shown flags take 193 to 196.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_UpgradeShownForESV = (193);
        internal const int OT_DATA_otDisplaySettings_UpgradeShownForTNIV = (194);
        internal const int OT_DATA_otDisplaySettings_UpgradeShownForNIV = (195);
        internal const int OT_DATA_otDisplaySettings_UpgradeShownForSchlacter2000 = (196);
        
        internal const int OT_DATA_otDisplaySettings_BibleBrowseMethod = ( 197 );
        internal const int OT_DATA_otDisplaySettings_ShowVerseGridBookType = ( 198 );
        /// <summary>
        /// 32967 = 100 + 32867.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_EndSection = (32967);
        
        /// <summary>
        /// Deprecated location tags take 201 to 206; their EndSection is 33067 = 200 + 32867.
        /// </summary>
        internal const int OT_DATA_ot_DeprecatedBookLocation_BookChapterVerse = (201);
        internal const int OT_DATA_ot_DeprecatedBookLocation_RecordOffset = (202);
        internal const int OT_DATA_ot_DeprecatedBookLocation_DEPRECATED_DocId = (203);
        internal const int OT_DATA_ot_DeprecatedBookLocation_WordIndexInVerse = (204);
        internal const int OT_DATA_ot_DeprecatedBookLocation_RecordOffset_DWORD = (205);
        internal const int OT_DATA_ot_DeprecatedBookLocation_Timestamp = (206);
        internal const int OT_DATA_ot_DeprecatedBookLocation_EndSection = (33067);

        /// <summary>
        /// Color forms: RGB 301 and RGBA 302. Their EndSection is 33167.
        /// </summary>
        internal const int OT_DATA_otColor_RGB = (301);
        internal const int OT_DATA_otColor_RGBA = (302);
        internal const int OT_DATA_otColor_EndSection = (33167);

        /// <summary>
        /// Color value tags run from 401 to 423 and resume at 442 to 460; no tag takes 424 to 441.
        /// </summary>
        internal const int OT_DATA_otColorValues_mainForeColor = (401);
        internal const int OT_DATA_otColorValues_mainBackColor = (402);
        internal const int OT_DATA_otColorValues_verseNumberColor = (403);
        internal const int OT_DATA_otColorValues_footnoteRenderColor = (404);
        internal const int OT_DATA_otColorValues_searchResultMatchBackground = (405);
        internal const int OT_DATA_otColorValues_popupBackColor = (406);
        internal const int OT_DATA_otColorValues_popupForeColor = (407);
        internal const int OT_DATA_otColorValues_strongsColor = (408);
        internal const int OT_DATA_otColorValues_wordsOfJesus = (409);
        internal const int OT_DATA_otColorValues_win2BackColor = (410);
        internal const int OT_DATA_otColorValues_win2ForeColor = (411);
        internal const int OT_DATA_otColorValues_win2WordsOfJesus = (412);
        internal const int OT_DATA_otColorValues_win2StrongsColor = (413);
        internal const int OT_DATA_otColorValues_win2VerseNumberColor = (414);
        internal const int OT_DATA_otColorValues_win2FootnoteRenderColor = (415);
        internal const int OT_DATA_otColorValues_popupWordsOfJesus = (416);
        internal const int OT_DATA_otColorValues_popupStrongsColor = (417);
        internal const int OT_DATA_otColorValues_popupVerseNumberColor = (418);
        internal const int OT_DATA_otColorValues_popupFootnoteRenderColor = (419);
        internal const int OT_DATA_otColorValues_focusVisual = (420);
        internal const int OT_DATA_otColorValues_hyperlinkUnderline = (421); /* not supported in 5 series*/
        internal const int OT_DATA_otColorValues_win2HyperlinkUnderline = (422); /* not supported in 5 series*/
        internal const int OT_DATA_otColorValues_popupHyperlinkUnderline = (423); /* not supported in 5 series*/
        /// <summary>
        /// Floating window colors take 442 to 448.
        /// </summary>
        internal const int OT_DATA_otColorValues_floatingWinForeColor = (442);
        internal const int OT_DATA_otColorValues_floatingWinBackColor = (443);
        internal const int OT_DATA_otColorValues_floatingWinVerseNumberColor = (444);
        internal const int OT_DATA_otColorValues_floatingWinFootnoteRenderColor = (445);
        internal const int OT_DATA_otColorValues_floatingStrongsColor = (446);
        internal const int OT_DATA_otColorValues_floatingWordsOfJesus = (447);
        internal const int OT_DATA_otColorValues_floatingWinHyperlinkUnderline = (448);
        internal const int OT_DATA_otColorValues_notesForeColor = (449);
        internal const int OT_DATA_otColorValues_notesBackColor = (450); /* needed for GXT rendering in notes window */
        internal const int OT_DATA_otColorValues_resourceGuideForeColor = (451);
        internal const int OT_DATA_otColorValues_resourceGuideBackColor = (452); 
        internal const int OT_DATA_otColorValues_searchResultCurrentHitMatchBackground = (453);
        /// <summary>
        /// Quick-details colors take 454 to 460.
        /// </summary>
        internal const int OT_DATA_otColorValues_quickDetailsForeColor = (454);
        internal const int OT_DATA_otColorValues_quickDetailsBackColor = (455);
        internal const int OT_DATA_otColorValues_quickDetailsVerseNumberColor = (456);
        internal const int OT_DATA_otColorValues_quickDetailsFootnoteRenderColor = (457);
        internal const int OT_DATA_otColorValues_quickDetailsStrongsColor = (458);
        internal const int OT_DATA_otColorValues_quickDetailsWordsOfJesus = (459);
        internal const int OT_DATA_otColorValues_quickDetailsHyperlinkUnderline = (460);

        /// <summary>
        /// 33267 = 400 + 32867.
        /// </summary>
        internal const int OT_DATA_otColorValues_EndSection = (33267);

        /// <summary>
        /// Font attributes take 501 to 511.
        /// </summary>
        internal const int OT_DATA_otFont_mFace = (501);
        internal const int OT_DATA_otFont_mSize = (502);
        internal const int OT_DATA_otFont_mBold = (503);
        internal const int OT_DATA_otFont_mItalic = (504);
        internal const int OT_DATA_otFont_mStrike = (505);
        internal const int OT_DATA_otFont_mUnderline = (506);
        internal const int OT_DATA_otFont_mSmallCaps = (507);
        internal const int OT_DATA_otFont_mShadowOffsetX = (508);
        internal const int OT_DATA_otFont_mShadowOffsetY = (509);
        internal const int OT_DATA_otFont_mShadowBlur = (510);
        internal const int OT_DATA_otFont_mShadowColor = (511);
        /// <summary>
        /// 33367 = 500 + 32867.
        /// </summary>
        internal const int OT_DATA_otFont_EndSection = (33367);


        /// <summary>
        /// Search parameters take 601 to 609.
        /// </summary>
        internal const int OT_DATA_otSearchParam_mShowContext = (601);
        internal const int OT_DATA_otSearchParam_mFindMethod = (602);
        internal const int OT_DATA_otSearchParam_mCaseSensitive = (603);
        /// <summary>
        /// Three range tags, 604 to 606.
        /// </summary>
        internal const int OT_DATA_otSearchParam_mRange_OT = (604);
        internal const int OT_DATA_otSearchParam_mRange_NT = (605);
        internal const int OT_DATA_otSearchParam_mRange_APO = (606);
        internal const int OT_DATA_otSearchParam_mSearchText = (607);
        internal const int OT_DATA_otSearchParam_mSearchDatabaseType = (608);
        internal const int OT_DATA_otSearchParam_mSortBy = ( 609 );
        /// <summary>
        /// 33467 = 600 + 32867.
        /// </summary>
        internal const int OT_DATA_otSearchParam_EndSection = ( 33467 );


        /// <summary>
        /// User annotation entry fields take 701 to 714.
        /// </summary>
        internal const int OT_DATA_otUserAnnotationEntry_validEntry = ( 701 );
        internal const int OT_DATA_otUserAnnotationEntry_otType = ( 702 );
        internal const int OT_DATA_otUserAnnotationEntry_recordId = ( 703 );
        internal const int OT_DATA_otUserAnnotationEntry_deprecatedDocId = ( 704 );
        internal const int OT_DATA_otUserAnnotationEntry_indexType = ( 705 );
        internal const int OT_DATA_otUserAnnotationEntry_UserCategoryId = ( 706 ); // was 12
        internal const int OT_DATA_otUserAnnotationEntry_HighlightStyle = ( 707 ); // v2.0 highlight styles
        internal const int OT_DATA_otUserAnnotationEntry_HighlightColor = ( 708 ); // v2.0 highlight colors
        internal const int OT_DATA_otUserAnnotationEntry_IconOrHighText = ( 709 ); // v2.0 bookmark icon or highlight note text
        internal const int OT_DATA_otUserAnnotationEntry_FolderId = ( 710 ); // v2.0 folder or annotation uuid
        internal const int OT_DATA_otUserAnnotationEntry_CreationDate = ( 711 ); // v2.0 annotation creation timestamp
        internal const int OT_DATA_otUserAnnotationEntry_ModificatedDate = ( 712 ); // v2.0 annotation modification timestamp
        /// <summary>
        /// The entry's locations: begin is 713 and end 714.
        /// </summary>
        internal const int OT_DATA_otUserAnnotationEntry_m_locationBegin = ( 713 );
        internal const int OT_DATA_otUserAnnotationEntry_m_locationEnd = ( 714 );
        /// <summary>
        /// 33567 = 700 + 32867.
        /// </summary>
        internal const int OT_DATA_otUserAnnotationEntry_EndSection = ( 33567 );

        // otHistoryAnnotation
        internal const int OT_DATA_otHistoryAnnotation_mCurrentIndex = ( 801 );
        internal const int OT_DATA_otHistoryAnnotation_mLength = ( 802 );
        internal const int OT_DATA_otHistoryAnnotation_annotation = ( 803 );
        internal const int OT_DATA_otHistoryAnnotation_EndSection = ( 33667 );


        
        // otUserAnnotation
        internal const int OT_DATA_otUserAnnotation_mCurrentIndex = ( 901 );
        internal const int OT_DATA_otUserAnnotation_mLength = ( 902 );
        internal const int OT_DATA_otUserAnnotation_annotation = ( 903 );
        internal const int OT_DATA_otUserAnnotation_EndSection = ( 33767 );


        // otShortcutMapping
        internal const int OT_DATA_otShortcutMapping_NumberOfShortcuts = ( 1001 );
        /// <summary>
        /// Shortcut tags 1001 and 1002; their EndSection is 33867 = 1000 + 32867.
        /// </summary>
        internal const int OT_DATA_otShortcutMapping_ShortCutEntry = ( 1002 );
        internal const int OT_DATA_otShortcutMapping_EndSection = ( 33867 );



        // otPasswordManager
        internal const int OT_DATA_otDisplaySettings_mPasswordManager = ( 1100 );
        internal const int OT_DATA_otPasswordManager_DomainUsernamePassword = ( 1101 );
        internal const int OT_DATA_otPasswordManager_EndSection = ( 33868 );

        
        // otDataManager Specific Data Handling
        // otLibraryCache
        internal const int OT_DATA_LibraryRecentDocuments = ( 1201 );

        // Int: number of otDocHeader12Extended
        // Int: otDocHeader12-Bittable to specify if extended data exists
        // Int: Id of first extended data record
        // * Int: DocHeaderExtraInfo key (SpecialFlags_HasExtraDocHeader12Info)
        // * generic dictionaryIndex
        // * wordCaseInsensitiveBitTable
        // * wordCaseSensitiveBitTable

        // otDisplaySettings and others
        internal const int OT_DATA_otDisplaySettings_UseImageBackground = ( 1202 );
        /// <summary>
        /// Display setting tags continue here at 1202, right after library recent documents at
        /// 1201.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_UNUSED_ShowLibraryGridView = ( 1203 );
        internal const int OT_DATA_otDisplaySettings_NoteSortedByIndex = ( 1204 );
        internal const int OT_DATA_otDisplaySettings_mFont_StudyGuide = ( 1205 );
        internal const int OT_DATA_otDisplaySettings_mGreekFont_StudyGuide = ( 1206 );

        // BR50
        internal const int OT_DATA_otDisplaySettings_mHebrewFont_StudyGuide = ( 1208 );


        //Gesture Handling
        internal const int OT_DATA_otDisplaySettings_Gesture_2FingerSwipeLeft = 1209;
        internal const int OT_DATA_otDisplaySettings_Gesture_3FingerSwipeLeft = 1210;
        internal const int OT_DATA_otDisplaySettings_Gesture_2FingerSwipeRight = 1211;
        internal const int OT_DATA_otDisplaySettings_Gesture_3FingerSwipeRight = 1212;
        internal const int OT_DATA_otDisplaySettings_Gesture_2FingerSwipeUp = 1213;
        internal const int OT_DATA_otDisplaySettings_Gesture_3FingerSwipeUp = 1214;
        internal const int OT_DATA_otDisplaySettings_Gesture_2FingerSwipeDown = 1215;
        internal const int OT_DATA_otDisplaySettings_Gesture_3FingerSwipeDown = 1216;
        internal const int OT_DATA_otDisplaySettings_Gesture_2FingerTap = 1217;
        internal const int OT_DATA_otDisplaySettings_Gesture_3FingerTap = 1218;
        internal const int OT_DATA_otDisplaySettings_Gesture_1FingerDoubleTap = 1219;
        internal const int OT_DATA_otDisplaySettings_Gesture_2FingerDoubleTap = 1220;
        internal const int OT_DATA_otDisplaySettings_Gesture_3FingerDoubleTap = 1221;
        internal const int OT_DATA_otDisplaySettings_Gesture_1FingerTripleTap = 1222;
        internal const int OT_DATA_otDisplaySettings_Gesture_2FingerTripleTap = 1223;
        internal const int OT_DATA_otDisplaySettings_Gesture_3FingerTripleTap = 1224;
        /// <summary>
        /// Numbering resumes at 1230; no tag takes 1225 to 1229.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_ImportAnnotationsToManagedAnnotationsComplete = 1230;
        internal const int OT_DATA_otDisplaySettings_NotesFont = 1231;
        internal const int OT_DATA_otDisplaySettings_LastKnownCustomerId = 1232;
        internal const int OT_DATA_otDisplaySettings_HideAnnotationsInTextEngine = 1233;
        /// <summary>
        /// UNUSED_LibraryPopupTab (1234) and LibraryPopupTab (1253) are different numbers, so a
        /// value stored under one is not read under the other. The same applies to 1203 and 1254.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_UNUSED_LibraryPopupTab = 1234;
        internal const int OT_DATA_otDisplaySettings_LastSplitWindowTool = 1235;
        internal const int OT_DATA_otDisplaySettings_HistoryListStyle = 1236;
        internal const int OT_DATA_otDisplaySettings_UseOnlyGenericCoverImages = 1237;
        internal const int OT_DATA_otDisplaySettings_ForceLibraryScan = 1238;
        internal const int OT_DATA_otDisplaySettings_BR4_To_BR5_SettingsMigrated = 1239;
        internal const int OT_DATA_otDisplaySettings_StudyBibleBrowseMethod = 1240;
        internal const int OT_DATA_otDisplaySettings_MaximizeText = 1242;
        internal const int OT_DATA_otDisplaySettings_OrientationLockedTo = 1243;
        internal const int OT_DATA_otDisplaySettings_UseCanonicalBookOrderOnListVerseChooser = 1244;
        internal const int OT_DATA_otDisplaySettings_InitialSettingsConfigShown = 1245;
        internal const int OT_DATA_otDisplaySettings_VideoTutorialPopupShown = 1246;
        internal const int OT_DATA_otDisplaySettings_SearchTutorialPopupShown = 1247;
        internal const int OT_DATA_otDisplaySettings_BrowseTutorialPopupShown = 1248;
        internal const int OT_DATA_otDisplaySettings_LibraryTutorialPopupShown = 1249;
        internal const int OT_DATA_otDisplaySettings_mNulledLibraryCache = 1250;
        internal const int OT_DATA_otDisplaySettings_DEBUG_FLAG = 1251;
        internal const int OT_DATA_otDisplaySettings_DefaultHyperlinkBible = 1252;
        internal const int OT_DATA_otDisplaySettings_LibraryPopupTab = 1253;
        internal const int OT_DATA_otDisplaySettings_ShowLibraryGridView_DEPRECATED = 1254;

        internal const int OT_DATA_otDisplaySettings_CheckForAddingNewSectionsInResourceGuide = 1255;
        internal const int OT_DATA_otDisplaySettings_AskToRegisterBooks = 1256;

        //Mac Data record variables NOTE - we have to use the BR4.50 OT_DATA ints for backwards compatabilty to map to their BR5.0 values then again in migration
        internal const int OT_DATA_otDisplaySettings_MacSidebarSize = (1257);
        /// <summary>
        /// 1260 and 1261 follow 1257; no tag takes 1258 or 1259.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_KeepSearchIndicesInMemoryBetweenSearches = (1260);
        internal const int OT_DATA_otDisplaySettings_KeepSearchResultsFromLastSearchInMemory = (1261);
        internal const int OT_DATA_otDisplaySettings_ShowMacStatusBar = (1262);
        internal const int OT_DATA_otDisplaySettings_ShowMacSideBar = (1263);
        internal const int OT_DATA_otDisplaySettings_desktopSortAnnotationsByIndex = (1264);
        internal const int OT_DATA_otDisplaySettings_mUpdatableAnnotationCount = (1265);
        internal const int OT_DATA_otDisplaySettings_mInvalidAnnotationCount = (1266);
        internal const int OT_DATA_otDisplaySettings_FirstTimePopup = (1267);
        internal const int OT_DATA_otDisplaySettings_MacOpenLibraryMode = (1268);
        internal const int OT_DATA_otDisplaySettings_desktopStartupWorkspaceMode = (1269);
        
        //Floating Window Text Settings
        internal const int OT_DATA_otDisplaySettings_FloatingWindowUseImageBackground = (1270);
        /// <summary>
        /// Floating window fonts take 1271, 1272 and 1274; no tag takes 1273.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_mFont_FloatingWindow = (1271);
        internal const int OT_DATA_otDisplaySettings_mGreekFont_FloatingWindow = (1272);
        internal const int OT_DATA_otDisplaySettings_mHebrewFont_FloatingWindow = (1274);
       //performSync
        internal const int OT_DATA_otDisplaySettings_syncIntervalInSeconds = (1275);
        
        //desktop settings
        internal const int OT_DATA_otDisplaySettings_desktopParsedTextSearchType = (1276);
        
        internal const int OT_DATA_otDisplaySettings_AndroidKeepScreenOn = (1277);
        internal const int OT_DATA_otDisplaySettings_mRunAnnotationUpdater= (1278);
        internal const int OT_DATA_otDisplaySettings_mAutoDownloadBooksInLibrary= (1279);
        internal const int OT_DATA_otDisplaySettings_lastNotificationId= (1280);
        internal const int OT_DATA_otDisplaySettings_lastNotificationCheckTime= (1281);
        internal const int OT_DATA_otDisplaySettings_documentsSqliteRead = (1282);
        internal const int OT_DATA_otDisplaySettings_mNumbers4SpecialFixApplied = (1284);
        internal const int OT_DATA_otDisplaySettings_AskedToTurnOnAutomaticDownloads = (1285);
        internal const int OT_DATA_otDisplaySettings_AutomaticDownloadOverCellularData = (1286);
        internal const int OT_DATA_otDisplaySettings_HideInAppNotifications = (1289);
        internal const int OT_DATA_otDisplaySettings_DailyReadingSync = (1290);
        internal const int OT_DATA_otDisplaySettings_LastRegisteredCustomerId = (1291);
        internal const int OT_DATA_otDisplaySettings_IncludeVerseNumbersInCopiedText = (1292);
        internal const int OT_DATA_otDisplaySettings_IncludeTranslationInBibleCopiedText = (1293);
        internal const int OT_DATA_otDisplaySettings_AnnotationsSync = (1294);

        /// <summary>
        /// UseCount, 1295, sits in the same numbering run as the display settings around it, so a
        /// new tag must avoid it too.
        /// </summary>
        internal const int OT_DATA_otApplication_UseCount = (1295);
        
        internal const int OT_DATA_otDisplaySettings_ShowStoreLinksInResourceGuide = (1296);
        
        internal const int OT_DATA_otDisplaySettings_ShownOpenResourceGuideMessage = (1297);
        internal const int OT_DATA_otDisplaySettings_DownloadedFreeBundleForResourceGuide = (1298);
        internal const int OT_DATA_otDisplaySettings_AutomaticSyncOverCellularData = (1299);

        internal const int OT_DATA_otDisplaySettings_LastSuccessfulSyncPingTime = (1300);
        internal const int OT_DATA_otDisplaySettings_AutomaticSync = (1301);

        /// <summary>
        /// Quick-details fonts take 1302 to 1305.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_mFont_QuickDetails = (1302);
        internal const int OT_DATA_otDisplaySettings_mGreekFont_QuickDetails = (1303);
        internal const int OT_DATA_otDisplaySettings_mHebrewUnicodeFont_QuickDetails = (1304);
        internal const int OT_DATA_otDisplaySettings_mHebrewGlyphFont_QuickDetails = (1305);
        internal const int OT_DATA_otDisplaySettings_MacQuickDetailsHeight = (1306);

        internal const int OT_DATA_otDisplaySettings_QuickDetailsEnabled = (1307);
        internal const int OT_DATA_otDisplaySettings_AlternateHyperlinkBible = (1308);
        internal const int OT_DATA_otDisplaySettings_DefaultDictionary = (1309);
        internal const int OT_DATA_otDisplaySettings_LibrarySync = (1310);
        internal const int OT_DATA_otDisplaySettings_AccountPromptedAfterDownload = (1311);
        internal const int OT_DATA_otDisplaySettings_AccountPromptAnnotationsCreated = (1313);
        internal const int OT_DATA_otDisplaySettings_FailedPurchaseProductId = (1314);
        internal const int OT_DATA_otDisplaySettings_TotalSecondsInApp = (1315);
        internal const int OT_DATA_otDisplaySettings_EnablePromptForLastReadLocation = (1316);
        internal const int OT_DATA_otDisplaySettings_EnableDeleteFromLibraryMenuItem = (1317);
        internal const int OT_DATA_otDisplaySettings_HideAnnotationsInPopups = (1319);
        internal const int OT_DATA_otDisplaySettings_BlockVerticalScrollAlert = (1320);
        internal const int OT_DATA_otDisplaySettings_EnableWordCounts = (1321);
        internal const int OT_DATA_otDisplaySettings_TocLengthStyle = (1322);
        internal const int OT_DATA_otDisplaySettings_ReadingProgressStyle = (1323);
        internal const int OT_DATA_otDisplaySettings_ReadingProgressMeasure = (1324);
        internal const int OT_DATA_otDisplaySettings_UseWKWebView = (1325);
        internal const int OT_DATA_otDisplaySettings_EnableHTMLCopy = (1326);
        internal const int OT_DATA_otDisplaySettings_CurrentThemeID = (1327);
        internal const int OT_DATA_otDisplaySettings_IsSplitWindowOpen = (1328);
        internal const int OT_DATA_otDisplaySettings_UseBookShadingInBrowse = (1329);
        /// <summary>
        /// 1330 is the highest tag in this run.
        /// </summary>
        internal const int OT_DATA_otDisplaySettings_UseCompactGridInBrowse = (1330);


        /// <summary>
        /// Migration failure flags start at bit 1 (0x2). Notes and highlights failing together give
        /// 0x2 | 0x8 = 0xA.
        /// </summary>
        internal const int OT_BR5_MIGRATE_NOTES_FAILED = (0x2);
        internal const int OT_BR5_MIGRATE_BOOKMARKS_FAILED = (0x4);
        internal const int OT_BR5_MIGRATE_HIGHLIGHTS_FAILED = (0x8);
        /// <summary>
        /// 0x10, bit 4, marks cancellation.
        /// </summary>
        internal const int OT_BR5_MIGRATE_ANNOTATIONS_CANCELLED = (0x10);
        
        // KeyMagnager.cpp - Conversion of KeyEvents to/from IDs
        // Declaration must alway be:  return myKeyEvent.GetCommand();
        internal const int ACTION_UNKNOWN = ( 0x0000 );
        /// <summary>
        /// Actions count up by one from 0x0000 to 0x0021 (33).
        /// </summary>
        internal const int ACTION_NONE = ( 0x0001 );
        internal const int ACTION_HISTORY_BACK = ( 0x0002 );
        internal const int ACTION_HISTORY_FORWARD = ( 0x0003 );
        internal const int ACTION_OPEN_HISTORY = ( 0x0004 );
        internal const int ACTION_OPEN_LIBRARY_QUICK_VIEW = ( 0x0005 );
        internal const int ACTION_OPEN_LIBRARY = ( 0x0006 );
        internal const int ACTION_OPEN_BROWSE_VIEW = ( 0x0007 );
        internal const int ACTION_CHAPTER_FORWARD = ( 0x0008 );
        internal const int ACTION_CHAPTER_BACKWARD = ( 0x0009 );
        internal const int ACTION_BOOK_FORWARD = ( 0x000a );
        internal const int ACTION_BOOK_BACKWARD = ( 0x000b );
        internal const int ACTION_SPLIT_WINDOW_TOOLS = ( 0x000c );
        internal const int ACTION_SPLIT_WINDOW_NEXT_TOOL = ( 0x000d );
        internal const int ACTION_SPLIT_WINDOW_PREV_TOOL = ( 0x000e );
        internal const int ACTION_TOGGLE_VERSE_START_NEW_LINE = ( 0x000f );
        internal const int ACTION_TOGGLE_SPLIT_WIN_SYNC = ( 0x0010 );
        internal const int ACTION_NEXT_SEARCH_HIT = ( 0x0011 );
        internal const int ACTION_PREV_SEARCH_HIT = ( 0x0012 );
        internal const int ACTION_OPEN_BOOKMARKS = ( 0x0013 );
        internal const int ACTION_OPEN_NOTES = ( 0x0014 );
        internal const int ACTION_OPEN_HIGHLIGHTS = ( 0x0015 );
        internal const int ACTION_OPEN_ALL_ANNOTATIONS = ( 0x0016 );
        internal const int ACTION_OPEN_TAGS = ( 0x0017 );
        internal const int ACTION_TOGGLE_HIDE_ANNOTATIONS = ( 0x0018 );
        internal const int ACTION_CLEAR_SEARCH_HITS = ( 0x0019 );
        internal const int ACTION_OPEN_RESOURCE_GUIDE_FULL_SCREEN = ( 0x001a );
        internal const int ACTION_OPEN_RESOURCE_GUIDE = ( 0x001b );
        internal const int ACTION_OPEN_NOTES_IN_SPLIT_WINDOW = ( 0x001c );
        internal const int ACTION_OPEN_BOOK_IN_SPLIT_WINDOW = ( 0x001d );
        internal const int ACTION_TOGGLE_SCROLLING_METHOD = ( 0x001e );
        internal const int ACTION_CYCLE_NOTES_RESOURCE_GUIDE = ( 0x001f );
        internal const int ACTION_CYCLE_BOOK_NOTES = ( 0x0020 );
        internal const int ACTION_CYCLE_BOOK_RESOURCE_GUIDE = ( 0x0021 );

        /// <summary>
        /// 0x3c (60) and 0x3d (61); no action takes 0x22 to 0x3b.
        /// </summary>
        internal const int ACTION_TOGGLE_DEBUG_FLAG = ( 0x3c );
        internal const int ACTION_TOGGLE_TOOLBAR = ( 0x3d );

        /// <summary>
        /// A font face is limited to 120.
        /// </summary>
        internal const int otFont_FONTFACE_MAX_LENGTH = ( 120 );


        //otSettingsManager
        internal const int SETTINGS_DATA_RECORD_LENGTH = ( 5800 );
        /// <summary>
        /// The settings record is 5800. The temp and bookmark lengths are 60000, equal to
        /// RECORD_SIZE_BYTE.
        /// </summary>
        internal const int SETTINGS_DATA_RECORD_TEMP_LENGTH = ( 60000 );
        internal const int SETTINGS_DATA_RECORD_BOOKMARK_LENGTH = ( 60000 );
        /// <summary>
        /// At most 20 history events.
        /// </summary>
        internal const int MAX_HISTORY_EVENTS = ( 20 );


        // otApplicationGeneric.cpp
        internal const int SCROLL_TRACKING_TRIGGER_AMOUNT = 3;
        internal const int MOUSE_SPEED_TRACKING_POINTS = 5;



        // otTextEngine.cpp

        internal const int INVALID_LJ_TAG_ENTRY = ( 65535 );
        /// <summary>
        /// 200 here equals ot_DeprecatedBookLocation_VerseSpecialMapping_START; the special
        /// mappings run from 200 (A) to 232 (NTBreak_Outline).
        /// </summary>
        internal const int START_OF_SPECIAL_VERSE_NUMBERS = ( 200 );
        internal const int EXTRA_HYPERLINK_AREA_SPACE = ( 1 );
        /// <summary>
        /// Hyperlink hit-area margins: 1, 15 for touch and 35 for large touch.
        /// </summary>
        internal const int EXTRA_TOUCH_HYPERLINK_AREA_SPACE = ( 15 );
        internal const int EXTRA_LARGE_TOUCH_HYPERLINK_AREA_SPACE = ( 35 );
        internal const int TEXT_ENGINE_LINE_BUFFER_HEIGHT = ( 225 ); // used for scrolling buffers above and below viewport
        internal const int TEXT_ENGINE_LINE_BUFFER_DESCENT_HEIGHT = ( 100 ); // used for scrolling buffers above and below viewport

        /// <summary>
        /// The maximum scroll point is 4,000,000; the middle point, 500,000, is one eighth of it,
        /// not half.
        /// </summary>
        internal const int IPHONE_TEXT_ENGINE_MAX_SCROLL_POINT = ( 4000000 );
        internal const int IPHONE_TEXT_ENGINE_MIDDLE_SCROLL_POINT = ( 500000 );
        internal const int TEXT_ENGINE_CHECKERED_SIZE = ( 5 );
        /// <summary>
        /// Search context ranges from 2 to 200 words.
        /// </summary>
        internal const int MIN_mSearchContextInWords = ( 2 );
        internal const int MAX_mSearchContextInWords = ( 200 );
        /// <summary>
        /// Side text borders are 0 and, for popups, 5.
        /// </summary>
        internal const int IPHONE_SIDE_TEXT_BORDER = ( 0 );
        internal const int IPHONE_POPUP_SIDE_TEXT_BORDER = ( 5 );


        //otSearchResultManager.cpp
        internal const int SEARCH_SHOW_PARTIAL_VERSE_TEXT = ( 1 );
        internal const int SEARCH_SHOW_FULL_VERSE_TEXT = ( 2 );
        internal const int SEARCH_SHOW_VERSE_REF_ONLY = ( 3 );
        internal const int SEARCH_FIND_EXACT_PHRASE = ( 1 );
        internal const int SEARCH_FIND_ALL_WORDS = ( 2 );
        internal const int SEARCH_FIND_ANY_WORD = ( 3 );
        internal const int SEARCH_FIND_ADVANCED_SYNTAX = ( 4 );

        /// <summary>
        /// 128, the same as the account string size below.
        /// </summary>
        internal const int SETTING_IPHONE_LAST_LIBRARY_CATEGORY_SIZE = ( 128 );
        /// <summary>
        /// Library tabs take 0 to 6.
        /// </summary>
        internal const int IPHONE_LIBRARY_ALL_BOOKS_TAB = ( 0 );
        internal const int IPHONE_LIBRARY_AUTHOR_TAB = ( 1 );
        internal const int IPHONE_LIBRARY_CATEGORY_TAB = ( 2 );
        internal const int IPHONE_LIBRARY_FAVORITES_TAB = ( 3 );
        internal const int IPHONE_LIBRARY_CATALOG_TAB = ( 4 );
        internal const int IPHONE_LIBRARY_MY_ACCOUNT_TAB = ( 5 );
        internal const int IPHONE_LIBRARY_MORE_TAB = ( 6 );
        /// <summary>
        /// Annotation tabs 0 to 2 reuse the numbers of the first three library tabs.
        /// </summary>
        internal const int IPHONE_ANNOTATION_BOOKMARK_TAB = ( 0 );
        internal const int IPHONE_ANNOTATION_HISTORY_TAB = ( 1 );
        internal const int IPHONE_ANNOTATION_NOTES_TAB = ( 2 );

        internal const int SETTING_RALVOLIA_ACCOUNT_STRING_SIZE = ( 128 );


        // 300 * 4 bytes per word

        internal const int SETTING_RALVOLIA_STORE_URL_SIZE = ( 300 );



        /// <summary>
        /// Scroll modes take 0 to 5. NONE is 5, not 0, so a value left at zero means PAGE.
        /// </summary>
        internal const int SCROLL_BY_PAGE           =   (0);
	    internal const int SCROLL_BY_LINE           =   (1);
	    internal const int SCROLL_BY_HISTORY        =   (2);
	    internal const int SCROLL_BY_CHAPTER        =   (3);
	    internal const int SCROLL_BY_BOOK           =   (4);
	    internal const int SCROLL_BY_NONE           =   (5);

        // otSearchResultManager.cpp
        internal const int AdvancedSearch_DeprecatedDocId = ( 2813 );

        internal const int DATA_TYPE_VERSE = (0);

        internal const int DATA_TYPE_DICTIONARY = ( 1 );
        internal const int DATA_TYPE_TOC = ( 2 );

        /// <summary>
        /// 65536 = 1&lt;&lt;16. Adding it to an id from 0 to 65535 sets bit 16 and keeps the id in
        /// the low 16 bits: 5 + 65536 = 65541, and 65541 &amp; 0xFFFF = 5.
        /// </summary>
        internal const int Footnote_DeprecatedDocIdAddValue = ( 65536 );


        // otWebStoreObjects.cpp
        internal const int MAX_NUMBER_WEB_STORE_RESULTS = ( 200 );


        //otVerseNavBuilder.cpp
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_START = ( 200 );
        /// <summary>
        /// Special verse mappings A to H take 200 to 207.
        /// </summary>
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_A = ( 200 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_B = ( 201 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_C = ( 202 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_D = ( 203 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_E = ( 204 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_F = ( 205 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_G = ( 206 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_H = ( 207 );
        /// <summary>
        /// Intro through Prologue take 220 to 224.
        /// </summary>
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_Intro = ( 220 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_Preface = ( 221 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_Outline = ( 222 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_EndMatter = ( 223 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_Prologue = ( 224 );
        /// <summary>
        /// Each NTBreak value is its plain counterpart plus 10: Intro 220 → 230, Preface 221 → 231,
        /// Outline 222 → 232.
        /// </summary>
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_NTBreak_Intro = ( 230 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_NTBreak_Preface = ( 231 );
        internal const int ot_DeprecatedBookLocation_VerseSpecialMapping_NTBreak_Outline = ( 232 );

        //otDocHeader12
        internal const int DOC_HEADER_12_EXTRA_IPHONE_VIDEO_FILE = ( 301 );
        /// <summary>
        /// Extra header info keys take 301 to 304.
        /// </summary>
        internal const int DOC_HEADER_12_EXTRA_BLACKBERRY_VIDEO_FILE = ( 302 );
        internal const int DOC_HEADER_12_EXTRA_PRODUCT_ID = ( 303 );
        /// <summary>
        /// 304 is the DRM policy key; the policy values follow.
        /// </summary>
        internal const int DOC_HEADER_12_EXTRA_DRM_POLICY = ( 304 );

        /// <summary>
        /// Policies run from 0 to 4, with NO_DRM as 0.
        /// </summary>
        internal const int DRM_POLICY_NO_DRM = ( 0 );
        internal const int DRM_POLICY_BLOCK_ACCESS = ( 1 );
        internal const int DRM_POLICY_PROMPT = ( 2 );
        internal const int DRM_POLICY_PROMPT_THEN_BLOCK = ( 3 );
        internal const int DRM_POLICY_IGNORE = ( 4 );


        /// <summary>
        /// Render stop reasons take 1 to 3, and NOT_DONE is 4; no value here is 0.
        /// </summary>
        internal const int TEXT_ENGINE_DONE_RENDERING_DUE_TO_OUT_OF_SPACE_FOR_LINE = 1;
        internal const int TEXT_ENGINE_DONE_RENDERING_DUE_TO_PAST_SET_Y_OFFSET = 2;
        internal const int TEXT_ENGINE_DONE_RENDERING_DUE_TO_RENDER_ONLY_ONE_LINE = 3;
        internal const int TEXT_ENGINE_NOT_DONE_RENDERING = 4;

        // otUnicode.cpp
        internal const char UNICODE_CONSONANT_ALEPH = 'א';
        /// <summary>
        /// Hebrew consonants from the Unicode Hebrew block. The list gives the 22 letters in
        /// alphabet order with the five final forms last, whereas Unicode places each final form
        /// just before its base letter.
        /// </summary>
        internal const char UNICODE_CONSONANT_BETH = 'ב';
        internal const char UNICODE_CONSONANT_GIMEL = 'ג';
        internal const char UNICODE_CONSONANT_DALETH = 'ד';
        internal const char UNICODE_CONSONANT_HE = 'ה';
        internal const char UNICODE_CONSONANT_WAW = 'ו';
        internal const char UNICODE_CONSONANT_ZAYIN = 'ז';
        internal const char UNICODE_CONSONANT_HETH = 'ח';
        internal const char UNICODE_CONSONANT_TETH = 'ט';
        internal const char UNICODE_CONSONANT_YOD = 'י';
        internal const char UNICODE_CONSONANT_KAPH = 'כ';
        internal const char UNICODE_CONSONANT_LAMED = 'ל';
        internal const char UNICODE_CONSONANT_MEM = 'מ';
        internal const char UNICODE_CONSONANT_NUN = 'נ';
        internal const char UNICODE_CONSONANT_SAMEK = 'ס';
        internal const char UNICODE_CONSONANT_AYIN = 'ע';
        internal const char UNICODE_CONSONANT_PE = 'פ';
        internal const char UNICODE_CONSONANT_TSADE = 'צ';
        internal const char UNICODE_CONSONANT_QOPH = 'ק';
        internal const char UNICODE_CONSONANT_RESH = 'ר';
        internal const char UNICODE_CONSONANT_UNPOINTED_SIN_SHIN = 'ש';
        internal const char UNICODE_CONSONANT_TAW = 'ת';
        internal const char UNICODE_CONSONANT_FINAL_KAPH = 'ך';
        internal const char UNICODE_CONSONANT_FINAL_MEM = 'ם';
        internal const char UNICODE_CONSONANT_FINAL_NUN = 'ן';
        internal const char UNICODE_CONSONANT_FINAL_PE = 'ף';
        internal const char UNICODE_CONSONANT_FINAL_TSADE = 'ץ';
        /// <summary>
        /// Vowel points are Unicode nonspacing combining marks. In a string each one follows the
        /// consonant it belongs to.
        /// </summary>
        internal const char UNICODE_VOWEL_PATAH = 'ַ';
        internal const char UNICODE_VOWEL_QAMETS = 'ָ';
        internal const char UNICODE_VOWEL_SEGOL = 'ֶ';
        internal const char UNICODE_VOWEL_HIREQ = 'ִ';
        internal const char UNICODE_VOWEL_TSERE = 'ֵ';
        internal const char UNICODE_VOWEL_HOLEM = 'ֹ';
        internal const char UNICODE_VOWEL_QIBBUTS = 'ֻ';
        internal const char UNICODE_VOWEL_SHEWA = 'ְ';
        internal const char UNICODE_VOWEL_HATEPH_PATAH = 'ֲ';
        internal const char UNICODE_VOWEL_HATEPH_QAMETS = 'ֳ';
        internal const char UNICODE_VOWEL_HATEPH_SEGOL = 'ֱ';
        internal const char UNICODE_VOWEL_HOLEM_AFTER_CONSONANTAL_WAW = 'ֺ';
        /// <summary>
        /// Cantillation accents, also nonspacing combining marks, run from U+0591 upward.
        /// </summary>
        internal const char UNICODE_CANTILLATION_MARK_ATNAH = '֑';
        internal const char UNICODE_CANTILLATION_MARK_SEGOLTA = '֒';
        internal const char UNICODE_CANTILLATION_MARK_SHALSHELET = '֓';
        internal const char UNICODE_CANTILLATION_MARK_ZAQEPH_QATON = '֔';
        internal const char UNICODE_CANTILLATION_MARK_ZAQEPH_GADOL = '֕';
        internal const char UNICODE_CANTILLATION_MARK_TIPHHA_MAYELA = '֖';
        internal const char UNICODE_CANTILLATION_MARK_REBIA = '֗';
        internal const char UNICODE_CANTILLATION_MARK_TSINORIT = '֘';
        internal const char UNICODE_CANTILLATION_MARK_PASHTA = '֙';
        internal const char UNICODE_CANTILLATION_MARK_YETIB = '֚';
        internal const char UNICODE_CANTILLATION_MARK_TEBIR = '֛';
        internal const char UNICODE_CANTILLATION_MARK_GERESH = '֜';
        internal const char UNICODE_CANTILLATION_MARK_MUGRASH = '֝';
        internal const char UNICODE_CANTILLATION_MARK_GERSHAYIM = '֞';
        internal const char UNICODE_CANTILLATION_MARK_PAZER_GADOL = '֟';
        internal const char UNICODE_CANTILLATION_MARK_TELISHA_GEDOLA = '֠';
        internal const char UNICODE_CANTILLATION_MARK_PAZER = '֡';
        internal const char UNICODE_CANTILLATION_MARK_MUNAH = '֣';
        internal const char UNICODE_CANTILLATION_MARK_MAHPHAK = '֤';
        internal const char UNICODE_CANTILLATION_MARK_MEREKA = '֥';
        internal const char UNICODE_CANTILLATION_MARK_MEREKA_KEPHULA = '֦';
        internal const char UNICODE_CANTILLATION_MARK_DARGA = '֧';
        internal const char UNICODE_CANTILLATION_MARK_AZLA_QADMA = '֨';
        internal const char UNICODE_CANTILLATION_MARK_TELISHA_QETONNAH = '֩';
        internal const char UNICODE_CANTILLATION_MARK_GALGAL_YERAH = '֪';
        internal const char UNICODE_CANTILLATION_MARK_OLE = '֫';
        internal const char UNICODE_CANTILLATION_MARK_ILLUY = '֬';
        internal const char UNICODE_CANTILLATION_MARK_DEHI = '֭';
        internal const char UNICODE_CANTILLATION_MARK_TSINNOR = '֮';
        /// <summary>
        /// METEG is a combining mark, while PASEQ and SOPH_PASUQ are Unicode punctuation characters
        /// that stand on their own.
        /// </summary>
        internal const char UNICODE_CANTILLATION_MARK_METEG_SILLUQ = 'ֽ';
        internal const char UNICODE_CANTILLATION_MARK_PASEQ = '׀';
        internal const char UNICODE_CANTILLATION_MARK_SOPH_PASUQ = '׃';
        /// <summary>
        /// Shin dot, sin dot, dagesh and raphe are combining marks; MAQQEPH is the Hebrew
        /// punctuation hyphen.
        /// </summary>
        internal const char UNICODE_SYMBOL_SHIN_DOT = 'ׁ';
        internal const char UNICODE_SYMBOL_SIN_DOT = 'ׂ';
        internal const char UNICODE_SYMBOL_DAGESH = 'ּ';
        internal const char UNICODE_SYMBOL_MAQQEPH = '־';
        internal const char UNICODE_SYMBOL_RAPHE = 'ֿ';
        internal const char UNICODE_SYMBOL_LACK_OF_KETHIB = '…';
        internal const char UNICODE_SYMBOL_LACK_OF_QERE = '…';
        internal const char UNICODE_SYMBOL_COMPOUND_JOINT = '\u00A0' /*unicode non breaking space*/;
        internal const char UNICODE_SYMBOL_ZERO_WIDTH_JOINER = '\u200D' /* 0x200d */;
        internal const char UNICODE_SYMBOL_ZERO_WIDTH_NON_JOINER = '\u200C' /* 0x200c to be outside of HAIR_SPACE-0x200a */;
        /// <summary>
        /// The combining grapheme joiner is invisible. Placed between two marks, it keeps their
        /// order when the text is normalized.
        /// </summary>
        internal const char UNICODE_SYMBOL_COMBINING_GRAPHEME_JOINER = '\u034F';
        /// <summary>
        /// Puncta extraordinaria above and below, and the inverted nun, are the last code points of
        /// the Hebrew block used here.
        /// </summary>
        internal const char UNICODE_SYMBOL_PUNCTA_EXTRAORDINARIA_UPPER = 'ׄ';
        internal const char UNICODE_SYMBOL_PUNCTA_EXTRAORDINARIA_LOWER = 'ׅ';
        internal const char UNICODE_SYMBOL_INVERTED_NUN = '׆';
        /// <summary>
        /// The masora dot and the unfilled circle above are general combining marks from outside
        /// the Hebrew block.
        /// </summary>
        internal const char UNICODE_SYMBOL_MASORA_DOT = '̇';
        internal const char UNICODE_SYMBOL_MASORA_CIRCLE = '֯';
        internal const char UNICODE_SYMBOL_UNFILLED_CIRCLE_ABOVE = '̊';
        /// <summary>
        /// The dotted circle is the usual base for showing a combining mark on its own.
        /// </summary>
        internal const char UNICODE_SYMBOL_WORD_DIVIDER = '•';
        internal const char UNICODE_SYMBOL_GENERIC_MARK_BASE = '◌';
        internal const char UNICODE_SYMBOL_WESTERN_ACCENT = '֫';
        internal const char UNICODE_PUNCTUATION_THIN_SPACE = '\u2009' /* 0x2009 */;
        internal const char UNICODE_PUNCTUATION_HAIR_SPACE = '\u200A' /* 0x200a */;
        /// <summary>
        /// Presentation forms from the Unicode Alphabetic Presentation Forms block (U+FB1D to
        /// U+FB4F). Most have canonical decompositions into a letter plus a mark and are excluded
        /// from recomposition, so even NFC normalization through string.Normalize turns them back
        /// into base letters and marks.
        /// </summary>
        internal const char UNICODE_PRESENTATION_YOD_WITH_HIREQ = '\uFB1D';
        /// <summary>
        /// Ayin without descender is a font variant with only a compatibility decomposition: NFKC
        /// and NFKD change it to plain ayin, while NFC and NFD keep it.
        /// </summary>
        internal const char UNICODE_PRESENTATION_AYIN_NO_DESCENDER = 'ﬠ';
        internal const char UNICODE_PRESENTATION_SHIN_WITH_SHIN_DOT = '\uFB2A';
        internal const char UNICODE_PRESENTATION_SHIN_WITH_SIN_DOT = '\uFB2B';
        internal const char UNICODE_PRESENTATION_SHIN_WITH_DAGESH_AND_SHIN_DOT = '\uFB2C';
        internal const char UNICODE_PRESENTATION_SHIN_WITH_DAGESH_AND_SIN_DOT = '\uFB2D';
        internal const char UNICODE_PRESENTATION_ALEPH_WITH_PATAH = '\uFB2E';
        internal const char UNICODE_PRESENTATION_ALEPH_WITH_QAMETS = '\uFB2F';
        internal const char UNICODE_PRESENTATION_ALEPH_WITH_DAGESH = '\uFB30';
        internal const char UNICODE_PRESENTATION_BETH_WITH_DAGESH = '\uFB31';
        internal const char UNICODE_PRESENTATION_GIMEL_WITH_DAGESH = '\uFB32';
        internal const char UNICODE_PRESENTATION_DALETH_WITH_DAGESH = '\uFB33';
        internal const char UNICODE_PRESENTATION_HE_WITH_MAPIQ = '\uFB34';
        internal const char UNICODE_PRESENTATION_WAW_WITH_DAGESH = '\uFB35';
        internal const char UNICODE_PRESENTATION_ZAYIN_WITH_DAGESH = '\uFB36';
        /// <summary>
        /// The list skips U+FB37, U+FB3D, U+FB3F, U+FB42 and U+FB45, which Unicode leaves
        /// unassigned.
        /// </summary>
        internal const char UNICODE_PRESENTATION_TETH_WITH_DAGESH = '\uFB38';
        internal const char UNICODE_PRESENTATION_YOD_WITH_DAGESH = '\uFB39';
        internal const char UNICODE_PRESENTATION_FINAL_KAPH_WITH_DAGESH = '\uFB3A';
        internal const char UNICODE_PRESENTATION_KAPH_WITH_DAGESH = '\uFB3B';
        internal const char UNICODE_PRESENTATION_LAMED_WITH_DAGESH = '\uFB3C';
        internal const char UNICODE_PRESENTATION_MEM_WITH_DAGESH = '\uFB3E';
        internal const char UNICODE_PRESENTATION_NUN_WITH_DAGESH = '\uFB40';
        internal const char UNICODE_PRESENTATION_SAMEK_WITH_DAGESH = '\uFB41';
        internal const char UNICODE_PRESENTATION_FINAL_PE_WITH_DAGESH = '\uFB43';
        internal const char UNICODE_PRESENTATION_PE_WITH_DAGESH = '\uFB44';
        internal const char UNICODE_PRESENTATION_TSADE_WITH_DAGESH = '\uFB46';
        internal const char UNICODE_PRESENTATION_QOPH_WITH_DAGESH = '\uFB47';
        internal const char UNICODE_PRESENTATION_RESH_WITH_DAGESH = '\uFB48';
        internal const char UNICODE_PRESENTATION_UNPOINTED_SHIN_WITH_DAGESH = '\uFB49';
        internal const char UNICODE_PRESENTATION_TAW_WITH_DAGESH = '\uFB4A';
        internal const char UNICODE_PRESENTATION_WAW_MATER_WITH_HOLEM = '\uFB4B';
        internal const char UNICODE_PRESENTATION_KAPH_WITH_RAPHE = '\uFB4D';
        /// <summary>
        /// U+E100 to U+E108 lie in the Private Use Area, which Unicode gives no meaning. They show
        /// as intended only with a font that maps them, and normalization leaves them unchanged.
        /// </summary>
        internal const char UNICODE_PRIVATE_USE_FINAL_KAPH_WITH_SHEWA = '\uE100';
        internal const char UNICODE_PRIVATE_USE_FINAL_KAPH_WITH_QAMETS = '\uE101';
        internal const char UNICODE_PRIVATE_USE_LAMED_WITH_HOLEM = '\uE102';
        internal const char UNICODE_PRIVATE_USE_LAMED_WITH_DAGESH_AND_HOLEM = '\uE103';
        internal const char UNICODE_PRIVATE_USE_HE_WITH_RAPHE = '\uE104';
        internal const char UNICODE_PRIVATE_USE_TAW_WITH_RAPHE = '\uE105';
        internal const char UNICODE_PRIVATE_USE_MEM_WITH_HIREQ_FOR_PERPETUAL_QERE_JERUSALEM = '\uE106';
        internal const char UNICODE_PRIVATE_USE_HATEPH_PATAH_WITH_MEDIAL_METEG = '\uE107';
        internal const char UNICODE_PRIVATE_USE_HATEPH_SEGOL_WITH_MEDIAL_METEG = '\uE108';
        /// <summary>
        /// U+E1FF is also private use, outside the U+E100 to U+E108 run above.
        /// </summary>
        internal const char UNICODE_PRIVATE_USE_INVALID_VALUE = '\uE1FF';

        // otWebStore_iPhoneButtonsCommandCallBack.cpp
        // otWebStore  - command and parameters
        internal const int STORE_COMMAND_STORE_LINK = ( 100 );
        internal const int STORE_COMMAND_STORE_PASSWORD = ( 101 ); // Deprecated
        internal const int STORE_COMMAND_STORE_OK_MESSAGE = ( 102 );
        internal const int STORE_COMMAND_STORE_NOOP = ( 103 );
        internal const int STORE_COMMAND_STORE_YES_NO_MESSAGE = ( 104 );
        internal const int STORE_COMMAND_STORE_DOWNLOAD = ( 106 );
        internal const int STORE_COMMAND_STORE_BROWSER_URL = ( 107 );
        internal const int STORE_COMMAND_STORE_PURCHASE = ( 108 );
        internal const int STORE_COMMAND_ATOM_LINK = ( 109 );
        internal const int STORE_COMMAND_DOWNLOAD_LIST_IMAGES = ( 110 );
        internal const int STORE_COMMAND_DOWNLOAD_FILES_FROM_LINKS = ( 111 );
        internal const int STORE_COMMAND_DOWNLOAD_LINK_AS_STRING = ( 112 );

        internal const int HYPERLINK_OPEN_DEFAULT_FOR_PLATFORM = (3);
        internal const int HYPERLINK_OPEN_IN_POPUP = (1);
        internal const int HYPERLINK_OPEN_IN_SAME_WINDOW = (2);
        internal const int HYPERLINK_OPEN_IN_SPLIT_WINDOW = (3);

        // for browse/grid layout w/shared dictionary support
        internal const int MAX_SHARED_TEXT_ENGINES = (3);

        /// <summary>
        /// Popup animations take 0 to 2, with none as 0.
        /// </summary>
        internal const int POPUP_ANIMITAION_NONE = (0);
        internal const int POPUP_ANIMITAION_MOVE_IN = (1);
        internal const int POPUP_ANIMITAION_FADE_IN = (2);

        // mPopupPositionTopOffset = 150 is BR4.30, 130 is 720 HVGA for 172 spacing
        internal const int TEXT_ENGINE_TOP_OFFSET_FOR_TITLE_BAR_LOCATION = (20);

        /// <summary>
        /// MIME type ids take 0 to 14, with NONE as 0.
        /// </summary>
        internal const int MIME_TYPE_NONE = ( 0 );
        internal const int MIME_TYPE_ATOM_XML = ( 1 );
        internal const int MIME_TYPE_OTML_PDB = ( 2 );
        internal const int MIME_TYPE_TEXT_HTML = ( 3 );
        internal const int MIME_TYPE_IMG_PNG = ( 4 );
        internal const int MIME_TYPE_IMG_JPG = ( 5 );
        internal const int MIME_TYPE_PASSWORD = ( 6 );
        internal const int MIME_TYPE_ITUNES = ( 7 );
        internal const int MIME_TYPE_EMAIL = ( 8 );
        internal const int MIME_TYPE_TEXT_EXTERNAL_HTML = ( 9 );
        internal const int MIME_TYPE_ITUNES_IN_APP_PURCHASE = ( 10 );
        internal const int MIME_TYPE_IPHONE_MY_ACCOUNT = ( 11 );
        internal const int MIME_TYPE_OPTIONS_LIST = ( 12 );
        internal const int MIME_TYPE_MPEG = ( 13 );
        internal const int MIME_TYPE_QUICKTIME = ( 14 );

        /// <summary>
        /// Feed types 0 and 1.
        /// </summary>
        internal const int FEED_TYPE_NONE = ( 0 );
        internal const int FEED_TYPE_AUTO_EXEC_FIRST_ENTRY = ( 1 );

        /// <summary>
        /// Atom link relations take 0 to 12. UNKNOWN is 10, and the two _2 variants follow it at 11
        /// and 12.
        /// </summary>
        internal const int ATOM_LINK_REL_ALTERNATE = ( 0 );
        internal const int ATOM_LINK_REL_BUYNOW = ( 1 );
        internal const int ATOM_LINK_REL_COVER_IMG_THUMB = ( 2 );
        internal const int ATOM_LINK_REL_COVER_IMG = ( 3 );
        internal const int ATOM_LINK_REL_LIST_IMG = ( 4 );
        internal const int ATOM_LINK_REL_SEARCH = ( 5 );
        internal const int ATOM_LINK_REL_DOWNLOAD = ( 6 );
        internal const int ATOM_LINK_REL_MORE = ( 7 );
        internal const int ATOM_LINK_REL_CONTENT = ( 8 );
        internal const int ATOM_LINK_REL_PASSWORD_OK = ( 9 );
        internal const int ATOM_LINK_REL_UNKNOWN = ( 10 );
        internal const int ATOM_LINK_REL_ALTERNATE_2 = ( 11 );
        internal const int ATOM_LINK_REL_LIST_IMG_2 = ( 12 );

        /// <summary>
        /// Entry types take 1, 3, 4 and 5; no entry type takes 2.
        /// </summary>
        internal const int ATOM_ENTRY_TYPE_SECTION_START = ( 1 );
        internal const int ATOM_ENTRY_TYPE_NORMAL = ( 3 );
        internal const int ATOM_ENTRY_TYPE_BANNER = ( 4 );
        internal const int ATOM_ENTRY_TYPE_DUAL_BANNER = ( 5 );

        //
        // otAnnotationRecord.
        //
        // otAnnotationRecord constructor
        //
        
        internal const int ANNOTATION_START_TAG = ( 2000 );
        /// <summary>
        /// Annotation tags run from 2000 to 2038. The same numbers are reserved word section 1 in
        /// the OTML word space, which is a separate numbering.
        /// </summary>
        internal const int ANNOTATION_END_TAG = ( 2001 );
        internal const int ANNOTATION_TAG_TITLE = ( 2002 );
        internal const int ANNOTATION_TAG_NEXT_SIBLING_OFFSET = ( 2003 );
        internal const int ANNOTATION_TAG_TYPE = ( 2004 );
        internal const int ANNOTATION_TAG_CATEGORY_FIRST_CHILD_OFFSET = ( 2005 );
        internal const int ANNOTATION_TAG_CATEGORY_NUMBER_OF_CHILDREN = ( 2006 );
        internal const int ANNOTATION_TAG_ID = ( 2007 );
        internal const int ANNOTATION_TAG_ICON_ID = ( 2008 );
        internal const int ANNOTATION_TAG_LOCATION_BCV = ( 2009 );
        internal const int ANNOTATION_TAG_LOCATION_RO = ( 2010 );
        internal const int ANNOTATION_TAG_NEXT_SIBLING_DBKEY = ( 2011 );
        internal const int ANNOTATION_TAG_CATEGORY_FIRST_CHILD_DBKEY = ( 2012 );
        internal const int ANNOTATION_TAG_NOTE_TEXT = ( 2013 );
        internal const int ANNOTATION_TAG_DOC_ID = ( 2014 );
        internal const int ANNOTATION_TAG_UPDATE_SEQUENCE = ( 2015 );
        internal const int ANNOTATION_TAG_ACTIVE_FLAG = ( 2016 );
        internal const int ANNOTATION_TAG_NEEDSBACKUP_FLAG = ( 2017 );
        internal const int ANNOTATION_TAG_FILE_VERSION = ( 2018 );
        internal const int ANNOTATION_TAG_END_LOCATION_BCV = ( 2019 );
        internal const int ANNOTATION_TAG_END_LOCATION_RO = ( 2020 );
        internal const int ANNOTATION_TAG_HIGHLIGHT_COLOR = ( 2021 );

        internal const int ANNOTATION_TAG_CATEGORY_COLOR = ( 2022 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_HIGHLIGHTER = ( 2023 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_CATEGORY_HIGHLIGHTER = ( 2024 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_BOOKMARK_START = ( 2025 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_BOOKMARK_END = ( 2026 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_HIGHTLIGHT_START = ( 2027 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_HIGHTLIGHT_END = ( 2028 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_NOTE_START = ( 2029 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_NOTE_END = ( 2030 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_CATAGORY = ( 2031 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_CREATION_TIME = ( 2032 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_MODIFIED_TIME = ( 2033 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_DELETED_TIME = ( 2034 ); // .htc 1.2.0
        internal const int ANNOTATION_TAG_OTID = ( 2035 ); // .htc 1.2.0
        
        /// <summary>
        /// 2036 is category data; the numbering continues without a gap from 2035.
        /// </summary>
        internal const int ANNOTATION_TAG_CATEGORY_DATA = (2036);

        /// <summary>
        /// Document ids for the start and end locations, 2037 and 2038, sit beside the BCV (2009,
        /// 2019) and RO (2010, 2020) location tags.
        /// </summary>
        internal const int ANNOTATION_TAG_LOCATION_DOC_ID = (2037);
        internal const int ANNOTATION_TAG_END_LOCATION_DOC_ID = (2038);
        /// <summary>
        /// The current version and the renamed version are both 2.
        /// </summary>
        internal const int ANNOTATION_CURRENT_VERSION_NUMBER = ( 2 );
        internal const int ANNOTATION_FILE_RENAMED_VERSION = ( 2 );
        /// <summary>
        /// These ANNOTATION_TYPE_ values (note 3, bookmark 4, history 5, highlight 6) differ from
        /// otUserAnnotationEntry_otType_ (history 1, bookmark 2, usernote 3, highlight 4), so match
        /// them by name, not by number.
        /// </summary>
        internal const int ANNOTATION_TYPE_BASE = ( 1 );
        internal const int ANNOTATION_TYPE_CATEGORY = ( 2 );
        internal const int ANNOTATION_TYPE_NOTE = ( 3 );
        internal const int ANNOTATION_TYPE_BOOKMARK = ( 4 );
        internal const int ANNOTATION_TYPE_HISTORY = ( 5 );
        internal const int ANNOTATION_TYPE_HIGHLIGHT = ( 6 );
        /// <summary>
        /// Annotation index header tags take 2300 to 2303.
        /// </summary>
        internal const int ANNOTATION_INDEX_HEADER_END_TAG = ( 2300 );
        internal const int ANNOTATION_INDEX_HEADER_VERSION_TAG = ( 2301 );
        internal const int ANNOTATION_INDEX_HEADER_FIRST_HASH_OFFSET = ( 2302 );
        internal const int ANNOTATION_INDEX_HEADER_SPARE = ( 2303 );

        /// <summary>
        /// Fast verse index tags 2400 to 2403 repeat the annotation index layout 100 higher: end,
        /// version, first hash offset, spare.
        /// </summary>
        internal const int FAST_VERSE_INDEX_HEADER_END_TAG = ( 2400 );
        internal const int FAST_VERSE_INDEX_HEADER_VERSION_TAG = ( 2401 );
        internal const int FAST_VERSE_INDEX_HEADER_FIRST_HASH_OFFSET = ( 2402 );
        internal const int FAST_VERSE_INDEX_HEADER_SPARE = ( 2403 );

        /// <summary>
        /// The OTML parser holds up to 250 word offsets.
        /// </summary>
        internal const int MAX_OTML_PARSER_WORD_OFFSETS_LENGTH = ( 250 );

        /// <summary>
        /// File type bits are 1, 2 and 4; all three together make 7.
        /// </summary>
        internal const int ANNOTATION_FILE_TYPE_BOOKMARKS = ( 1<<(0) );
        internal const int ANNOTATION_FILE_TYPE_NOTES = ( 1<<(1) );
        internal const int ANNOTATION_FILE_TYPE_HIGHLIGHT = ( 1<<(2) );

        // otBinder
        internal const int IMG_check = 100;
        /// <summary>
        /// Image ids run from 100 to 208 without gaps.
        /// </summary>
        internal const int IMG_folder = 101;
        internal const int IMG_heart = 102;
        internal const int IMG_help = 103;
        internal const int IMG_help2 = 104;
        internal const int IMG_information = 105;
        internal const int IMG_lightbulb = 106;
        internal const int IMG_lightbulb_on = 107;
        internal const int IMG_message = 108;
        internal const int IMG_message_information = 109;
        internal const int IMG_message_ok = 110;
        internal const int IMG_message_warning = 111;
        internal const int IMG_messages = 112;
        internal const int IMG_note = 113;
        internal const int IMG_note_information = 114;
        internal const int IMG_note_new = 115;
        internal const int IMG_note_ok = 116;
        internal const int IMG_note_pinned = 117;
        internal const int IMG_note_plain = 118;
        internal const int IMG_note_view = 119;
        internal const int IMG_note_warning = 120;
        internal const int IMG_notebook = 121;
        internal const int IMG_notebook2 = 122;
        internal const int IMG_notebook3 = 123;
        internal const int IMG_notebook_preferences = 124;
        internal const int IMG_pin2_blue = 125;
        internal const int IMG_pin2_green = 126;
        internal const int IMG_pin2_orange = 127;
        internal const int IMG_pin2_red = 128;
        internal const int IMG_pin2_yellow = 129;
        internal const int IMG_pin_blue = 130;
        internal const int IMG_pin_green = 131;
        internal const int IMG_pin_grey = 132;
        internal const int IMG_pin_orange = 133;
        internal const int IMG_pin_red = 134;
        internal const int IMG_pin_yellow = 135;
        internal const int IMG_sign_stop = 136;
        internal const int IMG_sign_warning = 137;
        internal const int IMG_sign_warning_harmful = 138;
        internal const int IMG_sign_yield = 139;
        internal const int IMG_signpost = 140;
        internal const int IMG_signpost2 = 141;
        internal const int IMG_signpost3 = 142;
        internal const int IMG_star2_blue = 143;
        internal const int IMG_star2_green = 144;
        internal const int IMG_star2_grey = 145;
        internal const int IMG_star2_red = 146;
        internal const int IMG_star2_yellow = 147;
        internal const int IMG_star_blue = 148;
        internal const int IMG_star_green = 149;
        internal const int IMG_star_grey = 150;
        internal const int IMG_star_red = 151;
        internal const int IMG_star_yellow = 152;
        internal const int IMG_star_yellow_new = 153;
        internal const int IMG_star_yellow_preferences = 154;
        internal const int IMG_thought = 155;
        internal const int IMG_ticket_blue = 156;
        internal const int IMG_ticket_green = 157;
        internal const int IMG_ticket_red = 158;
        internal const int IMG_ticket_yellow = 159;
        internal const int IMG_unknown = 160;
        internal const int IMG_check_small = 161;
        internal const int IMG_DEFAULT_BOOK_48x48 = 162;
        internal const int IMG_CheckBox_Checked = 163;
        internal const int IMG_CheckBox_UnChecked = 164;
        internal const int IMG_bookmark_green = 165;
        internal const int IMG_garbage = 166;
        internal const int IMG_garbage_full = 167;
        internal const int IMG_video_small = 168;
        internal const int IMG_book_blue_open2 = 169;
        internal const int IMG_books_blue = 170;
        internal const int IMG_books = 171;
        internal const int IMG_downloads = 172;
        internal const int IMG_font = 173;
        internal const int IMG_nav_plain_blue = 174;
        internal const int IMG_ot = 175;
        internal const int IMG_scroll2 = 176;
        internal const int IMG_storetree = 177;
        internal const int IMG_UpDownSlider = 178;
        internal const int IMG_searchToolbar = 179;
        internal const int IMG_Strongs = 180;
        internal const int IMG_flash_yellow = 181;
        internal const int IMG_thumb_up = 182;
        internal const int IMG_nav_plain_green = 183;
        internal const int IMG_businesspeople = 184;
        internal const int IMG_nonprofit = 185;
        internal const int IMG_cabinet_open = 186;
        internal const int IMG_documents_exchange = 187;
        internal const int IMG_dictionary = 188;
        internal const int IMG_book_blue_open = 189;
        internal const int IMG_redo = 190;
        internal const int IMG_add_16x16 = 191;
        internal const int IMG_first_aid_16x16 = 192;
        internal const int IMG_flash_red_16x16 = 193;
        internal const int IMG_flash_yellow_16x16 = 194;
        internal const int IMG_nav_plain_gray = 195;
        internal const int IMG_video_32x32 = 196;
        internal const int IMG_video_gray_32x32 = 197;
        internal const int IMG_CheckBox_Checked_brn = 198;
        internal const int IMG_CheckBox_UnChecked_brn = 199;
        internal const int IMG_CheckBox_Partial_Checked_brn = 200;
        internal const int IMG_TEButton_next = 201;
        internal const int IMG_TEButton_done = 202;
        internal const int IMG_CheckBox_Checked_16x16 = 203;
        internal const int IMG_CheckBox_UnChecked_16x16 = 204;
        internal const int IMG_CheckBox_Partial_Checked_16x16 = 205;
        internal const int IMG_DefaultCover_OT_Green = 206;
        internal const int IMG_pause = 207;
        /// <summary>
        /// 208 is the last image id.
        /// </summary>
        internal const int IMG_play = 208;

        // otAnnotator (OTDB) database table and index table names
        internal const int OTDB_INDEX_TABLE = (1000);
        /// <summary>
        /// Index table 1000 with key 0, annotation table 1001 and BCV index 1002.
        /// </summary>
        internal const int OTDB_INDEX_KEY = (0);

        internal const int OTDB_ANNOTATION_TABLE = (1001);
        internal const int OTDB_ANNOTATION_INDEX_BCV = (1002);
        /// <summary>
        /// RO index ids start at 1100.
        /// </summary>
        internal const int OTDB_ANNOTATION_INDEX_RO_BASE = (1100);  // RO-doc0, RO-doc4, ...

        // otInvertedIndex
        internal const int INVERTED_INDEX_SEARCH_TYPE_text = (0);
        /// <summary>
        /// Inverted index search types: 0 for text, 1 for morphology.
        /// </summary>
        internal const int INVERTED_INDEX_SEARCH_TYPE_morphology = (1);
        /// <summary>
        /// Sort types take 0 to 3, with location first.
        /// </summary>
        internal const int INVERTED_INDEX_SEARCH_SORT_TYPE_location = ( 0 );
        internal const int INVERTED_INDEX_SEARCH_SORT_TYPE_location_first_verse_then_last_verse = ( 1 );
        internal const int INVERTED_INDEX_SEARCH_SORT_TYPE_word = ( 2 );
        internal const int INVERTED_INDEX_SEARCH_SORT_TYPE_morphology = ( 3 );

        // otBackupSync_iPhone.m
        internal const int BACKUP_SYNC_NO_EVENT = (0);
        /// <summary>
        /// Backup sync: 0 for no event, 100 to 103 for results.
        /// </summary>
        internal const int BACKUP_SYNC_FORMATTING_ERROR = (100);
        internal const int BACKUP_SYNC_UPDATED = (101);
        internal const int BACKUP_SYNC_BACKED_UP = (102);
        internal const int BACKUP_SYNC_NEW = (103);

        // otDate
        internal const int OT_DATE_MONTH_JAN = (1);
        /// <summary>
        /// Months are 1-based, from JAN 1 to DEC 12.
        /// </summary>
        internal const int OT_DATE_MONTH_FEB = (2);
        internal const int OT_DATE_MONTH_MAR = (3);
        internal const int OT_DATE_MONTH_APR = (4);
        internal const int OT_DATE_MONTH_MAY = (5);
        internal const int OT_DATE_MONTH_JUN = (6);
        internal const int OT_DATE_MONTH_JUL = (7);
        internal const int OT_DATE_MONTH_AUG = (8);
        internal const int OT_DATE_MONTH_SEP = (9);
        internal const int OT_DATE_MONTH_OCT = (10);
        internal const int OT_DATE_MONTH_NOV = (11);
        internal const int OT_DATE_MONTH_DEC = (12);
        /// <summary>
        /// Days of the week are 0-based, from SUN 0 to SAT 6, unlike the months.
        /// </summary>
        internal const int OT_DATE_DOW_SUN = ( 0 );
        internal const int OT_DATE_DOW_MON = ( 1 );
        internal const int OT_DATE_DOW_TUE = ( 2 );
        internal const int OT_DATE_DOW_WED = ( 3 );
        internal const int OT_DATE_DOW_THU = ( 4 );
        internal const int OT_DATE_DOW_FRI = ( 5 );
        internal const int OT_DATE_DOW_SAT = ( 6 );
        internal const int OT_DATE_DOW_FLAG_NONE = ( 0 );
        /// <summary>
        /// Each day flag is 1 shifted by that day's DOW value: FLAG_WED = 1 &lt;&lt;
        /// OT_DATE_DOW_WED = 8. Monday, Wednesday and Friday together are 2 | 8 | 32 = 42, and all
        /// seven days are 127.
        /// </summary>
        internal const int OT_DATE_DOW_FLAG_SUN = ( 1 << ( 0 ) );
        internal const int OT_DATE_DOW_FLAG_MON = ( 1 << ( 1 ) );
        internal const int OT_DATE_DOW_FLAG_TUE = ( 1 << ( 2 ) );
        internal const int OT_DATE_DOW_FLAG_WED = ( 1 << ( 3 ) );
        internal const int OT_DATE_DOW_FLAG_THU = ( 1 << ( 4 ) );
        internal const int OT_DATE_DOW_FLAG_FRI = ( 1 << ( 5 ) );
        /// <summary>
        /// FLAG_SAT is 1 &lt;&lt; 6 = 64, the top day bit; FLAG_NONE is 0, with no bits set.
        /// </summary>
        internal const int OT_DATE_DOW_FLAG_SAT = ( 1 << ( 6 ) );


        // otInvertedIndex.cpp
        internal const int MAX_WORD_CONTEXT_POOL_SIZE_FOR_SEARCH_RESULTS = ( 4096 );



        /// <summary>
        /// Widget ids take 1 to 11.
        /// </summary>
        internal const int WIDGET_ID_LIBRARY_FAVORITES = (1);
        internal const int WIDGET_ID_LIBRARY_ALL_BOOKS = (2);
        internal const int WIDGET_ID_LIBRARY_OPEN_BOOKS = (3);
        internal const int WIDGET_ID_BOOKMARKS = (4);
        internal const int WIDGET_ID_NOTES = (5);
        internal const int WIDGET_ID_SETTINGS = (6);
        internal const int WIDGET_ID_VERSE_CHOOSER = (7);
        internal const int WIDGET_ID_QUICK_NAV = (8);
        internal const int WIDGET_ID_HISTORY = (9);
        internal const int WIDGET_ID_HIGHLIGHTS = (10);
        internal const int WIDGET_ID_SEARCH = (11);

        // BibleLocationDocument
        internal const int BIBLELOCATION_TABLE = ( 0 );
        /// <summary>
        /// Location table ids take 0 to 3.
        /// </summary>
        internal const int BOOKLOCATION_TABLE = ( 1 );
        internal const int MEDIALOCATION_TABLE = ( 2 );
        internal const int CROSSREFERENCEGROUP_TABLE = ( 3 );

        // performSync
        internal const int OT_SYNC_MIN_BUFFER_SIZE = (1<<(16)); // 64k-at least one maximum recordsize

        /// <summary>
        /// The recent documents list holds 10 entries; OT_SYNC_MIN_BUFFER_SIZE above is 1&lt;&lt;16
        /// = 65536, which is 5536 more than RECORD_SIZE_BYTE.
        /// </summary>
        internal const int LIBRARY_MAX_RECENT_DOCS = ( 10 );


    }
}
