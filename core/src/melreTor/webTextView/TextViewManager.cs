using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace core.melreTor.webTextView
{
    /// <summary>
    /// Windows implementation of the TextViewManager.
    /// </summary>
    internal class TextViewManager : otWebTextViewManager
    {
        /// <summary>
        /// A map of all the text views that have been built and are waiting to kill. WeakReference
        /// is used so that the CLR can decide when to dispose of them.
        /// </summary>
        private readonly Dictionary<long, WeakReference<IWebTextView>> _webTextViews = new Dictionary<long, WeakReference<IWebTextView>>();
    
         /// <summary>
        /// Gets the main window identifier.
        /// </summary>
        /// <returns>The main window identifier.</returns>
        public override int GetMainWindowId()
        {
            // The main window's id equals the WT_MAIN value, which lets
            // GetOrCreateWebTextViewAsync and GetWebTextViewForType use the enum value as its key.
            return (int)WindowType.WT_MAIN;
        }

        /// <summary>
        /// Gets an identifier for the notes window.
        /// </summary>
        /// <returns>The notes window identifier.</returns>
        public override int GetSplitWindowId()
        {
            //Windows hardcodes the split window
            return (int)WindowType.WT_SPLIT;
        }

        /// <summary>
        /// Gets the identifier for window.
        /// </summary>
        /// <param name="windowId">The window identifier.</param>
        /// <returns>The Identifier For Window.</returns>
        public override int GetIdForWindow(long windowId)
        {
            // Every window id maps to the same normal type here, whatever its value.
            return (int)WindowType.WT_NORMAL;
        }

        /// <summary>
        /// Get the web text view for the specified window ID
        /// </summary>
        /// <param name="windowId">The window ID to fetch for</param>
        /// <returns>The web text view (or null if there isn't one or there isn't any web view left at the specified id)</returns>
        private IWebTextView GetWebTextView(long windowId)
        {
            // Entries whose views have been collected are dropped when they are looked up, so the
            // map only shrinks on access.
            lock (_webTextViews)
            {
                WeakReference<IWebTextView> weakRef;
                if (!_webTextViews.TryGetValue(windowId, out weakRef))
                {
                    return null;
                }

                IWebTextView webTextView;
                if (!weakRef.TryGetTarget(out webTextView))
                {
                    _webTextViews.Remove(windowId);
                    return null;
                }
                return webTextView;
            }
        }

        /// <summary>
        /// Retrieves or creates a web text view
        /// </summary>
        /// <param name="windowId">The window ID to fetch/create for</param>
        /// <param name="createWithType">If set it will create a web text view for the specified windowId and window type.</param>
        /// <returns>The webtext view or null</returns>
        private IWebTextView GetOrCreateWebTextView(long windowId, WindowType createWithType)
        {
            // The lock is re-entrant, so the nested lock in GetWebTextView is allowed, and
            // checking and creating inside one lock prevents two views for one id.
            lock (_webTextViews)
            {
                // Already exists?
                IWebTextView webTextView = GetWebTextView(windowId);
                if (webTextView != null)
                    return webTextView;

                // Only a weak reference is kept, so a caller that drops the view lets it be
                // collected, and a later call creates a new one.
                webTextView = (IWebTextView)otWebTextView.Create(windowId, (int)createWithType);
                _webTextViews[windowId] = new WeakReference<IWebTextView>(webTextView);
            
                return webTextView;
            }
        }

        /// <summary>
        /// Gets a task that provides a new web text view.
        /// </summary>
        /// <param name="type">The type of web text view you would like a window ID for.</param>
        /// <param name="windowId">Specify a window ID for this web text view. Normally you should leave this
        /// null unless you're trying to load a specific tab view</param>
        /// <returns>A task whose result is the web text view for the window.</returns>
        public override Task<IWebTextView> GetOrCreateWebTextViewAsync(WindowType type, long? windowId = null)
        {
            // The main window always uses its fixed id, ignoring any id passed in, so only one
            // main view can exist.
            if (type == WindowType.WT_MAIN)
            {
                windowId = (long)type;
            }
            
            // With no id given, a new unique id is generated, so every such call creates a
            // separate view.
            return Task.Run(() => GetOrCreateWebTextView(windowId ?? core.talleVia.types.otInt64.GenerateUniqueId(), type));
        }

        /// <summary>
        /// Gets the web text view for type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public override otWebTextView GetWebTextViewForType(int type)
        {
            // Only the main type has a known fixed id; other types return null.
            if (type == (int)WindowType.WT_MAIN)
                return (otWebTextView) GetWebTextView(type);
            return null;
        }

        /// <summary>
        /// Resolve a window ID for a webtext view, should
        /// not be used outside of web text view
        /// </summary>
        /// <param name="windowId">The ID of the window you want the web text view of (this is just the window id for other platforms)</param>
        /// <returns>Null if no web text view found, otherwise the webtext view for the id passed in.</returns>
        public override otWebTextView GetWebTextViewForID(long windowId)
        {
            return (otWebTextView) GetWebTextView(windowId);
        }

        public override string ResolveAnnotationIconSource(string icon)
        {
            // Hard codes the extension to .svg
            return string.Format("images/inline_icons/{0}", Path.ChangeExtension(icon, "svg"));
        }
    }
}
