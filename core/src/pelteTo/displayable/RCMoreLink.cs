/*
 * The more entry that a group shows in place of its hidden items. It keeps an optional content
 * section and a localized title. By default it declines to query for content and does nothing when
 * asked, leaving subclasses to override both methods.
 */
using core.talleVia.prideDexs.windows;
using core.talleVia.image;
using core.talleVia.types;
using core.talleVia.util;
using core.pelteTo.sections;

namespace core.pelteTo.displayable
{
	internal class RCMoreLink : RCDisplayable, IRCMoreLink
	{
		protected RCContentSection						mContentSection;
		
		
		public void QueryForMoreContentInGroup(IRCDisplayableGroup group)
		{
			// Casts to the concrete group, so only RCDisplayableGroup instances are accepted.
			QueryForMoreContentInGroup((RCDisplayableGroup)group);
		}
		IRCContentSection IRCMoreLink.GetSection() { return GetSection();}


		private void convHelper() {
		}
		
		public RCMoreLink(RCContentSection section) {
			mContentSection = section;
			mTitle = null;
			// The title comes from the localization service resolved through IoC under the key
			// rg_more.
			mTitle = otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_more"));
		}
		
		public virtual RCContentSection GetSection() {
			return mContentSection;
		}
		
		public override otString GetTitle() {
			return mTitle;
		}
		
		public virtual bool CanQueryForMoreContent() {
			return false;
		}
		
		public virtual void QueryForMoreContentInGroup(RCDisplayableGroup group) {
		}
	}
}
