/*
 * Represents a link for adding a new note, aimed at exactly one of three targets: a verse
 * location, an entity or a word. Each constructor stores its target, leaves the other two null,
 * and builds the title by putting the target's text into one localized format. Callers use the
 * GetXForNewNote accessors to see which target the note belongs to. The icon is a fixed named
 * image.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.image;
using core.sybeTor.location;

using core.pelteTo.entity;
using core.melreTor;

namespace core.pelteTo.displayable
{
	class RCAddNoteLink : RCDisplayable, IRCAddNoteLink
	{
		protected RCEntity			mEntity;
		protected otVerseLocation	mLocation;
		protected otString			mWord;

        IVerseLocation IRCAddNoteLink.GetLocationForNewNote()
        {
            return GetLocationForNewNote();
        }

        IRCEntity IRCAddNoteLink.GetEntityForNewNote()
        {
            return GetEntityForNewNote();
        }

        string IRCAddNoteLink.GetWordForNewNote()
        {
            // A link built for a location or an entity has no word, so the interface reports an
            // empty string in that case instead of null.
            return GetWordForNewNote() ?? string.Empty;
        }

        public RCAddNoteLink() { }
	
		public RCAddNoteLink(otVerseLocation location)
		{
			mLocation = otVerseLocation.CreateFromCopy(location);
			mEntity = null;
			mWord = null;

			otString title = otString.StringWithFormat(IoC.Get<ILocalization>().Localize("rg_add_note_on_quot_XSX_quot"), location.GetFormattedString(true).ToPlatformString());
			// The localized format text may hold XML entities such as &quot;, which are unescaped
			// after formatting so the title shows plain characters.
			title = otStringUtilities.CreateStringByUnescapingEntitiesForXML(title).ToOTString();
			SetTitle(title.ToPlatformString());
			title = null;
		}
	
		/// <summary>
		/// When entity is null, no title is set, and GetTitle stays null.
		/// </summary>
		public RCAddNoteLink(RCEntity entity)
		{
			mEntity = entity;
			mLocation = null;
			mWord = null;

			if (entity != null)
			{
				otString title = otString.StringWithFormat(IoC.Get<ILocalization>().Localize("rg_add_note_on_quot_XSX_quot"), entity.GetTitle().ToPlatformString());
				title = otStringUtilities.CreateStringByUnescapingEntitiesForXML(title).ToOTString();
				SetTitle(title.ToPlatformString());
				title = null;
			}
		}
	
		public RCAddNoteLink(otString word)
		{
			mWord = word;
			mLocation = null;
			mEntity = null;

			otString title = otString.StringWithFormat(IoC.Get<ILocalization>().Localize("rg_add_note_on_quot_XSX_quot"), word.ToPlatformString());
			title = otStringUtilities.CreateStringByUnescapingEntitiesForXML(title).ToOTString();
			SetTitle(title.ToPlatformString());
			title = null;
		}
	
		public virtual otVerseLocation GetLocationForNewNote()
		{
			return mLocation;
		}
	
		public virtual RCEntity GetEntityForNewNote()
		{
			return mEntity;
		}
	
		public virtual otString GetWordForNewNote()
		{
			return mWord;
		}
	
        public override otImage GetIcon()
        {
            return otImage.GetNamedImage(otMutableString.CreateMutableString("Annotation_Inline_Default_Note_Icon.png"));
        }
	}
}
