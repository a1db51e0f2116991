/*
 * Captures the parsing data behind a hyperlink as a history entry: one dictionary per word, read
 * from the link's data-parse JSON, plus the link's source location and the product id of the
 * document it came from. CreateFromHyperlink and TryCreateFromJson are the two ways in, and both
 * end in the private constructor, which rejects a zero product id and null data or location.
 * ToJsonObject writes the three fields under the same keys that TryCreateFromJson reads back.
 * LoadIntoWebView resets a web view to the context document and runs the script built by
 * GetHtmlFragment. That script carries lexicon entries, glosses, parsing descriptions and Strong's
 * definitions looked up in the library, and renders them through a template.
 */
using System;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.json;
using JetBrains.Annotations;
using core.sybeTor.history.windows;
using core.sybeTor.location;
using core.talleVia.types;
using core.sybeTor.library;
using core.sybeTor.ePub.contentParsing.writers;
using core.sybeTor.ePub.index;
using core.talleVia.exception;
using core.melreTor.webTextView;
using core.melreTor.webTextView.util;
using core.sybeTor.ePub;

namespace core.sybeTor.parsingInfo
{
    /// <summary>
    /// No member writes the three fields outside the constructor, so an instance does not change
    /// after it is built.
    /// </summary>
    internal class otParsingHistoryData : otObject, core.sybeTor.history.IHistoryData
    {
        /// <summary>
        /// One dictionary per word; GetHtmlFragment reads its strongs, gk, lemma-id, lemma and
        /// parse keys, each as a single string or an array.
        /// </summary>
        private otArray<otDictionary> mParsingData;
        /// <summary>
        /// GetHtmlFragment resolves its document through this location's product id, not through
        /// mContextProductId.
        /// </summary>
        private otDocumentLocation mSourceLocation;
        /// <summary>
        /// Never zero, by the constructor check; LoadIntoWebView uses it to choose the document set
        /// on the web view.
        /// </summary>
        private long mContextProductId;

        private void convHelper()
        {
        }

        /// <summary>
        /// Reads the link's data-parse value into per-word dictionaries and takes the link's source
        /// location and the document's product id; the constructor throws if the id is zero or the
        /// location is null.
        /// </summary>
        public static otParsingHistoryData CreateFromHyperlink(otDocument contextDocument, otHyperlinkContext hyperlink)
        {
            otArray<otDictionary> parsingData = ParsingDataFromHyperlink(hyperlink);
            otDocumentLocation sourceLocation = hyperlink.GetSourceLocation();
            return new otParsingHistoryData(contextDocument.GetProductId(), parsingData, sourceLocation);
        }

        private otParsingHistoryData(long contextProductId, otArray<otDictionary> parsingData, otDocumentLocation sourceLocation)
        {
            // TryCreateFromJson tests these same three conditions before calling, so that path
            // returns null instead of reaching these throws.
            if (contextProductId == 0) {
                throw new otException("contextProductId == 0");
            }

            if (parsingData == null) {
                throw new otArgumentNullException("parsingData");
            }

            if (sourceLocation == null) {
                throw new otArgumentNullException("sourceLocation");
            }

            mContextProductId = contextProductId;
            mParsingData = parsingData;
            mSourceLocation = sourceLocation;
        }

        /// <summary>
        /// Key names must match those read in TryCreateFromJson; the product id is written as a
        /// 64-bit integer.
        /// </summary>
        virtual public IJsonObject ToJsonObject()
        {
            IJsonObject ret = otJsonUtility.CreateObject();
            ret.AddValue("parsingData", mParsingData.ToJsonValue());
            ret.AddValue("sourceLocation", mSourceLocation.ToJsonValue());
            ret.AddInt64("contextProductId", mContextProductId);
            return ret;
        }

        virtual public long GetProductId()
        {
            return mContextProductId;
        }

