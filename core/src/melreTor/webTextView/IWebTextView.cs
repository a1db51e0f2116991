using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using core.sybeTor.history;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.talleVia.prideDexs.windows;
using System.Runtime.Serialization;
using core.sybeTor.ePub.index;
using core.melreTor.contentSync.windows;
using core.sybeTor.ePub.contentParsing.util;
using core.melreTor.webTextView.util;

namespace core.melreTor.webTextView
{
    /// <summary>
    /// Public interface for the otWebTextView.
    /// Handles loading, navigating and displaying a book to the user from a windows store app.
    /// Also provides limited access to the underlying data.
    /// </summary>
    public interface IWebTextView : IContentSyncListener
    {
        Task ChangeLocationAsync(object location, bool changeFromUserAction);

        /// <summary>
        /// The two-argument overload leaves the history choice to the implementation; pass
        /// saveHistoryEvent to decide explicitly whether this move is recorded.
        /// </summary>
        Task ChangeLocationAsync(object location, bool changeFromUserAction, bool saveHistoryEvent);

        /// <summary>
        /// Replays a recorded event, so it is kept apart from the overloads that may record a new
        /// one.
        /// </summary>
        Task ChangeLocationFromHistoryAsync(IHistoryEvent @event);

        Task<bool> CanGoBackAsync();

        Task GoBackAsync();

        Task<bool> CanGoForwardAsync();

        Task GoForwardAsync();

        ILocationRange GetCurrentLocationRange();

        /// <summary>
        /// Receives the page's events as a JSON string; the counterpart of RunJavascriptOnPage for
        /// traffic in the other direction.
        /// </summary>
        void HandleJavascriptEventFromPage(string jsonString);

        void RunJavascriptOnPage(string runScript);

        ILocationRange GetSelectedRange();

        ISelectionInfo GetSelectionInfo();

        string GetSelectedText(ICopyOptions options = null);

        long WindowId { get; }

        /// <summary>
        /// Hides the same-named member of an inherited interface with new, so callers through this
        /// type see this declaration.
        /// </summary>
        new IDocumentLocation CurrentStartLocation { get; } // These methods are deprecated, functionality moved to IContentTab.

        bool HasStaticContent { get; }

        /// <summary>
        /// Also hides an inherited member with new; GetDocument and SetDocument give method access
        /// to the book.
        /// </summary>
        new IDocument Book { get; } // These methods are deprecated, functionality moved to IContentTab.

        IDocument GetDocument();

        void SetDocument(IDocument doc);

        /// <summary>
        /// Raised with the script text, so a host that owns the web control can run it.
        /// </summary>
        event EventHandler<string> RunJavascript;

        Task NextChapter();

        Task PreviousChapter();

        /// <summary>
        /// jumpToNext defaults to false, so setting hits only highlights them unless asked to move
        /// to the next one.
        /// </summary>
        void SetSearchHitsToHighlight(IList<IEPubSearchHit> words, bool jumpToNext = false);

        void MoveToPreviousSearchHit();

        void MoveToNextSearchHit();
    }

    /// <summary>
    /// Data-contract enum; apart from INVALID (-1) the numbers start at 1, so a default zero value matches no named member.
    /// </summary>
    [DataContract]
    public enum WindowType
    {
        [EnumMember]
        Main = 1,
        [EnumMember]
        Split = 2,
        [EnumMember]
        Popup = 3,
        [EnumMember]
        Floating = 4,
        [EnumMember]
        WT_MAIN = Main,
        [EnumMember]
        WINDOW_TYPE_MAIN_WINDOW = Main,
        [EnumMember]
        Primary = Main,
        [EnumMember]
        Start = Main,
        [EnumMember]
        WT_SPLIT = Split,
        [EnumMember]
        WINDOW_TYPE_POP_UP = Popup,
        [EnumMember]
        PopupEntityContent = Popup,
        [EnumMember]
        NotePadWindow = Floating,
        [EnumMember]
        WT_NORMAL = 8,
        [EnumMember]
        New = 9,
        [EnumMember]
        Book = 10,
        [EnumMember]
        Browse = 11,
        [EnumMember]
        Manuscript = 12,
        [EnumMember]
        BLANK_WINDOW = 13,
        [EnumMember]
        INVALID = -1
    }

    /// <summary>
    /// The kinds of text view the reader settings style, numbered like WindowType: the main text
    /// window, the second (dictionary) window, the popup (results) window and the floating note
    /// editor, then the primary dictionary and results views and the book information view.
    /// </summary>
    public enum WebWindowTypeEnum
    {
        TEXT_WINDOW = WindowType.Main,
        DICTIONARY_WINDOW = WindowType.Split,
        RESULTS_WINDOW = WindowType.Popup,
        NOTE_EDITOR_WINDOW = WindowType.Floating,
        PRIMARY_DICTIONARY_WINDOW = 5,
        PRIMARY_RESULTS_WINDOW = 6,
        BOOK_INFO = 7
    }
}
