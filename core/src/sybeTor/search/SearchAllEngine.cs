/*
 * Finds matches for a search term across the whole library, in one document, or in a web text
 * view's document, and turns them into displayable groups; it also builds grouped autocomplete
 * suggestions. A document search takes two passes. DoSearchInDocument runs the index query only to
 * count hits and wraps a positive count in a link. GetSearchHits later reruns that link's query to
 * load the hits and sort them into per-book groups. SearchAll runs its stages in a fixed order,
 * updates two progress fields that SearchProgress reads, and posts a notification after each
 * stage. The explicit interface members convert platform strings and interfaces to the internal
 * types, then call the virtual overloads.
 */
using System;
using core.talleVia.application;
using core.talleVia.image;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.pelmeTia;
using core.sybeTor.annotations;
using core.sybeTor.bibleInfo;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.parsingInfo;
using core.sybeTor.search.util;
using core.sybeTor.util;
using core.melreTor.webTextView;
using core.pelteTo.displayable;
using core.pelteTo.location;
using core.pelteTo.entity;
using core.pelteTo;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace core.sybeTor.search
{
    /// <summary>
    /// Public members are virtual, so a subclass can replace any stage. The explicit interface
    /// members call those virtual overloads, so an override also applies to calls made through
    /// ISearchAllEngine.
    /// </summary>
    class SearchAllEngine : otObject, ISearchAllEngine
    {
        //MARK:- Variables -
        private otDictionaryCache mCachedSearchEngines;
        /// <summary>
        /// Capacity handed to the dictionary cache in the constructor, where it is set to 3.
        /// </summary>
        private int mMaxNumberCachedSearchEngines;
        /// <summary>
        /// Progress steps finished in the current SearchAll run. It is reset to zero at the start
        /// of the run and raised once per stage.
        /// </summary>
        private float mSearchProgresss;
        /// <summary>
        /// Total steps expected for the run: 7 plus the library's category count. It stays zero
        /// until the first SearchAll, and SearchProgress treats zero as no progress.
        /// </summary>
        private float mMaxSearchProgress;
        /// <summary>
        /// Shared instance created by Instance() on first use. The constructor stays public, so
        /// other instances can still exist beside it.
        /// </summary>
        private static SearchAllEngine mInstance;

        IList<IRCDisplayableGroup> ISearchAllEngine.SearchAll(string searchString, IManagedSearchFilter filter)
        {
            // Converts the string to otMutableString and the filter to otManagedSearchFilter, then
            // runs the virtual SearchAll and recasts each group for the caller. The filter cast
            // throws for any other IManagedSearchFilter implementation, while a null filter passes
            // through as null.
            return (SearchAll((otMutableString)searchString, (otManagedSearchFilter)filter).SafeToList(x => (IRCDisplayableGroup)x));
        }

        IList<IRCDisplayableGroup> ISearchAllEngine.SearchResultsForStringInWebTextView(string searchString, IWebTextView webTextView, IManagedSearchFilter filter)
        {
            // Same conversion pattern as SearchAll. Here the view must be an otWebTextView, and
            // its document decides what is searched.
            return (SearchResultsForStringInWebTextView((otMutableString)searchString, (otWebTextView)webTextView, (otManagedSearchFilter)filter).SafeToList(x => (IRCDisplayableGroup)x));
        }

        public Task<IList<IRCDisplayableGroup>> SearchResultsForDocumentAsync(string searchString, IDocument document, IManagedSearchFilter filter)
        {
            // The work runs on a thread-pool thread via Task.Run. Unlike the web text view path,
            // no entity groups are added, only hits inside this one document.
            return Task.Run(() => {
                otSearchParam searchParam = new otSearchParam();
                searchParam.SetSearchText(searchString.Trim());
                searchParam.SetSearchFilter((otManagedSearchFilter)filter);
                // Null when the document is missing, blocked, has no search index, or has zero
                // hits. GetSearchHits then rejects the null link through _checkHitLinkValid and
                // also returns null, so that case reaches SafeToList as null.
                RCSearchHitsInDocumentLink searchResultLink = DoSearchInDocument(searchParam, (otDocument)document);

                return GetSearchHits(searchResultLink).SafeToList(x => (IRCDisplayableGroup)x);
            });
        }

        IList<IRCDisplayableGroup> ISearchAllEngine.GetSearchHits(IRCSearchHitsInDocumentLink documentHitCount)
        {
            // Expands a link produced by DoSearchInDocument or SearchAll into per-book groups. The
            // cast throws for any other IRCSearchHitsInDocumentLink implementation.
            return (GetSearchHits((RCSearchHitsInDocumentLink)documentHitCount).SafeToList(x => (IRCDisplayableGroup)x));
        }

        public IRCDisplayableGroup SearchForBookTitleHitsInLibrary(string searchString)
        {
            return (SearchForBookTitleHitsInLibrary((otMutableString)searchString));
        }

        public IRCDisplayableGroup SearchForAuthorHitsInLibrary(string searchString)
        {
            // Null when no author matches. A matching author with no documents still yields an
            // empty, non-null group.
            return (SearchForAuthorHitsInLibrary((otMutableString)searchString));
        }

        public string SanitizeStringForSearch(string searchString)
        {
            // Null is rejected up front because both the conversion and the regex pass below would
            // dereference it.
            if (searchString == null)
                throw new ArgumentNullException("searchString");

            otMutableString mutableSearchString = (otMutableString)searchString;
            // Normalizes the text in place on the mutable copy before it is turned back into a
            // string. The punctuation pass below works on this normalized form.
            mutableSearchString.ConvertStringToSearchIndexForm();
            searchString = (string)mutableSearchString;
            // A string that both starts and ends with a double quote is treated as a phrase and
            // keeps all its punctuation. A lone quote character also passes both checks.
            if (!(searchString.StartsWith("\"") && (searchString.EndsWith("\""))))
                searchString = System.Text.RegularExpressions.Regex.Replace(
                    searchString, @"\[.+?\]|[\p{P}-[*?@\[\]]]", m => 
                { 
                    // The pattern matches either a bracketed span, taken lazily up to the first
                    // closing bracket, or one punctuation character other than *, ?, @, [ and ].
                    // Bracketed spans come back unchanged and single punctuation marks are
                    // deleted. For the normalized text god's [abc] love! the result is gods [abc]
                    // love.
                    return System.Text.RegularExpressions.Regex.IsMatch(m.Value, @"^\[.*\]$") ? m.Value : String.Empty; 
                }
                );

            return searchString;
        }

        Task<IList<ISearchAutocompleteHit>> ISearchAllEngine.GetAutoCompleteSuggestionsAsync(string searchString, IDocument document, int maxHits)
        {
            // Any exception from sanitizing or searching is swallowed, including the
            // ArgumentNullException for a null string, and the method then yields an empty array.
            return Task.Run<IList<ISearchAutocompleteHit>>(() => {
                try
                {
                    var result = this.SearchAutocompleteList((otString)this.SanitizeStringForSearch(searchString), (otDocument)document, maxHits);
                    if (result != null)
                    {
                        // Flattens the groups into their hits, skipping groups whose hit array is
                        // null, and sorts all hits by hit count, highest first. OrderByDescending
                        // is stable, so equal counts keep group order: book hits, then word
                        // suggestions, entity titles and lemma forms. Only the hit from each tuple
                        // is returned.
                        return result.OfType<otSearchAutocompleteGroup>()
                                    .Select(group => new Tuple<otSearchAutocompleteGroup, otArray<otSearchAutocompleteHit>>(group, group.GetAutocompleteHits()))
                                    .Where(a => a.Item2 != null)
                                    .SelectMany(a => a.Item2, (a, hit) => new Tuple<Tuple<otSearchAutocompleteGroup, otArray<otSearchAutocompleteHit>>, otSearchAutocompleteHit>(a, hit))
                                    .OrderByDescending(a => a.Item2.GetHitCount())
                                    .Select(a => (ISearchAutocompleteHit)a.Item2).ToList();
                    }
                }
                catch
                {
                }

                // Reached when SearchAutocompleteList returns null or when an exception was
                // caught.
                return new ISearchAutocompleteHit[0];
            });
        }

        //MARK:- Methods -

        void convHelper() { }

        public static SearchAllEngine Instance()
        {
            // The first call builds the instance, and every later call returns that same object.
            if (mInstance == null)
                mInstance = new SearchAllEngine();

            return mInstance;
        }

        public SearchAllEngine()
        { 
            // The cache capacity must be set before the cache below is built, because it is passed
            // to the cache's constructor.
            mMaxNumberCachedSearchEngines = 3;
            // mMaxSearchProgress keeps its default of zero, so SearchProgress reports 0 until
            // SearchAll sets the total.
            mSearchProgresss = 0.0f;

            mCachedSearchEngines = new otDictionaryCache(mMaxNumberCachedSearchEngines);		
        }

        public virtual float SearchProgress()
        {
            // Guards the division before any SearchAll run. With 3 library categories the total is
            // 10, so after the first entity step (1 done) this returns 0.1.
            if (mMaxSearchProgress == 0)
                return 0.0f;
            return mSearchProgresss / mMaxSearchProgress;
        }

        /* Handles search for a string within a web text view. Calls onSearchResults on the delegate object */
        public virtual otArray<RCDisplayableGroup> SearchResultsForStringInWebTextView(otMutableString searchTerm, otWebTextView webTextView)
        {
            // Passing null leaves the search parameter with the filter otSearchParam starts with,
            // because the overload only sets a non-null filter.
            return SearchResultsForStringInWebTextView(searchTerm, webTextView, null);
        }

        public virtual otArray<RCDisplayableGroup> SearchResultsForStringInWebTextView(otMutableString searchTerm, otWebTextView webTextView, otManagedSearchFilter searchFilter)
        {
            // Trims the caller's string in place. The entity lookup and the document search both
            // see the trimmed term, and so does the caller afterwards.
            searchTerm.TrimWhitespace();
            otMutableArray<RCDisplayableGroup> allHits = new otMutableArray<RCDisplayableGroup>();
            // Entity groups are appended first, so they come before the document hit groups in the
            // result.
            AddEntityHits(searchTerm, allHits);
            otSearchParam searchParam = new otSearchParam(); // autorelease	
            searchParam.SetSearchText(searchTerm.ToPlatformString());
            if (searchFilter != null)
            {
                searchParam.SetSearchFilter(searchFilter);
            }
            otDocument doc = webTextView.GetDocument();

            // Null here means no hits or a document that cannot be searched; in that case only the
            // entity groups are returned.
            RCSearchHitsInDocumentLink searchResultLink =
                DoSearchInDocument(searchParam, doc);
            if (searchResultLink != null)
            {
                // Create a group
                otArray<RCDisplayableGroup> hitsInDoc = GetSearchHits(searchResultLink);
                allHits.AppendArrayContents(hitsInDoc);
            }
            searchParam = null;
            otArray<RCDisplayableGroup> result = allHits.CopyToArray<RCDisplayableGroup>();
            allHits = null;
            return result;
        }

        public virtual otArray<RCDisplayableGroup> SearchAll(otMutableString searchTerm)
        {
            // Delegates with a null filter, so the search parameter keeps its default filter.
            return SearchAll(searchTerm, null);
        }

        public virtual otArray<RCDisplayableGroup> SearchAll(otMutableString searchTerm, otManagedSearchFilter filter)
        {
            otLibrary library = otLibrary.Instance();
            // Categories are read once and used both for the progress total and for the
            // per-category loop at the end.
            otArray<otObject> libraryCategories = library.GetCategories();
            mSearchProgresss = 0.0f;
            // Seven fixed steps plus one per category. Only categories that are otLibraryCategory
            // and have a non-null document list advance the counter, so the ratio reaches 1 only
            // when every category qualifies. With 2 categories and one skipped, progress stops at
            // 8/9.
            mMaxSearchProgress = 7 + libraryCategories.Length();
            otMutableArray<RCDisplayableGroup> allHits = new otMutableArray<RCDisplayableGroup>();

            otSearchParam searchParam = new otSearchParam(); // autorelease	
            searchParam.SetSearchText(searchTerm.ToPlatformString());
            if (filter != null)
            {
                searchParam.SetSearchFilter(filter);
            }

            // Entity results					   			  
            AddEntityHits(searchTerm, allHits);
            // Each stage raises the counter and posts SearchProgressUpdate with this engine as
            // sender, so observers can read SearchProgress.
            mSearchProgresss++;
            otNotificationCenter.Instance().PostNotification(this, "SearchProgressUpdate");

            // A second step is counted here with no work between the two postings.
            mSearchProgresss++;
            otNotificationCenter.Instance().PostNotification(this, "SearchProgressUpdate");

            // Only the first group returned for the word is kept, and only when it has visible
            // items. An empty array adds nothing.
            otArray<RCDisplayableGroup> results = RCRelatedContent.Instance().GetContentLocationDatabase().GetLocationsForWord(searchTerm.ToOTString(), false, false, false);
            if (results.Length() > 0)
            {
                RCDisplayableGroup resultGroup = results.GetAt(0);
                if (resultGroup.GetVisibleNumberInGroup() > 0)
                    allHits.Append(resultGroup);
            }
            mSearchProgresss++;
            otNotificationCenter.Instance().PostNotification(this, "SearchProgressUpdate");
            // The content location database fills this group with matching annotations, and it is
            // appended only if it ends up with visible items.
            RCDisplayableGroup userTaggedResults = new RCDisplayableGroup("Search results in my notes, bookmarks, and highlights");
            RCRelatedContent.Instance().GetContentLocationDatabase().AddAnnotationsToDisplayableGroupForEntityOrWord(userTaggedResults, null, searchTerm.ToOTString(), false);

            if (userTaggedResults.GetVisibleNumberInGroup() > 0)
            {
                allHits.Append(userTaggedResults);
            }
            userTaggedResults = null;

            mSearchProgresss++;
            otNotificationCenter.Instance().PostNotification(this, "SearchProgressUpdate");

            // The tag group is appended before it is filled. The list holds the group object
            // itself, so items added in the loop still show up in the result.
            otArray<otAnnotationUserTag> matchingTags = otAnnotationManager.Instance().GetTagsFromText(searchTerm.ToOTString(), false);
            if (matchingTags != null && matchingTags.Length() > 0)
            {
                RCDisplayableGroup resultGroup = new RCDisplayableGroup("Search results in my tags");
                allHits.Append(resultGroup);

                for (int i = 0; i < matchingTags.Length(); i++)
                {
                    otAnnotationUserTag tag = matchingTags.GetAt(i);
                    // A tag linked to an entity shows that entity. Otherwise a lookup link named
                    // after the tag, with the tag icon, is added, so each matching tag adds one
                    // item.
                    RCEntity tagEntity = tag.GetLinkedEntity();
                    if (tagEntity != null)
                    {
                        resultGroup.AddItem(tagEntity);
                    }
                    else
                    {
                        otImage iconImage = otImage.GetNamedImage(otMutableString.CreateMutableString("resource_guide_tags_icon.png"));
                        RCLookupLink lookupLink = new RCLookupLink(tag.GetName());
                        lookupLink.SetIcon(iconImage, false);
                        lookupLink.SetTitle(tag.GetName().ToPlatformString());
                        resultGroup.AddItem(lookupLink);
                        lookupLink = null;
                    }
                }
                resultGroup = null;
            }
            mSearchProgresss++;
            otNotificationCenter.Instance().PostNotification(this, "SearchProgressUpdate");

            // Book name hits
            RCDisplayableGroup bookTitleHits = SearchForBookTitleHitsInLibrary(searchTerm);
            if (bookTitleHits != null)
                allHits.Append(bookTitleHits);
            mSearchProgresss++;
            otNotificationCenter.Instance().PostNotification(this, "SearchProgressUpdate");

            // Author hits
            RCDisplayableGroup authorHits = SearchForAuthorHitsInLibrary(searchTerm);
            if (authorHits != null)
                allHits.Append(authorHits);
            mSearchProgresss++;
            otNotificationCenter.Instance().PostNotification(this, "SearchProgressUpdate");

            for (int t = 0; t < libraryCategories.Length(); t++)
            {

                // The as cast skips category objects of any other type. Those categories, and ones
                // whose document list is null, do not advance progress.
                otLibraryCategory libraryCategory = libraryCategories.GetAt(t) as otLibraryCategory;
                if (libraryCategory != null)
                {
                    otArray<otDocument> categoryDocuments = libraryCategory.GetDocuments(false);
                    if (categoryDocuments != null)
                    {
                        otMutableString titleStr = otMutableString.CreateMutableString("Search results in ");
                        otString categoryTitle = libraryCategory.GetCollectionTitle();
                        if (categoryTitle != null)
                        {
                            titleStr.Append(categoryTitle.ToPlatformString());
                        }
                        RCDisplayableGroup hitsInDoc = new RCDisplayableGroup(titleStr.ToPlatformString());
                        titleStr = null;

                        RCMoreLink moreLink = new RCMoreSearchDocumentCountHits();
                        moreLink.SetParentGroup(hitsInDoc);
                        // Up to five items show before the more link, which is given its parent
                        // group first.
                        hitsInDoc.SetMaxNumberOfItemsToShowBeforeShowingMore((5), moreLink);
                        hitsInDoc.SetShowMoreIfApplicable(true);
                        moreLink = null;
                        for (int u = 0; u < categoryDocuments.Length(); u++)
                        {
                            otAutoReleasePool pool = new otAutoReleasePool();
                            otDocument catDoc = categoryDocuments.GetAt(u);
                            if (catDoc != null)
                            {
                                // Until five items are visible, each document is searched and
                                // added only if it has hits. After that, remaining documents get a
                                // link built from the search parameter and document, with no
                                // search run here, so they are added whether or not they have
                                // hits. If documents 1, 3, 4, 6 and 7 have hits and each added
                                // link counts as visible, document 8 onward is added unsearched.
                                if (hitsInDoc.GetVisibleNumberInGroup() >= (5))
                                {
                                    RCSearchHitsInDocumentLink searchResultLink = new RCSearchHitsInDocumentLink(searchParam, catDoc);
                                    if (searchResultLink != null)
                                    {
                                        hitsInDoc.AddItem(searchResultLink);
                                    }
                                    searchResultLink = null;
                                }
                                else
                                {
                                    RCSearchHitsInDocumentLink searchResultLink =
                                        DoSearchInDocument(searchParam, catDoc);
                                    if (searchResultLink != null)
                                    {
                                        hitsInDoc.AddItem(searchResultLink);
                                    }
                                }
                            }
                        }
                        // A category whose documents produced no links is left out entirely, but
                        // its progress step is still counted below.
                        if (hitsInDoc.GetVisibleNumberInGroup() > 0)
                        {
                            allHits.Append(hitsInDoc);
                        }
                        hitsInDoc = null;
                        mSearchProgresss++;
                        otNotificationCenter.Instance().PostNotification(this, "SearchProgressUpdate");
                    }
                    categoryDocuments = null;
                }
            }
            searchParam = null;

            return allHits;
        }

        public virtual RCDisplayableGroup SearchForBookTitleHitsInLibrary(otMutableString searchTerm)
        {
            // Only visible documents are checked. A document matches when the term occurs in its
            // full or its abbreviated title, either of which may be null.
            otArray<otDocument> docs = otLibrary.Instance().GetAllVisibleDocuments(false);
            RCDisplayableGroup hits = null;
            for (int i = 0; i < docs.Length(); i++)
            {
                otDocument doc = docs.GetAt(i);
                otString title = doc.GetTitle();
                otString abbrTitle = doc.GetAbbreviatedTitle();
                if ((title != null && title.IndexOfSubstring(0, searchTerm.ToPlatformString(), false) >= 0) || (abbrTitle != null && abbrTitle.IndexOfSubstring(0, searchTerm.ToPlatformString(), false) >= 0))
                {
                    // The group is created on the first match, so the method returns null rather
                    // than an empty group when nothing matches.
                    if (hits == null)
                    {
                        hits = new RCDisplayableGroup("Search results in book titles");
                    }
                    RCBookLink link = new RCBookLink(doc, null);
                    hits.AddItem(link);
                    link = null;
                }
            }
            return hits;
        }

        public virtual RCDisplayableGroup SearchForAuthorHitsInLibrary(otMutableString searchTerm)
        {
            otArray<otAuthor> authors = otLibrary.Instance().GetAuthors();
            RCDisplayableGroup hits = null;
            for (int i = 0; i < authors.Length(); i++)
            {
                otAuthor author = authors.GetAt(i);
                // Matching is by substring on the author's name. Every document of a matching
                // author is added, so a document shared by two matching authors appears twice.
                if (author.GetName(true).IndexOfSubstring(0, searchTerm.ToPlatformString(), false) >= 0)
                {
                    if (hits == null)
                    {
                        hits = new RCDisplayableGroup("Search results in authors");
                    }
                    otArray<otDocument> docs = author.GetDocuments();
                    if (docs != null)
                    {
                        for (int j = 0; j < docs.Length(); j++)
                        {
                            RCBookLink link = new RCBookLink(docs.GetAt(j), null);
                            hits.AddItem(link);
                            link = null;
                        }
                    }
                }
            }
            return hits;
        }

        private void AddEntityHits(otMutableString searchTerm, otMutableArray<RCDisplayableGroup> hits)
        {
            // Matching entities are split by the integer identifier of their type: 1 to People, 2
            // to Places, 5 to Topics, 3 to Things, 4 to Events. Entities with any other identifier
            // are dropped.
            otArray<RCEntity> searchHits = RCRelatedContent.Instance().GetEntityDatabase().GetEntitiesForWord(searchTerm.ToOTString());
            if (searchHits != null && searchHits.Length() > 0)
            {
                RCDisplayableGroup peopleGroup = null;
                RCDisplayableGroup placesGroup = null;
                RCDisplayableGroup topicsGroup = null;
                RCDisplayableGroup thingsGroup = null;
                RCDisplayableGroup eventsGroup = null;

                for (int i = 0; i < searchHits.Length(); i++)
                {
                    RCEntity someEntity = searchHits.GetAt(i);

                    if (((RCEntityType)someEntity.GetType()).GetIntIdentifier() == 1)
                    {
                        if (peopleGroup == null)
                        {
                            peopleGroup = new RCDisplayableGroup("Search results in People");
                        }
                        peopleGroup.AddItem(someEntity);
                    }
                    else if (((RCEntityType)someEntity.GetType()).GetIntIdentifier() == (2))
                    {
                        if (placesGroup == null)
                        {
                            placesGroup = new RCDisplayableGroup("Search results in Places");
                        }
                        placesGroup.AddItem(someEntity);
                    }
                    else if (((RCEntityType)someEntity.GetType()).GetIntIdentifier() == (5))
                    {
                        if (topicsGroup == null)
                        {
                            topicsGroup = new RCDisplayableGroup("Search results in Topics");
                        }
                        topicsGroup.AddItem(someEntity);
                    }
                    else if (((RCEntityType)someEntity.GetType()).GetIntIdentifier() == (3))
                    {
                        if (thingsGroup == null)
                        {
                            thingsGroup = new RCDisplayableGroup("Search results in Things");
                        }
                        thingsGroup.AddItem(someEntity);
                    }
                    else if (((RCEntityType)someEntity.GetType()).GetIntIdentifier() == (4))
                    {
                        if (eventsGroup == null)
                        {
                            eventsGroup = new RCDisplayableGroup("Search results in Events");
                        }
                        eventsGroup.AddItem(someEntity);
                    }
                }
                // Groups are appended in a fixed order, whatever the hit order. A place hit
                // followed by a person hit still yields People before Places, and only groups that
                // received an entity are appended.
                if (peopleGroup != null)
                    hits.Append(peopleGroup);
                if (placesGroup != null)
                    hits.Append(placesGroup);
                if (topicsGroup != null)
                    hits.Append(topicsGroup);
                if (thingsGroup != null)
                    hits.Append(thingsGroup);
                if (eventsGroup != null)
                    hits.Append(eventsGroup);

                peopleGroup = null;
                placesGroup = null;
                topicsGroup = null;
                thingsGroup = null;
                eventsGroup = null;
            }
        }

        public virtual RCSearchHitsInDocumentLink DoSearchInDocument(otSearchParam search, otDocument doc)
        {
            RCSearchHitsInDocumentLink searchResult = null;
            // Each failed guard leaves the result null: no document, blocked access, no main EPUB
            // resource, no search index, or zero hits. Only a positive count creates a link, which
            // stores the count and the search parameter so GetSearchHits can rerun the search.
            if (doc != null)
            {
                if (!doc.ShouldBlockAccess())
                {
                    otEPubResource resource = doc.GetMainEPubResource();
                    if (resource != null)
                    {
                        var searchIndex = resource.GetSearchIndex();
                        if (searchIndex != null)
                        {
                            otSearchResultSet resultSetForSearch = searchIndex.PerformSearch(search);
                            int hitCount = resultSetForSearch.GetNumHits();
                            if (hitCount > 0)
                            {
                                searchResult = new RCSearchHitsInDocumentLink(doc, hitCount, search);
                            }
                        }
                    }
                }
            }
            return searchResult;
        }

        public virtual otArray<RCDisplayableGroup> GetSearchHits(RCSearchHitsInDocumentLink hitLink)
        {
            // Returns null for a null link or one missing its search parameter, document, main
            // resource or search index. The chained calls below rely on these checks.
            if (!_checkHitLinkValid(hitLink))
            {
                return null;
            }

            otMutableArray<RCDisplayableGroup> searchHits = new otMutableArray<RCDisplayableGroup>();
            otEPubSearchIndex searchIndex = hitLink.GetDocument().GetMainEPubResource().GetSearchIndex();
            // Verse data decides whether hits get a verse location and book titles. Without it,
            // every hit shares one group keyed by the untouched title, and no more link is set up.
            otEPubBibleInfo bibleData = hitLink.GetDocument().GetMainEPubResource().GetVerseData();
            otDictionary childGroupInfo = new otDictionary();

            otSearchParam search = hitLink.GetSearchParam();
            // The query runs again rather than reusing the stored count, because only a result set
            // can load the hits themselves.
            otSearchResultSet resultSetForSearch = searchIndex.PerformSearch(search);
            otEPubSearchHit[] hits = new otEPubSearchHit[100];
            int hitsRead = 0;
            // Reads hits in batches of up to 100 into one reused buffer until LoadSearchHits
            // returns zero. Only the first hitsRead slots are used, since later slots may still
            // hold an earlier batch. For 250 hits the batches are 100, 100, 50, then 0.
            while ((hitsRead = resultSetForSearch.LoadSearchHits(hits, 100)) > 0)
            {
                for(int i = 0; i < hitsRead; i++)
                {
                    otEPubSearchHit hit = hits[i];
                    otMutableString bookTitle = otMutableString.CreateMutableString();
                    otMutableString shortBookTitle = otMutableString.CreateMutableString();
                    otVerseLocation vloc = ((bibleData != null) ? hit.GetVerseLocationForHit() : null);
                    if (vloc != null)
                    {
                        bookTitle.Strcpy(otBibleInfo.GetFullBookName(vloc.GetBook()));
                        shortBookTitle.Strcpy(otBibleInfo.GetShortBookName(vloc.GetBook()));
                    }

                    RCDisplayableGroup childGroupForBook;
                    // Groups are looked up by full book name. A new book gets a group that is
                    // recorded and appended, so groups appear in the order of each book's first
                    // hit.
                    if (childGroupInfo.ContainsKey(bookTitle))
                    {
                        childGroupForBook = childGroupInfo.GetValueForKey(bookTitle) as RCDisplayableGroup;
                    }
                    else {
                        childGroupForBook = new RCDisplayableGroup(bookTitle.ToPlatformString());
                        childGroupForBook.SetShortTitle(shortBookTitle.ToPlatformString());
                        childGroupInfo.SetValueForKey(bookTitle, childGroupForBook);
                        searchHits.Append(childGroupForBook);

                        if (bibleData != null) {
                            RCMoreLink moreLink = new RCMoreSearchDocumentCountHits();

                            moreLink.SetParentGroup(childGroupForBook);
                            // Each book group shows five hits before its more link.
                            childGroupForBook.SetMaxNumberOfItemsToShowBeforeShowingMore(5, moreLink);
                            childGroupForBook.SetShowMoreIfApplicable(true);
                            moreLink = null;
                        }
                    }

                    bookTitle = null;
                    shortBookTitle = null;

                    RCSearchHit hitDisplay = new RCSearchHit(hit, hitLink);
                    childGroupForBook.AddItem(hitDisplay);
                    hitDisplay = null;
                    childGroupForBook = null;
                }
            }

            childGroupInfo = null;
            hits = null;

            return searchHits;
        }

        private bool _checkHitLinkValid(RCSearchHitsInDocumentLink hitLink)
        {
            // Checks the chain one level at a time, so a null at any level yields false instead of
            // an exception.
            bool valid = false;
            if (hitLink != null)
            {
                if (hitLink.GetSearchParam() != null && hitLink.GetDocument() != null)
                {
                    if (hitLink.GetDocument().GetMainEPubResource() != null)
                    {
                        if (hitLink.GetDocument().GetMainEPubResource().GetSearchIndex() != null)
                        {
                            valid = true;
                        }
                    }
                }
            }
            return valid;
        }

        public virtual otArray<WordAndNumOccurrences> GetSearchSuggestions(otSearchParam searchParam, otDocument doc)
        {
            otArray<WordAndNumOccurrences> hits = null;
            // Returns null when there is no text, no document, no main resource or no search
            // index.
            if (searchParam == null || searchParam.GetSearchText() == null || searchParam.GetSearchText().Length() == 0 || doc == null || doc.GetMainEPubResource() == null || doc.GetMainEPubResource().GetSearchIndex() == null)
            {
                return hits;
            }

            otEPubSearchIndex searchIndex = doc.GetMainEPubResource().GetSearchIndex();
            otMutableString ss = otMutableString.CreateMutableString(searchParam.GetSearchText());
            ss.ToLowerCase();

            // Trailing spaces are stripped one at a time, then only the text after the last space
            // is kept. After lowercasing, Grace and lo with trailing spaces becomes grace and lo,
            // then lo.
            while (ss.Length() > 0 && ss.CharAt(ss.Length() - 1) == ' ')
                ss.SetToSubstring(0, ss.Length() - 1);
            int lastSpace = ss.LastIndexOf(' ');
            if (lastSpace > 0)
            {
                ss.SetToSubstring(lastSpace + 1, ss.Length() - (lastSpace + 1));
            }
            // A word that is a lone * or ? gets no suggestions, and null is returned. Any other
            // nonempty word is looked up.
            if (ss.Length() > 1 || (ss.Length() == 1 && ss.CharAt(0) != '*' && ss.CharAt(0) != '?'))
            {
                // A * is appended only when the word has none anywhere, so lo becomes lo*, while
                // l*o is sent as it is.
                if (ss.IndexOf(0, '*') < 0)
                    ss.Append('*');
                hits = searchIndex.GetSearchSuggestions(ss.ToOTString());
            }

            ss = null;
            return hits;
        }

        public virtual otArray<otObject> SearchAutocompleteList(otString str, otDocument document, int maxHitsForWordSuggestions)
        {
            otMutableArray<otObject> hits = new otMutableArray<otObject>();
            // Null input, a document without a main resource, or text starting with a digit
            // returns the empty list rather than null.
            if (str == null || document == null)
            {
                return hits;
            }
            otEPubResource resource = document.GetMainEPubResource();

            if (resource == null)
            {
                return hits;
            }
            // prevent changes to str passed in
            if (str.CharAt(0) >= '0' && str.CharAt(0) <= '9')
            {
                return hits;
            }

            otMutableString strMutableCopy = otMutableString.CreateMutableString();
            strMutableCopy.Append(str.ToPlatformString());
            // All prefix comparisons below use this lowercased copy.
            strMutableCopy.ToLowerCase();
            otString strMutableComparisonCopy = strMutableCopy.ToOTString();
            otEPubSearchIndex searchIndex = resource.GetSearchIndex();

            otMutableString comparisonMutableStr = otMutableString.CreateMutableString();
            otMutableString bookNameMutableStr = otMutableString.CreateMutableString();
            otMutableString bookAbbrMutableStr = otMutableString.CreateMutableString();

            // Book-name hits collect here, and the group joins the result only if at least one
            // book matched.
            otSearchAutocompleteGroup bookHits = new otSearchAutocompleteGroup(otString.CreateString("Go To Verse"), document.GetTitle());

            bool done = false;
            // Indexes are visited from 40 to 66, then 1 to 39, then 67 to 85. After 66 the counter
            // reaches 67 and wraps to 1; after 39 it reaches 40 and jumps to 67; after 85 it
            // exceeds 85 and the loop ends.
            int i = 40;
            while (!done)
            {
                otString addThisHit = null;
                // Tries the full name first, then the short name, the abbreviation, and each
                // comma-separated alternative. The first name that starts with the typed prefix
                // becomes the hit, so each book yields at most one hit.
                bookNameMutableStr.Strcpy(otBibleInfo.GetFullBookName(i));
                if (bookNameMutableStr.StartsWith(strMutableComparisonCopy))
                {
                    addThisHit = bookNameMutableStr.ToOTString();
                }
                else
                {
                    comparisonMutableStr.Strcpy(otBibleInfo.GetShortBookName(i));
                    if (comparisonMutableStr.StartsWith(strMutableComparisonCopy))
                    {
                        addThisHit = comparisonMutableStr.ToOTString();
                    }
                    else {
                        bookAbbrMutableStr.Strcpy(otBibleInfo.GetAbbr01BookName(i));
                        if (bookAbbrMutableStr.StartsWith(strMutableComparisonCopy))
                        {
                            addThisHit = bookAbbrMutableStr.ToOTString();
                        }
                        else {
                            otArray<otString> comparisonNames = otString.CreateString(otBibleInfo.GetAllBookNames(i)).Explode(',');
                            for (int j = 0; j < comparisonNames.Length(); j++)
                            {
                                otString aComparisonName = comparisonNames.GetAt(j);

                                if (aComparisonName.StartsWith(strMutableComparisonCopy))
                                {
                                    addThisHit = aComparisonName;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (addThisHit != null)
                {
                    otSearchAutocompleteHit autocompleteHit = new otSearchAutocompleteHit(addThisHit);
                    bookHits.AddAutocompleteHit(autocompleteHit);
                    autocompleteHit = null;
                }

                i++;

                if (i == 67)
                    i = 1;
                else if (i == 40)
                    i = 67;
                else if (i > 85)
                {
                    done = true;
                }
            }

            if (bookHits.GetAutocompleteHits().Length() > 0)
                hits.Append(bookHits);
            bookHits = null;

            bookNameMutableStr = null;
            comparisonMutableStr = null;
            bookAbbrMutableStr = null;

            // The index is queried with the lowercased text plus a trailing *, so gra becomes
            // gra*. Only the first maxHitsForWordSuggestions results are kept, and an empty result
            // adds no group.
            otArray<WordAndNumOccurrences> suggestions = searchIndex.GetSearchSuggestions(otString.StringWithFormat("%1$@*", strMutableComparisonCopy.ToPlatformString()));
            if (suggestions.Length() > 0)
            {
                otSearchAutocompleteGroup suggestionHits = new otSearchAutocompleteGroup(otString.CreateString("Search Suggestions:"), document.GetTitle());

                int hitsForSuggestionsLength = suggestions.Length();
                for (int suggestionIdx = 0; (suggestionIdx < hitsForSuggestionsLength) && (suggestionIdx < maxHitsForWordSuggestions); suggestionIdx++)
                {
                    WordAndNumOccurrences wordAndNumOccurrences = suggestions.GetAt(suggestionIdx);
                    otSearchAutocompleteHit autocompleteHit = new otSearchAutocompleteHit(wordAndNumOccurrences.getWord(), wordAndNumOccurrences.getNumOccurrences());
                    suggestionHits.AddAutocompleteHit(autocompleteHit);
                    autocompleteHit = null;
                }
                hits.Append(suggestionHits);
                suggestionHits = null;
            }
            suggestions = null;

            // Entity titles are capped by the database call itself, using the same maximum.
            otArray<otString> entitySuggestions = RCRelatedContent.Instance().GetEntityDatabase().GetEntityTitlesThatStartWith(strMutableComparisonCopy, maxHitsForWordSuggestions);
            if (entitySuggestions != null && entitySuggestions.Length() > 0)
            {
                otSearchAutocompleteGroup entityHits = new otSearchAutocompleteGroup(otString.CreateString("Research This:"), null);
                for (int entityIdx = 0; entityIdx < entitySuggestions.Length(); entityIdx++)
                {
                    otSearchAutocompleteHit autocompleteHit = new otSearchAutocompleteHit(entitySuggestions.GetAt(entityIdx));
                    entityHits.AddAutocompleteHit(autocompleteHit);
                    autocompleteHit = null;
                }
                hits.Append(entityHits);
                entityHits = null;
            }

            otArray<otString> lemmaSuggestions = otLemmaLookup.Instance().GetListOfFormsWithPrefix(strMutableComparisonCopy);
            if (lemmaSuggestions != null && lemmaSuggestions.Length() > 0)
            {
                otSearchAutocompleteGroup lemmaHits = new otSearchAutocompleteGroup(otString.CreateString("Lemma (TODO!):"), null);
                // Lemma forms are capped at maxHitsForWordSuggestions and null forms are skipped,
                // so the group may hold fewer hits than the cap yet is still appended.
                int lemmaSuggestionsLength = lemmaSuggestions.Length() > maxHitsForWordSuggestions ?
                                             maxHitsForWordSuggestions : lemmaSuggestions.Length();
                for (int lemmaIdx = 0; lemmaIdx < lemmaSuggestionsLength; lemmaIdx++)
                {
                    otString lemmaForm = lemmaSuggestions.GetAt(lemmaIdx);
                    if (lemmaForm != null)
                    {
                        otSearchAutocompleteHit autocompleteHit = new otSearchAutocompleteHit(lemmaForm);
                        lemmaHits.AddAutocompleteHit(autocompleteHit);
                        autocompleteHit = null;
                    }
                }
                hits.Append(lemmaHits);
                lemmaHits = null;
            }

            // Book hits, word suggestions, entity titles and lemma forms come in that order, each
            // only when its source returned something.
            return hits;
        }
    }
}
