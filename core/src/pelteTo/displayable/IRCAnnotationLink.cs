/*
 * A displayable link that exposes one annotation through a read-only property.
 */
using core.sybeTor.annotations;

namespace core.pelteTo.displayable
{
    public interface IRCAnnotationLink : IRCDisplayable
    {
        IAnnotation Annotation { get; }
    }
}
