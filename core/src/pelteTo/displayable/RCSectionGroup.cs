/*
 * Groups displayables under a content section, taking the group title from the section's title
 * when constructed.
 */
using core.talleVia.types;

using core.pelteTo.sections;

namespace core.pelteTo.displayable
{
	class RCSectionGroup : RCDisplayableGroup, IRCSectionGroup
	{
        public IRCContentSection Section { get { return GetSection(); } }
        protected RCContentSection mSection;
	
		public RCSectionGroup(RCContentSection section) : base(section.GetTitle().ToPlatformString())
		{
			mSection = section;
		}
	
		public virtual RCContentSection GetSection()
		{
			return mSection;
		}
	}
}
