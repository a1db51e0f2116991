using core.sybeTor.library;
using core.sybeTor.util;

namespace BiblePlus.Utils
{
    /// <summary>
    /// Builds the text that goes on the clipboard for a selection (implemented by Utils/CopyHelper).
    /// </summary>
    public interface ICopyHelper
    {
        string GetCopyText(IBookLocation startLocation, IBookLocation endLocation, object textEngine);
        string GetCopyText(string initialText, IBookLocation startLocation, IBookLocation endLocation, IDocument document);
    }
}
