/*
 * Turns human-readable Bible references, internal verse reference strings, encoded block or
 * dictionary strings and chooser items into document locations. The three public async builders
 * wrap their work in Task.Run, so the lookup runs on a thread-pool thread, and the returned task
 * yields null when nothing resolves. The verse-based builders end in _buildFromDocumentAndBCV,
 * which maps book, chapter and verse to a packed file-index offset through the document's main
 * EPub verse data and reads the verse location back from that offset. GetLocationFromObject tries
 * string formats first, then object types, and keeps the first match.
 */
using core.sybeTor.bibleInfo;
using core.sybeTor.ePub;
using core.sybeTor.library;
using core.sybeTor.navigation;
using core.sybeTor.util;
using core.talleVia.types;
using Int64 = System.Int64;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace core.sybeTor.location
{
    public static class Location
    {
        /// <summary>
        /// Accepts either a human-readable Bible reference or any string GetLocationFromObject
        /// understands. A readable reference is resolved through the document's verse data. For any
        /// other form, only its book, chapter and verse are copied into a new otVerseLocation
        /// tagged with doc's product id, without checking them against doc.
        /// </summary>
        public static Task<IVerseLocation> BuildFromDocumentAndVerseReferenceAsync(IDocument doc, string reference)
        {
            return Task.Run<IVerseLocation>(() => 
            {
                ot_DeprecatedBookLocation bookLocation = new ot_DeprecatedBookLocation();

                string fullLocationString;
                // A reference that CanParseAsBibleNavigation accepts is parsed again by the book
                // location, so its book, chapter and verse can be passed to the verse-data lookup.
                if(CanParseAsBibleNavigation(reference, out fullLocationString))
                {
                    bookLocation.Parse(reference);
                }
                else
                {
                    IDocumentLocation location = GetLocationFromObject(reference);
                    // Null when the string is neither an internal verse reference nor a bookId
                    // block or dictionary string that resolves.
                    if(location == null)
                    {
                        return null;
                    }
                    IVerseLocation verseLocation = location.GetVerseLocation();
                    if (verseLocation == null)
                    {
                        return null;
                    }

                    return new otVerseLocation(doc.GetProductId(), verseLocation.GetBook(), verseLocation.GetChapter(), verseLocation.GetVerse(), 0);
                }

                return _buildFromDocumentAndBCV(doc, bookLocation.GetBook(), bookLocation.GetChapter(), bookLocation.GetVerse());
            });
        }

        public static Task<IVerseLocation> BuildFromDocumentAndBCVReferenceAsync(IDocument doc, string reference)
        {
            return Task.Run<IVerseLocation>(() => 
            {
                // Only internal verse reference strings are accepted here; anything
                // CreateFromInternalVerseReference rejects gives a null result.
                otVerseLocation internalReference = otVerseLocation.CreateFromInternalVerseReference(reference);
                if (internalReference == null)
                {
                    return null;
                }

                return _buildFromDocumentAndBCV(doc, internalReference.GetBook(), internalReference.GetChapter(), internalReference.GetVerse());
            });
        }

        public static Task<IVerseLocation> BuildFromDocumentAndBCVAsync(IDocument doc, int book, int chapter, int verse)
        {
            return Task.Run<IVerseLocation>(() => 
            {
                return _buildFromDocumentAndBCV(doc, book, chapter, verse);
            });
        }

        /// <summary>
        /// doc must be an otDocument, or the cast throws InvalidCastException. The result is null
        /// when the main EPub resource has no verse data or when no location can be made from the
        /// packed offset.
        /// </summary>
        private static IVerseLocation _buildFromDocumentAndBCV(IDocument doc, int book, int chapter, int verse)
        {
            otDocumentLocation location = null;

            otDocument outDoc = (otDocument)doc;

            otEPubBibleInfo bible = outDoc.GetMainEPubResource().GetVerseData();
            if (bible != null) 
            {
                long fileOffset = bible.GetPackedFIOFromBCV(book, chapter, verse);
                location = otEPubLocation.CreateFromPackedFileIndexOffsetLocation(outDoc.GetProductId(), fileOffset);
            }

            if (location == null)
            {
                return null;
            }

            return location.GetVerseLocation();
        }

        public static bool CanParseAsBibleNavigation(string stringToParse, out string fullLocationString)
        {
            // Lowercasing first means the parse sees the reference in one case, however the caller
            // typed it. A null string throws here.
            string testString = stringToParse.ToLowerInvariant();

            otVerseLocation verseLoc = new otVerseLocation();
            // Strings containing a double quote skip the parse. Trailing colons are trimmed, so
            // "john 3:" is parsed as "john 3".
            if (testString.IndexOf('"') < 0)
            {
                verseLoc.Parse((otMutableString)testString.TrimEnd(':'), false, true);
            }

            // A positive book number is the only success test. On success the out string holds the
            // formatted reference; otherwise it is empty.
            if(verseLoc.GetBook() > 0)
            {
                fullLocationString = (string)verseLoc.GetFormattedString(true);
                return true;
            }

            fullLocationString = String.Empty;
            return false;
        }

        public static IDocumentLocation GetLocationFromObject(object locationObject)
        {
            return getLocationFromObject(locationObject);
        }

        /// <summary>
        /// Tries each reading in turn and keeps the first non-null location. String formats come
        /// first, in this order: internal verse reference, bookId/blockId, bookId/dict. Then come
        /// the object types: verse chooser item, TOC chooser item, dictionary item and
        /// otDocumentLocation. Returns null when none applies.
        /// </summary>
        private static IDocumentLocation getLocationFromObject(object locationObject)
        {
            IDocumentLocation location = null;

            string pathOrReference = locationObject as string;
            if(pathOrReference != null)
            {
                otVerseLocation internalReference = otVerseLocation.CreateFromInternalVerseReference(pathOrReference);
                if (internalReference != null)
                {
                    location = internalReference;
                }
                else
                {
                    // The lazy first group stops at the first "::blockId:", so
                    // "bookId:12::blockId:345" gives book 12 and block 345. Int32.Parse throws
                    // FormatException if either part is not an integer.
                    Match match = Regex.Match(pathOrReference, "bookId:(.*?)::blockId:(.*)");
                    if (match.Success) 
                    {
                        int bookId = Int32.Parse(match.Groups[1].Value);
                        int blockId = Int32.Parse(match.Groups[2].Value);
                        // The word location is built in the parsed block with a word count of 0.
                        location = otEPubWordLocation.CreateWithBlockIdAndWordCount(bookId, blockId, 0);
                    }
                    else {
                        // For "bookId:12::dict:grace", 12 is parsed as a 64-bit product id and
                        // "grace" is looked up in that product's dictionary data. The result is a
                        // word location in the block enclosing the dictionary entry. A missing
                        // resource, entry or block leaves location null.
                        match = Regex.Match(pathOrReference, "bookId:(.*?)::dict:(.*)");
                        if (match.Success) {
                            long bookId = Int64.Parse(match.Groups[1].Value);
                            string word = match.Groups[2].Value;
                            otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(bookId);
                            if (resource != null)
                            {
                                otDocumentLocation dloc = resource.GetDictionaryData().GetLocationForWord(word);
                                if (dloc != null)
                                {
                                    var block = dloc.GetPhysicalLocationAsEPubLocation().GetEnclosingBlock();
                                    if (block != null)
                                    {
                                        location = otEPubWordLocation.CreateWithBlockIdAndWordCount(bookId, (int)block.GetBlockId(), 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if(location == null)
            {
                IVerseChooserItem verseChooserLocation = locationObject as IVerseChooserItem;
                if (verseChooserLocation != null)
                {
                    location = verseChooserLocation.GetVerseLocation();
                }
            }

            if(location == null)
            {
                TOCChooserItem tocChooserItem = locationObject as TOCChooserItem;
                if(tocChooserItem != null)
                {
                    location = tocChooserItem.GetLocation();
                }
            }

            if(location == null)
            {
                DictionaryItem dictItem = locationObject as DictionaryItem;
                if(dictItem != null)
                {
                    location = dictItem.GetLocation();
                }
            }

            if(location == null)
            {
                otDocumentLocation documentLocation = locationObject as otDocumentLocation;
                if(documentLocation != null)
                {
                    location = documentLocation;
                }
            }

            return location;
        }

    }
}
