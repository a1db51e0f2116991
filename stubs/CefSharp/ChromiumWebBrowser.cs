// Stand-in for CefSharp.WinForms.ChromiumWebBrowser, the embedded Chromium browser control. It is a
// plain Windows Forms control: it keeps its settings, handlers and registered objects,
// reports the page as loaded once its window exists, and runs no script (EvaluateScriptAsync
// answers that nothing ran).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly Dictionary<string, object> _jsObjects = new Dictionary<string, object>();

        public ChromiumWebBrowser(string address)
        {
        }

        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public IContextMenuHandler MenuHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }

        public void RegisterAsyncJsObject(string name, object objectToBind, BindingOptions options = null)
        {
            _jsObjects[name] = objectToBind;
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(ChromiumWebBrowser));
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No script engine in this stand-in." });
        }

        public void ShowDevTools()
        {
        }
    }
}
