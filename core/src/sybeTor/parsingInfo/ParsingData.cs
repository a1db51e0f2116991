/*
 * Builds history data for a parsing hyperlink on a thread-pool task, casting the document and
 * hyperlink to their concrete types for otParsingHistoryData.CreateFromHyperlink; any exception
 * surfaces through the returned task.
 */
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.sybeTor.history.windows;
using core.sybeTor.library;
using core.talleVia.types;
using core.melreTor.webTextView.util;
using JetBrains.Annotations;
using System.Threading.Tasks;

namespace core.sybeTor.parsingInfo
{
    public static class ParsingData
    {
        public static Task<IHistoryData> CreateFromHyperlinkAsync(IDocument document, IHyperlinkContext hyperlink)
        {
            return Task.Run<IHistoryData>(() => { return otParsingHistoryData.CreateFromHyperlink((sybeTor.library.otDocument)document, (core.melreTor.webTextView.util.otHyperlinkContext)hyperlink); });
        }
    }
}
