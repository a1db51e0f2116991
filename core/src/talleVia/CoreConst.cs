/*
 * Public constant table giving readable names to window types and to numeric ids. By their names,
 * the ids cover text engine window slots, usage values, color values, display settings, search
 * types and sync results. Code that holds a raw number can be matched against these names.
 */
using core.melreTor.webTextView;
using core.melreTor.workspaces;

namespace core.talleVia {
public static class CoreConst {
	/// <summary>
	/// These alias WindowType members, so either spelling compares equal.
	/// </summary>
	public const WindowType WEB_VIEW_WIN_TYPE_MAIN = WindowType.Main;
	public const WindowType WEB_VIEW_WIN_TYPE_SPLIT = WindowType.Split;
	public const WindowType WEB_VIEW_WIN_TYPE_POPUP = WindowType.Popup;
	public const WindowType WEB_VIEW_WIN_TYPE_FLOATING = WindowType.Floating;
	
	public const int Usage_Bible = 1;
	public const int Usage_StudyBible = 512;
	/// <summary>
	/// ANY is 5, distinct from the slot values 1 to 4 below.
	/// </summary>
	public const int TEXT_ENGINE_WIN_ANY = 5;
	public const int TEXT_ENGINE_WIN_1 = 1;
	public const int TEXT_ENGINE_WIN_2 = 2;
	public const int TEXT_ENGINE_POPUP = 3;
	public const int TEXT_ENGINE_SHARED = 4;
	public const int TEXT_ENGINE_RELATED_CONTENT = (0x7);
	/// <summary>
	/// This has the value 1, the same as TEXT_ENGINE_WIN_1, so one int compared against both cannot
	/// tell them apart.
	/// </summary>
	public const int TEXT_ENGINE_BIBLE_VIEW_TOOLS = 0x1;
	/// <summary>
	/// Each color has its own id per window kind, with no fixed offset between kinds. For example,
	/// words-of-Jesus is 409 for main, 412 for win2, 447 for floating and 416 for popup, so each id
	/// must be looked up by name.
	/// </summary>
	public const int OT_DATA_otColorValues_mainForeColor = 401;
	public const int OT_DATA_otColorValues_wordsOfJesus = 409;
	public const int OT_DATA_otColorValues_strongsColor = 408;
	public const int OT_DATA_otColorValues_verseNumberColor = 403;
	public const int OT_DATA_otColorValues_footnoteRenderColor = 404;
	public const int OT_DATA_otColorValues_hyperlinkUnderline = 421;
	public const int OT_DATA_otColorValues_mainBackColor = 402;
	public const int OT_DATA_otColorValues_win2BackColor = 410;
	public const int OT_DATA_otColorValues_floatingWinBackColor = 443;
	public const int OT_DATA_otColorValues_popupBackColor = 406;
	public const int OT_DATA_otDisplaySettings_mFont_StudyGuide = 1205;
	public const int OT_DATA_otColorValues_resourceGuideForeColor = 451;
	public const int OT_DATA_otDisplaySettings_UseImageBackground = 1202;
	public const int OT_DATA_otDisplaySettings_FloatingWindowUseImageBackground = 1270;
	public const int OT_DATA_otDisplaySettings_desktopSortAnnotationsByIndex = 1264;
	public const int OT_DATA_otDisplaySettings_NotesFont = 1231;
	public const int OT_DATA_otDisplaySettings_mGreekFont_FloatingWindow = 1272;
	public const int OT_DATA_otDisplaySettings_DefaultHyperlinkBible = 1252;
	public const int OT_DATA_otDisplaySettings_desktopStartupWorkspaceMode = 1269;
	public const int OT_DATA_otColorValues_notesForeColor = 449;
	public const int OT_DATA_otColorValues_win2WordsOfJesus = 412;
	public const int OT_DATA_otColorValues_floatingWordsOfJesus = 447;
	public const int OT_DATA_otColorValues_popupWordsOfJesus = 416;
	public const int OT_DATA_otColorValues_win2StrongsColor = 413;
	public const int OT_DATA_otColorValues_floatingStrongsColor = 446;
	public const int OT_DATA_otColorValues_popupStrongsColor = 417;
	public const int OT_DATA_otColorValues_win2VerseNumberColor = 414;
	public const int OT_DATA_otColorValues_floatingWinVerseNumberColor = 444;
	public const int OT_DATA_otColorValues_popupVerseNumberColor = 418;
	public const int OT_DATA_otColorValues_win2FootnoteRenderColor = 415;
	public const int OT_DATA_otColorValues_floatingWinFootnoteRenderColor = 445;
	public const int OT_DATA_otColorValues_popupFootnoteRenderColor = 419;
	public const int OT_DATA_otColorValues_win2HyperlinkUnderline = 422;
	public const int OT_DATA_otColorValues_floatingWinHyperlinkUnderline = 448;
	public const int OT_DATA_otColorValues_popupHyperlinkUnderline = 423;
	public const int OT_DATA_otColorValues_win2ForeColor = 411;
	public const int OT_DATA_otColorValues_floatingWinForeColor = 442;
	public const int OT_DATA_otColorValues_popupForeColor = 407;
	/// <summary>
	/// Font ids per window kind: 110 main, 159 win2, 1271 floating, 160 popup.
	/// </summary>
	public const int OT_DATA_otDisplaySettings_mFont = 110;
	public const int OT_DATA_otDisplaySettings_mFont_Win2 = 159;
	public const int OT_DATA_otDisplaySettings_mFont_FloatingWindow = 1271;
	public const int OT_DATA_otDisplaySettings_mFont_Popup = 160;
	public const int OT_DATA_otDisplaySettings_mGreekFont = 118;
	public const int OT_DATA_otDisplaySettings_mGreekFont_Win2 = 161;
	public const int OT_DATA_otDisplaySettings_mGreekFont_Popup = 162;
	public const int OT_DATA_otDisplaySettings_mGreekFont_StudyGuide = 1206;
	public const int OT_DATA_otDisplaySettings_EnableHTMLCopy = 1326;
	public const int OT_DATA_otDisplaySettings_IncludeVerseNumbersInCopiedText = 1292;
	public const int OT_DATA_otDisplaySettings_mShowStrongsNumbers = 130;
	public const int OT_DATA_otDisplaySettings_mStartNewLineAtVerse = 172;
	public const int OT_DATA_otDisplaySettings_HideAnnotationsInTextEngine = 1233;
	public const int OT_DATA_otDisplaySettings_AutomaticSync = 1301;
	public const int OT_DATA_otDisplaySettings_LibrarySync = 1310;
	public const int OT_DATA_otDisplaySettings_desktopParsedTextSearchType = 1276;
	/// <summary>
	/// Search type values are 0 for text and 1 for morphology.
	/// </summary>
	public const int INVERTED_INDEX_SEARCH_TYPE_text = 0;
	public const int INVERTED_INDEX_SEARCH_TYPE_morphology = 1;
	/// <summary>
	/// Sync result codes are 0 for no error and 1036 for canceled.
	/// </summary>
	public const int OT_SYNC_ERROR_NONE = 0;
	public const int OT_SYNC_CANCELED = 1036;
	/// <summary>
	/// This is static readonly rather than const, so it takes otManagedWorkspace's value when the
	/// type is initialised and cannot be used in switch labels or attributes.
	/// </summary>
	public static readonly int WORKSPACE_LAYOUT_TEMPLATE_BIBLE_AND_TOOLS_VIEW_ID = otManagedWorkspace.WORKSPACE_LAYOUT_TEMPLATE_BIBLE_AND_TOOLS_VIEW_ID;

}}
