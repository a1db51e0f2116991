/*
 * Collects related content for verse ranges and lookup terms: entities, content locations, user
 * notes, tags and book links. It also builds fast verse index files from content databases. A
 * lazily created shared instance owns one entity database and one content location database, and
 * each is created the first time its getter is called. The async interface methods wrap the
 * synchronous queries in Task.Run. A verse-range query sanitizes and checks the range, expands it
 * into ordered verse locations, and asks getContentForSection for one display group per enabled
 * section, dropping groups with nothing visible and ending with a store-link group. Displayables
 * can also be written out as data strings and rebuilt from data dictionaries.
 */
namespace core.pelteTo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using core.deprecated.dortaRia.common;
    using core.sybeTor.annotations;
    using core.sybeTor.bibleInfo;
    using core.sybeTor.ePub;
    using core.sybeTor.library;
    using core.sybeTor.location;
    using core.sybeTor.parsingInfo;
    using core.sybeTor.util;
    using core.otData.sql;
    using core.pelmeTia;
    using core.talleVia.image;
    using core.talleVia.prideDexs;
    using core.talleVia.prideDexs.windows;
    using core.talleVia.storage;
    using core.talleVia.types;
    using core.talleVia.util;
    using core.pelteTo.displayable;
    using core.pelteTo.entity;
    using core.pelteTo.location;
    using core.pelteTo.sections;

    /// <summary>
    /// Implements IRCRelatedContent explicitly for note-transfer callers, while the public virtual
    /// methods carry the verse-range and document queries; both paths share the two lazily created
    /// database fields declared below.
    /// </summary>
    internal class RCRelatedContent : otObject, IRCRelatedContent
    {

        #region Interface for Note Transfer...

        // Get all entities in EntityDB: Returns type core.pelteTo.entity.IRCEntity
        // - Call from Background Thread
        System.Threading.Tasks.Task<System.Collections.Generic.IList<core.pelteTo.entity.IRCEntity>> IRCRelatedContent.GetAllEntitiesAsync()
        {
            // Runs on the thread pool and returns null, not an empty list, both when the entity
            // database is not installed and when it yields no array, so callers must test for
            // null.
            return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.pelteTo.entity.IRCEntity>>(() =>
            {
                core.pelteTo.entity.RCEntityDatabase entityDatabase = this.GetEntityDatabase();
                if (!entityDatabase.IsEntityDatabaseInstalled())
                {
                    return null;
                }

                core.talleVia.util.otArray<core.pelteTo.entity.RCEntity> array = entityDatabase.GetAllEntities();

                if (array == null)
                {
                    return null;
                }

                // Each RCEntity is cast to the interface type and ToList builds a new List from
                // them for the caller.
                return array.Cast<core.pelteTo.entity.IRCEntity>().ToList<core.pelteTo.entity.IRCEntity>();
            });
        }

        // Get entities matching the text from the Entity DB: Returns type core.pelteTo.entity.IRCEntity
        // - Call from Background Thread
        System.Threading.Tasks.Task<System.Collections.Generic.IList<core.pelteTo.entity.IRCEntity>> IRCRelatedContent.GetEntitiesMatchingTextAsync(string text)
        {
            return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.pelteTo.entity.IRCEntity>>(() =>
            {
                // Converts the text to otString and lists every entity the entity database returns
                // for that word.
                var query = this.GetEntityDatabase().GetEntitiesForWord((otString)text).ToList<core.pelteTo.entity.IRCEntity>();
                return query;
            });
        }

        // Get entities from verse range: Returns IRCDisplayableGroup
        // - Call from Background Thread
        System.Threading.Tasks.Task<System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup>> IRCRelatedContent.GetRelatedContentAsync(core.sybeTor.location.IVerseLocation start, core.sybeTor.location.IVerseLocation end)
        {
            return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup>>(() =>
            {
                // Requests the study-guide section layout with hit counts in section headers and
                // without no-hit placeholders; the 20 given here does not limit each section,
                // because that overload forwards a fixed 5, and header counts make entities be
                // fetched without a limit.
                return Instance().GetRelatedContentForVerseRangeWithStudyGuideConfiguration((otVerseLocation)start, (otVerseLocation)end, 20, true, false, false).ToList<core.pelteTo.displayable.IRCDisplayableGroup>();
            });
        }

        // Get RC content for entity: Returns IRCDisplayableGroup
        // - Calls entity.GetContentLocations() to get the content.
        // - Call from Background Thread
        System.Threading.Tasks.Task<System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup>> IRCRelatedContent.GetContentFromEntityAsync(core.pelteTo.entity.IRCEntity entity)
        {
            return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup>>(() =>
            {
                // The entity resolves its own content locations; this wrapper only moves the call
                // onto the thread pool.
                return entity.GetContentLocations();

            });
        }

        // Get RC content from a Word-Study link: Returns IRCDisplayableGroup
        // - Call from Background Thread
        System.Threading.Tasks.Task<IList<core.pelteTo.displayable.IRCDisplayableGroup>> IRCRelatedContent.GetContentFromLookupLinkAsync(core.pelteTo.displayable.IRCLookupLink entity)
        {
            return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup>>(() =>
            {
                // Looks up the link's text in the content location database, passing the link's
                // own entity-match flag followed by true and false for the other two options.
                return this.GetContentLocationDatabase().GetLocationsForWord((otString)entity.GetLookupText(), entity.GetCheckForEntityMatches(), true, false).ToList<core.pelteTo.displayable.IRCDisplayableGroup>();
            });
        }

        // Get content from a book link: Returns IRCDisplayableGroup
        // - Call from Background Thread
        System.Threading.Tasks.Task<IList<core.pelteTo.displayable.IRCDisplayableGroup>> IRCRelatedContent.GetContentFromBookLinkAsync(core.pelteTo.displayable.IRCBookLink bookLink, core.sybeTor.location.IVerseLocation start, core.sybeTor.location.IVerseLocation end)
        {
            return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup>>(() =>
            {
                // The cast requires the concrete RCBookLink, whose document, book classes and
                // grouping choice drive the query; any other IRCBookLink implementation throws
                // InvalidCastException here.
                RCBookLink rcBookLink = (RCBookLink)bookLink;
                // Start and end are cast to otVerseLocation and passed on, and
                // GetRelatedContentByClassFromDocument sanitizes them in place, so the caller's
                // location objects can be changed by this call.
                return Instance().GetRelatedContentByClassFromDocument(rcBookLink.GetDocument(),
                                                                       (core.sybeTor.location.otVerseLocation)start,
                                                                       (core.sybeTor.location.otVerseLocation)end,
                                                                       rcBookLink.GetBookClasses(),
                                                                       rcBookLink.GroupBy()).ToList<core.pelteTo.displayable.IRCDisplayableGroup>();
            });
        }

        // Get lookup for word: Returns IRCDisplayableGroup
        // - A single word is looked up directly; several words are split into lookup links, one per lemma or word.
        // - Call from Background Thread
        System.Threading.Tasks.Task<IList<core.pelteTo.displayable.IRCDisplayableGroup>> IRCRelatedContent.DoLookupAsync(string lookupTerm)
        {
            return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup>>(() =>
            {
                // ToList materializes the groups on the worker thread before the task completes.
                return DoLookup(lookupTerm).ToList();
            });
        }

        /// <summary>
        /// Normalizes the term and splits it on spaces; a one-word term returns the database groups
        /// directly, a longer one returns a single Look Up group of lookup links, and null is
        /// returned when splitting yields no array.
        /// </summary>
        private IEnumerable<core.pelteTo.displayable.IRCDisplayableGroup> DoLookup(string lookupTerm)
        {
            otMutableString mString = (otMutableString)lookupTerm;
            // Pointed presentation-form shin is replaced with unpointed shin before the string is
            // put into lookup index form, and only then split, so the whole phrase and every word
            // share the same normalized spelling.
            mString.ConvertePointedPresentationFormShinToUnpointedShin();
            mString.ConvertStringToLookupIndexForm();
            otArray<otString> playList = mString.Explode(' ');

            if (playList != null)
            {
                // For one word the whole normalized string goes straight to the location database
                // with all three options set, and no lemma expansion happens.
                if (playList.Length() == 1)
                {
                    return RCRelatedContent.Instance().GetContentLocationDatabase().GetLocationsForWord(mString.ToOTString(), true, true, true).SafeToList<RCDisplayableGroup, IRCDisplayableGroup>(false);
                }

                otMutableArray<RCDisplayableGroup> lookupArray = new otMutableArray<RCDisplayableGroup>();
                otLemmaLookup lemmaLookup = otLemmaLookup.Instance();

                // add first as search 
                RCDisplayableGroup group = new RCDisplayableGroup("Look Up");
                // The first link searches the whole normalized phrase; for the input "a b", where
                // "a" has two lemmas and "b" has none, the group holds links for "a b", the two
                // lemmas, then "b".
                RCLookupLink lookupLink = new RCLookupLink((string)mString);
                lookupLink.SetCheckForEntityMatches(true);
                group.AddItem(lookupLink);

                foreach (otMutableString word in playList.Select(x => x.ToOTMutableString()))
                {
                    // Punctuation is trimmed from each word before its lemma lookup, but the
                    // whole-phrase link above was built from the untrimmed string.
                    word.TrimPunctuation();
                    otArray<otString> lemmas = lemmaLookup.GetLemmasForWord(word.ToOTString());

                    // A word with lemmas contributes one link per lemma and no link for its own
                    // surface form; only a word without lemmas is linked as written.
                    if (lemmas.NotNullOrEmpty())
                    {
                        foreach (otString lemma in lemmas)
                        {
                            // Add Lookup
                            lookupLink = new RCLookupLink(lemma);
                            lookupLink.SetCheckForEntityMatches(true);
                            group.AddItem(lookupLink);
                        }
                    }
                    else
                    {
                        // Add Lookup
                        lookupLink = new RCLookupLink((string)word);
                        lookupLink.SetCheckForEntityMatches(true);
                        group.AddItem(lookupLink);
                    }
                }

                // All the links go into this one group, so this branch always returns a list with
                // exactly one group.
                lookupArray.Append(group);
                return lookupArray.SafeToList<RCDisplayableGroup, IRCDisplayableGroup>(false);
            }

            return null;
        }

        string IRCRelatedContent.GetTitleForQueryRange(core.sybeTor.location.IVerseLocation start, core.sybeTor.location.IVerseLocation end)
        {
            IVerseLocation startLocation = start;
            // A missing end makes the title cover only the start verse; a missing start gives an
            // empty title.
            IVerseLocation endLocation = end ?? start;

            if (startLocation != null && endLocation != null)
            {
                // Both ends become book-chapter-verse values that form the verse range whose
                // AsString(false) text is the title; a null result from AsString also yields an
                // empty title.
                otBCV startBCV = new otBCV((otVerseLocation)startLocation);
                otBCV endBCV = new otBCV((otVerseLocation)endLocation);
                otVerseRange range = new otVerseRange(startBCV, endBCV);
                return (string)(range.AsString(false) ?? (otMutableString)string.Empty);
            }

            return string.Empty;
        }

        // Get the Content Location Database: Returns core.pelteTo.location.IRCContentLocationDatabase
        // - The database of "hits" and linkages.
        core.pelteTo.location.IRCContentLocationDatabase IRCRelatedContent.GetContentLocationDatabase()
        {
            // Delegates to the public getter, which creates the location database on first use.
            return this.GetContentLocationDatabase();
        }

        private void convHelper()
        {
        }

        #endregion Interface for Note Transfer...

        // * Get the displayable string for displayableGroup
        // * Id: Get the string for link. The string is used as parentContainerEntryId and can be used to map to an object.
        //    * var dataStringForItem = RCRelatedContent.GetDataStringForDisplayable(group.GetContent());
        public static otMutableString GetDataStringForDisplayable(core.pelteTo.displayable.RCDisplayable content)
        {
            // Builds "RCDisplayableType:", then the runtime type name, a "|" separator and the
            // displayable's content-tab data string, for example "RCDisplayableType:RCBookLink|"
            // followed by the link's data; null content gives null.
            if (content != null)
            {
                otMutableString data = otMutableString.CreateMutableString("RCDisplayableType:");
                // GetType().Name is the unqualified class name, which is what
                // GetDisplayableFromDataDictionary compares against, so renaming one of the four
                // recognized displayable classes breaks the round trip.
                data.Append(content.GetType().Name, -1);
                data.Append("|", -1);
                data.Append((string)content.GetDataStringForContentTab(), -1);
                return data;
            }

            return null;
        }

        // * Transform a data dictionary built from GetDataStringForDisplayable() into a core.pelteTo.displayable.RCDisplayable object.
        //    * var displayable = RCRelatedContent.GetDisplayableFromDataDictionary(data);
        public static core.pelteTo.displayable.RCDisplayable GetDisplayableFromDataDictionary(core.talleVia.util.otDictionary dataDict)
        {
            // Only four type names are rebuilt: RCBookLink, RCCrossReferencesLink and
            // RCSearchHitsInDocumentLink as new objects, and RCEntity by identifier; any other or
            // missing type name returns null.
            RCDisplayable retValue = null;
            var rcDisplayableType = dataDict.GetValueForKey("RCDisplayableType") as IString;

            if (rcDisplayableType != null)
            {
                if (rcDisplayableType.Equals("RCBookLink", true))
                {
                    retValue = new RCBookLink();
                }
                else if (rcDisplayableType.Equals("RCEntity", true))
                {
                    // An entity is not created fresh but fetched by the dictionary's entityId
                    // value; without that key the result stays null and nothing is initialized.
                    var rcEntityId = dataDict.GetValueForKey("entityId") as IString;
                    if (rcEntityId != null)
                    {
                        retValue = RCEntity.EntityForIdentifier(rcEntityId.ToPlatformString());
                    }
                }
                else if (rcDisplayableType.Equals("RCCrossReferencesLink", true))
                {
                    retValue = new RCCrossReferencesLink();
                }
                else if (rcDisplayableType.Equals("RCSearchHitsInDocumentLink", true))
                {
                    retValue = new RCSearchHitsInDocumentLink();
                }
            }

            if (retValue != null)
            {
                // The dictionary is applied to whatever object was obtained, so an entity fetched
                // by identifier also goes through InitFromDataDictionary.
                retValue.InitFromDataDictionary(dataDict);
            }

            return retValue;
        }

        /// <summary>
        /// Content class codes; each intro variant is its base class plus 100 (intro note 101 for
        /// study notes 1, intro chart 106 for chart 6), while outline item, cross references,
        /// cross-reference group, audio, bible, book, sermon, dictionary and the plain intro class
        /// have no intro variant.
        /// </summary>
        internal const int ZALDAZO_CLASS_UNKNOWN = 0;
        internal const int ZALDAZO_CLASS_STUDY_BIBLE_NOTES = 1;
        internal const int ZALDAZO_CLASS_INTRO_NOTE = 101;      // INTRO
        internal const int ZALDAZO_CLASS_COMMENTARY = 2;
        internal const int ZALDAZO_CLASS_INTRO_COMMENTARY = 102; // INTRO
        internal const int ZALDAZO_CLASS_OUTLINE = 3;
        internal const int ZALDAZO_CLASS_INTRO_OUTLINE = 103; // INTRO
        internal const int ZALDAZO_CLASS_OUTLINE_ITEM = 4;
        internal const int ZALDAZO_CLASS_IMAGE = 5;
        internal const int ZALDAZO_CLASS_INTRO_IMAGE = 105;    // INTRO
        internal const int ZALDAZO_CLASS_CHART = 6;
        internal const int ZALDAZO_CLASS_INTRO_CHART = 106; // INTRO
        internal const int ZALDAZO_CLASS_MAP = 7;
        internal const int ZALDAZO_CLASS_INTRO_MAP = 107;      // INTRO
        internal const int ZALDAZO_CLASS_ARTICLE = 8;
        internal const int ZALDAZO_CLASS_INTRO_ARTICLE = 108;  // INTRO
        internal const int ZALDAZO_CLASS_CROSS_REFERENCES = 9;
        internal const int ZALDAZO_CLASS_CROSS_REF_GROUP = 10;
        internal const int ZALDAZO_CLASS_TIMELINE = 11;
        internal const int ZALDAZO_CLASS_INTRO_TIMELINE = 111; // INTRO
        internal const int ZALDAZO_CLASS_AUDIO = 12;
        internal const int ZALDAZO_CLASS_VIDEO = 13;
        internal const int ZALDAZO_CLASS_INTRO_VIDEO = 113;      // INTRO
        internal const int ZALDAZO_CLASS_BIBLE = 14;
        internal const int ZALDAZO_CLASS_BOOK = 15;
        internal const int ZALDAZO_CLASS_SERMON = 16;
        internal const int ZALDAZO_CLASS_DICTIONARY = 17;
        internal const int ZALDAZO_CLASS_INTRO = 18;

        /// <summary>
        /// Type codes are numbered consecutively from 0 for author to 8 for other.
        /// </summary>
        internal const int ZALDAZO_TYPE_AUTHOR = 0;
        internal const int ZALDAZO_TYPE_DATE = 1;
        internal const int ZALDAZO_TYPE_THEME = 2;
        internal const int ZALDAZO_TYPE_INTRO = 3;
        internal const int ZALDAZO_TYPE_BACKGROUND = 4;
        internal const int ZALDAZO_TYPE_TIMELINE = 5;
        internal const int ZALDAZO_TYPE_ARCHEOLOGY = 6;
        internal const int ZALDAZO_TYPE_WORDSTUDY = 7;
        internal const int ZALDAZO_TYPE_OTHER = 8;

        /// <summary>
        /// Grouping codes read by GetRelatedContentByClassFromDocument: only ZALDAZO_GROUP_BY_VERSE
        /// changes the result, and any other value, NONE included, gives one group titled by the
        /// document.
        /// </summary>
        internal const int ZALDAZO_GROUP_BY_NONE = 0;
        internal const int ZALDAZO_GROUP_BY_VERSE = 1;

        /// <summary>
        /// Bundle identifier used for free zaldazo.
        /// </summary>
        internal const int ZALDAZO_FREE_BUNDLE_ID = 21644;

        /// <summary>
        /// Shared instance handed out by Instance(), created on the first call.
        /// </summary>
        private static RCRelatedContent mInstance;

        /// <summary>
        /// Created by GetEntityDatabase on first use; methods that read this field directly first
        /// call the getter while it is still null.
        /// </summary>
        private core.pelteTo.entity.RCEntityDatabase mEntityDatabase;

        /// <summary>
        /// Created by GetContentLocationDatabase on first use; ReleaseAllCachedObjects tests it for
        /// null instead, so clearing caches never creates it.
        /// </summary>
        private core.pelteTo.location.RCContentLocationDatabase mLocationDatabase;

        // Interface

        // * return the shared relatedContent object
        public static RCRelatedContent Instance()
        {
            // Created on the first call and returned unchanged by every later call.
            if (mInstance == null)
            {
                mInstance = new RCRelatedContent();
            }

            return mInstance;
        } // end GetInstance() function

        /// <summary>
        /// Both databases start unset and are only built by their getters, so constructing this
        /// object does no database work.
        /// </summary>
        public RCRelatedContent()
        {
            this.mEntityDatabase = null;
            this.mLocationDatabase = null;
        } // end pelteTo() function

        public virtual bool IsStudyGuideInstalled()
        {
            // Makes sure the entity database object exists, because the installed check below
            // reads the field directly.
            if (this.mEntityDatabase == null)
            {
                this.GetEntityDatabase();
            }

            return this.mEntityDatabase.IsEntityDatabaseInstalled();
        } // end IsStudyGuideInstalled() function

        // - Used when transitioning between chapters with the paging controls
        // - Used when switching out content like Bible+ and Focus
        public virtual void ReleaseAllCachedObjects() 
        {
            // The entity and entity type caches are cleared on their classes every time, while the
            // location database is told to release only if it already exists.
            RCEntity.ClearCache();
            RCEntityType.ClearCache();
            if (mLocationDatabase != null) 
            { 
                this.mLocationDatabase.ReleaseAllCachedObjects();
            }
        } // end ReleaseAllCachedObjects() function

        public virtual talleVia.util.otArray<displayable.RCDisplayableGroup> GetRelatedContentForVerseRangeWithStudyGuideConfiguration(sybeTor.location.otVerseLocation start,
                                                                                                                    sybeTor.location.otVerseLocation end,
                                                                                                                    int maxHitsBeforeShowingMore,
                                                                                                                    bool includeNoHitContentWhenEmpty)
        {
            // Forwards a fixed limit of 5 hits per section, with header counts off and the no-hit
            // placeholder on for empty sections, so maxHitsBeforeShowingMore does not reach the
            // sections.
            return GetRelatedContentForVerseRangeForConfigurationSections(start,
                                                                          end,
                                                                          sections.RCUserSectionConfiguration.Instance(),
                                                                          5,
                                                                          false,
                                                                          includeNoHitContentWhenEmpty,
                                                                          true);
        } // end GetRelatedContentForVerseRangeWithStudyGuideConfiguration() function

        public virtual talleVia.util.otArray<displayable.RCDisplayableGroup> GetRelatedContentForVerseRangeWithStudyGuideConfiguration(sybeTor.location.otVerseLocation start,
                                                                                                                    sybeTor.location.otVerseLocation end,
                                                                                                                    int maxHitsBeforeShowingMore,
                                                                                                                    bool includeHitCountsInSectionHeaders,
                                                                                                                    bool includeNoHitContentWhenEmpty,
                                                                                                                    bool includeNoHitContentInSectionsWhenSectionsAreEmpty)
        {
            // Same as the shorter overload but lets the caller set the three display flags; the
            // per-section limit is again the fixed 5.
            return GetRelatedContentForVerseRangeForConfigurationSections(start,
                                                                                   end,
                                                                                   sections.RCUserSectionConfiguration.Instance(),
                                                                                   5,
                                                                                   includeHitCountsInSectionHeaders,
                                                                                   includeNoHitContentWhenEmpty,
                                                                                   includeNoHitContentInSectionsWhenSectionsAreEmpty);
        } // end GetRelatedContentForVerseRangeWithStudyGuideConfiguration() function

        public virtual talleVia.util.otArray<displayable.RCDisplayableGroup> GetRelatedContentForVerseRangeForConfigurationSections(sybeTor.location.otVerseLocation start,
                                                                                                                    sybeTor.location.otVerseLocation end,
                                                                                                                    core.pelteTo.sections.RCUserSectionConfiguration sections,
                                                                                                                    int maxHitsBeforeShowingMore,
                                                                                                                    bool includeHitCountsInSectionHeaders,
                                                                                                                    bool includeNoHitContentWhenEmpty,
                                                                                                                    bool includeNoHitContentInSectionsWhenSectionsAreEmpty)
        {
            // Both databases are created here first, since later steps and getContentForSection
            // read the fields directly.
            if (this.mLocationDatabase == null)
            {
                this.GetContentLocationDatabase();
            }

            if (this.mEntityDatabase == null)
            {
                this.GetEntityDatabase();
            }

            if (start != null && end != null)
            {
                // Runs before the validity checks below and changes the caller's start and end in
                // place; a start in book 0 with an end at book 5 chapter 3 is repaired to start at
                // 5:3:1, so the range then passes those checks.
                this.sanitizeLocations(start, end);
            }

            talleVia.util.otMutableArray<displayable.RCDisplayableGroup> retValue = new talleVia.util.otMutableArray<displayable.RCDisplayableGroup>();
            // Without the installed entity database the result is one untitled group holding an
            // error message, and no section is queried.
            if (!this.IsStudyGuideInstalled())
            {
                displayable.RCDisplayableGroup rcdgNew = new displayable.RCDisplayableGroup("");
                retValue.Append(rcdgNew);
                displayable.RCErrorMessage mNew = new displayable.RCErrorMessage();
                mNew.SetTitle("The Resource Guide is not installed.");
                rcdgNew.AddItem(mNew);
            } // end if statement
            else if (start == null || end == null ||
                (start.GetBook() == 0 && end.GetBook() == 0) || 
                (start.GetBook() >= 200 && end.GetBook() >= 200) ||
                (start.GetChapter() >= 220 && end.GetChapter() >= 220))
            {
                // Reached when a location is missing, both books are 0, both books are 200 or
                // more, or both chapters are 220 or more; the localized description appears only
                // if the caller asked for no-hit content, otherwise an empty list is returned.
                if (includeNoHitContentWhenEmpty == true)
                {
                    var rcdgNew = new displayable.RCDisplayableGroup("");
                    retValue.Append(rcdgNew);
                    var error = new displayable.RCErrorMessage();
                    error.SetTitle(IoC.Get<core.melreTor.ILocalization>().Localize("rg_resource_guide_description_02"));
                    error.SetSubtitle("");
                    rcdgNew.AddItem(error);
                }
            } // end if statement
            else
            {
                // When the end has book 0 but the start does not, the end is set to the start's
                // verse with the start's product id, so the range covers that one verse.
                if (end.GetBook() == 0 && start.GetBook() > 0)
                {
                    end.SetVerse(start.GetProductId(), start.GetBook(), start.GetChapter(), start.GetVerse(), 0);
                }

                // With maxHitsBeforeShowingMore 5 the entity database is asked for 6 entities, and
                // the extra one shows whether more exist; 0 or a negative value is passed
                // unchanged, and header counts override the limit with -1 for all hits.
                int limit = maxHitsBeforeShowingMore;
                if (limit > 0) { limit++; }; // We want one more record than we'll be showing to check if the list is longer

                if (includeHitCountsInSectionHeaders == true) { limit = -1; } // All hits

                // Entities are fetched once for the whole range and shared by every entity
                // section, which then only filters them by type.
                talleVia.util.otArray<entity.RCEntity> entities = this.mEntityDatabase.GetEntitiesFromVerseRange(start, end, limit);

                // The verse layout comes from the start location's product document and its main
                // ePub resource; when any link in that chain is missing, KJV verse information is
                // used instead.
                sybeTor.library.otDocument doc = otLibrary.Instance().GetDocumentFromProductId(start.GetProductId());
                sybeTor.ePub.otEPubResource res = (doc == null) ? null : doc.GetMainEPubResource();

                sybeTor.bibleInfo.otBibleInfo verseInfo = null;

                // Get res locations... 
                if (res != null)
                {
                    verseInfo = res.GetVerseData();
                }

                if (verseInfo == null)
                {
                    verseInfo = sybeTor.bibleInfo.otKJVBibleInfo.GetInstance();
                }

                if (verseInfo != null)
                {
                    // Expands the range into the ordered verse locations that every section is
                    // queried with.
                    talleVia.util.otArray<sybeTor.location.otVerseLocation> locations = verseInfo.GetOrderedLocationsInRange(start, end);

                    // Sections are visited in configuration order and only enabled ones are
                    // queried, so the group order follows the configuration.
                    int count = sections.GetNumberOfSections(false);
                    for (int i = 0; i < count; i++)
                    {
                        RCContentSection section = sections.GetContentSectionAtIndex(i, false);
                        if (section != null && section.IsEnabled() == true)
                        {
                            RCDisplayableGroup group = this.getContentForSection(locations, section, entities, maxHitsBeforeShowingMore, includeHitCountsInSectionHeaders, includeNoHitContentInSectionsWhenSectionsAreEmpty);
                            if (group != null && group.GetVisibleNumberInGroup() > 0) // No visible items.  Don't show group.
                            {
                                retValue.Append(group);
                            }
                        }
                    }

                    // display Study Guide (more) button at the end of the sections
                    RCDisplayableGroup moreGroup = new RCDisplayableGroup(IoC.Get<core.melreTor.ILocalization>().Localize("rg_get_more"));
                    // The store-link group, titled with the localized rg_get_more text, is
                    // appended after the sections even when no section produced a group.
                    var moreUrl = new RCStoreLink();
                    moreGroup.AddItem(moreUrl);
                    retValue.Append(moreGroup);
                }
            }

            return retValue;
        } // end GetRelatedContentForVerseRangeWithStudyGuideConfiguration() function

        // - helper function used to get content for a section...
        private RCDisplayableGroup getContentForSection(talleVia.util.otArray<sybeTor.location.otVerseLocation> locations, RCContentSection section, talleVia.util.otArray<RCEntity> entities, int maxHitsBeforeShowingMore, bool includeHitCountsInSectionHeaders, bool includeNoHitContentInSectionsWhenSectionsAreEmpty)
        {
            // Returns one RCSectionGroup filled by a branch chosen by the section's concrete type;
            // a section of any other type comes back empty, and the verse-range query then drops
            // it. The databases are created here as well because this helper reads the fields
            // directly.
            if (this.mLocationDatabase == null)
            {
                this.GetContentLocationDatabase();
            }

            if (this.mEntityDatabase == null)
            {
                this.GetEntityDatabase();
            }

            displayable.RCDisplayableGroup group = new displayable.RCSectionGroup(section);

            // Book category sections produce one RCBookLink per enabled document found in the
            // library; books with hits are added in document order, and books without hits are
            // held back so they can follow them.
            if (section is core.pelteTo.sections.RCContentBookCategorySection)
            {
                var classSection = (core.pelteTo.sections.RCContentBookCategorySection)section;

                talleVia.util.otArray<RCContentSectionDocument> documents = section.GetDocuments();
                int count = documents.Length();
                talleVia.util.otMutableArray<displayable.RCBookLink> emptyHitsBook = new talleVia.util.otMutableArray<displayable.RCBookLink>();
                talleVia.util.otArray<otObject> locationsClasses = classSection.GetBookClasses();
                bool openBookToFirstLocation = classSection.IsOpenBookToFirstLocation();
                int groupBy = (int)classSection.GetGroupBy();

                // sectionCount counts books with hits, and didShowMore records that the loop
                // stopped at the limit.
                int sectionCount = 0;
                bool didShowMore = false;
                for (int i = 0; i < count; i++)
                {
                    RCContentSectionDocument rcDoc = documents.GetAt(i);
                    if (rcDoc.IsEnabled() == true)
                    {
                        sybeTor.library.otDocument libraryDoc = rcDoc.GetDocumentFromLibrary();
                        if (libraryDoc != null)
                        {
                            // Without header counts and with a non-negative limit, reaching the
                            // limit adds a more link and ends the loop; with limit 5, the next
                            // enabled library document after five visible items triggers it.
                            if (includeHitCountsInSectionHeaders == false && maxHitsBeforeShowingMore >= 0 && group.GetVisibleNumberInGroup() >= maxHitsBeforeShowingMore)
                            {
                                didShowMore = true;
                                group.AddItem(new RCMoreLink(section));
                                break;
                            } // end if statement

                            var bookLink = new RCBookLink(libraryDoc, locationsClasses);
                            bookLink.SetOpenBookToFirstLocation(openBookToFirstLocation);
                            bookLink.SetGroupBy(groupBy);

                            // Counts locations of the section's book classes across the resolved
                            // verses in this document; a book with zero hits is kept only when the
                            // section shows empty hits and the book does not open at its first
                            // location, otherwise it is dropped.
                            int locCount = this.mLocationDatabase.CountContentLocationsByClassFromVersesFromDocument(libraryDoc, locations, locationsClasses);
                            if (locCount == 0 && section.IsShowEmptyHits() == true && openBookToFirstLocation == false)
                            {
                                emptyHitsBook.Append(bookLink);
                            }
                            else if (locCount > 0)
                            {
                                sectionCount++;
                                group.AddItem(bookLink);
                            }

                            // The link stores its hit count, except that a book opening at its
                            // first location is marked with -1 instead.
                            bookLink.SetContentCount(locCount);

                            if (openBookToFirstLocation)
                            {
                                bookLink.SetContentCount(-1);
                            } // end if statement
                        }
                    }
                }

                // determine book section hit counts
                if (includeHitCountsInSectionHeaders == true)
                {
                    // With header counts the section count is the number of books with hits, not
                    // the number of hits, and the group itself places the more link after
                    // maxHitsBeforeShowingMore items.
                    group.SetSectionCount(sectionCount);
                    if (maxHitsBeforeShowingMore >= 0)
                    {
                        group.SetMaxNumberOfItemsToShowBeforeShowingMore(maxHitsBeforeShowingMore, new RCMoreLink(section));

                        group.SetShowMoreIfApplicable(true);
                    } // end if statement
                } // end if statement

                // Only add the "empty" hits if we didn't show more
                if (didShowMore == false)
                {
                    // Held-back zero-hit books are appended after the books with hits and face the
                    // same limit check, which can end this loop with a more link.
                    int lenB = emptyHitsBook.Length();
                    for (int i = 0; i < lenB; i++)
                    {
                        if (includeHitCountsInSectionHeaders == false && maxHitsBeforeShowingMore >= 0 && group.GetVisibleNumberInGroup() >= maxHitsBeforeShowingMore)
                        {
                            group.AddItem(new RCMoreLink(section));
                            break;
                        } // end if statement

                        var bookLink = emptyHitsBook.GetAt(i);
                        group.AddItem(bookLink);
                    }
                } // end if statement

                if (group.GetVisibleNumberInGroup() == 0 && includeNoHitContentInSectionsWhenSectionsAreEmpty == true)
                {
                    // An otherwise empty group gets a store link for this section when the caller
                    // asked for no-hit content.
                    var store = new RCStoreLink(classSection);
                    group.AddItem(store);
                } // end if statement
            }
            else if (section is core.pelteTo.sections.RCContentLocationClassSection)
            {
                // Content location class sections list the individual content locations of the
                // section's content classes, document by document.
                var classSection = section as core.pelteTo.sections.RCContentLocationClassSection;

                talleVia.util.otArray<RCContentSectionDocument> documents = section.GetDocuments();
                int sectionCount = 0;
                int count = documents.Length();
                for (int i = 0; i < count; i++)
                {
                    RCContentSectionDocument rcDoc = documents.GetAt(i);
                    if (rcDoc.IsEnabled() == true)
                    {
                        talleVia.util.otArray<RCContentLocation> temp = this.mLocationDatabase.GetContentLocationsByClassFromVersesFromDocument(rcDoc.GetDocumentFromLibrary(), locations, classSection.GetContentClasses());

                        if (temp != null && temp.Length() > 0)
                        {
                            // The limit is checked only before each document that has hits, so
                            // with limit 5 a first document with 8 locations adds all 8, and the
                            // more link comes at the next document with hits.
                            if (includeHitCountsInSectionHeaders == false && maxHitsBeforeShowingMore >= 0 && group.GetVisibleNumberInGroup() >= maxHitsBeforeShowingMore)
                            {
                                group.AddItem(new RCMoreLink(section));
                                break;
                            } // end if statement

                            group.AddItems(temp);
                            // Unlike book sections, the count here is the number of locations
                            // rather than the number of documents.
                            sectionCount += temp.Length();
                        } // end if statement
                    }
                }

                // determine the content locations section hit count
                if (includeHitCountsInSectionHeaders == true)
                {
                    group.SetSectionCount(sectionCount);
                    if (maxHitsBeforeShowingMore >= 0)
                    {
                        group.SetMaxNumberOfItemsToShowBeforeShowingMore(maxHitsBeforeShowingMore, new RCMoreLink(section));
                        group.SetShowMoreIfApplicable(true);
                    } // end if statement
                } // end if statement

                if (group.GetVisibleNumberInGroup() == 0 && includeNoHitContentInSectionsWhenSectionsAreEmpty == true)
                {
                    var store = new RCStoreLink(classSection);
                    group.AddItem(store);
                } // end if statement
            }
            else if (section is core.pelteTo.sections.RCContentEntitySection)
            {
                var entitySection = (core.pelteTo.sections.RCContentEntitySection)section;

                // NOTE: this could have been built already to get an accurate count...
                int sectionCount = 0;
                // Entities are fetched here only when the caller supplied none, using the same
                // limit rule as the verse-range query: a limit of 5 becomes 6, and header counts
                // make it -1.
                if (entities == null)
                {
                    int limit = maxHitsBeforeShowingMore;
                    if (limit > 0) { limit++; }; // We want one more record than we'll be showing to check if the list is longer
                    if (includeHitCountsInSectionHeaders == true) { limit = -1; } // All hits

                    entities = this.mEntityDatabase.GetEntitiesFromVerses(locations, limit);
                } // end if statement

                int count = entities.Length();
                for (int i = 0; entities != null && i < count; i++)
                {
                    var entity = entities.GetAt(i);
                    // Only entities whose type equals the section's entity type are shown, and the
                    // limit check sits after this filter, so entities of other types never trigger
                    // the more link.
                    if (entity.GetType() == entitySection.GetEntityTypeForSection())
                    {
                        if (includeHitCountsInSectionHeaders == false && maxHitsBeforeShowingMore >= 0 && group.GetVisibleNumberInGroup() >= maxHitsBeforeShowingMore)
                        {
                            group.AddItem(new RCMoreLink(section));
                            break;
                        } // end if statement
                        group.AddItem(entity);
                        sectionCount++;
                    } // end if statement
                } // end if statement

                // determine the entity section hit count
                if (includeHitCountsInSectionHeaders == true)
                {
                    group.SetSectionCount(sectionCount);
                    if (maxHitsBeforeShowingMore >= 0)
                    {
                        group.SetMaxNumberOfItemsToShowBeforeShowingMore(maxHitsBeforeShowingMore, new RCMoreLink(section));
                        group.SetShowMoreIfApplicable(true);
                    } // end if statement
                } // end if statement
            }
            else if(section is core.pelteTo.sections.RCContentUserNoteSection)
            {
                // Notes are looked up between the first and last resolved verse; with no resolved
                // verses the section stays empty and gets no add-note link.
                sybeTor.location.otVerseLocation startLoc = locations.Length() > 0 ? locations.GetFirst() : null;
                sybeTor.location.otVerseLocation endLoc = locations.Length() > 0 ? locations.GetLast() : null;

                var man = sybeTor.annotations.otAnnotationManager.Instance();
                if (startLoc != null && endLoc != null)
                {
                    // Asks the annotation manager for annotations of the note type in that verse
                    // span.
                    otArray<sybeTor.annotations.otAnnotation> notes = man.GetAnnotationsForBCVLocations(sybeTor.annotations.otAnnotation.ANNOTATIONS_NOTE_TYPE_ID, startLoc, endLoc);

                    int count = notes.Length();
                    for (int i = 0; i < count; i++)
                    {
                        var entity = notes.GetAt(i);
                        // Notes whose object is marked deleted in the annotations table are left
                        // out of the group.
                        if (sybeTor.annotations.otAnnotationManager.Instance().GetManagedDataContext().IsObjectWithIdInTableDeleted(entity.GetObjectId(), sybeTor.annotations.otAnnotation.TableName()) == false)
                        {
                            group.AddItem(new RCAnnotationLink(entity));
                        } // end if statement
                    } // end if statement

                    // determine the annotations section hit count
                    if (includeHitCountsInSectionHeaders == true)
                    {
                        group.SetSectionCount(notes.Length());
                        if (maxHitsBeforeShowingMore >= 0)
                        {
                            group.SetMaxNumberOfItemsToShowBeforeShowingMore(maxHitsBeforeShowingMore, new RCMoreLink(section));
                            group.SetShowMoreIfApplicable(true);
                        }
                    } // end if statement

                    // An add-note link anchored at the first verse is appended after the notes
                    // whenever the verse span exists.
                    RCAddNoteLink add = new RCAddNoteLink(startLoc);
                    group.AddItem(add);
                }
            }
            else if (section is core.pelteTo.sections.RCContentTagSection)
            {
                var startLoc = locations.Length() > 0 ? locations.GetFirst() : null;
                var endLoc = locations.Length() > 0 ? locations.GetLast() : null;

                // hasMore is an otInt64 holder handed to the tag query and read afterwards to
                // decide the more link; the limit here is maxHitsBeforeShowingMore itself rather
                // than one more, or -1 with header counts.
                otInt64 hasMore = new otInt64();
                int innerLimit = maxHitsBeforeShowingMore;
                if (includeHitCountsInSectionHeaders == true) { innerLimit = -1; } // All hits
                if (startLoc != null && endLoc != null)
                {
                    var tags = otAnnotationManager.Instance().getTagsForContentInVerseRange(startLoc, endLoc, innerLimit, hasMore);

                    int tagCount = 0;
                    if (tags != null && tags.Length() > 0)
                    {
                        int count = tags.Length();
                        for(int i = 0; i < count; i++)
                        {
                            var userTag = tags.GetAt(i);
                            // A tag linked to an entity is shown as that entity; otherwise it
                            // becomes a lookup link on the tag name, with the tags icon and the
                            // name as title.
                            var tagEntity = userTag.GetLinkedEntity();
                            if (tagEntity != null)
                            {
                                group.AddItem (tagEntity);
                                tagCount++;
                            } // end if statement
                            else
                            {
                                otImage icon = otImage.GetNamedImage(otMutableString.CreateMutableString("resource_guide_tags_icon.png"));
                                RCLookupLink tag = new RCLookupLink(userTag.GetName());
                                tag.SetIcon(icon, false);
                                tag.SetTitle(userTag.GetName().ToPlatformString());
                                group.AddItem (tag);
                                tagCount++;
                            } // end if statement
                        }

                        // A non-zero hasMore value adds a more link after the tags.
                        if (hasMore.GetValue() != 0)
                        {
                            var more = new RCMoreLink(section);
                            group.AddItem(more);
                        } // end if statement
                    } // end if statement

                    // determine the tag section hit count
                    if (includeHitCountsInSectionHeaders == true)
                    {
                        group.SetSectionCount(tagCount);
                        if (maxHitsBeforeShowingMore >= 0)
                        {
                            group.SetMaxNumberOfItemsToShowBeforeShowingMore(maxHitsBeforeShowingMore, new RCMoreLink(section));
                            group.SetShowMoreIfApplicable(true);
                        }
                    } // end if statement
                } // end if statement

                // An empty tag group gets a help link about tags when no-hit content is requested.
                if (group.GetVisibleNumberInGroup() == 0 && includeNoHitContentInSectionsWhenSectionsAreEmpty == true)
                {
                    var help = new RCHelpLink(RCHelpLink.RC_HELP_ID_TAGS);
                    help.SetTitle(IoC.Get<core.melreTor.ILocalization>().Localize("rg_learn_about_tags"));
                    group.AddItem(help);
                } // end if statement

                hasMore = null;
            }
            
            return group;
        } // getContentForSection()

        // used to pull content for a single section
        public virtual RCDisplayableGroup GetContentForSection(sybeTor.location.otVerseLocation start, 
                                                         sybeTor.location.otVerseLocation end, 
                                                         RCContentSection section, 
                                                         talleVia.util.otArray<RCEntity> entities, 
                                                         int maxHitsBeforeShowingMore, 
                                                         bool includeHitCountsInSectionHeaders, 
                                                         bool includeNoHitContentInSectionsWhenSectionsAreEmpty)
        {
            // Resolves verses the way the verse-range query does, but without sanitizing or null
            // checks, so start must not be null and the end is used as given.
            sybeTor.library.otDocument doc = otLibrary.Instance().GetDocumentFromProductId(start.GetProductId());
            sybeTor.ePub.otEPubResource res = (doc == null) ? null : doc.GetMainEPubResource();
            sybeTor.bibleInfo.otBibleInfo verseInfo = (res == null) ? null : res.GetVerseData();
            if (verseInfo == null)
            {
                verseInfo = sybeTor.bibleInfo.otKJVBibleInfo.GetInstance();
            }

            talleVia.util.otArray<sybeTor.location.otVerseLocation> locations = verseInfo.GetOrderedLocationsInRange(start, end);
            return this.getContentForSection(locations, section, entities, maxHitsBeforeShowingMore, includeHitCountsInSectionHeaders, includeNoHitContentInSectionsWhenSectionsAreEmpty);
        } // end GetContentForSection() function

        // used for more locations in the sidebar
        public virtual talleVia.util.otArray<displayable.RCDisplayableGroup> GetRelatedContentByClassFromDocument(sybeTor.library.otDocument doc, talleVia.util.otArray<talleVia.prideDexs.otObject> contentClasses, int groupBy)
        { 
            // Returns the location database's groups for the whole document and content classes,
            // with no verse range.
            return this.GetContentLocationDatabase().GetContentLocationsByClassFromDocument(doc, contentClasses);
        }
        
        // - groups the content locations by verse when groupBy is ZALDAZO_GROUP_BY_VERSE
        public virtual talleVia.util.otArray<displayable.RCDisplayableGroup> GetRelatedContentByClassFromDocument(sybeTor.library.otDocument doc, sybeTor.location.otVerseLocation start, sybeTor.location.otVerseLocation end, talleVia.util.otArray<talleVia.prideDexs.otObject> contentClasses, int groupBy)
        {
            // Missing locations give null, not an empty list.
            if (start == null || end == null) { return null; }

            if (this.mLocationDatabase == null)
            {
                this.GetContentLocationDatabase();
            }

            if (this.mEntityDatabase == null)
            {
                this.GetEntityDatabase();
            }

            // Changes the caller's start and end in place before querying.
            this.sanitizeLocations(start, end);

            talleVia.util.otMutableArray<displayable.RCDisplayableGroup> temp = new talleVia.util.otMutableArray<displayable.RCDisplayableGroup>();

            talleVia.util.otArray<RCContentLocation> locations = this.mLocationDatabase.GetContentLocationsByClassFromVerseRangeFromDocument(doc, start, end, contentClasses);
            if (locations != null)
            {
                // Verse grouping starts a new group whenever a location's start differs from the
                // previous one, so only adjacent results share a group: starts A, A, B, A give
                // three groups titled A, B and A.
                if (groupBy == ZALDAZO_GROUP_BY_VERSE)
                {
                    RCDisplayableGroup group = null;                    // group can be null inside this function
                    sybeTor.location.otDocumentLocation oldStart = null;

                    int count = locations.Length();
                    for (int i = 0; i < count; i++)
                    {
                        sybeTor.location.otDocumentLocation locStart = null;

                        var tmpContentLocation = locations.GetAt(i);
                        // Start locations come only from Bible locations and cross-reference
                        // groups; any other content location has none.
                        if (tmpContentLocation is RCBibleLocation)
                        {
                            locStart = ((RCBibleLocation)tmpContentLocation).GetLocation().GetStartLocation();
                        }
                        else if (tmpContentLocation is RCCrossReferencesGroup)
                        {
                            locStart = ((RCCrossReferencesGroup)tmpContentLocation).GetSourceLocation();
                        }
                        
                        if (locStart != null)
                        {

                            if (group == null || oldStart == null || oldStart.IsEqual(locStart) == false)
                            {
                                // A new group is created only when the start is a verse location,
                                // and its title is that verse's formatted string.
                                if (locStart is sybeTor.location.otVerseLocation)
                                {
                                    string title = (locStart as sybeTor.location.otVerseLocation).GetFormattedString(true).ToPlatformString();
                                    group = new RCDisplayableGroup(title);
                                    temp.Append(group);
                                }
                            }

                            oldStart = locStart;
                            group.AddItem(tmpContentLocation);
                        }
                        else
                        {
                            // Locations without a start join the current group, or a new group
                            // titled by the document when none exists yet.
                            if (group == null)
                            {
                                string title = doc.GetTitle().ToPlatformString();
                                group = new RCDisplayableGroup(title);
                                temp.Append(group);
                            } // end if statement

                            group.AddItem(tmpContentLocation);
                        } // end if statement
                    }
                }
                else
                {
                    // Without verse grouping every location goes into one group titled by the
                    // document, and that group is returned even when it holds nothing.
                    string title = doc.GetTitle().ToPlatformString();
                    var group = new RCDisplayableGroup(title);
                    temp.Append(group);
                    if (locations.Length() > 0)
                    {
                        group.AddItems(locations);
                    } // end if statement
                } // end if statement
            } // end if statement

            return temp;
        } // end GetRelatedContentByClassFromDocument() function - used for more in the sidebar...

        public virtual int GetRelatedContentCountByClassFromDocument(sybeTor.library.otDocument doc, sybeTor.location.otVerseLocation start, sybeTor.location.otVerseLocation end, talleVia.util.otArray<talleVia.prideDexs.otObject> contentClasses)
        {
            if (mLocationDatabase == null)
            {
                this.GetContentLocationDatabase();
            } // end if statement

            if (mEntityDatabase == null)
            {
                this.GetEntityDatabase();
            } // end if statement

            // Counts the same range query that GetRelatedContentByClassFromDocument uses, but
            // without sanitizing the locations first.
            int retValue = mLocationDatabase.GetContentLocationsByClassFromVerseRangeFromDocument(doc, start, end, contentClasses).Length();

            return retValue;
        } // end GetRelatedContentCountByClassFromDocument() function

        public virtual talleVia.util.otArray<displayable.RCDisplayableGroup> GetRelatedContentFromString(talleVia.types.otString _string)
        {
            // Word lookup with all three location database options set, as DoLookup uses for a
            // single word.
            return this.GetContentLocationDatabase().GetLocationsForWord(_string, true, true, true);
        } // end GetRelatedContentFromString() function

        // *
        // * Getters...
        // *

        // The entity db is initialized once
        public virtual RCEntityDatabase GetEntityDatabase()
        {
            // Created on the first call and kept for the instance's lifetime, so every caller
            // shares the same entity database object.
            if (this.mEntityDatabase == null)
            {
                this.mEntityDatabase = new RCEntityDatabase();
            }

            return this.mEntityDatabase;
        } // end GetEntityDatabase() function

        // The content location database is initialized once
        public virtual RCContentLocationDatabase GetContentLocationDatabase()
        {
            // Created on the first call and kept for the instance's lifetime, so every caller
            // shares the same location database object.
            if (this.mLocationDatabase == null)
            {
                this.mLocationDatabase = new RCContentLocationDatabase();
            }

            return this.mLocationDatabase;
        } // end GetContentLocationDatabase() functions

        // Builds a fast verse index (.fvi) file next to the given database from its verse_ranges table
        public virtual void BuildVerseIndexFromDatabase(otData.sql.otSQLDatabase db, long productId)
        {
            if (this.mLocationDatabase == null)
            {
                this.GetContentLocationDatabase();
            }

            if (this.mEntityDatabase == null)
            {
                this.GetEntityDatabase();
            }

            // Resolves the database file through application data; the index takes its name with
            // the last extension replaced, so content.sqlite gives content.fvi in the same folder,
            // replacing any existing file.
            IStorageFile rootFile = otApplicationData.Instance().GetItemFromPath(db.GetFilePath().ToPlatformString()) as IStorageFile;

            otMutableString indexPath = otMutableString.CreateMutableString(rootFile.GetName());
            int index = indexPath.LastIndexOf('.');
            indexPath.SetToSubstring(0, index);
            indexPath.Append(".fvi", -1);

            talleVia.storage.IStorageFile theFile = rootFile.GetParent().CreateFile(indexPath.ToPlatformString(), otEnum.CreationOptions.CreationOptionReplaceExisting);
            indexPath = null;

            RCFastVerseIndex fvi = new RCFastVerseIndex(theFile, true);
            // Chapter and verse walking below uses the KJV verse layout, whatever the database's
            // product.
            sybeTor.util.otBCV bcv = new sybeTor.util.otBCV(new sybeTor.bibleInfo.otKJVBibleInfo());
            
            otMutableString query = otMutableString.CreateMutableString();
            query.Append("SELECT * FROM ", -1);
            query.Append("verse_ranges", -1);
            // All reads happen inside one transaction, which ends only after the index is
            // committed and closed.
            db.BeginTransaction();
            ISQLCursor c = db.CreateCursorFromQuery(query.ToOTString());
            query = null;

            otString check = otString.StringWithWChars(rootFile.GetName());
            // The entity database is recognized only by its file name; this choice sets which join
            // query links a verse range to ids and where each id's class code comes from.
            bool isEntityDatabase = check.Equals("otEntityDatabase.sqlite", true);
            
            int count = 0;
            while (c != null && c.Next())
            {
                // A new autorelease pool is created for each verse_ranges row.
                talleVia.prideDexs.otAutoReleasePool pool = new talleVia.prideDexs.otAutoReleasePool();

                count++;

                long key = c.GetInt64AtCol(c.GetColumnIndex("id"));

                // Declared as int since we verify that they are less than 200
                int s_b = (int)c.GetInt64AtCol(c.GetColumnIndex("start_book"));
                int s_c = (int)c.GetInt64AtCol(c.GetColumnIndex("start_chapter"));
                int s_v = (int)c.GetInt64AtCol(c.GetColumnIndex("start_verse"));
                int e_b = (int)c.GetInt64AtCol(c.GetColumnIndex("end_book"));
                int e_c = (int)c.GetInt64AtCol(c.GetColumnIndex("end_chapter"));
                int e_v = (int)c.GetInt64AtCol(c.GetColumnIndex("end_verse"));

                // A range inside one chapter whose start verse comes after its end verse is
                // skipped.
                if (s_b == e_b && s_c == e_c && s_v > e_v) continue;

                // Rows are indexed only when all six values are below 200; other rows are skipped
                // without error.
                if (s_b < 200 &&
                    e_b < 200 &&
                    s_c < 200 &&
                    e_c < 200 &&
                    s_v < 200 &&
                    e_v < 200)
                {
                    // fix for missing locations in the database
                    if (s_c == 0) { s_c = 1; }
                    if (s_v == 0) { s_v = 1; }

                    // An end chapter of 0 means the book's last chapter: the walker starts at
                    // chapter 1 verse 1 and steps until the book changes, keeping the last chapter
                    // seen. This runs before the end-verse step so that step works in the resolved
                    // chapter.
                    if (e_c == 0)
                    {
                        bcv.SetBCV(e_b, 1, 1);
                        e_c = bcv.GetChapter();
                        bcv.Increment();
                        while (bcv.GetBook() == e_b)
                        {
                            e_c = bcv.GetChapter();
                            if (bcv.Increment() == false)
                            {
                                break;
                            } // end if statement
                        }
                    } // end if statement

                    // An end verse of 0 means the chapter's last verse, found the same way, so a
                    // row ending at 5:0:0 ends at the last verse of the last chapter of book 5.
                    if (e_v == 0)
                    {
                        bcv.SetBCV(e_b, e_c, 1);
                        e_v = bcv.GetVerse();
                        bcv.Increment();
                        while (bcv.GetBook() == e_b && bcv.GetChapter() == e_c)
                        {
                            e_v = bcv.GetVerse();
                            if (bcv.Increment() == false)
                            {
                                break;
                            } // end if statement
                        }
                    } // end if statement

                    otData.sql.ISQLCursor ind;

                    if (isEntityDatabase == true)
                    {
                        // For the entity database, the entity ids linked to this range are read
                        // ordered by entity title, so entities enter the index in title order.
                        var temp = otMutableString.CreateMutableString("SELECT entity_id, title FROM verses_for_entities, entities WHERE entity_id = entities.id AND verse_range_id = ");
                        temp.AppendInt32((int)key);
                        temp.Append(" ORDER BY entities.title", -1);
                        
                        ind = db.CreateCursorFromQuery(temp.ToOTString());
                        temp = null;
                    }
                    else
                    {
                        // For content databases, the content location ids linked to this range are
                        // read.
                        var temp = otMutableString.CreateMutableString("SELECT content_locations_id FROM content_for_verse_ranges WHERE verse_ranges_id = ");
                        temp.AppendInt32((int)key);
                        ind = db.CreateCursorFromQuery(temp.ToOTString());
                        temp = null;
                    }

                    long cuid;
                    long CUIDInLong = 0;

                    while(ind != null && ind.Next())
                    {
                        cuid = ind.GetInt64AtCol(0);
                        if (isEntityDatabase == true)
                        {
                            // The index value puts the entity type's identifier above bit 24 and
                            // keeps the low 24 bits of the id: type 3 with id 0x000123 gives
                            // 0x03000123, and ids above 0xffffff are skipped.
                            CUIDInLong = (long)(RCEntity.EntityForDatabaseCUID((int)cuid).GetType().GetIntIdentifier() << 24 | 0xffffff & cuid);
                            if (cuid > 0xffffff)
                            {
                                continue;
                            } // end if statement
                        } // end if statement
                        else
                        {
                            // Content ids are resolved to their content location for the given
                            // product; ids that resolve to nothing are skipped, and the location's
                            // class identifier is packed above bit 24 in the same way.
                            RCContentLocation contentLocation = mLocationDatabase.GetContentLocationFromCUID(db, productId, (int)cuid, true);
                            if (contentLocation == null) { continue; } // end if statement

                            CUIDInLong = (long)(contentLocation.GetClass().GetIntIdentifier() << 24 | 0xffffff & (long)cuid);
                            if (cuid > 0xffffff)
                            {
                                continue;
                            } // end if statement
                        } // end if statement
                        
                        // The packed value is added at every verse from start to end inclusive, so
                        // 1:1:1 to 1:1:3 adds it at 1:1:1, 1:1:2 and 1:1:3.
                        bcv.SetBCV(s_b, s_c, s_v);
                        fvi.AddCUIDAtLocation(bcv.GetBook(), bcv.GetChapter(), bcv.GetVerse(), (int)CUIDInLong);
                        
                        while (bcv.GetBook() != e_b || bcv.GetChapter() != e_c || bcv.GetVerse() != e_v)
                        {
                            // The walk stops once it passes the end or the walker cannot advance,
                            // so a range whose start lies after its end adds only the start verse.
                            if (bcv.GetBook() > e_b ||
                                (bcv.GetBook() == e_b && bcv.GetChapter() > e_c) ||
                                (bcv.GetBook() == e_b && bcv.GetChapter() == e_c && bcv.GetVerse() > e_v) ||
                                bcv.Increment() == false)
                            {
                                break;
                            } // end if statement

                            fvi.AddCUIDAtLocation(bcv.GetBook(), bcv.GetChapter(), bcv.GetVerse(), (int)CUIDInLong);
                        } // end while()
                    } // end while statement

                    ind = null;
                }
            }

            // The index is committed and closed before the transaction ends.
            fvi.CommittData();
            fvi.Close();
            db.EndTransaction();
            

            bcv = null;
            fvi = null;
            c = null;
        }

        // Verify that the start and end locations are valid
        private void sanitizeLocations(otVerseLocation start, otVerseLocation end)
        {
            // Rewrites the non-null start and end in place so the range is usable; first, a start
            // in book 0 takes the end's book and chapter at verse 1.
            if (start.GetBook() == 0 && end.GetBook() > 0)
            {
                start.SetVerse(end.GetBook(), end.GetChapter(), 1);
            } // end if statement

            // make sure that user notes, tags, entries don't cross boundaries
            if (start.GetBook() >= 220 ||
                start.GetChapter() >= 220)
            {
                // A start with book or chapter 220 or more moves to verse 1 of the end's chapter,
                // but only when the end is below 220 in both.
                if (end.GetBook() < 220 &&
                    end.GetChapter() < 220)
                {
                    start.SetVerse(end.GetBook(), end.GetChapter(), 1);
                } // end if statement
            }

            if (end.GetBook() >= 220 &&
                start.GetBook() < 220)
            {
                // An end at book 220 or more with a normal start becomes chapter 1 verse 1 of the
                // next book when the start is past chapter 1, otherwise the start verse itself.
                if (start.GetChapter() > 1)
                {
                    end.SetVerse(start.GetBook() + 1, 1, 1);
                }
                else
                {
                    end.SetVerse(start.GetBook(), start.GetChapter(), start.GetVerse());
                }
            } // end if statement

            // An end chapter of 220 or more is reset to chapter 1 verse 1 of the same book.
            if (end.GetChapter() >= 220)
            {
                end.SetVerse(end.GetBook(), 1, 1);
            }

            // The range may reach at most the first verse of the following book, so a start in
            // book 10 with an end in book 14 gets the end 11:1:1.
            if (end.GetBook() > start.GetBook() + 1)
            {
                end.SetVerse(start.GetBook() + 1, 1, 1);
            } // end if statement

            if(start.CompareToVerseLocation(end) > 0)
            {
                // Last, a start that compares after the end is moved onto the end, leaving a
                // one-verse range.
                start.SetVerse(end.GetBook(), end.GetChapter(), end.GetVerse());
            }
        } // end sanitizeLocations() function
    } //
}
