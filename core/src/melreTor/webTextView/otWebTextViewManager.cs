/*
 * Tracks the web text views that get created and hands out window IDs for them. Views are held in
 * a weak reference array, so lookups see only views still alive. Popups are created but never
 * added, so no lookup, count or delete finds them. CreateGenericWebTextView assigns IDs counting
 * up from 100, while CreateWebTextView accepts the caller's ID and rejects one already in use.
 * Instance resolves the concrete subclass through IoC the first time and caches it.
 */
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.thread;
using core.talleVia.exception;
using System.Threading.Tasks;

namespace core.melreTor.webTextView
{
	abstract internal class otWebTextViewManager : otObject, ITextViewManager
	{
		/// <summary>
		/// Weak references let views be collected without being removed here, so every lookup first
		/// asks for the alive objects.
		/// </summary>
		protected otWeakReferenceArray mWebTextViews;
		/// <summary>
		/// This is the next ID that CreateGenericWebTextView will hand out. It starts at
		/// WEB_VIEW_WIN_GENERIC_ID_START.
		/// </summary>
		protected long mHighestWindowId;
        
		internal const int WEB_VIEW_WIN_TYPE_MAIN = 1;
		internal const int WEB_VIEW_WIN_TYPE_SPLIT = 2;
		internal const int WEB_VIEW_WIN_TYPE_POPUP = 3;
		internal const int WEB_VIEW_WIN_TYPE_FLOATING = 4;
		internal const int WEB_VIEW_WIN_TYPE_ANY = 5;
		internal const int WEB_VIEW_WIN_TYPE_TOOLS = 6;
		internal const int WEB_VIEW_WIN_TYPE_RELATED_CONTENT = 7;
		internal const int WEB_VIEW_WIN_TYPE_SPLIT_NOTES = 8;
		internal const int WEB_VIEW_WIN_TYPE_SPLIT_BOOKMARKS = 9;
		internal const int WEB_VIEW_WIN_TYPE_SPLIT_HIGHLIGHTS = 10;
		internal const int WEB_VIEW_WIN_TYPE_RELATED_CONTENT_POPUP = 11;
		internal const int WEB_VIEW_WIN_TYPE_RELATED_CONTENT_CELL_VIEW = 12;
		
		internal const long WEB_VIEW_WIN_GENERIC_ID_START = 100;
		
		private static otWebTextViewManager mInstance;
		
		public static otWebTextViewManager Instance()
		{
			if (mInstance == null)
			{
				// If the registered ITextViewManager is not an otWebTextViewManager, the as cast
				// yields null and the next call tries again.
				mInstance = IoC.Get<ITextViewManager>() as otWebTextViewManager;
			}
			return mInstance;
		}

		public otWebTextViewManager() : base()
		{
			mWebTextViews = new otWeakReferenceArray();
			mHighestWindowId = WEB_VIEW_WIN_GENERIC_ID_START;
		}

        public virtual otWebTextView CreateGenericWebTextView(int windowType)
		{
            otWebTextView webTextView = CreateWebTextView(mHighestWindowId, windowType);
			// The counter is incremented only after creation returns, so the first call uses 100
			// and the second uses 101. If CreateWebTextView throws, the ID is not used up.
			mHighestWindowId++;
			return webTextView;
		}
		
        public virtual otWebTextView CreateWebTextView(long windowId, int windowType)
		{
			// Only tracked, alive views are checked, so an ID held by a popup or by a collected
			// view can be reused.
			otWebTextView webTextView = GetWebTextViewForID(windowId);
			if (webTextView != null)
			{
				throw new otException("Engine already exists with that ID");
			}
            webTextView = otWebTextView.Create(windowId, windowType);
			if (windowType != WEB_VIEW_WIN_TYPE_POPUP)
			{
				mWebTextViews.Append(webTextView);
			}
            return webTextView;
		}

		public virtual int GetNumberOfWebViews()
		{
			return mWebTextViews.GetAliveObjects().Length();
		}
		
		public virtual bool IsProductOpen(long prodID)
		{
            otArray<IObject> webViews = mWebTextViews.GetAliveObjects();
            for (int i = 0; i < webViews.Length(); i++)
            {
                otWebTextView view = webViews.GetAt(i) as otWebTextView;
                // Static content views are skipped, so they never count as an open product.
                if (view != null && !view.IsStaticContent())
                {
                    if (view.GetDocument().GetProductId() == prodID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
		
		public virtual otWebTextView GetWebTextViewForID(long windowId)
		{
            if (mWebTextViews == null)
            {
                return null;
            }
            otArray<IObject> webViews = mWebTextViews.GetAliveObjects();
			for (int i = 0; i < webViews.Length(); i++)
			{
                otWebTextView view = webViews.GetAt(i) as otWebTextView;
                if (view != null && view.GetWindowId() == windowId)
                {
					return view;
				}
			}
			return null;
		}
		
		public virtual otWebTextView GetWebTextViewForType(int windowType)
		{
            if (mWebTextViews == null)
            {
                return null;
            }
            otArray<IObject> webViews = mWebTextViews.GetAliveObjects();
			for (int i = 0; i < webViews.Length(); i++)
			{
                otWebTextView view = webViews.GetAt(i) as otWebTextView;
                // Types are compared exactly and the first alive match is returned.
                // WEB_VIEW_WIN_TYPE_ANY matches only views created with that type.
                if (view != null && view.GetWindowType() == windowType)
                {
					return view;
				}
			}
			return null;
		}
		
		public virtual bool DeleteWebView(long windowId)
		{
            otArray<IObject> webViews = mWebTextViews.GetAliveObjects();
            for (int i = 0; i < webViews.Length(); i++)
            {
                otWebTextView view = webViews.GetAt(i) as otWebTextView;
                if (view != null && view.GetWindowId() == windowId)
                {
                    // This removes the first alive view with the given ID. The method returns
                    // false when none matches.
                    mWebTextViews.Remove(view);
                    return true;
                }
            }
			return false;
		}

		public virtual long GetApproximateWordsPerScreen(int forWindowType)
		{
            // This is fixed at 250 for every window type, and NotifyApproximateWordsPerScreen
            // below does nothing, so any tracking needs overrides in subclasses.
            return 250;
		}

        public virtual void NotifyApproximateWordsPerScreen(int forWindowType, long numberOfWords)
		{
		}

        public abstract System.Threading.Tasks.Task<IWebTextView> GetOrCreateWebTextViewAsync(WindowType type, long? id = null);
        public abstract string ResolveAnnotationIconSource(string icon);

        public abstract int GetMainWindowId();
        public abstract int GetSplitWindowId();
        public abstract int GetIdForWindow(long windowId);
	}
}
