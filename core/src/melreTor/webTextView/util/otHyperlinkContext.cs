/*
 * Holds what the page reported about a clicked hyperlink and resolves it to document locations.
 * TryCreateFromJson builds an instance from the script's JSON: link type, client rectangle, window
 * size, source location, target, data and href. Along the way it rewrites a "data-parse" entry and
 * resolves the href to an anchor location through the library and the EPub anchor and block
 * indexes. The getters, and the explicit IHyperlinkContext members that convert to platform types,
 * read the fields it filled in. GetVerseLoc parses the link data into a verse on each call.
 */
using System;

using core.sybeTor.ePub.util;
using core.talleVia.application;
using core.talleVia.json;
using core.talleVia.json.windows;
using core.pelmeTia;
using core.sybeTor.library;
using core.talleVia.types;
using core.sybeTor.location;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.melreTor.webTextView.util
{
    internal class otHyperlinkContext : otObject, IHyperlinkContext
    {
        protected long mWindowId;
        protected otString mHREF;
        protected otMutableString mHREFLocalFilePath;
        protected otMutableString mHREFAnchorId;

        protected otDocumentLocation mAnchorLoc;
        protected otString mTarget;
        protected int mHyperlinkType;
        protected IJsonValue mHyperlinkData;

        protected otRect mClientRect;
        protected otSize mWindowSize;
        protected otDocumentLocation mSourceLocation;

        internal static string HYPERLINK_SELECTED = "HYPERLINK_SELECTED";

        /// <summary>
        /// The interface getter converts these values to HyperlinkType with a plain cast, so the
        /// numbers must match that enum's values.
        /// </summary>
        internal const int HYPERLINK_TYPE_DEFAULT          =  0;
        internal const int HYPERLINK_TYPE_VERSE_LINK       =  1;
        internal const int HYPERLINK_TYPE_VERSE_ACTION     =  2;
        internal const int HYPERLINK_TYPE_NOTE_SELECTED    =  3;
        internal const int HYPERLINK_TYPE_NOTE_CREATION_SELECTED =  4;
        internal const int HYPERLINK_TYPE_FOOTNOTE         =  6;
        internal const int HYPERLINK_TYPE_PARSE            =  7;
        internal const int HYPERLINK_TYPE_LEXEME           =  8;
        internal const int HYPERLINK_TYPE_PARSE_SEARCH     =  9;
        internal const int HYPERLINK_TYPE_IMAGE            = 10;
        internal const int HYPERLINK_TYPE_TABLE_FRAGMENT   = 11;
        internal const int HYPERLINK_TYPE_LOOKUP           = 12;


        string IHyperlinkContext.GetHyperlinkData()
        {
            // A link reported without a data field has no data: null.
            return GetHyperlinkData()?.ToJsonValue().Stringify();
        }

        /// <summary>
        /// A missing target is reported as an empty string rather than null.
        /// </summary>
        string IHyperlinkContext.GetTarget()
        {
            return (string)(mTarget ?? (otString)String.Empty);
        }

        /// <summary>
        /// Only an absolute URI is returned. A blank or relative href, such as a file path inside a
        /// publication, gives null.
        /// </summary>
        Uri IHyperlinkContext.GetHyperlinkUri()
        {
            string str = (string)GetFullHREF();
            Uri uri;
            if (!str.IsNullOrWhiteSpace() && Uri.TryCreate(str, UriKind.Absolute, out uri)) {
                return uri;
            }

            return null;
        }

        IDocumentLocation IHyperlinkContext.GetAnchorLocation()
        {
            return GetAnchorLoc();
        }

        public IVerseLocation GetVerseLocation()
        {
            return GetVerseLoc();
        }

        HyperlinkType IHyperlinkContext.GetHyperlinkType()
        {
            return (HyperlinkType)GetHyperlinkType();
        }
        
        /** Public Methods **/
        public otHyperlinkContext()
        {
            mHREF              = null;
            mAnchorLoc         = null;
            mWindowId          = 0;
            mHyperlinkData     = null;
            mClientRect        = null;
            mWindowSize        = null;
            mSourceLocation    = null;
            mTarget            = null;
            mHyperlinkType     = HYPERLINK_TYPE_DEFAULT;
            mHREFLocalFilePath = null;
            mHREFAnchorId      = null;
        }

        public virtual int GetHyperlinkType() {
            return mHyperlinkType;
        }

        public virtual long GetWindowId()
        {
            return mWindowId;
        }

        /// <summary>
        /// Reads the link data as a dotted verse reference. For "43.3.16-43.3.18" only the part
        /// before the dash is used, giving book 43, chapter 3, verse 16. "43.3" gives verse 0, and
        /// "43" gives chapter 0 and verse 0. A string with no dash or more than one dash is split
        /// whole. Data that is not a string, or a book id that is not above zero, gives null.
        /// </summary>
        public virtual otVerseLocation GetVerseLoc()
        {
            if (mHyperlinkData == null) {
                return null;
            }

            otString hyperlinkData = mHyperlinkData.ToOtObject() as otString;

            if (hyperlinkData == null) {
                return null;
            }
            
            otVerseLocation verseLoc = null;
            otArray<otString> components = hyperlinkData.Explode("-");
            
            if (components.Length() == 2) {
                hyperlinkData = components.GetAt(0);
            }
            
            otArray<otString> verseComponents = hyperlinkData.Explode(".");
            
            int bookId  = 0,
                chapter = 0,
                verse   = 0;
            
            bookId = verseComponents.GetAt(0).ToInt32();
            
            if (verseComponents.Length() >= 2) {
                chapter = verseComponents.GetAt(1).ToInt32();
            }
            
            if (verseComponents.Length() == 3) {
                verse = verseComponents.GetAt(2).ToInt32();
            }
            
            if (bookId > 0) {
                verseLoc = new otVerseLocation(bookId, chapter, verse);
            }
            
            return verseLoc;
        }

        public virtual otDocumentLocation GetAnchorLoc() { return mAnchorLoc; }
        public virtual otDocumentLocation GetSourceLocation() { return mSourceLocation; }
        public virtual otRect             GetClientRect()     { return mClientRect; }
        public virtual otSize             GetWindowSize()     { return mWindowSize; }
        
        public virtual otString  GetFullHREF() { return mHREF; }

        public virtual IJsonValue GetHyperlinkData() { return mHyperlinkData; }

        public virtual void SetTarget(otString target)
        {
            if (mTarget != target) {
                mTarget = null;
                mTarget = target;
            }
        }
        public virtual otString GetTarget() { return mTarget; }


        /** Static Methods **/
        public static otHyperlinkContext TryCreateFromJson(IJsonObject jsonObject)
        {
            // A primitive hyperlinkType is the field checked up front; without it the JSON is not
            // taken as a link and null is returned.
            IJsonPrimitive hyperlinkTypeJson = jsonObject.GetValue("hyperlinkType") as IJsonPrimitive;

            if (hyperlinkTypeJson == null) {
                return null;
            }

            otHyperlinkContext hyperlink = new otHyperlinkContext();
            
            hyperlink.mHyperlinkType = hyperlinkTypeJson.GetAsInt();
            
            IJsonObject rectJson = jsonObject.GetObject("clientRect");
            
            // The page's left and top become the rectangle's origin.
            int x      = rectJson.GetAsInt("left"),
                y      = rectJson.GetAsInt("top"),
                width  = rectJson.GetAsInt("width"),
                height = rectJson.GetAsInt("height");
            
            hyperlink.mClientRect = new otRect(x, y, width, height);

            IJsonObject sizeJson = jsonObject.GetObject("windowSize");
            
            width  = sizeJson.GetAsInt("width");
            height = sizeJson.GetAsInt("height");
            
            hyperlink.mWindowSize = new otSize(width, height);

            otDocumentLocation sourceLoc = otDocumentLocation.TryCreateFromJson(jsonObject.GetObject("sourceLocation"));
            hyperlink.mSourceLocation = sourceLoc;
            
            string target = jsonObject.GetAsString("target");
            hyperlink.SetTarget(otString.StringWithWChars(target));
            
            // A "data-parse" string in the data object holds JSON with XML entities escaped. It is
            // unescaped and parsed. A single object is wrapped in a one-element array and an array
            // is kept as it is, so either form ends up as an array. The array replaces the entry
            // inside the same data object that is stored below.
            IJsonValue dataJson = jsonObject.GetValue("data");
            IJsonObject data = dataJson as IJsonObject;
            IJsonValue dataParseJson = data == null ? null : data.GetValue("data-parse");
            otString str = dataParseJson == null ? null : dataParseJson.ToOtObject() as otString;
            
            if (str != null) {
                str = otStringUtilities.CreateStringByUnescapingEntitiesForXML(str).ToOTString();

                IJsonValue newDataParseJson = otJsonUtility.Parse(str.ToPlatformString());
                IJsonArray jsonParseTransform = null;
                
                if (newDataParseJson is IJsonObject) {
                    jsonParseTransform = otJsonUtility.CreateArray();
                    jsonParseTransform.AddObject(newDataParseJson as IJsonObject);
                } else {
                    jsonParseTransform = newDataParseJson as IJsonArray;
                }
                
                // If parsing fails, the escaped string stays in the data unchanged.
                if (newDataParseJson != null) {
                    data.AddValue("data-parse", jsonParseTransform);
                }

                str = null;
            }
            
            // The data is kept as given: a string, which GetVerseLoc reads, an object, or null.
            hyperlink.mHyperlinkData = dataJson;
            
            // An href that is missing or has no string value falls back to "data-href".
            IJsonPrimitive href = jsonObject.GetValue("href") as IJsonPrimitive;

            if (href == null || href.GetAsString() == null) {
                href = jsonObject.GetValue("data-href") as IJsonPrimitive;
            }

            if (href != null && href.GetAsString() != null) {
                otString href2 = otString.CreateString(href.GetAsString());
                if (href2 != null && href2.Length() > 0) {
                    hyperlink.mHREF = href2;

                    if (href2.StartsWith("ot://", caseSensitive: true) && href2.IndexOf(5, '/') > 5) {
                        otString pubName = href2.Substring(5, href2.IndexOf(5, '/'));
                        
                        if (pubName.EndsWith(".otPub", caseSensitive: true)) {
                            otMutableString mutablePubName = pubName.ToOTMutableString();
                            mutablePubName.Replace(".otpub", "_otPub", caseSensitive: true);
                            
                            otDocument document = otLibrary.Instance().GetDocumentFromFileName(mutablePubName);
                            if (document != null && document.GetMainEPubResource() != null) {
                                long productId = document.GetProductId();
                                otString anchorHREF = href2.Substring(5 + mutablePubName.Length(), href2.Length());
                                
                                hyperlink.mAnchorLoc = _getAnchorLocationFromHREF(anchorHREF, productId);
                            }
                        }
                    }
                    
                    if ((hyperlink.mAnchorLoc == null) && !href2.StartsWith("http", caseSensitive: true)) {
                        long productId = jsonObject.GetAsInt64("productId");
                        hyperlink.mAnchorLoc = _getAnchorLocationFromHREF(href2, productId);
                    }
                }
            }
            return hyperlink;
        }

        /// <summary>
        /// Splits the href on '#'. With "text/ch1.xhtml#v3", anchor v3 is looked up in that file
        /// through the anchor index; if found, the location's anchor is set to the selector
        /// [id="v3"]. A bare file path resolves to the start of that file: a location built from
        /// the file's manifest index, with a word location at word 0 of the file's first block. An
        /// empty path or anchor, more than one '#', an unknown file or a file without blocks gives
        /// null.
        /// </summary>
        private static otDocumentLocation _getAnchorLocationFromHREF(otString href, long productId)
        {
            otArray<otString> components = href.Explode('#');
            
            if (components != null && components.Length() == 2) {
                otString filePath = components.GetAt(0), anchorId = components.GetAt(1);
                
                if ((anchorId.Length() > 0) && (filePath.Length()>0)) {
                    otDocumentLocation anchorLocation = otEPubAnchorIndex.LocationForAnchorAtFilePathInDocument(anchorId, filePath, productId);
                    
                    if (anchorLocation != null) {
                        otString newAnchor = otString.StringWithFormat("[id=\"%1$@\"]", (anchorId ?? (otString)string.Empty).ToPlatformString());
                        anchorLocation.SetAnchor(newAnchor);
                    }
                    
                    return anchorLocation;
                }
            } else if (components != null && components.Length() == 1) {
                otString filePath = components.GetAt(0);
                otEPubResource document = otLibrary.Instance().GetMainEPubFromProductId(productId);
                otEPubManifestItem item = document == null ? null : document.ManifestItemForPathFromRoot(filePath);
                
                // A missing document or a path not in the manifest leaves the index at -1, so the
                // check below rejects both.
                long itemIndex = item == null ? -1 : document.IndexOfFileItem(item);
                otEPubBlockIndex index = document == null ? null : document.GetBlockIndex();
                
                if (itemIndex >= 0 && index != null) {
                    otEPubLocation itemLocation = otEPubLocation.CreateFromPhysicalLocation(productId, itemIndex, 0);

                    otEPubBlockElement element = document.GetBlockIndex().GetFirstBlockInFileIndex(itemIndex);

                    if (element != null) {
                        otEPubWordLocation wordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, element.GetBlockId(), 0);
                        itemLocation.SetWordLocation(wordLocation);
                        
                        wordLocation = null;

                        return itemLocation;
                    }
                }
            }
            
            return null;
        }
    }
}
