using System.Threading.Tasks;
using core.talleVia.prideDexs.windows;

namespace core.melreTor.webTextView
{
    /// <summary>
    /// Produces instances of IWebTextView.
    /// </summary>
    /// <remarks>
    /// There may be other web views that need to present to the user
    /// that we don't know about now (Toolbox, Concordance, etc)
    /// 
    /// Instances of this class will be instantiated with one or more web text
    /// views cached for fast returns.
    /// </remarks>
    public interface ITextViewManager : IObject
    {
        /// <summary>
        /// id picks a particular view of that type; when null, any view of the type may be used.
        /// </summary>
        Task<IWebTextView> GetOrCreateWebTextViewAsync (WindowType type, long? id = null);

        /// <summary>
        /// Turns an annotation icon name into a source the view can load.
        /// </summary>
        string ResolveAnnotationIconSource (string icon);
    }
}
