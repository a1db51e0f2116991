namespace BiblePlus.Utils
{
    /// <summary>
    /// Puts text on the clipboard (implemented by Utils/ClipboardHelper).
    /// </summary>
    public interface IClipboardHelper
    {
        void SetText(string text, bool includeHtml = false);
        void SetRichText(string text, bool includeHtml = false);
    }
}
