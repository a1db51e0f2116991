/*
 * A displayable link that carries what a new note needs: a verse location, an entity and a word.
 */
using core.sybeTor.location;
using core.pelteTo.entity;

namespace core.pelteTo.displayable
{
    public interface IRCAddNoteLink : IRCDisplayable
    {
        IVerseLocation GetLocationForNewNote();

        IRCEntity GetEntityForNewNote();

        string GetWordForNewNote();
    }
}
