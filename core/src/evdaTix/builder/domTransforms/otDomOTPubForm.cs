/*
 * Walks the body of a DOM tree depth-first and rewrites it in place. Sections get sequential
 * data-rgloc ids, and data-strongs is turned into a data-parse JSON array. data-parse entries are
 * given missing lemmas and checked against a fixed key set, and images that are not inside a link
 * are wrapped in an a element pointing at their src. The id counter and the lemma dictionary are
 * instance state, so ids keep rising across repeated Transform calls on one instance, and the
 * lookup table is loaded from SQLite once, on first need.
 */
using System;
using core.otData.sql;
using core.talleVia.json;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;

namespace core.evdaTix.builder.domTransforms
{

    internal class otDomOTPubForm : otObject
    {
        /// <summary>
        /// Starts the id counter at zero; the null dictionary is what tells GetLemmaForStrongs that
        /// the table has not been loaded yet.
        /// </summary>
        public otDomOTPubForm()
        {
            this.mNextIDForResourceGuideLocations = 0L;
            this.mStrongToLemmaDict = null;
            this.mStrongsToLemmaDb = null;
        }

        /// <summary>
        /// Mutates the tree in place and does nothing when the tree has no body element.
        /// </summary>
        public virtual void Transform(otDomTree tree)
        {
            otXmlElement bodyElement = tree.GetBodyElement();
            if (bodyElement != null)
            {
                this._modify(bodyElement);
            }
        }

        /// <summary>
        /// Handles the element's own attributes first and then recurses into each child that is an
        /// element. data-strongs is converted before the data-parse step, so the attribute written
        /// here is filled in and validated in the same pass.
        /// </summary>
        private void _modify(otXmlElement element)
        {
            if (element.GetName().Equals("section", StringComparison.OrdinalIgnoreCase) && element.GetAttr("data-type") != null)
            {
                // data-type may hold several comma-separated types, and each is judged separately.
                // With "map, chart" and no image source, two ids are consumed (say 0 then 1), and
                // the attribute ends as "1" because the second SetAttr overwrites the first.
                otArray<otString> dataTypes = otString.StringWithWChars(element.GetAttr("data-type")).Explode(',');
                for (int i = 0; i < dataTypes.Length(); i++)
                {
                    otMutableString dataType = dataTypes.GetAt(i).ToOTMutableString();
                    dataType.TrimWhitespace();
                    // Kind 1 is the default, so any type not matched below (for example "foo")
                    // also receives an id. Only cross_ref_group (kind 3) and map, chart or image
                    // with an image source (kind 2) get none.
                    int sectionKind = 1;
                    if (dataType.Equals("map", true))
                    {
                        sectionKind = ((evdaTix.FindImageSource(element) == null) ? 1 : 2);
                    }
                    else if (dataType.Equals("cross_ref_group", true))
                    {
                        sectionKind = 3;
                    }
                    else if (dataType.Equals("chart", true))
                    {
                        sectionKind = ((evdaTix.FindImageSource(element) == null) ? 1 : 2);
                    }
                    else if (dataType.Equals("image", true))
                    {
                        sectionKind = ((evdaTix.FindImageSource(element) == null) ? 1 : 2);
                    }
                    if (sectionKind == 1)
                    {
                        string format = "%1$lli";
                        object[] args = new object[1];
                        // Post-increment: the first qualifying section gets 0, the next gets 1,
                        // and so on.
                        args[0] = this.mNextIDForResourceGuideLocations++;
                        otString locationId = otString.CreateStringWithFormat(format, args);
                        element.SetAttr("data-rgloc", locationId.ToPlatformString());
                    }
                }
            }
            if (element.GetAttr("data-strongs") != null)
            {
                if (element.GetAttr("data-parse") != null)
                {
                    // The two attributes are mutually exclusive; the build aborts rather than
                    // merging them.
                    throw new evdaTixException(otMutableString.MutableStringWithFormat("ERROR: Tag has both data-strongs and data-parse attributes in it.  You can not have both a data-strong and data-parse attribute in a tag.  If you have a data-parse attribute in tag you need to include the data-strong data in the data-parse attribute. Tag: %1$@", new object[]
                    {
                        element.GetName()
                    }));
                }
                otArray<otString> strongsList = otString.StringWithWChars(element.GetAttr("data-strongs")).Explode(' ');
                if (strongsList != null)
                {
                    otMutableArray<otDictionary> parseEntries = new otMutableArray<otDictionary>();
                    for (int j = 0; j < strongsList.Length(); j++)
                    {
                        otString strongs = strongsList.GetAt(j);
                        // Each generated entry holds only a strongs value; the data-parse step
                        // just below adds a lemma when one is found.
                        otDictionary entry = new otDictionary();
                        entry.SetValueForKey("strongs", strongs);
                        parseEntries.Append(entry);
                    }
                    otString parseJson = parseEntries.ToJsonValue().Stringify();
                    element.SetAttr("data-parse", parseJson.ToPlatformString());
                }
            }
            if (element.GetAttr("data-parse") != null)
            {
                // The attribute JSON is parsed and passed through ParsingDataForParsingTag, and
                // the resulting array is what is checked and written back.
                otArray<otDictionary> parsingData = core.sybeTor.parsingInfo.otParsingHistoryData.ParsingDataForParsingTag(otJsonUtility.Parse(element.GetAttr("data-parse")).ToOtObject());
                for (int k = 0; k < parsingData.Length(); k++)
                {
                    otDictionary parseEntry = parsingData.GetAt(k);
                    otString strongsValue = parseEntry.GetValueForKey("strongs") as otString;
                    otObject lemma = parseEntry.GetValueForKey("lemma");
                    // A lemma is looked up only when the entry has a strongs string and no lemma,
                    // so an existing lemma is kept. If the lookup finds nothing, no lemma key is
                    // added.
                    if (strongsValue != null && lemma == null)
                    {
                        otMutableString lemmaForStrongs = this.GetLemmaForStrongs(strongsValue.ToOTMutableString());
                        if (lemmaForStrongs != null)
                        {
                            parseEntry.SetValueForKey("lemma", lemmaForStrongs);
                        }
                    }
                    otArray<otObject> keys = parseEntry.GetKeys();
                    // A null key array is reported as an empty dictionary and stops the build.
                    if (keys == null)
                    {
                        throw new evdaTixException(otString.StringWithFormat("data-parse contains an empty JSON dictionary. %1$@", new object[]
                        {
                            element.GetAttr("data-parse")
                        }).ToPlatformString());
                    }
                    for (int l = 0; l < keys.Length(); l++)
                    {
                        IString key = keys.GetAt(l) as IString;
                        if (key == null)
                        {
                            throw new evdaTixException(otString.StringWithFormat("data-parse contains a key that is not a string. %1$@", new object[]
                            {
                                element.GetAttr("data-parse")
                            }).ToPlatformString());
                        }
                        // Only these five keys are accepted; any other key aborts the build with
                        // the offending JSON in the message.
                        if (!key.Equals("lemma", true) && !key.Equals("gk", true) && !key.Equals("lemma-id", true) && !key.Equals("parse", true) && !key.Equals("strongs", true))
                        {
                            throw new evdaTixException(otString.StringWithFormat("data-parse contains a unknown key \"%1$@\" in %2$@", new object[]
                            {
                                key.ToPlatformString(),
                                element.GetAttr("data-parse")
                            }).ToPlatformString());
                        }
                    }
                }
                // Written back from parsingData so that lemmas added above are kept in the
                // attribute.
                otString parsingJson = parsingData.ToJsonValue().Stringify();
                element.SetAttr("data-parse", parsingJson.ToPlatformString());
            }
            if (element.GetName().Equals("img", StringComparison.OrdinalIgnoreCase))
            {
                bool insideLink = false;
                otXmlElement ancestor = element.GetParent();
                // Searches every ancestor, not only the direct parent, so an image at any depth
                // under an a is left alone.
                while (ancestor != null && !insideLink)
                {
                    if (ancestor.GetName().Equals("a", StringComparison.OrdinalIgnoreCase))
                    {
                        insideLink = true;
                    }
                    ancestor = ancestor.GetParent();
                }
                if (!insideLink)
                {
                    string attr = element.GetAttr("data-nolink");
                    // Wrapping happens when data-nolink is absent or "false"; any other value,
                    // such as "true", suppresses it.
                    if (attr == null || attr.Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        ancestor = element.GetParent();
                        otXmlElement link = new otXmlElement("a", null);
                        link.SetAttr("href", element.GetAttr("src"));
                        // The link is inserted at the image's position first and the image is then
                        // moved into it, so the image keeps its place in the document.
                        ancestor.InsertBefore(link, element);
                        link.AppendChild(element);
                    }
                }
            }
            otArray<otXmlNode> children = element.GetChildren();
            // The child count is read once before the loop.
            int childCount = children.Length();
            for (int m = 0; m < childCount; m++)
            {
                otXmlElement child = children.GetAt(m) as otXmlElement;
                if (child != null)
                {
                    this._modify(child);
                }
            }
        }

