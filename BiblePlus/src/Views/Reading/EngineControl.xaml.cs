namespace BiblePlus.Views.Reading
{
    using BiblePlus.Extensions;
    using BiblePlus.Properties;
    using BiblePlus.ViewModels.Commands;
    using BiblePlus.ViewModels.TextRendering;
    using BibleStudyText.Utilities;
    using CefSharp;
    using CefSharp.WinForms;
    using core;
    using core.talleVia.application;
    using core.talleVia.storage;
    using core.melreTor.webTextView;
    using core.melreTor.webTextView.util;
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Linq;
    using CefSettings = CefSharp.CefSettings;
    using Point = System.Windows.Point;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Controls.Primitives;
    using BiblePlus.ViewModels;
    using AnchorStyles = System.Windows.Forms.AnchorStyles;
    using DockStyle = System.Windows.Forms.DockStyle;
    using BiblePlus.Views.Reading;
    
    /// <summary>
    /// Interaction logic for EngineControl.xaml
    /// </summary>
    public partial class EngineControl : UserControl, INotificationListener
    {
        /// <summary>
        /// MouseButton States
        /// </summary>
        [DllImport("user32.dll")] 
        private static extern short GetAsyncKeyState(int vKey);
        /// <summary>
        /// GetAsyncKeyState sets the high bit while the key is down, so a negative short means the
        /// left mouse button (virtual key 0x01) is pressed right now, whatever has focus.
        /// </summary>
        private static bool IsMouseDown => (GetAsyncKeyState(0x01) < 0);

        /// <summary>
        /// First chromium web browser instance we'll use. If none are already initialized, it's best to initialize one once and reuse it.
        /// </summary>
        private ChromiumWebBrowser WebBrowser;
        /// <summary>
        /// Bubbling routed event raised from the Ctrl+F shortcut so that a parent view can open its
        /// find UI; it is raised on the UI thread through the dispatcher.
        /// </summary>
        public static readonly RoutedEvent FindRequestedEvent = EventManager.RegisterRoutedEvent(
            "FindRequested", 
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(EngineControl));
        public event RoutedEventHandler FindRequested
        {
            add { AddHandler(FindRequestedEvent, value); }
            remove { RemoveHandler(FindRequestedEvent, value); }
        }
        public ContextMenu VerseActionMenu { get; set; }

        /// <summary>
        /// Page events that arrive before a WebTextView is attached are held here and replayed in
        /// order once one is set. This queue is also the lock for that hand-off.
        /// </summary>
        private readonly Queue<string> _queuedPageEvents = new Queue<string>();
        /// <summary>
        /// Javascript from the core that arrives before the page has finished loading is held here
        /// and run in order once the page is ready. This queue is also the lock that guards
        /// _pageReady.
        /// </summary>
        private readonly Queue<string> _queuedCoreEvents = new Queue<string>();

        /// <summary>
        /// Cef.Initialize may run only once per process, so it sits in the static constructor and
        /// every instance shares the one runtime. High-DPI support has to be turned on before
        /// initialising.
        /// </summary>
        static EngineControl()
        {
            Cef.EnableHighDPISupport();
            Cef.Initialize(new CefSettings
            {
                CefCommandLineArgs = { ["--disable-pinch"] = "1" },
                LogFile = Path.Combine(AppStorage.LocalFolder.FullName, "logs", "cef.log"),
                LogSeverity = CefSharp.LogSeverity.Warning,
                WindowlessRenderingEnabled = true,
            });
        }

        public EngineControl()
        {
            InitializeComponent();

            // Gives the context menu a placement target so it can open over this control even when
            // the request comes from the browser and not from a WPF mouse event.
            ContextMenu.PlacementTarget = this;

            Unloaded += EngineControl_Unloaded;

            // Fire-and-forget on purpose. The setup yields first, so the constructor returns
            // before the browser is created, and WebBrowser is still null for the rest of this
            // constructor.
            SetupBrowserAsync();
          
            IoC.Get<INotificationCenter>().Register(this, "WEB_TEXT_VIEW_HYPERLINK_CLICKED");

            // A DependencyPropertyDescriptor value-changed hook holds a strong reference to this
            // control until it is removed, so it must be taken down in Unloaded.
            var property = DependencyPropertyDescriptor.FromProperty(PaddingProperty, typeof(Control));
            property.AddValueChanged(this, PaddingChangedHandler);
        }

        private void EngineControl_Unloaded(object sender, RoutedEventArgs e) 
        {
            if (WebBrowser != null)
                WebBrowser.LoadingStateChanged -= WebBrowser_LoadingStateChanged;

            // Tear down the change handlers
            var fontProp = DependencyPropertyDescriptor.FromProperty(FontFamilyProperty, typeof(Control));
            // These removals mirror the AddValueChanged calls in SetupBrowserAsync, which are made
            // on BrowserHost and not on this control, so they must name the same object.
            fontProp.RemoveValueChanged(BrowserHost, FontChangedHandler);
            var sizeProp = DependencyPropertyDescriptor.FromProperty(FontSizeProperty, typeof(Control));
            sizeProp.RemoveValueChanged(BrowserHost, FontChangedHandler);
            var property = DependencyPropertyDescriptor.FromProperty(PaddingProperty, typeof(Control));
            property.RemoveValueChanged(this, PaddingChangedHandler);
            property.RemoveValueChanged(this, PaddingChangedHandler);
        }

        /// <summary>
        /// Opens the Chromium developer tools for the embedded page
        /// </summary>
        private void ShowDevToolsClick(object sender, RoutedEventArgs e)
        {
            WebBrowser?.ShowDevTools();
        }

        /// <summary>
        /// Handles the PaddingChanged for the passage views
        /// </summary>
        private void PaddingChangedHandler(object sender, EventArgs eventArgs)
        {
            // The braces are doubled because this is an interpolated string. With a Padding.Left
            // of 12 the page gets "#pageRoot .bookContentContainer { margin: 0 12px}" under the
            // style id "engine-margin", so a later call replaces this rule instead of adding
            // another.
            this._eventFromCore(WebTextView, JavascriptManager.CssReady($"#pageRoot .bookContentContainer {{ margin: 0 {Padding.Left}px}}", "engine-margin"));
        }

        /// <summary>
        /// Handles the FontChanged execution
        /// </summary>
        private void FontChangedHandler(object sender, EventArgs eventArgs) {
            _configureFonts();
        }

        /// <summary>
        /// IconLib loads an svg for us to fetch and show our our buttons/containers
        /// </summary>
        private static readonly Lazy<string> Icons = new Lazy<string>(() => {
            // The SVG is read once from the install folder, next to the assembly, and shared by
            // all instances. If the folder cannot be found it becomes an empty string, and the
            // page then gets no icons.
            var assFile = Assembly.GetExecutingAssembly().Location;
            var assFolder = Path.GetDirectoryName(assFile);
            if (assFolder == null)
                return string.Empty;
            var svgBase = Path.Combine(assFolder, "Views\\Reading\\fonts\\inline-icons.svg");
            return File.ReadAllText(svgBase);
        });

        /// <summary>
        /// Matches every line-break character, including the vertical tab, form feed and Unicode
        /// line and paragraph separators. _runOnPage replaces each one with a space so the script
        /// runs as a single line.
        /// </summary>
        internal static readonly Regex NewLineRegex = new Regex(@"[\n\v\f\r\u0085\u2028\u2029]", RegexOptions.Compiled);

        private async void SetupBrowserAsync()
        {
          // yield for the constructor to return before exiting before the sync function below can finish
            await Task.Yield();

            var executingAssembly = Assembly.GetExecutingAssembly().Location;
            var folder = Path.GetDirectoryName(executingAssembly);

            BrowserHost.Child = new System.Windows.Forms.UserControl
            {
                Controls =
                {
                    (WebBrowser = new ChromiumWebBrowser($@"file://{Path.Combine(folder, @"Views\Reading\webTextView.html")}")
                    {
                        Anchor = (AnchorStyles.Top | AnchorStyles.Left),
                        Dock = (DockStyle.None),
                        BrowserSettings = 
                        {
                            Javascript = CefState.Enabled,
                            JavascriptAccessClipboard = CefState.Disabled,
                            FileAccessFromFileUrls = CefState.Enabled,
                            UniversalAccessFromFileUrls = CefState.Enabled,
                            WindowlessFrameRate = 60,
                        },
                        MenuHandler = new ContextHandler(this),
                        KeyboardHandler = new KeyboardHandler(this),
                    })
                }
            };

            WebBrowser.LoadingStateChanged += WebBrowser_LoadingStateChanged;

            // Exposes ScriptHandler to the page as "external". Its method names keep their .NET
            // casing, so the page calls JavascriptPostEvent and MouseDown exactly as written.
            WebBrowser.RegisterAsyncJsObject("external", new ScriptHandler(this), new BindingOptions { CamelCaseJavascriptNames = false });


            var fontProp = DependencyPropertyDescriptor.FromProperty(FontFamilyProperty, typeof(Control));
            fontProp.AddValueChanged(BrowserHost, FontChangedHandler);
            var sizeProp = DependencyPropertyDescriptor.FromProperty(FontSizeProperty, typeof(Control));
            sizeProp.AddValueChanged(BrowserHost, FontChangedHandler);

            // Sizes the browser once at start-up. After that only SizeChanged resizes it.
            resizeBrowser();

            // HACK: when the user has the mouse down we should not resize this controller. Instead, we need to wait for them to let up
            var listeningForMouseUp = 0;
            // While the left button is held, for example during a splitter drag, resizing is put
            // off until the button is released. The check runs every 100 ms, so the browser is not
            // resized on every step of the drag.
            BrowserHost.SizeChanged += async (o, e) =>
            {
                if (!IsMouseDown)
                {
                    resizeBrowser();
                    return;
                }
                
                // Only one wait loop may run at a time. A SizeChanged that fires while a loop is
                // already waiting returns here, and the final resize after release picks up its
                // size.
                if (Interlocked.CompareExchange(ref listeningForMouseUp, 0, 0) != 0)
                    return;

                try
                {
                    Interlocked.Exchange(ref listeningForMouseUp, 1);
                    while (IsMouseDown)
                        await Task.Delay(100);
                    resizeBrowser();
                } finally
                {
                    Interlocked.Exchange(ref listeningForMouseUp, 0);
                }
            };

            // This handler is added after the one from the constructor, so that handler detaches
            // first and this one then disposes the browser. Because of the Exchange to null, it
            // disposes only once even if Unloaded fires again.
            Unloaded += (sender, args) =>
            {
                var wb = Interlocked.Exchange(ref WebBrowser, null);
                if (wb == null)
                    return;
                
                wb.LoadingStateChanged -= WebBrowser_LoadingStateChanged;
                wb.Dispose();
            };
        }

        /// <summary>
        /// Sizes the browser to the host's area in device pixels
        /// </summary>
        private void resizeBrowser()
        {
            // PointToScreen gives device pixels, so the difference between the two corners is the
            // size in physical pixels. For example, a host of 400×300 DIPs at 150% scale gives
            // 600×450.
            var size = BrowserHost.PointToScreen(new Point(BrowserHost.ActualWidth, BrowserHost.ActualHeight))
                       - BrowserHost.PointToScreen(new Point(0, 0));
            // The cast truncates the fraction. WebBrowser is null once the control has been
            // unloaded, and then nothing is resized.
            if (WebBrowser == null)
                return;
            WebBrowser.Width = (int)size.X;
            WebBrowser.Height = (int)size.Y;
        }

        /// <summary>
        /// Receives notifications posted by the page's javascript and handles them on the UI thread
        /// </summary>
        private void ScriptNotify(string json)
        {
            // These three names are reserved commands from the page. Any other string is treated
            // as event JSON and passed on to the engine.
            Action handle = () =>
            {
                switch (json)
                {
                    case "ShowContextMenu":
                        ContextMenu.IsOpen = true;
                        break;
                    case "onCopyContent":
                        CopySelectedTextCommand.RunCommand(WebTextView);
                        break;
                    case "ShowPlusButtonMenu":
                        ShowVerseActionMenu();
                        break;
                    default:
                        _eventFromPage(json);
                        break;
                }
            };

            // Called from the CefSharp thread. The work is marshalled onto the dispatcher unless
            // it is already on the UI thread, where it runs inline to keep its order.
            if (Dispatcher.CheckAccess())
            {
                handle();
                return;
            }

            Dispatcher.InvokeAsync(handle);
        }

        /// <summary>
        /// When the page loading state changes, we may have both core and fount usage, not just chrome content.
        /// WebTextView itself uses Chrome javascript alone, but not the C# implementation
        ///     
        /// The implementing ViewModel (BookViewModel) may use the IWebTextView object as core or use the Chrome
        /// containers themselves. Therefore we provide a setter/getter for the various properties on each.
        /// </summary>
        private void WebBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Marks the page not ready as soon as a load begins, so script from the core is queued
            // until the new document exists instead of running against one that is being torn
            // down.
            if (e.IsLoading)
            {
                _setPageReady(false);
                return;
            }

            // When the page completes loading, we have a few things to setup afterwards
            _runOnPage($"document.getElementById('ICONS').innerHTML = '{Icons.Value}'");
            // Ready is set after the icons are injected, so queued core script runs against a page
            // that already has its icons.
            _setPageReady(true);

            // Colours, fonts and margin read dependency properties, so they must run on the UI
            // thread. LoadingStateChanged is raised off that thread.
            Dispatcher.InvokeAsync(() => {
                _configureColors();
                FontChangedHandler(this, EventArgs.Empty);
                PaddingChangedHandler(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// To allow ease of use between the base core, we register/unregister events on contained IWebTextView object
        /// when we get it (if we get it). This is used by the javascript handler, the webbrowser handler, and the core/
        /// </summary>
        public IWebTextView WebTextView
        {
            get => ((IWebTextView) GetValue(WebTextViewProperty));
            set => SetValue(WebTextViewProperty, value);
        }

        public static readonly DependencyProperty MetricsProperty = DependencyProperty.Register(nameof(Metrics),
                typeof(TextViewMetrics), typeof(EngineControl), new PropertyMetadata((TextViewMetrics)null));

        /// <summary>
        /// The user can see some metrics between this control... not currently used for flat text views
        /// </summary>
        public TextViewMetrics Metrics {
            get => ((TextViewMetrics) GetValue(MetricsProperty));
            set => SetValue(MetricsProperty, value);
        }

        /// <summary>
        /// This event handler is used when the WebTextView bubbles up a notification that the page has been clicked,
        /// to allow the user to do some activity on the vsrue that was clicked.
        /// </summary>
        public  void HandleNotification(object sender, string notificationName, object? data)
        {
            switch (notificationName)
            {
                case "WEB_TEXT_VIEW_HYPERLINK_CLICKED":
                    // Process the notification on the main UI thread
                    if (!Dispatcher.CheckAccess())
                    {
                        // Hands off to the UI thread and runs this same method again there, since
                        // the check on WebTextView below reads a dependency property.
                        Dispatcher.InvokeAsync(() => HandleNotification(sender, notificationName, data));
                        return;
                    }

                    // Show the verse actions popup
                    if (!(data is IHyperlinkContext hyperlinkContext) || sender != WebTextView) 
                        return;
                    var hType = hyperlinkContext.GetHyperlinkType();
                    if (hType == HyperlinkType.AORP)
                        ShowVerseActionMenu();
                    break;
            }
        }

        /// <summary>
        /// Shows a the context menu specific to (a) hyperlink that was selected - could be Bible verse or a strongs text
        /// </summary>
        private void ShowVerseActionMenu()
        {
            // VerseActionMenu must be set before this runs, because it is used without a null
            // check.
            ContextMenu menu = VerseActionMenu;
            RoutedEventHandler? closedHandler = null;
            // The handler removes itself and clears the placement target when the menu closes, so
            // reopening the menu never stacks up handlers and the shared menu keeps no reference
            // to this control.
            closedHandler = (sender, e) =>
            {
                menu.Closed -= closedHandler;
                menu.PlacementTarget = null;
            };
            menu.Closed += closedHandler;
            menu.Placement = PlacementMode.MousePoint;
            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Handles the setting of the datacontext as a side effect
        /// </summary>
        private void EngineRoot_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A ContextMenu is not part of the visual tree, so it does not inherit the
            // DataContext. It is copied over by hand, and the menu's commands are then refreshed
            // against it.
            ContextMenu.DataContext = e.NewValue;
            ContextMenu.UpdateCommandsOnMenu();
        }

        /// <summary>
        /// Sets whether the page is ready and, once it is, runs the javascript queued in the meantime.
        /// 
        /// Since we may access Chromium objects both on the .NET WPF thread and from the JS callbacks
        /// in which the JS callbacks happen on the Chromium WebService thread, we want to protect all
        /// set/gets in this function so they cannot be set all at once on another thread while we're
        /// assigning this thread
        /// </summary>
        public void _setPageReady(bool value) {
            // Setting the flag and draining the queue happen under the same lock that
            // _eventFromCore uses, so no script can be enqueued after the drain but still see
            // _pageReady as false.
            lock (_queuedCoreEvents) {
                _pageReady = value;
                if (!value) return;
                while (_queuedCoreEvents.Any()) _runOnPage(_queuedCoreEvents.Dequeue());
            }
        }

        /// <summary>
        /// Runs some arbitrary javascript on the embedded webpage
        /// </summary>
        private async void _runOnPage(string? js) {
            if (js == null)
                return;
            // Line breaks become spaces, because callers build script with string literals and a
            // raw break inside a JS string would end it with a syntax error.
            js = NewLineRegex.Replace(js, " ");

            try {
                // A script error, a browser that is loading, or one that has been disposed all end
                // up here. Failures are dropped, and since the method is async void the caller
                // cannot see them anyway.
                await WebBrowser.EvaluateScriptAsync(js);
            } catch {
                // Ignored.
            }
        }
        
        /// <summary>
        /// Callback for the core Javascript manager and WebTextView classes. This callback may
        /// happen in Core contexts, where we don't know the state of the control. In that event,
        /// we queue up the action to be handled when we're on the proper Dispatcher thread.
        ///
        /// <see cref="_runOnPage"/> makes an assumption it's executing on the Core or
        /// Dispatcher thread, either of which are fine for running this code  
        /// </summary>
        private void _eventFromCore(object? sender, string js) {
            // Core script is run at once when the page is ready, otherwise it is queued, so the
            // order is kept whether or not the page has loaded.
            lock (_queuedCoreEvents) {
                if (_pageReady) {
                    _runOnPage(js);
                    return;
                }

                _queuedCoreEvents.Enqueue(js);
            }
        }

        /// <summary>
        /// Callback for the Javascript manager; this happens from the Chromium context
        /// which will notify the core. Since the core may not be ready to handle notifications, we queue them there.
        /// </summary>
        private void _eventFromPage(string json) {
            // If no WebTextView is attached, the event is queued. It is replayed in order by
            // _handleWebTextViewChanged once one is set.
            lock (_queuedPageEvents) {
                if (WebTextView == null)
                    _queuedPageEvents.Enqueue(json);
                else
                    WebTextView.HandleJavascriptEventFromPage(json);
            }
        }

        /// <summary>
        /// Handles the
        /// 
        /// Since one of these handles the Javascript event handlers, we must
        /// be sure they're wired up when they are changed.
        /// 
        /// It's easier here to make that assertion without worrying what the cause of the set is (if
        /// one is a new instance, we know the old is not, etc... but let's not bother doing brittle
        /// async checks, since this function will probably never run more than twice)
        /// </summary>
        private void _handleWebTextViewChanged(IWebTextView old, IWebTextView @new) {
            if (old != null)
                old.RunJavascript -= _eventFromCore;

            if (@new != null) {
                // Removing the handler before adding it makes the hook idempotent, so setting the
                // same view twice never subscribes _eventFromCore twice.
                @new.RunJavascript -= _eventFromCore;
                @new.RunJavascript += _eventFromCore;

                // The lock is re-entrant, so the _eventFromPage calls inside this loop take it
                // again on the same thread. WebTextView is already set at this point, so each
                // event goes straight to the view and is not queued again.
                lock (_queuedPageEvents) {
                    while (_queuedPageEvents.Any())
                        _eventFromPage(_queuedPageEvents.Dequeue());
                }
            }
        }

        /// <summary>
        /// This is a backing dependency property for whether or not we're using a flat view (the side chapter view) or 
        /// a web text view (the default book)
        /// </summary>
        public static readonly DependencyProperty WebTextViewProperty = DependencyProperty.Register(nameof(WebTextView),
            typeof(object), typeof(EngineControl), new PropertyMetadata((IWebTextView)null, (o, args) =>
            {
                // The property is registered as object but read as IWebTextView, so a value of any
                // other type makes these casts throw.
                if (!(o is EngineControl textView))
                    return;
                textView._handleWebTextViewChanged((IWebTextView)args.OldValue, (IWebTextView)args.NewValue);
            }));

        /// <summary>
        /// This is a backing dependency property for whether or not we're using a flat view (the side chapter view) or 
        /// a web text view (the default book)
        /// </summary>
        public static readonly DependencyProperty WindowTypeProperty = DependencyProperty.Register(nameof(WindowType),
            typeof(WindowType), typeof(EngineControl), new PropertyMetadata(default(WindowType)));
        /// <summary>
        /// Guarded by the lock on _queuedCoreEvents. It is read and written only under that lock.
        /// </summary>
        private bool _pageReady;
        
        /// <summary>
        /// When the user navigates around, we may open "chapter green" or "chapter blue", "passage green", "passage blue", "passage text".
        /// We may differentiate these windows based on how the user navigates around... this may not be  used, but in this dev version at least...
        /// </summary>
        public WindowType WindowType
        {
            get => ((WindowType)GetValue(WindowTypeProperty));
            set => SetValue(WindowTypeProperty, value);
        }

        public static readonly DependencyProperty TextBackgroundColorProperty = DependencyProperty.Register(
            nameof(TextBackgroundColor),
                typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));

        public Color TextBackgroundColor
        {
            get => (Color)GetValue(TextBackgroundColorProperty);
            set => SetValue(TextBackgroundColorProperty, value);
        }

        public static readonly DependencyProperty TextColorProperty = DependencyProperty.Register(
            nameof(TextColor),
                typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
        public static readonly DependencyProperty RedLetteringColorProperty = DependencyProperty.Register(
            "RedLetteringColor", typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));
        public Color RedLetteringColor
        {
            get => (Color)GetValue(RedLetteringColorProperty);
            set => SetValue(RedLetteringColorProperty, value);
        }
        public static readonly DependencyProperty StrongsColorProperty = DependencyProperty.Register(
            "StrongsColor", typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));
        public Color StrongsColor
        {
            get => (Color)GetValue(StrongsColorProperty);
            set => SetValue(StrongsColorProperty, value);
        }
        public static readonly DependencyProperty StrongsRedLetteringColorProperty = DependencyProperty.Register(
            "StrongsRedLetteringColor", typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));
        public Color StrongsRedLetteringColor
        {
            get => (Color)GetValue(StrongsRedLetteringColorProperty);
            set => SetValue(StrongsRedLetteringColorProperty, value);
        }
        public static readonly DependencyProperty VerseNumberColorProperty = DependencyProperty.Register(
            "VerseNumberColor", typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));
        public Color VerseNumberColor
        {
            get => (Color)GetValue(VerseNumberColorProperty);
            set => SetValue(VerseNumberColorProperty, value);
        }
        public static readonly DependencyProperty FootnoteColorProperty = DependencyProperty.Register(
            "FootnoteColor", typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));
        public Color FootnoteColor
        {
            get => (Color)GetValue(FootnoteColorProperty);
            set => SetValue(FootnoteColorProperty, value);
        }
        public static readonly DependencyProperty SearchHitColorProperty = DependencyProperty.Register(
            "SearchHitColor", typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));
        public Color SearchHitColor
        {
            get => (Color)GetValue(SearchHitColorProperty);
            set => SetValue(SearchHitColorProperty, value);
        }
        public static readonly DependencyProperty HyperlinkColorProperty = DependencyProperty.Register(
            "HyperlinkColor", typeof(Color), typeof(EngineControl),
            new PropertyMetadata(default(Color), PropertyChangedCallback));
        public Color HyperlinkColor
        {
            get => (Color)GetValue(HyperlinkColorProperty);
            set => SetValue(HyperlinkColorProperty, value);
        }

        /// <summary>
        /// Static callback for color changing
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as EngineControl)?._configureColors();
        }

        /// <summary>
        /// Each colour gets one rule. A colour left at default(Color), which is transparent black,
        /// gives an empty string and no rule, so the page stylesheet keeps its own colour for that
        /// selector.
        /// </summary>
        private void _configureColors()
        {
            var background = TextBackgroundColor;
            var text = TextColor;

            // Colours are written as rgba with alpha scaled from 0–255 down to 0–1. For example,
            // an A of 128 gives about 0.502.
            var styles =
                new[]
                {
                    new
                    {
                        Selector = "body#pageRoot article",
                        Color = TextColor
                    },
                    new
                    {
                        Selector = "body#pageRoot article .red-letter",
                        Color = RedLetteringColor
                    },
                    new
                    {
                        Selector = "body#pageRoot article .strongs",
                        Color = StrongsColor
                    },
                    new
                    {
                        Selector = "body#pageRoot article .strongs::after",
                        Color = StrongsColor
                    },
                    new
                    {
                        Selector = "body#pageRoot article .red-letter .strongs",
                        Color = StrongsRedLetteringColor
                    },
                    new
                    {
                        Selector = "body#pageRoot article .vnum",
                        Color = VerseNumberColor
                    },
                    new
                    {
                        Selector = "body#pageRoot article .footnote",
                        Color = FootnoteColor,
                    },
                    new
                    {
                        Selector = "mark.searchHit",
                        Color = SearchHitColor
                    },
                    new
                    {
                        Selector = "body#pageRoot article .link, body#pageRoot article a",
                        Color = HyperlinkColor
                    }
                }.Select(
                        sc => sc.Color !=  default ? $"{sc.Selector} {{ color: rgba({sc.Color.R},{sc.Color.G},{sc.Color.B},{sc.Color.A/255.0}); }}" : string.Empty)
                .Concat(new []{
                    $"body {{ background: rgba({background.R},{background.G},{background.B},{(background.A/255.0)}) !important; }}",
                    $@"
    button, a.button {{ 
        background: rgba(128,128,128,0.25);
        border: 1px solid {$"rgba({text.R},{text.G},{text.B},{text.A / 255.0})"};
        color: {$"rgba({text.R},{text.G},{text.B},{text.A / 255.0})"};
        padding: 6px 20px;
        font-size: {FontSize}pt;
        font-family: sans-serif;
    }}
    button:hover, a.button:hover {{
        background: rgba(128,128,128,0.4);
    }}
    button:hover:active, a.button:hover:active {{
        background: rgba(128,128,128,0.3);
    }}
"
                });
                    
            // The CSS is placed inside a single-quoted JS string, and its line breaks are replaced
            // by spaces before the script runs.
            var css = string.Join("", styles);

            // Routed through _eventFromCore, so a colour change made before the page loads is
            // queued, not lost.
            _eventFromCore(WebTextView,
                "$('[data-styleid=color-settings]').html('" + css + "');"
            );
        }

        private void _configureFonts() {
            // WebBrowser does not seem to allow css font-family names to be set. Initially this seemed to be due to differences between
            // CSS standards between CefSharp and .NET WebBrowser, but I'm not entirely sure what the cause is. A similar alternative is to use control properties...

            // Load our chosen font families from .NET for fallback support
            var families = TextElement.GetFontFamily(this.BrowserHost).FamilyNames.Select(f => f.Value);
            // The WPF family names are joined into a single quoted CSS name, followed by fixed
            // fallbacks. For example, "Georgia" becomes "\"Georgia\", \"Sitka Text\", \"Cambria\",
            // serif".
            var familyNames = $"\"{string.Join(",", families)}\", \"Sitka Text\", \"Cambria\", serif";
            // The WPF font size is written with a pt unit. A value of 16 therefore becomes 16pt in
            // the page, not 16px.
            var fontSize = TextElement.GetFontSize(this.BrowserHost);

            // This will render main text only to allow existing css to make <h#s> larger and keep margin consistent
            // We don't want the body to change
            var mainTextTags = string.Join(",", new[] { "", ">div", ">p", ">ol", ">ul", ">blockquote", " li", ">span" }.Select(s => $"body#pageRoot article{s}"));

            // The selectors here are children of the article tag.
            var textAreaTags = string.Join(",", new[] { "", ".vnum", ".footnote", "h1", "h2", "h3", "h4", "h5", "h6", ".drop-cap", " div", " p", " ol", " ul", " blockquote", " li", ">*" }.Select(s => $"body#pageRoot article {s}"));

            var css = $@"
                {mainTextTags} {{
                    font-size: {fontSize}pt;
                }}
                {textAreaTags} {{
                    font-family: {familyNames};
                    font-feature-settings: ""kern"", ""ss20"", ""liga"";
                }}
            ";

            // The CSS goes under the id "font-settings", so each font change replaces the earlier
            // rules.
            _eventFromCore(WebTextView, JavascriptManager.CssReady(css, "font-settings"));
        }

        /// <summary>
        /// Receives Javascript callbacks from the Chromium browser. Chromium will not allow us to register .NET method callbacks that
        /// originate in C#.
        /// 
        /// Securing this call is as much as allowing the system to run... <see cref="WebBrowser.JavascriptObjectRepository"/>.
        /// In this case, we've looked through everything it implements. This should stop someone from stealing our webview reference
        /// </summary>
        private class ScriptHandler 
        {
            /// <summary>
            /// A weak reference, so that a page that outlives the control cannot keep the control
            /// alive. Every call checks for a collected target.
            /// </summary>
            private readonly WeakReference<EngineControl> _engine;

            public ScriptHandler(EngineControl ec)
            {
                _engine = new WeakReference<EngineControl>(ec);
            }

            private EngineControl Target {
                get {
                    if (!_engine.TryGetTarget(out EngineControl target))
                        return null!;
                    return target;
                }
            }

            /// <summary>
            /// Callback for javascript events
            /// </summary>
            public void JavascriptPostEvent(string json)
            {
                // CefSharp calls this on one of its own threads. ScriptNotify marshals onto the
                // dispatcher.
                Target?.ScriptNotify(json);
            }

            /// <summary>
            /// Mouse down from embedded Chromium control is how we presently detect some events that WPF doesn't handle.
            /// We also do the same thing using our own .NET Hook when we're maximixed or minimized.
            /// </summary>
            public void MouseDown(int button, int x, int y)
            {
                MouseButton mb;
                // The page's button numbers 0–4 map to Left, Middle, Right, XButton1 and XButton2.
                // Any other number is ignored.
                switch (button)
                {
                    case 0:
                        mb = MouseButton.Left;
                        break;
                    case 1:
                        mb = MouseButton.Middle;
                        break;
                    case 2:
                        mb = MouseButton.Right;
                        break;
                    case 3:
                        mb = MouseButton.XButton1;
                        break;
                    case 4:
                        mb = MouseButton.XButton2;
                        break;
                    default:
                        return;
                }

                var ec = Target;
                if (ec == null)
                    return;

                ec.Dispatcher.InvokeAsync(() =>
                {
                    // The point is in browser client pixels and is converted to screen pixels on
                    // the UI thread. WebBrowser may be null here if the control was unloaded
                    // between the click and this dispatch.
                    var wb = ec.WebBrowser;
                    if (wb == null)
                        return;
                    var point = wb.PointToScreen(new System.Drawing.Point(x, y));
                    LowLevelMouseHook.RaiseStaticMouseDown(mb, new Point(point.X, point.Y));
                });
            }

            /* since CefSharp v49, all methods on this class must be thread safe */
        }

        /// <summary>
        /// We use the KeyboardHandler callback to determine keyboard shortcuts
        /// </summary>
        private class KeyboardHandler : IKeyboardHandler
        {
            /// <summary>
            /// We need a handle to the EngineControl to listen for events. This WeakReference lets
            /// the GC collect the owner of the WebBrowser.
            /// </summary>
            private readonly WeakReference<EngineControl> _engine;

            /// <summary>
            /// Any hotkeys that we didn't want to implement elsewhere are handled here... consider acccess keys in the future...
            /// </summary>
            private IDictionary<(Key, ModifierKeys), Action<EngineControl>> _shortcuts;

            /// <summary>
            /// Initializes a KeyboardHandler that will be callled whenever the Chromium Key event happens. 
            /// </summary>
            public KeyboardHandler(EngineControl ec)
            {
                _engine = new WeakReference<EngineControl>(ec);
                // Each key is a (Key, exact modifiers) pair. Ctrl+Shift+C does not match Ctrl+C,
                // because the modifiers are compared for equality.
                _shortcuts = new Dictionary<(Key, ModifierKeys), Action<EngineControl>>
                {
                    { (Key.C, ModifierKeys.Control), (EngineControl e) => CopySelectedTextCommand.RunCommand(e.WebTextView) },
                    { (Key.Prior, ModifierKeys.Control), (EngineControl e) => e.WebTextView.PreviousChapter() },
                    { (Key.Next, ModifierKeys.Control), (EngineControl e) => e.WebTextView.NextChapter() },
                    { (Key.F, ModifierKeys.Control), (EngineControl e) => {
                        // Find is not offered in a blank window, or when the DataContext is not a
                        // BookViewModel.
                        if (!(e.DataContext is BookViewModel book) || book.WindowType == WindowType.BLANK_WINDOW)
                            return;
                        e.RaiseEvent(new RoutedEventArgs(FindRequestedEvent));
                    }}
                };
            }

            /// <summary>
            /// Accesses the inner reference to the EngineControl
            /// </summary>
            private EngineControl Target {
                get {
                    if (!_engine.TryGetTarget(out EngineControl ec))
                        return null!;
                    return ec;
                }
            }

            /// <summary>
            /// Called after <see cref="OnPreKeyEvent"/>, which is where our hotkeys are detected.
            /// </summary>
            public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode,
                int nativeKeyCode,
                CefEventFlags modifiers, bool isSystemKey)
            {
                // Always returns true, which tells Chromium that every key event has been handled.
                return true;
            }

            /// <remarks>Which one is called first? OnPreKeyEvent is really OnPreKeyDown</remarks>
            public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode,
                int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
            {
                // The shortcut is matched against the live WPF keyboard state, not against
                // windowsKeyCode. If several keys are held at once, the first entry in the
                // dictionary that matches wins.
                var handler = _shortcuts
                    .Where(kv => Keyboard.IsKeyDown(kv.Key.Item1) && Keyboard.Modifiers == kv.Key.Item2)
                    .Select(kv => kv.Value).FirstOrDefault();

                if (handler == null)
                    return false;

                // Handle keyboard events on main WPF thread
                var ec = Target;
                // The shortcut runs later on the UI thread. If the control has been collected, the
                // key is still reported as handled, but nothing runs.
                ec?.Dispatcher.InvokeAsync(() => {
                    handler(ec);
                });
                return true;
            }
        }
        /// <summary>
        /// Implements the ContextMenu functionality on the webpage. It allows us to ignore the default
        /// chrome menu and show a proper WPF menu in its place. This has a quirk, however - we don't know
        /// what got clicked... we can only use this when we want a generic menu
        /// </summary>
        public class ContextHandler : IContextMenuHandler
        {
            private readonly WeakReference<EngineControl> _engine;
            private EngineControl Target {
                get {
                    if (!_engine.TryGetTarget(out EngineControl target))
                        return null!;
                    return target;
                }
            }

            public ContextHandler(EngineControl ec)
            {
                _engine = new WeakReference<EngineControl>(ec);
            }

            public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
            {
            }

            public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters,
                    CefMenuCommand commandId, CefEventFlags eventFlags)
            {
                return false;
            }

            public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
            {
            }

            public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters,
                    IMenuModel model, IRunContextMenuCallback callback)
            {
                // ! Requires access to MainThread
                // It is critical that no call outs to .NET from non main thread

                model.Clear();

                if (_engine.TryGetTarget(out var ec))
                {
                    // A blocking Invoke onto the UI thread. It opens the WPF context menu in place
                    // of Chromium's, and returning true tells Chromium not to show its own.
                    ec.Dispatcher.Invoke(()=> {
                        ec.ContextMenu.IsOpen = true;
                    });
                }

                return true;
            }
        }
    }
}
