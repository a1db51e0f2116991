// Stand-in for CefSharp's runtime set-up (Cef, CefSettings, BrowserSettings, handlers and their
// argument types): an embedded Chromium browser, which is a renderer, so this is a plain stand-in
// that renders nothing.
using System;
using System.Collections.Generic;

namespace CefSharp
{
    public enum LogSeverity { Warning }

    public enum CefState { Enabled, Disabled }

    public enum KeyType { }

    public enum CefEventFlags { }

    public enum CefMenuCommand { }

    public class CefSettings
    {
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public string LogFile { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
    }

    public static class Cef
    {
        private static bool _isInitialized;

        public static void EnableHighDPISupport()
        {
        }

        /// <summary>May run once per process, as in CefSharp.</summary>
        public static bool Initialize(CefSettings settings)
        {
            if (_isInitialized)
                throw new InvalidOperationException("Cef can only be initialized once per process.");
            _isInitialized = true;
            return true;
        }
    }

    public class BrowserSettings
    {
        public CefState Javascript { get; set; }
        public CefState JavascriptAccessClipboard { get; set; }
        public CefState FileAccessFromFileUrls { get; set; }
        public CefState UniversalAccessFromFileUrls { get; set; }
        public int WindowlessFrameRate { get; set; }
    }

    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; } = true;
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public interface IWebBrowser { }

    public interface IBrowser { }

    public interface IFrame { }

    public interface IContextMenuParams { }

    public interface IRunContextMenuCallback { }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IKeyboardHandler
    {
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }
}
