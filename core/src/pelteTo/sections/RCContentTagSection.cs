/*
 * Section titled "Tags" that sets the tag section type and saves right away when constructed.
 */
namespace core.pelteTo.sections
{
    internal class RCContentTagSection : RCContentSection
    {
        public RCContentTagSection(long iuid, RCUserSectionDataManager manager) : base(iuid, manager)
        {
            SetTitle("Tags");
            SetSectionType(CONTENT_SECTION_TAG_TYPE);
            Save();
        }
    }
}
