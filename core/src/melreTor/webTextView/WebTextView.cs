/*
 * Adapts the core text view to the IWebTextView and IContentSyncListener interfaces. Platform
 * types such as string, interfaces and chooser items are cast or converted to the core's ot-types
 * before each call. Synchronous core navigation is wrapped in Task.Run, so callers get a Task and
 * the core work runs on the thread pool. Base setters are overridden to raise property-change
 * notifications. Scripts the core wants run in the page leave through the RunJavascript event and
 * are queued until a listener subscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using core.sybeTor.annotations;
using core.sybeTor.ePub.contentParsing.util;
using core.sybeTor.ePub.index;
using core.sybeTor.history;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.navigation;
using core.sybeTor.util;
using core.pelmeTia;
using core.talleVia.css;
using core.talleVia.exception;
using core.talleVia.json;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.webTextView.util;
using core.melreTor.contentSync.windows;

namespace core.melreTor.webTextView
{
    internal class WebTextView : otWebTextView, IWebTextView, IContentSyncListener
    {
        /// <summary>
        /// Reads the delegate into a local first, so a concurrent unsubscribe cannot null it
        /// between the check and the call. When a listener already exists the script is delivered
        /// without taking the lock.
        /// </summary>
        public override void RunJavascriptOnPage(otString javascriptStr)
        {
            string script = (string)javascriptStr;
            var handler = _runJavascript;
            if (handler != null)
            {
                handler(this, script);
                return;
            }

            // Checks the handler again under the lock. The add accessor may have subscribed and
            // flushed the queue after the first check. Without this second check the script would
            // be enqueued after that flush and wait for another subscriber.
            lock (_queuedEvents)
            {
                handler = _runJavascript;
                if (handler == null)
                {
                    _queuedEvents.Enqueue(script);
                    return;
                }
            }
            // Invoked outside the lock, so listener code never runs while the queue lock is held.
            handler(this, script);
        }

        public override void CustomizeSettingsCSS(otStylesheet stylesheet)
        {
        }

        /// <summary>
        /// Backing delegate for RunJavascript. It is null until the first listener subscribes, and
        /// that null state is what sends scripts to the queue.
        /// </summary>
        private event EventHandler<string> _runJavascript;
        public event EventHandler<string> RunJavascript
        {
            add
            {
                // The listener is added and queued scripts are flushed to it under the same lock
                // that producers enqueue under, so scripts keep their original order and none is
                // queued once a listener exists. The queue is drained only here, so scripts keep
                // piling up until some listener is added.
                lock (_queuedEvents)
                {
                    _runJavascript += value;
                    while (_queuedEvents.Count > 0)
                    {
                        _runJavascript(this, _queuedEvents.Dequeue());
                    }
                }
            }
            remove
            {
                _runJavascript -= value;
            }
        }
        /// <summary>
        /// Holds scripts produced before any listener existed, oldest first. It is also the lock
        /// object that guards both the queue and the first subscription.
        /// </summary>
        private readonly Queue<string> _queuedEvents = new Queue<string>();

        /// <summary>
        /// The explicit cast throws InvalidCastException if the event is not an otHistoryEvent. The
        /// exception surfaces through the returned Task, not at this call.
        /// </summary>
        public Task ChangeLocationFromHistoryAsync(IHistoryEvent @event)
        {
             return Task.Run(() => ChangeLocationFromHistory((otHistoryEvent)@event));
        }

        public Task<bool> CanGoBackAsync()
        {
            return Task.Run(() => CanGoBack());
        }

        public Task GoBackAsync()
        {
            return Task.Run(() => GoBack());
        }

        public Task<bool> CanGoForwardAsync()
        {
            return Task.Run(() => CanGoForward());
        }

        public Task GoForwardAsync()
        {
            return Task.Run(() => GoForward());
        }

        public Task ChangeLocationAsync(object location, bool changeFromUserAction)
        {
            return _changeLocationAsync(location, changeFromUserAction);
        }
        public Task ChangeLocationAsync(object location, bool changeFromUserAction, bool saveHistoryEvent)
        {
            return _changeLocationAsync(location, changeFromUserAction, saveHistoryEvent);
        }

        /// <summary>
        /// Dispatches on the runtime type of location, checked in this order: an IDocumentLocation
        /// is used directly; then a chooser item; then IHistoryData. Any other object, including
        /// null, does nothing. saveHistoryEvent defaults to true for the two-argument overload.
        /// </summary>
        private Task _changeLocationAsync(object location, bool changeFromUserAction, bool saveHistoryEvent = true)
        {
            return Task.Run(() =>
            {
                var documentLocation = location as IDocumentLocation;
                if (documentLocation != null)
                {
                    ChangeLocation((otDocumentLocation)documentLocation, changeFromUserAction, saveHistoryEvent);
                    return;
                }

                // A verse chooser item goes to its verse location. A ChooserItem goes to its
                // location converted to a physical EPub location, and nothing happens when that
                // location is null. A chooser item that is neither type falls through to the
                // IHistoryData check.
                if (location is IChooserItem)
                {
                    var verseChooserItem = location as IVerseChooserItem;
                    if (verseChooserItem != null)
                    {
                        ChangeLocation((otDocumentLocation)verseChooserItem.GetVerseLocation(), changeFromUserAction, saveHistoryEvent);
                        return;
                    }
                    var item = location as ChooserItem;
                    if (item != null)
                    {
                        otDocumentLocation itemLocation = (otDocumentLocation)item.GetLocation();
                        if (itemLocation != null)
                        {
                            ChangeLocation((otDocumentLocation)itemLocation.GetPhysicalLocationAsEPubLocation(), changeFromUserAction, saveHistoryEvent);
                        }

                        return;
                    }
                }

                var data = location as IHistoryData;
                if (data != null)
                {
                    // History data always passes true for saving a history event, whatever
                    // saveHistoryEvent was.
                    ChangeLocation(data, changeFromUserAction, true);
                }
            });
        }

        /// <summary>
        /// Raises the change after the base stores the range, so CurrentStartLocation bindings
        /// re-read the new start.
        /// </summary>
        protected override void _setLocationRange(otLocationRange range)
        {
            base._setLocationRange(range);
            RaisePropertyChanged(() => CurrentStartLocation);
        }
        public IDocumentLocation CurrentStartLocation
        {
            get
            {
                otLocationRange range = GetCurrentLocationRange();
                if (range == null)
                {
                    return null;
                }
                return range.GetStartLocation();
            }
        }

        void IWebTextView.HandleJavascriptEventFromPage(string jsonString)
        {
            HandleJavascriptEventFromPage((otString)jsonString);
        }

        void IWebTextView.RunJavascriptOnPage(string runScript)
        {
            RunJavascriptOnPage((otString)runScript);
        }

        string IWebTextView.GetSelectedText(ICopyOptions options)
        {
            // A null selection from the core becomes an empty string, so callers never receive
            // null.
            return (string)(GetSelectedText((otCopyOptions) options) ?? (otString)String.Empty);
        }

        public long WindowId
        {
            get { return GetWindowId(); }
        }

        ILocationRange IWebTextView.GetSelectedRange()
        {
            // Returns null when nothing is selected, that is, when no selection info is set.
            if (mSelectionInfo == null)
            {
                return null;
            }

            return mSelectionInfo.GetLocationRange();
        }
        public ISelectionInfo GetSelectionInfo()
        {
            return mSelectionInfo;
        }

        ILocationRange IWebTextView.GetCurrentLocationRange()
        {
            return GetCurrentLocationRange();
        }

        public IDocument Book
        {
            get { return GetDocument(); }
        }

        IDocument IWebTextView.GetDocument()
        {
            return GetDocument();
        }

        void IWebTextView.SetDocument(IDocument doc)
        {
            SetDocument((otDocument) doc);
        }

        public bool HasStaticContent
        {
            get { return IsStaticContent(); }
        }

        public override void SetStaticContent(bool value)
        {
            // Notifies HasStaticContent only after the base has stored the new value, so the
            // getter reads the updated state.
            base.SetStaticContent(value);
            RaisePropertyChanged(() => HasStaticContent);
        }

        public Task PreviousChapter()
        {
            return Task.Run(() => ScrollToPreviousChapter());
        }
        public void SetSearchHitsToHighlight(IList<IEPubSearchHit> words, bool jumpToNext = false)
        {
            // A null or empty list clears every highlight by passing a null array and no active
            // hit.
            if (words.IsNullOrEmpty())
            {
                SetSearchHitsToHighlight((otArray<otEPubSearchResultLocation>) null, null);
                return;
            }

            // Drops any hit that is not an otEPubSearchHit and flattens the rest into their word
            // hits, keeping the list order.
            var searchHits = words.OfType<otEPubSearchHit>().SelectMany(h => h.GetWordHitsInHit()).ToArray();

            otEPubWordLocation currentWord = GetCurrentStartLocation().CreateWordLocation();
            otEPubSearchResultLocation activeHit = null;
            // Takes the first word hit, in list order, that lies at or after the current word.
            // Example: the current word is block 5, word 12, and the hits are (5,10), (5,14),
            // (6,0). (5,10) fails and (5,14) is chosen.
            if (jumpToNext && currentWord != null)
            {
                // find the first hit at or after the current word
                activeHit = searchHits.FirstOrDefault(l => l.GetBlockId() > currentWord.GetBlockId() ||
                                                                       (l.GetBlockId() == currentWord.GetBlockId() &&
                                                                        l.GetApproximateWordCountInBlock() >=
                                                                        currentWord.GetWordCountInBlock()));
                if (activeHit != null)
                {
                    // The navigation task is not awaited, so the highlights below are set while
                    // the jump may still be running.
                    ChangeLocationAsync(activeHit.CreateWordLocation(), true, true);
                }
            }
            SetSearchHitsToHighlight(searchHits.ToOTArray(), activeHit);
        }

        public Task NextChapter()
        {
            return Task.Run(() => ScrollToNextChapter());
        }

        Task IContentSyncListener.LocationChangedAsync(IVerseLocation start, IVerseLocation end)
        {
            return Task.Run(() => LocationChanged((otVerseLocation) start, (otVerseLocation) end));
        }
    }

    /// <summary>
    /// Holds the name string for the ribbon-update notification of the web text view.
    /// </summary>
    public static class WebTextViewNotification
    {
        public static string UpdateRibbonForWebTextViewNotification
        {
            get { return "WEB_TEXT_VIEW_UPDATE_RIBBON_FOR_TEXT_ENGINE_NOTIFICATION"; }
        }
    }
}
