/*
 * Wraps one annotation for display, taking its title and icon from the annotation and its subtitle
 * from the annotation's main verse location.
 */
using core.talleVia.types;
using core.talleVia.image;
using core.talleVia.prideDexs;

using core.sybeTor.annotations;
using core.sybeTor.location;

namespace core.pelteTo.displayable
{
	class RCAnnotationLink : RCDisplayable, IRCAnnotationLink
	{
        public IAnnotation Annotation { get { return GetAnnotation(); } }
        protected otAnnotation mAnnotation;
	
		public RCAnnotationLink() { }
	
		public RCAnnotationLink(otAnnotation annotation)
		{
			mAnnotation = annotation;
		}
	
		public virtual otAnnotation GetAnnotation()
		{
			return mAnnotation;
		}
	
		public override otString GetTitle()
		{
			return mAnnotation.GetTitle();
		}
	
		public override otString GetSubtitle()
		{
			otDocumentLocation	docLoc = mAnnotation.GetMainActiveDocumentLocation();
			otVerseLocation		vLoc = docLoc == null? null : docLoc.GetVerseLocation();
			otString			loc = null;
		
			// The subtitle is set only when a verse location exists and its book number is above
			// zero; in every other case it returns null, which the Subtitle property turns into an
			// empty string.
			if (vLoc != null && vLoc.GetBook() > 0)
			{
				loc = vLoc.GetFormattedString(true);
			}
		
			return loc;
		}
	
		public override otImage GetIcon()
		{
			return mAnnotation.GetIcon();
		}
	}
}
