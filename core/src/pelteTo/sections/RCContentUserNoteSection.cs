/*
 * Section titled "My Notes" that sets the user note section type and saves right away when
 * constructed.
 */
namespace core.pelteTo.sections
{
    internal class RCContentUserNoteSection : RCContentSection
    {
        public RCContentUserNoteSection(long iuid, RCUserSectionDataManager manager) : base(iuid, manager)
        {
            SetTitle("My Notes");
            SetSectionType(CONTENT_SECTION_USER_NOTE_TYPE);
            Save();
        }
    }
}