        /// <summary>
        /// Order matters: the page is cleared and marked static and the context document is set
        /// before the fragment script runs, since that script renders into the view's content root.
        /// </summary>
        virtual public void LoadIntoWebView(otWebTextView targetWebView)
        {
            targetWebView.ClearPageContent();
            targetWebView.SetStaticContent(true);
            otDocument document = otLibrary.Instance().GetDocumentFromProductId(mContextProductId);
            targetWebView.SetDocument(document);
            otString fragment = GetHtmlFragment();
            targetWebView.RunJavascriptOnPage(fragment);
        }

        /// <summary>
        /// Returns null rather than throwing when anything is missing or malformed: no parsingData
        /// array, an element that isn't an object converting to a dictionary, a zero
        /// contextProductId, or a sourceLocation that is absent or fails to parse. An empty
        /// parsingData array is accepted and gives an entry with no words.
        /// </summary>
        public static otParsingHistoryData TryCreateFromJson(IJsonObject jsonObject)
        {
            otParsingHistoryData ret = null;
            {
                IJsonArray dataArray = jsonObject.GetArray("parsingData");
                if (dataArray != null) {
                    bool convSuccess = true;
                    otMutableArray<otDictionary> data = new otMutableArray<otDictionary>();
                    // convSuccess in the loop condition stops at the first bad element, and the
                    // partly filled list is then discarded.
                    for (int lcv = 0; convSuccess && (lcv < dataArray.Length()); lcv++) {
                        IJsonObject dataObj = dataArray.GetObject(lcv);
                        if (dataObj != null) {
                            otDictionary dataObjDict = dataObj.ToOtObject() as otDictionary;
                            if (dataObjDict != null) {
                                data.Append(dataObjDict);
                            }
                            else {
                                convSuccess = false;
                            }
                        }
                        else {
                            convSuccess = false;
                        }
                    }
                    if (convSuccess) {
                        // A zero id is rejected here, matching the constructor's rule.
                        long contextProductId = jsonObject.GetAsInt64("contextProductId");
                        if (contextProductId != 0) {
                            IJsonObject sourceLocationObj = jsonObject.GetObject("sourceLocation");
                            if (sourceLocationObj != null) {
                                otDocumentLocation sourceLocation = otDocumentLocation.TryCreateFromJson(sourceLocationObj);
                                if (sourceLocation != null) {
                                    ret = new otParsingHistoryData(contextProductId, data, sourceLocation);
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        private static otArray<otDictionary> ParsingDataFromHyperlink(otHyperlinkContext hyperlink)
        {
            // The hyperlink data is read as a JSON object holding a data-parse value, which the
            // otObject overload below then normalizes.
            return ParsingDataForParsingTag((hyperlink.GetHyperlinkData() as IJsonObject).GetValue("data-parse").ToOtObject());
        }

        /// <summary>
        /// For callers holding the raw attribute text: parses it as JSON, then normalizes it with
        /// the overload below.
        /// </summary>
        public static otArray<otDictionary> ParsingDataForParsingTag(otString parsingData)
        {
            return ParsingDataForParsingTag(otJsonUtility.Parse(parsingData.ToPlatformString()).ToOtObject());
        }
        
        /// <summary>
        /// Always returns a list, never null. An array keeps only its dictionary elements, in
        /// order, and silently drops the rest; a lone dictionary becomes a one-element list;
        /// anything else gives an empty list. Example: [{a}, "x", {b}] yields two dictionaries.
        /// </summary>
        public static otArray<otDictionary> ParsingDataForParsingTag(otObject parsingData)
        {
            otMutableArray<otDictionary> ret = new otMutableArray<otDictionary>();

            // the declared type of the object should be an array, but it often isn't.
            otArray<otObject> dataArray = parsingData as otArray<otObject>;
            if (dataArray != null) {
                for (int lcv = 0; lcv < dataArray.Length(); lcv++) {
                    otObject item = dataArray.GetAt(lcv);
                    if (item is otDictionary) {
                        otDictionary itemDict = item as otDictionary;
                        ret.Append(itemDict);
                    }
                }
            }
            else {
                otDictionary dataDict = parsingData as otDictionary;
                if (dataDict != null) {
                    ret.Append(dataDict);
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Builds the JavaScript that LoadIntoWebView runs: CSS for each dictionary consulted,
        /// followed by a call that renders the parsing template with a JSON array holding one
        /// object per word, in mParsingData order.
        /// </summary>
        virtual public otString GetHtmlFragment()
        {
            otArray<otDictionary> parsingData = mParsingData;

            otDocumentLocation sourceLocation = mSourceLocation;
            // The document comes from the source location's product id; if the library returns
            // none, the result is an empty script.
            otDocument contextDocument = otLibrary.Instance().GetDocumentFromProductId(sourceLocation.GetProductId());

            if (parsingData == null || contextDocument == null) {
                return otString.StringWithWChars("");
            }

            // Collects every lexicon and Strong's dictionary consulted, repeats included; the CSS
            // step at the end deduplicates them by product id.
            otMutableArray<otDocument> includedDictionaries = new otMutableArray<otDocument>();
            otEPubResource parentResource = contextDocument.GetMainEPubResource();
            otEPubLexemesIndex lexemeIndex = null;
            otEPubParsingsIndex parsingIndex = null;
            // Without a main ePub resource both indexes stay null, so lexicon lookups, glosses and
            // parsing descriptions are skipped, though the Strong's fallback below can still use
            // the default dictionary.
            if (parentResource != null) {
                lexemeIndex = parentResource.GetLexemesIndex();
                parsingIndex = parentResource.GetParsingsIndex();
            }

            otMutableString jsonStr;
            IJsonArray ret = otJsonUtility.CreateArray();

            // Each word's object is added to the result before it is filled, so its position
            // matches the word's index even when later lookups add nothing.
            for (int word = 0; word < parsingData.Length(); word++) {
                IJsonObject dataItem = otJsonUtility.CreateObject();
                dataItem.AddBoolean("showSearch", true);
                ret.AddObject(dataItem);

                otDictionary item = parsingData.GetAt(word);
                // strongs and gk accept either a single string or an array of strings; a missing
                // key or any other type leaves the list empty.
                otMutableArray<otString> strongs = new otMutableArray<otString>();
                IString strongsStr = item.GetValueForKey("strongs") as IString;
                if (strongsStr != null) {
                    strongs.Append(strongsStr.ToOTString());
                }
                else {
                    otArray<otObject> strongsArray = item.GetValueForKey("strongs") as otArray<otObject>;
                    if (strongsArray != null) {
                        for (int lcv = 0; lcv < strongsArray.Length(); lcv++) {
                            IString lcvStrongsStr = strongsArray.GetAt(lcv) as IString;
                            strongs.Append(lcvStrongsStr.ToOTString());
                        }
                    }
                }

                otMutableArray<otString> gk = new otMutableArray<otString>();
                IString gkStr = item.GetValueForKey("gk") as IString;
                if (gkStr != null) {
                    gk.Append(gkStr.ToOTString());
                }
                else {
                    otArray<otObject> gkArray = item.GetValueForKey("gk") as otArray<otObject>;
                    if (gkArray != null) {
                        for (int lcv = 0; lcv < gkArray.Length(); lcv++) {
                            IString lcvGkStr = (IString)gkArray.GetAt(lcv);
                            gk.Append(lcvGkStr.ToOTString());
                        }
                    }
                }

                // lemma-id, lemma and parse are normalized to arrays: a single string becomes a
                // one-element array, while a missing key or another type leaves the array null,
                // which skips the sections that use it.
                otObject lemmaIDVal = item.GetValueForKey("lemma-id");
                otArray<otObject> lemmaIDValArray = lemmaIDVal as otArray<otObject>;
                if (lemmaIDValArray == null) {
                    if (lemmaIDVal is IString) {
                        otMutableArray<otObject> newLemmaID = new otMutableArray<otObject>();
                        newLemmaID.Append(lemmaIDVal);
                        lemmaIDValArray = newLemmaID;
                    }
                }

                otObject lemmaVal = item.GetValueForKey("lemma");
                otArray<otObject> lemmaValArray = lemmaVal as otArray<otObject>;
                if (lemmaValArray == null) {
                    if (lemmaVal is IString) {
                        otMutableArray<otObject> newLemma = new otMutableArray<otObject>();
                        newLemma.Append(lemmaVal);
                        lemmaValArray = newLemma;
                    }
                }

                otObject parseVal = item.GetValueForKey("parse");
                otArray<otObject> parseValArray = parseVal as otArray<otObject>;
                if (parseValArray == null) {
                    if (parseVal is IString) {
                        otMutableArray<otObject> newParse = new otMutableArray<otObject>();
                        newParse.Append(parseVal);
                        parseValArray = newParse;
                    }
                }

                dataItem.AddInt64("prodId", contextDocument.GetProductId());
                
                if (lemmaValArray != null) {
                    IJsonArray lemmas = otJsonUtility.CreateArray();
                    // One titleAndBody object is shared by every lemma of this word, so the
                    // lexicon path contributes at most one definition entry per word.
                    IJsonObject titleAndBody = otJsonUtility.CreateObject();
                    for (int lcv = 0; lcv < lemmaValArray.Length(); lcv++) {
                        IString lemma = (IString)lemmaValArray.GetAt(lcv);
                        otMutableString lemmaMutableCopy = lemma.ToOTMutableString();
                        // searchForm is a separate copy converted to display form;
                        // lemmaMutableCopy keeps the given text for lookups and may gain a marker
                        // below.
                        otMutableString searchFormCopy = lemma.ToOTMutableString();
                        searchFormCopy.ConvertToDisplayForm();
                        IJsonObject innerLemma = otJsonUtility.CreateObject();
                        innerLemma.AddString("lemma", lemmaMutableCopy.ToPlatformString());
                        innerLemma.AddString("searchForm", searchFormCopy.ToPlatformString());
                        // isHebrew and isGreek are written as the strings "true" and "false", not
                        // as JSON booleans.
                        innerLemma.AddString("isHebrew", otStringExtensions.ContainsHebrew(lemmaMutableCopy) ? "true" : "false");
                        innerLemma.AddString("isGreek", otStringExtensions.ContainsGreek(lemmaMutableCopy) ? "true" : "false");
                        lemmas.AddObject(innerLemma);

                        if (lexemeIndex != null) {
                            // Marker step: if the lemma doesn't already end in '@' or '%' and the
                            // first parse code starts with one of them, that character is appended
                            // to the lookup copy. Example: lemma ab with parse @x gives the lookup
                            // key ab@. Only the first parse code is consulted, and the "lemma"
                            // field above was written before this append.
                            if (parseValArray != null && parseValArray.Length() > 0) {
                                IString parse = parseValArray.GetAt(0) as IString;
                                if (parse != null) {
                                    if (parse.Length() > 0) {
                                        bool hasMarkerEnd = otStringExtensions.EndsWith(lemmaMutableCopy, "@", false);
                                        if (!hasMarkerEnd) {
                                            hasMarkerEnd = otStringExtensions.EndsWith(lemmaMutableCopy, "%", false);
                                        }
                                        if (!hasMarkerEnd) {
                                            char firstChr = (char)parse.CharAt(0);
                                            if ((firstChr == '@') || (firstChr == '%')) {
                                                lemmaMutableCopy.Append(firstChr);
                                            }
                                        }
                                    }
                                }
                            }

                            // The lexicon is the parent resource's default dictionary; once found,
                            // it is recorded for CSS even if no anchor is found.
                            otDocument lexicon = otLibrary.Instance().GetDocumentFromProductId(parentResource.GetDefaultDictionaryId());
                            if (lexicon != null) {
                                includedDictionaries.Append(lexicon);
                                otMutableString lexiconAnchor = null;
                                // Ids are used only when there are at least as many as lemmas,
                                // which keeps GetAt(lcv) in range. Example: two lemmas with one id
                                // fall back to lemma-text lookup for both.
                                if ((lemmaIDValArray != null) && (lemmaIDValArray.Length() >= lemmaValArray.Length())) {
                                    IString lexemeId = lemmaIDValArray.GetAt(lcv) as IString;
                                    lexiconAnchor = lexemeIndex.GetLexiconAnchorForLexemeId(lexemeId, sourceLocation);
                                }
                                else {
                                    lexiconAnchor = lexemeIndex.GetLexiconAnchorForLexeme(lemmaMutableCopy, sourceLocation);
                                }
                                if (lexiconAnchor != null) {
                                    otString title = lexicon.GetAbbreviatedTitle();
                                    // The abbreviated title is preferred; a null or empty one
                                    // falls back to the full title.
                                    if (title == null || title.Length() <= 0) {
                                        title = lexicon.GetTitle();
                                    }
                                    if (title != null) {
                                        titleAndBody.AddString("title", title.ToPlatformString());
                                    }
                                    // The lex_ prefix is added to the anchor returned by the index
                                    // before the resource is asked for its location.
                                    lexiconAnchor.Prepend("lex_");

                                    if (parentResource != null) {
                                        otMutableString body = otMutableString.CreateMutableString();
                                        // When no location comes back, whatever the call left in
                                        // body becomes the content instead.
                                        otDocumentLocation l = parentResource.GetLocationForAnchorFromDefaultDictionary(lexiconAnchor.ToOTString(), body);
                                        if (l != null) {
                                            // A found entry supplies rendered content from its
                                            // physical ePub location, plus the prefixed anchor and
                                            // the lexeme key used for the lookup.
                                            string content = otWebViewStaticFragment.Create(l.GetPhysicalLocationAsEPubLocation(), 100);
                                            titleAndBody.AddString("content", content);
                                            titleAndBody.AddString("lexiconAnchor", lexiconAnchor.ToPlatformString());
                                            titleAndBody.AddString("lexeme", lemmaMutableCopy.ToPlatformString());
                                        }
                                        else {
                                            titleAndBody.AddString("content", body.ToPlatformString());
                                        }
                                    }
                                    else {
                                        otString body = otString.StringWithFormat("Could not find the linked lexicon, \"%1$@\".", title.ToPlatformString());
                                        titleAndBody.AddString("content", body.ToPlatformString());
                                    }
                                }
                            }

                            // add gloss
                            if (dataItem.GetObject("gloss") == null) {
                                // The gloss follows the same id-or-text rule as the anchor lookup;
                                // a gloss equal to the text NULL is dropped rather than shown.
                                otMutableString gloss = null;
                                if ((lemmaIDValArray != null) && (lemmaIDValArray.Length() >= lemmaValArray.Length())) {
                                    IString lemmaID = lemmaIDValArray.GetAt(lcv) as IString;
                                    gloss = lexemeIndex.GetGlossForLexemeId(lemmaID);
                                }
                                else {
                                    gloss = lexemeIndex.GetGlossForLexeme(lemmaMutableCopy);
                                }
                                if (gloss != null && !gloss.Equals("NULL", false)) {
                                    string glossHTML = otWebViewStaticFragment.Create(gloss.ToPlatformString());
                                    dataItem.AddString("gloss", glossHTML);
                                }
                            }
                        }
                    }
                    // Empty arrays are left out of the word object, here and for definition,
                    // parsing, gk and strongs below.
                    if (lemmas.Length() > 0) {
                        dataItem.AddArray("lemmas", lemmas);
                    }

                    if (titleAndBody.GetKeys().Length() > 0) {
                        IJsonArray definition = otJsonUtility.CreateArray();
                        definition.AddObject(titleAndBody);
                        dataItem.AddArray("definition", definition);
                    }
                }

                // Every string parse code is emitted with its code, and a description is added
                // only when the parsings index expands it; non-string entries are skipped.
                if (parseValArray != null) {
                    IJsonArray parsings = otJsonUtility.CreateArray();
                    for (int lcv = 0; lcv < parseValArray.Length(); lcv++) {
                        IString parse = parseValArray.GetAt(lcv) as IString;
                        if (parse != null) {
                            otString parseExpansion = null;
                            if (parsingIndex != null) {
                                parseExpansion = parsingIndex.GetParsingsForCode(parse);
                            }
                            IJsonObject innerParsing = otJsonUtility.CreateObject();
                            if (parseExpansion != null) {
                                string content = otWebViewStaticFragment.Create(parseExpansion.ToPlatformString());
                                innerParsing.AddString("description", content);
                            }
                            innerParsing.AddString("code", parse.ToPlatformString());
                            parsings.AddObject(innerParsing);
                        }
                    }
                    if (parsings.Length() > 0) {
                        dataItem.AddArray("parsing", parsings);
                    }
                }

                if (gk.Length() > 0) {
                    IJsonArray gkJSON = (IJsonArray)gk.ToJsonValue();
                    dataItem.AddArray("gk", gkJSON);
                }

                if (strongs.Length() > 0) {
                    IJsonArray strongsJSON = (IJsonArray)strongs.ToJsonValue();
                    dataItem.AddArray("strongs", strongsJSON);
                }

                #region if we have strongs to look up, but no titleAndBody yet, try looking up the original Strongs dictionary
                // This fallback runs for words that have Strong's numbers but no definition from
                // the lexicon path, including words whose lexicon lookup wrote nothing.
                if (strongs.Length() > 0 && dataItem.GetArray("definition") == null) {
                    IJsonArray definitionArray = otJsonUtility.CreateArray();
                    otDocument strongsDocument = null;
                    // The parent resource's Strong's dictionary is tried first; the fixed default
                    // product id is used when there is no parent or the library returns nothing
                    // for it.
                    if (parentResource != null) {
                        strongsDocument = otLibrary.Instance().GetDocumentFromProductId(parentResource.GetStrongsDictionaryId());
                    }

                    if (strongsDocument == null) {
                        strongsDocument = otLibrary.Instance().GetDocumentFromProductId(DEFAULT_STRONGS_DICTIONARY_PRODUCT_ID);
                    }

                    // Only a document with a main ePub resource is used and recorded for CSS;
                    // otherwise a single "Could not find" message becomes the word's definition.
                    if (strongsDocument != null && strongsDocument.GetMainEPubResource() != null) {
                        includedDictionaries.Append(strongsDocument);
                        
                        otEPubDictionaryData strongsDictionary = strongsDocument.GetMainEPubResource().GetDictionaryData();
                        if (strongsDictionary != null) {
                            // look up by Strong's number first
                            for (int lcv = 0; lcv < strongs.Length(); lcv++) {
                                // Each Strong's number that is found gives its own definition
                                // entry, with the number serving as both anchor and lexeme.
                                otString strong = strongs.GetAt(lcv);
                                otDocumentLocation l = strongsDictionary.GetLocationForWord(strong.ToOTString());
                                if (l != null) {
                                    IJsonObject innerDefinition = otJsonUtility.CreateObject();
                                    innerDefinition.AddString("title", "Dictionary Definition");
                                    string content = otWebViewStaticFragment.Create(l.GetPhysicalLocationAsEPubLocation(), 100);
                                    innerDefinition.AddString("content", content);
                                    innerDefinition.AddString("lexiconAnchor", strong.ToPlatformString());
                                    innerDefinition.AddString("lexeme", strong.ToPlatformString());
                                    definitionArray.AddObject(innerDefinition);
                                }
                            }

                            // if we did not get a definition, look up by lemma
                            if (definitionArray.Length() == 0 && lemmaValArray != null) {
                                // Lemmas are tried only when no number matched. Each one is looked
                                // up as given, then in search-index form.
                                for (int lcv = 0; lcv < lemmaValArray.Length(); lcv++) {
                                    IString lemma = lemmaValArray.GetAt(lcv) as IString;
                                    if (lemma != null) {
                                        otDocumentLocation l = strongsDictionary.GetLocationForWord(lemma.ToOTString());
                                        if (l == null) {
                                            otMutableString mutableLemma = lemma.ToOTMutableString();
                                            mutableLemma.ConvertStringToSearchIndexForm();
                                            l = strongsDictionary.GetLocationForWord(mutableLemma.ToOTString());
                                            // From here on the converted form is the text written
                                            // as anchor and lexeme, when this second lookup
                                            // succeeds.
                                            lemma = mutableLemma;
                                        }
                                        if (l != null) {
                                            IJsonObject innerDefinition = otJsonUtility.CreateObject();
                                            innerDefinition.AddString("title", "Dictionary Definition");
                                            string content = otWebViewStaticFragment.Create(l.GetPhysicalLocationAsEPubLocation(), 100);
                                            innerDefinition.AddString("content", content);
                                            innerDefinition.AddString("lexiconAnchor", lemma.ToPlatformString());
                                            innerDefinition.AddString("lexeme", lemma.ToPlatformString());
                                            definitionArray.AddObject(innerDefinition);
                                        }
                                    }
                                }
                            }
                        }
                        else {
                            // A document without dictionary data yields a single message entry
                            // instead of definitions.
                            IJsonObject innerDefinition = otJsonUtility.CreateObject();
                            innerDefinition.AddString("content", "The linked dictionary is invalid.  Please try downloading it again.");
                            definitionArray.AddObject(innerDefinition);
                        }
                    }
                    else {
                        IJsonObject innerDefinition = otJsonUtility.CreateObject();
                        innerDefinition.AddString("content", "Could not find the dictionary.");
                        definitionArray.AddObject(innerDefinition);
                    }
                    // The definition array is attached even when nothing matched and it is empty.
                    dataItem.AddArray("definition", definitionArray);
                }
                #endregion
            }

            IJsonArray jsonArray = (IJsonArray)ret;
            jsonStr = otMutableString.CreateMutableString();

            // Dictionaries were recorded once per lookup, so product ids are checked to emit each
            // one's CSS only once, in first-use order. Example: a lexicon used for three lemmas
            // plus one Strong's dictionary give two CSS blocks.
            if (includedDictionaries.Length() > 0) {
                otMutableArray<otInt64> includedDictionaryProductIDs = new otMutableArray<otInt64>();

                for (int lcv = 0; lcv < includedDictionaries.Length(); lcv++) {
                    otDocument dict = includedDictionaries.GetAt(lcv);
                    otInt64 productID = otInt64.Int64WithValue(dict.GetProductId());
                    bool containsDictID = includedDictionaryProductIDs.ContainsObject(productID);
                    if (!containsDictID) {
                        includedDictionaryProductIDs.Append(productID);

                        otEPubResource r = dict.GetMainEPubResource();

                        if (r != null) {
                            // The CSS is tagged with a name built from the resource's product id:
                            // style_pid_ followed by the id.
                            otString additionalCSS = otJavascriptManager.CssReady(r.GetDocumentCSS(), otString.StringWithFormat("style_pid_%1$lli", r.GetProductId()));
                            jsonStr.Append((string)additionalCSS, -1);
                        }
                    }
                }
            }

            // The word array is serialized into a call that renders parsing.ejs into the web
            // view's content root and then notifies the view that content was added; any CSS built
            // above comes first in the script.
            jsonStr.AppendFormat("new EJS({url: 'parsing.ejs'}).update(webTextView.contentRoot(), %1$@);webTextView._onContentAdded();", jsonArray.Stringify().ToPlatformString());

            return jsonStr.ToOTString();
        }

        /// <summary>
        /// Fallback Strong's dictionary product id, used as described above.
        /// </summary>
        private static long DEFAULT_STRONGS_DICTIONARY_PRODUCT_ID = 21247;
    }
}
