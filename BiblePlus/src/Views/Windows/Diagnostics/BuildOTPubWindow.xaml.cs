/*
 * Window that builds a document from an ePub file on a background thread and shows Trace output
 * live in a scrolling log list. The constructor adds a private TraceListener to Trace.Listeners,
 * so Trace writes from the builder on any thread land in the shared collection under a lock, and
 * OnClosed removes the listener again. When the window loads the build runs. On success the
 * library is notified, an already stored copy of the document is preferred, the main view model
 * opens it and the dialog closes with true.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using core;
    using core.sybeTor.library;
    using core.evdaTix.builder;
    using core.talleVia.application;
    using JetBrains.Annotations;
    using ViewModels.Windows;

    /// <summary>
    /// Interaction logic for BuildOTPubWindow.xaml
    /// </summary>
    public partial class BuildOTPubWindow
    {
        /// <summary>
        /// Lock registered with WPF through EnableCollectionSynchronization; the listener's
        /// AccessCollection call takes it so background threads can add log lines.
        /// </summary>
        private readonly object _lock = new object();
        private readonly TraceListener _listener;
        private readonly string _ePubFilePath;
        private readonly ObservableCollection<object> _logMessages;

        // Visual elements.
        private ScrollViewer _scrollviewer;

        /// <inheritdoc />
        public BuildOTPubWindow(string epubPath)
        {
            this.InitializeComponent();

            // Initialize the log list box.
            this.LogItemsControl.ItemsSource = this._logMessages = new ObservableCollection<object>();
            BindingOperations.EnableCollectionSynchronization(this._logMessages, this._lock);
            // The template must be applied before Template.FindName can find the named
            // ScrollViewer; if it still isn't found, the cast yields null and the listener just
            // skips scrolling.
            this.LogItemsControl.ApplyTemplate();
            this._scrollviewer = this.LogItemsControl.Template.FindName("LogScrollViewer", this.LogItemsControl) as ScrollViewer;
            this._listener = new BuildWindowLogTraceListener(this._logMessages, this._scrollviewer);
            // Registered globally, so Trace output from anywhere in the process appears here until
            // OnClosed removes it.
            Trace.Listeners.Add(this._listener);

            this._ePubFilePath = epubPath;

            this.Loaded += this.BuildOTPubWindowLoaded;
        }

        /// <inheritdoc />
        protected override void OnClosed(EventArgs e)
        {
            Trace.Listeners.Remove(this._listener);
        }
        
        private async void BuildOTPubWindowLoaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine($"Converting ePub file: {this._ePubFilePath}");
            Trace.WriteLine($"Begin: {DateTime.Now.ToLongTimeString()}");

            var library = IoC.Get<ILibrary>();
            IDocument document = null;

            // The build runs on the thread pool to keep the UI responsive; its Trace lines reach
            // the log through the listener.
            document = await Task.Run(() =>
            {
                var buildOTPubCommand = IoC.Get<IEPubBuilder>();
                return buildOTPubCommand.BuildRalvoLiaEPubFile(this._ePubFilePath, library);
            });

            // A null result leaves the window open with the log visible and DialogResult unset.
            if (document != null)
            {
                // Back on the UI thread, where the view model and DialogResult must be touched.
                await Dispatcher.InvokeAsync(async () =>
                {
                    IoC.Get<INotificationCenter>().PostAsync("LibraryChangedEvent");

                    // It's possible that the document that was just built already exists in the library. If so, then replace that item with the
                    // one that was just built. If it doesn't exist then the call to GetLocalDocumentFromProductIdAsync will return null.
                    var existing = await IoC.Get<ILibrary>().GetLocalDocumentFromProductIdAsync(document.GetProductId());

                    if (existing != null)
                    {
                        document = existing;
                    }

                    IoC.Get<MainViewModel>().LoadDocument(document, true);
                    // Setting DialogResult closes the dialog and reports success to its caller.
                    DialogResult = true;
                });
            }
        }

        /// <summary>
        /// Forwards each Write and WriteLine to the log collection and keeps the view scrolled to
        /// the newest line.
        /// </summary>
        private class BuildWindowLogTraceListener : TraceListener
        {
            private readonly ObservableCollection<object> _collection;
            private readonly ScrollViewer _scrollviewer;

            [SuppressMessage("ReSharper", "JetBrains.Annotations.NotNullArgumentElements")]
            public BuildWindowLogTraceListener([NotNull] ObservableCollection<object> collection, ScrollViewer scrollviewer)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException(nameof(collection));
                }
                this._collection = collection;
                this._scrollviewer = scrollviewer;
            }

            /// <inheritdoc />
            public override void Write(string message)
            {
                // With writeAccess true, WPF runs the add under the collection's registered lock;
                // each message is trimmed so surrounding whitespace and newlines don't show in the
                // list item.
                BindingOperations.AccessCollection(this._collection, () => this._collection.Add(message.Trim()), true);
                this._scrollToBottom();
            }

            private void _scrollToBottom()
            {
                var dispatcher = this._scrollviewer?.Dispatcher;

                if (this._scrollviewer == null || dispatcher == null)
                {
                    return;
                }

                // ScrollToEnd must run on the ScrollViewer's own thread; from a worker thread the
                // method queues itself on that dispatcher and returns without waiting.
                if (dispatcher.CheckAccess())
                {
                    this._scrollviewer.ScrollToEnd();
                }
                else
                {
                    dispatcher.InvokeAsync(this._scrollToBottom);
                }
            }

            /// <inheritdoc />
            public override void WriteLine(string message)
            {
                // Same as Write, because each message already becomes its own list item.
                this.Write(message);
            }
        }
    }
}