        /// <summary>
        /// Returns the lemma for a strongs value, or null when the table has no entry. Matching
        /// ignores case because both the table keys and the argument are lowercased; note that the
        /// argument itself is lowercased in place.
        /// </summary>
        private otMutableString GetLemmaForStrongs(otMutableString strongs)
        {
            if (this.mStrongToLemmaDict == null)
            {
                this.mStrongsToLemmaDb = null;
                core.talleVia.storage.IStorageFile file = core.talleVia.storage.otApplicationData.Instance().GetInstallFolder().GetFolder("resources").GetFile("strongs_to_lemma.sqlite");
                this.mStrongsToLemmaDb = otSQLDatabase.Create(core.deprecated.dortaRia.common.otEnum.TextEncodingType.Encoding_UTF_8);
                // A nonzero result from Open is treated as failure and stops the build.
                if (this.mStrongsToLemmaDb.Open(file, 1) != 0)
                {
                    throw new evdaTixException("Could not open strongs_to_lemma.sqlite");
                }
                this.mStrongToLemmaDict = new otDictionary();
                // Every row is loaded into memory. When two rows differ only in case, the later
                // row overwrites the earlier one after lowercasing.
                ISQLCursor cursor = this.mStrongsToLemmaDb.CreateCursorFromQuery("SELECT strongs, lemma  FROM strongs_to_lemma");
                while (cursor.Next())
                {
                    otMutableString key = otMutableString.CreateMutableString(cursor.GetStringAtCol(0));
                    otMutableString value = otMutableString.CreateMutableString(cursor.GetStringAtCol(1));
                    key.ToLowerCase();
                    this.mStrongToLemmaDict.SetValueForKey(key, value);
                }
            }
            strongs.ToLowerCase();
            return this.mStrongToLemmaDict.GetValueForKey(strongs) as otMutableString;
        }

        /// <summary>
        /// Next value for data-rgloc; it is never reset by Transform.
        /// </summary>
        private long mNextIDForResourceGuideLocations;
        /// <summary>
        /// Lowercased strongs to lemma map, null until first use.
        /// </summary>
        private otDictionary mStrongToLemmaDict;
        /// <summary>
        /// Database handle used to fill the dictionary; it is left open afterwards.
        /// </summary>
        private otSQLDatabase mStrongsToLemmaDb;
    }
}
