namespace core.sybeTor.library.util
{
    using JetBrains.Annotations;
    using location;
    using core.melreTor.webTextView;
    using System.Threading.Tasks;

    public static class FileDefinitionTypes
    {
        public static string ReadingPlanTemplate => FileDefinition.READING_PLAN_TEMPLATE_FILE_TYPE;
    }

    public static class LastReadLocation
    {
        /// <summary>Gets the last location a user had in this document (on any device), preferring verse-level locations as available. Synchronization is <b>not</b> attempted.</summary>
        [NotNull]
        public static Task<IDocumentLocation> GetLastReadLocationForDocumentAsync(IDocument doc, bool preferVerse, IWebTextView matchTextView = null)
        {
            // Runs on the thread pool and never returns null; at worst it returns the beginning of
            // the document.
            return Task.Run<IDocumentLocation>(() =>
            {
                //check the text view to get a verse-level location, if the caller wants it
                if (preferVerse && matchTextView != null)
                {
                    var startLoc = matchTextView.CurrentStartLocation;
                    if (startLoc != null)
                    {
                        var verseLoc = startLoc.GetVerseLocation();
                        if (verseLoc != null)
                        {
                            // The view's verse location carries no product, so it is stamped with
                            // this document's.
                            verseLoc.ProductID = doc.GetProductId();
                            return verseLoc;
                        }
                    }
                }

                // Assumes every IDocument passed in is an otDocument; any other type makes the
                // cast throw.
                var doc2 = (otDocument)doc;
                var epub = doc2.GetMainEPubResource();

                //get the location(s) from the doc
                var lastReadLoc = otLastReadLocation.GetExistingLastReadLocationForDocumentOnThisDevice(doc2);
                // The device-wide Bible location replaces the document's own location only when it
                // is a valid verse in this document's verse data.
                if (preferVerse || lastReadLoc == null)
                {
                    if (epub != null && epub.HasVerseData())
                    {
                        var lastReadVerse = otLastReadLocation.GetLastReadBibleLocationOnThisDevice();
                        if (epub.GetVerseData().IsValid(lastReadVerse.GetLocation().GetVerseLocation()))
                        {
                            lastReadLoc = lastReadVerse;
                        }
                    }
                }

                //return the last read location if one was found, otherwise the start of the document
                if (lastReadLoc != null)
                {
                    var doc_baseloc = lastReadLoc.GetLocation();
                    if (doc_baseloc != null)
                    {
                        // A product id of 0 means the location is unassigned; it is filled with
                        // this document's id.
                        if (doc_baseloc.GetProductId() == 0)
                        {
                            doc_baseloc.SetProductId(doc2.GetProductId());
                        }

                        return doc_baseloc;
                    }
                }

                return EPubLocation.GetBeginningOfDocument(doc);
            });
        }
    }
}
