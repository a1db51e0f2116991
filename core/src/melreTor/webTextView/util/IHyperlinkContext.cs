/*
 * Describes a link in a text view: HyperlinkType numbers the kinds of link, and IHyperlinkContext
 * gives a link's data, target, kind, URI and its document and verse locations, and raises
 * property-change notifications.
 */
using System;
using System.ComponentModel;
using core.sybeTor.location;
using core.talleVia.prideDexs.windows;

namespace core.melreTor.webTextView.util
{
    /// <summary>
    /// Values 5, 10 and 11 are unused, and AORP shares the value 2 with VerseAction.
    /// </summary>
    public enum HyperlinkType
    {
        Default = 0,
        VerseLink = 1,
        VerseAction = 2,
        NoteSelected = 3,
        NoteCreationSelected = 4,
        Footnote = 6,
        Parse = 7,
        Lexeme = 8,
        ParseSearch = 9,
        Lookup = 12,
        /// <summary>
        /// The verse action (verse number) link, which opens the verse actions.
        /// </summary>
        AORP = VerseAction
    }

    public interface IHyperlinkContext : IObject, INotifyPropertyChanged
    {
        string GetHyperlinkData();
        string GetTarget();
        HyperlinkType GetHyperlinkType();
        Uri GetHyperlinkUri();
        IDocumentLocation GetAnchorLocation();
        IVerseLocation GetVerseLocation();
    }
}
