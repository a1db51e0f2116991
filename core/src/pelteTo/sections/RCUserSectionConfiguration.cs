/*
 * Keeps the user's ordered list of related-content sections as a lazily built, shared
 * configuration. Getters that find mSections null call GetUserSectionConfiguration. That method
 * loads the stored sections from RCUserSectionDataManager, or creates a default set when none are
 * stored, and then passes library documents to CheckDocumentShouldBeAddedToSection, which attaches
 * each downloaded document to every section it matches. The General Lookup book-category section
 * is recognized by class 17, kept as the last array entry and left out of section counts. One
 * section can be hidden, and index-based getters, MoveSection and the enumerator shift visible
 * indexes past it. If a document arrives before the library's local scan is complete, a stored
 * rescan flag is set and mSections is dropped, so a later getter rebuilds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.pelteTo.entity;
using core.pelteTo.location;
using core.deprecated.dortaRia.common;
using core.sybeTor.library;
using core.melreTor.readerSettings;
using core.melreTor;

namespace core.pelteTo.sections
{

    /// <summary>
    /// Implements IRCUserSectionConfiguration over one array of sections. The public getters return
    /// the concrete section types, and the interface members forward to them.
    /// </summary>
    class RCUserSectionConfiguration: otObject, IRCUserSectionConfiguration
    {
        /// <summary>
        /// Holds the instance handed out by Instance(). The public constructor can still create
        /// separate instances that do not share this one.
        /// </summary>
        protected static RCUserSectionConfiguration mInstance;

        /// <summary>
        /// Ordered sections. Null means the configuration is not built yet, or was dropped after a
        /// library-not-ready check. Entries are cast to RCContentSection everywhere, and when a
        /// General Lookup section exists the build leaves it as the final entry.
        /// </summary>
        protected otMutableArray<otObject> mSections;
        /// <summary>
        /// Book-category section holding class 17. It is also an entry of mSections, which is why
        /// counts subtract one for it and why GetNumberOfLookupSections reports 4 instead of 3 when
        /// it is set.
        /// </summary>
        protected RCContentBookCategorySection mLookupSection;
        /// <summary>
        /// Set once CheckDocumentShouldBeAddedToSection has stored the rescan setting while the
        /// library scan is incomplete. Later not-ready documents then skip the setting write and
        /// the reset of mSections. A document that arrives with the scan complete clears it.
        /// </summary>
        protected bool mSetRescanLibraryFlag;
        /// <summary>
        /// Array position of the one hidden section, or -1 for none. Only the fresh build sets it,
        /// to the "Videos" section when that section has no documents. A match in a section titled
        /// "Videos" sets it back to -1. Visible indexes at or past this position address the next
        /// array entry.
        /// </summary>
        protected int mSectionToHide;
        
        /// <summary>
        /// ToList walks GetEnumerator on a thread-pool task. The result therefore holds the
        /// positions counted by GetNumberOfSections(true), with the hidden section included and the
        /// trailing lookup section left out. If nothing has loaded yet, the first read on that task
        /// runs the lazy build.
        /// </summary>
        public Task<System.Collections.Generic.IList<IRCContentSection>> GetSectionsAsync()
        {
            return Task.Run<System.Collections.Generic.IList<IRCContentSection>>(
                () => this.ToList()
            );
        }

        /// <summary>
        /// The explicit interface members only forward to the public methods of the same name. For
        /// GetContentSectionAtIndex the int index widens to the long parameter.
        /// </summary>
        IRCContentSection IRCUserSectionConfiguration.GetLookupSectionAtIndex(int index)
        {
            return GetLookupSectionAtIndex (index);
        }

        IRCContentSection IRCUserSectionConfiguration.GetEnabledContentSectionAtIndex (int index)
        {
            return GetEnabledContentSectionAtIndex (index);
        }

        IRCContentSection IRCUserSectionConfiguration.GetContentSectionAtIndex (int index, bool getHiddenSections)
        {
            return GetContentSectionAtIndex (index, getHiddenSections);
        }

        /// <summary>
        /// Each call makes a new enumerator bound to this configuration. It reads by index on every
        /// step, so a change to mSections during iteration changes what it yields.
        /// </summary>
        public System.Collections.Generic.IEnumerator<IRCContentSection> GetEnumerator()
        {
            return new RCUserSectionConfiguration.RCContentSectionsEnumerator(this);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator ();
        }
        private void convHelper() {}
        
        /// @returns The singleton instance of this object
        public static RCUserSectionConfiguration Instance() {
            // Lazy creation on the first call. Construction itself loads nothing; the sections are
            // built by the first getter that needs them.
            if (mInstance == null) {
                mInstance = new RCUserSectionConfiguration();
            }
            return mInstance;
        }
        
        //======================================================================
        /// @name Constructors & Destructors
        //======================================================================
        //@{
        /// Default constructor
        public RCUserSectionConfiguration() {
            // Starts with nothing hidden and mSections null, so the first getter call triggers
            // GetUserSectionConfiguration.
            mSectionToHide = -1;
            mSetRescanLibraryFlag = false;
            mSections = null;
            mLookupSection = null;
        }
        //@}
        
        //======================================================================
        /// @name Getter Methods
        //======================================================================
        //@{
        /// @returns the User's RCContentBookCategorySection as the General Lookup section (this is different than the 'book category' sections for user sections located at the top)
        public virtual RCContentBookCategorySection GetLookupSection() {
            // Returns the field without triggering the build. It stays null until another getter,
            // or CheckDocumentShouldBeAddedToSection, has filled mSections and found a class-17
            // section.
            return mLookupSection;
        }
        public virtual int GetNumberOfLookupSections()
        {
            // Builds first so that mLookupSection reflects storage. The returned count matches the
            // indexes GetLookupSectionAtIndex answers: 0 to 2 always, and 3 only when the lookup
            // section exists.
            if (mSections == null) {
                GetUserSectionConfiguration(false);
            }
            if (mLookupSection == null) {
                return 3; //Default is 3 lookup section - people, places, & topics
            }
            else {
                return 4;
            }
        }

        public virtual RCContentSection GetLookupSectionAtIndex(int index)
        {
            // Indexes 0, 1 and 2 map to the entity sections for entity types 1, 2 and 5 through
            // GetEntitySectionForEntityType, each of which is null when no entity section of that
            // type is stored. Index 3 returns mLookupSection without building first, and any other
            // index, negative ones included, gives null.
            if (index == 0) {
                return GetEntitySectionForEntityType(RCEntityType.TypeForIdentifier(1));
            }
            else if (index == 1) {
                return GetEntitySectionForEntityType(RCEntityType.TypeForIdentifier(2));
            }
            else if (index == 2) {
                return GetEntitySectionForEntityType(RCEntityType.TypeForIdentifier(5));
            }
            else if (index == 3) {
                return mLookupSection;
            }
            else {
                return null;
            }
        }
        /// @returns A content entity section of the entity type
        public virtual RCContentEntitySection GetEntitySectionForEntityType(RCEntityType type) {
            if (mSections == null) {
                GetUserSectionConfiguration(false);
            }
            // Linear scan in array order that compares integer type identifiers. The first entity
            // section whose type matches wins. Null when none matches or the build left mSections
            // null.
            if (mSections != null) {
                int i = mSections.Length();
                for (int j=0; j<i; j++) {
                    RCContentSection section = (RCContentSection)mSections.GetAt(j);
                    if (section is RCContentEntitySection) {
                        RCContentEntitySection entitySection = section as RCContentEntitySection;
                        if (entitySection.GetEntityTypeForSection().GetIntIdentifier() == type.GetIntIdentifier()) {
                            return entitySection;
                        }
                    }
                }
            }
            return null;
        }
        
        /// @returns The number of sections in this configuration
        public virtual int GetNumberOfSections(bool getHiddenSection) {
            if (mSections == null) {
                GetUserSectionConfiguration(false);
            }
            if (mSections != null) {
                // The lookup section is always counted out. The hidden section is counted out only
                // when getHiddenSection is false and a section is hidden. Example: a fresh build
                // has 17 entries with the lookup last and Videos hidden, giving 16 with true and
                // 15 with false.
                int numLookupSections = 0;
                if (mLookupSection != null) {
                    numLookupSections++;
                }
                if (getHiddenSection || mSectionToHide<0) {
                    return mSections.Length()-numLookupSections;
                }
                else {
                    return mSections.Length()-1-numLookupSections;
                }
            }
            // Zero if mSections is still null after the build attempt.
            return 0;
        }
        
        /// <summary>
        /// Does not run the lazy build itself and returns null while mSections is null. The index
        /// counts only visible sections, because every read goes through GetContentSectionAtIndex
        /// with false.
        /// </summary>
        public virtual RCContentSection GetEnabledContentSectionAtIndex(int index) {
            RCContentSection section = null;
            if (mSections != null && index < mSections.Length()) {
                // The loop bound follows the index. The index grows by one for each
                // null or disabled section met before it, so the result is the index-th enabled
                // visible section. With sections [on, off, on] and index 1, the index becomes 2
                // and the third section is returned.
                for (int i=0; i<=index && i<mSections.Length(); i++) {
                    section = GetContentSectionAtIndex(i, false);
                    if (section == null || section.IsEnabled() == false) index ++;
                }
                // When the loop ends because i passed index, position index was itself checked and
                // found enabled. When it ends at the array length, the shifted index lies beyond
                // every checked position, and this read returns whatever GetContentSectionAtIndex
                // gives for it.
                section = GetContentSectionAtIndex(index, false);
            }
            return section;
        }
        
        /// @param index The index of the section. The index is relative to the getHiddenSections setting (ie. if you won't see the sections, the index of one will be invalid).
        /// @param getHiddenSections Pass true if you want to give the index of the hidden section, pass false if you only want to see the visible sections
        /// @returns The section at a specific index, either counting hidden sections of not
        public virtual RCContentSection GetContentSectionAtIndex(long index, bool getHiddenSections) {
            if (mSections == null) {
                GetUserSectionConfiguration(false);
            }
            
            // With hidden sections wanted, or none hidden, the index is the raw array position.
            if (getHiddenSections || mSectionToHide<0) {
                return mSections.GetAt(index) as RCContentSection;
            }
            else {
                // Below the hidden position, visible and raw indexes agree; at or above it the raw
                // position is one more. Example: with Videos hidden at 13, visible index 13 reads
                // position 14. A visible index whose shifted position reaches the array length
                // gives null.
                if (index < mSectionToHide) {
                    return mSections.GetAt(index) as RCContentSection;
                }
                else if ((index+1) < mSections.Length()) {
                    return mSections.GetAt(index+1) as RCContentSection;
                }
            }
            return null;
        }
        //@}
        
        //======================================================================
        /// @name Modifying Configuration
        //======================================================================
        //@{
        /// Moves one section from the current position (fromIndex) to the place in the array (ontop of the object at toIndex)
        public virtual void MoveSection(long fromIndex, long toIndex) {
            // Both indexes arrive as visible indexes and are shifted past the hidden section, as
            // in GetContentSectionAtIndex, so they address raw positions. Example: with position
            // 13 hidden, moving 13 to 3 moves position 14 to 3. There is no lazy build here, so
            // mSections must already be filled.
            if (mSectionToHide >= 0 && fromIndex >= mSectionToHide) fromIndex ++;
            if (mSectionToHide >= 0 && toIndex >= mSectionToHide) toIndex ++;
            
            otObject obj = mSections.GetAt(fromIndex);

             // A downward move inserts first, at toIndex+1, and then removes the source; the
             // removal shifts later items left, so the item lands at toIndex. Example: [A,B,C,D]
             // moving 1 to 3 inserts B at 4 to give [A,B,C,D,B], and removing position 1 gives
             // [A,C,D,B]. An upward move removes first, which leaves toIndex unaffected.
             if (toIndex > fromIndex) {
                mSections.InsertAt(obj, toIndex+1);
                mSections.RemoveAt(fromIndex);
             } else {
                mSections.RemoveAt(fromIndex);
                mSections.InsertAt(obj, toIndex);
             }
            obj = null;

            // Every section, the lookup section included, gets its array position as sort index
            // and is saved. Stored order then matches the array order.
            int count = mSections.Length();
            for (int i=0; i<count; i++) {
                RCContentSection section = (RCContentSection)mSections.GetAt(i);
                section.SetSortIndex(i);
                section.Save();
            }
            
            // Posted after all saves, so listeners that reload from storage see the new order.
            otNotificationCenter.Instance().PostNotification(this as otObject, "RelatedContentConfigurationChangedEvent");
        }
        //@}
        
        public virtual bool IsLibraryScanNeededForConfiguration()
        {
            // A pending scan reported by the data manager answers true straight away.
            if (RCUserSectionDataManager.Instance().NeedsToDoLibraryScanOnNextConfigurationSetup()) {
                return true;
            }
            
            // The request only names the section table, so any stored section row makes the
            // response non-empty. True therefore means a pending scan or an empty section table.
            otFetchRequest request = new otFetchRequest();
            request.SetTableName(RCContentSection.TableName());
            
            otArray<otInt64> response = RCUserSectionDataManager.Instance().GetManagedDataContext().PerformFetchRequest(request);
            request = null;
            
            return ((response == null || response.Length()==0));
        }
        
        //======================================================================
        /// @name Private Methods
        //======================================================================
        //@{
        /// If sections is NULL then we will create the config
        /// So getters for wudSections should call this method first to fill if it's NULL!
        /// @returns the new section configuration.
        protected virtual otMutableArray<otObject> GetUserSectionConfiguration(bool skipBuildingIfWeNeedToScanLibrary) {
            // The build runs once per null mSections. CheckDocumentShouldBeAddedToSection sets
            // mSections back to null when the library is not yet ready, which makes the next
            // getter rebuild from storage; after its own scans the build puts back the array it is
            // filling.
            if (mSections == null) { //If NULL, then we need to create the config- Doing initial building of configurations.
                //If do not need to rebuild to scan library doc search content, OR if we do not need to scan at all!
                if (!skipBuildingIfWeNeedToScanLibrary || !RCUserSectionDataManager.Instance().NeedsToDoLibraryScanOnNextConfigurationSetup())
                {
                    // Set by whichever build path scanned the documents. At the end it leads to
                    // the stored rescan setting being cleared.
                    bool needToRescanSections = false;
                    // A non-null, non-empty result takes the load path. Null or empty takes the
                    // fresh-build path, but only when skipping is not allowed.
                    otMutableArray<otObject> sections = RCUserSectionDataManager.Instance().GetAllSections();
                    if (sections!=null && sections.Length() > 0) {
                        mSections = sections;
                        
                        bool findLoopDone = false;
                        // Searches from the end for the first book-category section whose book
                        // classes include 17, and makes it mLookupSection. findLoopDone stops both
                        // loops at that hit. If the section is not already last it is moved to the
                        // end, keeping the lookup as the final entry.
                        for (int i = mSections.Length()-1; findLoopDone == false && i>=0; i--) {
                            RCContentSection section = (RCContentSection)mSections.GetAt(i);
                            if (section is RCContentBookCategorySection) {
                                RCContentBookCategorySection bookCatSection = section as RCContentBookCategorySection;
                                otArray<otObject> classes = bookCatSection.GetBookClasses();
                                for (int j = classes.Length(), o = 0; findLoopDone==false && o<j; o++) {
                                    if ((classes.GetAt(o) as RCContentLocationClass).GetIntIdentifier() == 17) {
                                        mLookupSection = null;
                                        mLookupSection = bookCatSection;
                                        
                                        //Move lookup to end of array
                                        if (i < mSections.Length()-1) {
                                            mSections.RemoveAt(i);
                                            mSections.Append(mLookupSection);
                                        }

                                        findLoopDone = true;
                                    }
                                }
                            }
                        }
                        //We inserted new sections for 5.2.2, need to do a rescan complete library scan the first time the user config is setup w/ the new section...
                        otReaderSettings settings = otReaderSettings.Instance();
                        
                        // This one-time pass is guarded by setting 1255 and cleared after it runs,
                        // so it happens once per install. Sections added here go before the lookup
                        // section, which stays last.
                        if (settings.GetBoolForId(1255, true)) {
                            // Each flag starts true and is cleared when some section's title
                            // equals the localized title for that kind. Sections or titles that
                            // are null are skipped.
                            bool isSectionMissing_chart = true;
                            bool isSectionMissing_images = true;
                            bool isSectionMissing_sermons= true;
                            int count = mSections.Length();
                            for (int i=0; i<count; i++) {
                                RCContentSection section = mSections.GetAt(i) as RCContentSection;
                                core.talleVia.types.otString title = null;
                                if (section != null) {
                                    title = section.GetTitle();
                                }
                                if (title != null) {
                                    if (title.Equals(IoC.Get<ILocalization>().Localize("rg_section_charts"),false)) {
                                        isSectionMissing_chart = false;
                                    }
                                    else if (title.Equals(IoC.Get<ILocalization>().Localize("rg_section_images"),false)) {
                                        isSectionMissing_images = false;
                                    }
                                    else if (title.Equals(IoC.Get<ILocalization>().Localize("rg_section_sermons"),false)) {
                                        isSectionMissing_sermons = false;
                                    }
                                }
                            }
                            
                            
                            // The lookup section, known to be last after the earlier move, is
                            // taken off here. New sections then append before it, and it is
                            // appended back afterwards.
                            if (findLoopDone) {
                                mSections.RemoveAt(mSections.Length()-1);
                            }
                            // Each missing section is created with the same title, classes,
                            // enabled, open-book and group settings as its counterpart in the
                            // fresh build below, then saved and appended.
                            if (isSectionMissing_chart) {
                                RCContentLocationClassSection newSection1 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                                newSection1.SetTitle("Charts");
                                newSection1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(6));
                                newSection1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(106));
                                newSection1.SetEnabled(true);
                                newSection1.SetOpenBookToFirstLocation(false);
                                newSection1.SetGroupBy(0);
                                newSection1.Save();
                                mSections.Append(newSection1);
                            }
                            if (isSectionMissing_images) {
                                RCContentLocationClassSection newSection2 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                                newSection2.SetTitle("Images");
                                newSection2.AddContentClass(RCContentLocationClass.ClassFromIdentifier(5));
                                newSection2.AddContentClass(RCContentLocationClass.ClassFromIdentifier(105));
                                newSection2.SetEnabled(true);
                                newSection2.SetOpenBookToFirstLocation(false);
                                newSection2.SetGroupBy(0);
                                newSection2.Save();
                                mSections.Append(newSection2);
                            }
                            if (isSectionMissing_sermons) {
                                RCContentLocationClassSection newSection3 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                                newSection3.SetTitle("Sermons");
                                newSection3.AddContentClass(RCContentLocationClass.ClassFromIdentifier(16));
                                newSection3.SetEnabled(true);
                                newSection3.SetOpenBookToFirstLocation(false);
                                newSection3.SetGroupBy(0);
                                newSection3.Save();
                                mSections.Append(newSection3);
                            }
                            if (findLoopDone) {
                                mSections.Append(mLookupSection);
                            }
                            
                            //now need to rescans lib to look for new missing section info
                            otArray<otDocument> docs = otLibrary.Instance().GetAllDocuments(false);
                            // Sort indexes are renumbered to array positions before the scan, so
                            // the appended sections and the moved lookup section are stored with
                            // their new places.
                            count = mSections.Length();
                            for (int i=0; i<count; i++) {
                                RCContentSection section = mSections.GetAt(i) as RCContentSection;
                                section.SetSortIndex(i);
                                section.Save();
                            }
                            count = docs.Length();
                            // Null entries are skipped. CheckDocumentShouldBeAddedToSection itself
                            // returns early for documents that are not downloaded.
                            for (int i=0; i<count; i++) {
                                otDocument doc = docs.GetAt(i);
                                if (doc != null) {
                                    CheckDocumentShouldBeAddedToSection(doc);
                                }
                            }
                            docs = null; //Not sure if I need this but trying to be overly safe
                            mSections = sections;
                            // Clearing setting 1255 keeps this pass from running on later builds.
                            // needToRescanSections then keeps the full scan below from repeating
                            // the same work in this build.
                            settings.PutBoolForId(1255, false, false);
                            
                            needToRescanSections = true;
                        }
                        // Entered while setting 1238 still reads as its default of true, or when a
                        // scan is pending. The setting is cleared at once, so later builds reach
                        // this block only through a pending scan.
                        if (settings.GetBoolForId(1238, true) || RCUserSectionDataManager.Instance().NeedsToDoLibraryScanOnNextConfigurationSetup()) { //Should really update to be version specific...Once you need to change your multiformat fix will get triggered for new documents not checked!
                            settings.PutBoolForId(1238, false, false);
                            //We need to remove all sections document that are not downloaded.
                            int count = mSections.Length();
                            for (int i=0; i<count; i++) {
                                RCContentSection section = (RCContentSection)mSections.GetAt(i);
                                
                                otArray<RCContentSectionDocument> docs = section.GetDocuments();
                                if (docs != null) {
                                    // Walks each section's documents from the end so removals do
                                    // not shift entries still to be visited. A document missing
                                    // from the library or not downloaded is removed, and the
                                    // section is saved after each removal.
                                    for (int x = docs.Length()-1; x >= 0; x--) {
                                        RCContentSectionDocument sectionDocument = docs.GetAt(x);
                                        otDocument doc = sectionDocument.GetDocumentFromLibrary();
                                        if (doc == null || doc.IsDownloaded() == false) {
                                            section.RemoveDocument(sectionDocument);
                                            section.Save();
                                        }
                                    }
                                }
                            }
                            //Now we need to rescan all...
                            if (needToRescanSections == false) {
                                // Skipped when the 1255 pass above already sent every document
                                // through the matcher in this build.
                                otArray<otDocument> docs = otLibrary.Instance().GetAllDocuments(false);
                                count = docs.Length();
                                for (int i=0; i<count; i++) {
                                    otDocument doc = docs.GetAt(i);
                                    if (doc != null) {
                                        CheckDocumentShouldBeAddedToSection(doc);
                                    }
                                }
                                docs = null;
                                mSections = sections;
                                
                                needToRescanSections = true;
                            }
                            
                        }
                    } else {
                        // With no stored sections and skipping allowed, nothing is built and
                        // mSections stays null.
                        if (!skipBuildingIfWeNeedToScanLibrary) {
                            //set flag on which we have built new set of sections and after that we need to reRead the config from dtabase
                            needToRescanSections = true;
                            //if no sections and not acceptable to skip - create new sections and check library
                            otArray<otDocument> docs = otLibrary.Instance().GetAllDocuments(false);
                            // sections and mSections refer to the same new array, so the later
                            // mSections = sections gives back this array.
                            mSections = sections = new otMutableArray<otObject>();

                            // Sixteen default sections are created below, plus the General Lookup
                            // section. "Content" is created disabled and the rest enabled, only
                            // "Bibles" opens its book to the first location, and only "Related
                            // Verses" uses group 1.
                            RCContentLocationClassSection section1 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(8));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(12));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(6));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(2));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(10));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(9));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(5));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(7));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(107));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(1));
                            section1.AddContentClass(RCContentLocationClass.ClassFromIdentifier(13));
                            section1.SetTitle("Content");
                            section1.SetEnabled(false);
                            section1.SetOpenBookToFirstLocation(false);
                            section1.SetGroupBy(0);
                            RCContentBookCategorySection section2 = RCUserSectionDataManager.Instance().CreateNewBookCategorySection();
                            section2.SetTitle("Related Verses");
                            section2.AddBookClass(RCContentLocationClass.ClassFromIdentifier(10));
                            section2.SetEnabled(true);
                            section2.SetOpenBookToFirstLocation(false);
                            section2.SetGroupBy(1);
                            RCContentBookCategorySection section3 = RCUserSectionDataManager.Instance().CreateNewBookCategorySection();
                            section3.SetTitle("Commentaries");
                            section3.AddBookClass(RCContentLocationClass.ClassFromIdentifier(2));
                            section3.AddBookClass(RCContentLocationClass.ClassFromIdentifier(1));
                            section3.SetEnabled(true);
                            section3.SetOpenBookToFirstLocation(false);
                            section3.SetGroupBy(0);
                            RCContentBookCategorySection section4 = RCUserSectionDataManager.Instance().CreateNewBookCategorySection();
                            section4.SetTitle("Bibles");
                            section4.AddBookClass(RCContentLocationClass.ClassFromIdentifier(14));
                            section4.SetOpenBookToFirstLocation(true);
                            section4.SetEnabled(true);
                            section4.SetGroupBy(0);
                            // Entity sections get no title here. GetEntitySectionForEntityType
                            // finds them by entity types 1, 2 and 5, the same types that lookup
                            // indexes 0 to 2 ask for.
                            RCContentEntitySection section5 = RCUserSectionDataManager.Instance().CreateNewEntitySection();
                            section5.SetEntityTypeForSection(RCEntityType.TypeForIdentifier(1));
                            section5.SetEnabled(true);
                            section5.SetOpenBookToFirstLocation(false);
                            section5.SetGroupBy(0);
                            RCContentEntitySection section6 = RCUserSectionDataManager.Instance().CreateNewEntitySection();
                            section6.SetEntityTypeForSection(RCEntityType.TypeForIdentifier(2));
                            section6.SetEnabled(true);
                            section6.SetOpenBookToFirstLocation(false);
                            section6.SetGroupBy(0);
                            RCContentEntitySection section7 = RCUserSectionDataManager.Instance().CreateNewEntitySection();
                            section7.SetEntityTypeForSection(RCEntityType.TypeForIdentifier(5));
                            section7.SetEnabled(true);
                            section7.SetOpenBookToFirstLocation(false);
                            section7.SetGroupBy(0);
                            RCContentLocationClassSection section8 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                            section8.SetTitle("Maps");
                            section8.AddContentClass(RCContentLocationClass.ClassFromIdentifier(7));
                            section8.AddContentClass(RCContentLocationClass.ClassFromIdentifier(107));
                            section8.SetEnabled(true);
                            section8.SetOpenBookToFirstLocation(false);
                            section8.SetGroupBy(0);
                            RCContentLocationClassSection section9 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                            section9.SetTitle("Charts");
                            section9.AddContentClass(RCContentLocationClass.ClassFromIdentifier(6));
                            section9.AddContentClass(RCContentLocationClass.ClassFromIdentifier(106));
                            section9.SetEnabled(true);
                            section9.SetOpenBookToFirstLocation(false);
                            section9.SetGroupBy(0);
                            RCContentLocationClassSection section10 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                            section10.SetTitle("Images");
                            section10.AddContentClass(RCContentLocationClass.ClassFromIdentifier(5));
                            section10.AddContentClass(RCContentLocationClass.ClassFromIdentifier(105));
                            section10.SetEnabled(true);
                            section10.SetOpenBookToFirstLocation(false);
                            section10.SetGroupBy(0);

                            RCContentLocationClassSection section_11 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                            section_11.SetTitle("Sermons");
                            section_11.AddContentClass(RCContentLocationClass.ClassFromIdentifier(16));
                            section_11.SetEnabled(true);
                            section_11.SetOpenBookToFirstLocation(false);
                            section_11.SetGroupBy(0);

                            RCContentBookCategorySection section12 = RCUserSectionDataManager.Instance().CreateNewBookCategorySection();
                            section12.SetTitle("Outlines");
                            section12.AddBookClass(RCContentLocationClass.ClassFromIdentifier(3));
                            section12.AddBookClass(RCContentLocationClass.ClassFromIdentifier(103));
                            section12.AddBookClass(RCContentLocationClass.ClassFromIdentifier(4));
                            section12.SetEnabled(true);
                            section12.SetOpenBookToFirstLocation(false);
                            section12.SetGroupBy(0);
                            RCContentBookCategorySection section13 = RCUserSectionDataManager.Instance().CreateNewBookCategorySection();
                            section13.SetTitle("Introductions");
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(108));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(106));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(102));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(105));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(107));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(101));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(111));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(103));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(113));
                            section13.AddBookClass(RCContentLocationClass.ClassFromIdentifier(18));
                            section13.SetEnabled(true);
                            section13.SetOpenBookToFirstLocation(false);
                            section13.SetGroupBy(0);
                            RCContentLocationClassSection section14 = RCUserSectionDataManager.Instance().CreateNewLocationTypeSection();
                            section14.SetTitle("Videos");
                            section14.AddContentClass(RCContentLocationClass.ClassFromIdentifier(13));
                            section14.AddContentClass(RCContentLocationClass.ClassFromIdentifier(113));
                            section14.SetEnabled(true);
                            section14.SetOpenBookToFirstLocation(false);
                            section14.SetGroupBy(0);

                            // The notes and tag sections get only a title, enabled state and,
                            // further down, the empty-hits setting; no classes are added to them.
                            RCContentUserNoteSection section15 = RCUserSectionDataManager.Instance().CreateNewUserNotesSection();
                            section15.SetTitle("My Notes");
                            section15.SetEnabled(true);

                            RCContentTagSection section16 = RCUserSectionDataManager.Instance().CreateNewTagSection();
                            section16.SetTitle("Tags");
                            section16.SetEnabled(true);

                            // The lookup section holds only class 17, which is how the load path
                            // picks it out on later runs.
                            mLookupSection = RCUserSectionDataManager.Instance().CreateNewBookCategorySection();
                            mLookupSection.SetTitle("General Lookup");
                            mLookupSection.AddBookClass(RCContentLocationClass.ClassFromIdentifier(17));
                            mLookupSection.SetEnabled(true);
                            mLookupSection.SetOpenBookToFirstLocation(false);
                            mLookupSection.SetShowEmptyHits(false);
                            mLookupSection.SetGroupBy(0);
                            mLookupSection.SetSortIndex(1000);
                            
                            section1.SetShowEmptyHits(false);
                            section2.SetShowEmptyHits(false);
                            section3.SetShowEmptyHits(false);
                            section4.SetShowEmptyHits(false);
                            section5.SetShowEmptyHits(false);
                            section6.SetShowEmptyHits(false);
                            section7.SetShowEmptyHits(false);
                            section8.SetShowEmptyHits(false);
                            section9.SetShowEmptyHits(false);
                            section10.SetShowEmptyHits(false);
                            section12.SetShowEmptyHits(false);
                            section13.SetShowEmptyHits(false);
                            section_11.SetShowEmptyHits(false);
                            section14.SetShowEmptyHits(false);
                            section15.SetShowEmptyHits(false);
                            section16.SetShowEmptyHits(false);
                            
                            // Append order fixes the stored order. Sections 12 and 13 go before
                            // section_11, so Sermons lands at position 12, after Introductions,
                            // and Videos lands at 13.
                            mSections.Append(section1);
                            mSections.Append(section2);
                            mSections.Append(section3);
                            mSections.Append(section4);
                            mSections.Append(section5);
                            mSections.Append(section6);
                            mSections.Append(section7);
                            mSections.Append(section8);
                            mSections.Append(section9);
                            mSections.Append(section10);
                            mSections.Append(section12);
                            mSections.Append(section13);
                            mSections.Append(section_11);
                            mSections.Append(section14);
                            mSections.Append(section15);
                            mSections.Append(section16);
                            
                            // Positions 0 to 15 become sort indexes before the lookup section is
                            // appended. The lookup keeps 1000, which orders it after all of them.
                            int count = mSections.Length();
                            for (int i=0; i<count; i++) {
                                (mSections.GetAt(i) as RCContentSection).SetSortIndex(i);
                            }
                            
                            mSections.Append(mLookupSection);
                            mLookupSection.SetSortIndex(1000);
                            
                            
                            if (mSections != null) {
                                // Decided before the document scan, on whatever the new Videos
                                // section holds at that point. With Videos at position 13, an
                                // empty section hides that position until the scan matches a
                                // document to Videos, which sets mSectionToHide back to -1.
                                for (int i = mSections.Length(), o = 0; o < i; o++) {
                                    RCContentSection section = mSections.GetAt(o) as RCContentSection;
                                    if (section.GetTitle().Equals("Videos", true) && section.GetDocuments().Length() <= 0) {
                                        mSectionToHide = o;
                                        break;
                                    }
                                }
                            }
                            if (docs != null) {
                                count = docs.Length();
                                for (int i=0; i<count; i++) {
                                    otDocument doc = docs.GetAt(i);
                                    if (doc != null) {
                                        CheckDocumentShouldBeAddedToSection(doc);
                                    }
                                }
                            }
                            // Every section is saved after the array is restored, which stores the
                            // sort indexes and the documents added by the scan.
                            mSections = sections;
                            for (int i=0; i<mSections.Length(); i++) {
                                RCContentSection section = mSections.GetAt(i) as RCContentSection;
                                if (section != null) {
                                    section.Save();
                                }
                            }
                            docs = null; //Not sure if I need this but trying to be overly safe
                        }
                    }
                    
                    // The stored rescan setting is created if absent and set to false, since this
                    // build has just sent the documents through the matcher.
                    if (needToRescanSections) {
                        RCSetting doRescanSetting = RCUserSectionDataManager.Instance().GetSettingsForIdentifier(RCSetting.RESCAN_LIBRARY_ID_WCHAR);
                        if (doRescanSetting == null) {
                            doRescanSetting = RCUserSectionDataManager.Instance().CreateNewSetting(RCSetting.RESCAN_LIBRARY_ID_UDID, RCSetting.RESCAN_LIBRARY_ID_WCHAR);
                        }
                        if (doRescanSetting != null) {
                            doRescanSetting.SetSettingValueAsBool(false);
                            doRescanSetting.Save();
                        }
                        doRescanSetting = null;
                    }
                } //End of if statement to skip this part if we do not need to rebuild to scan library
            }
            return mSections;
        }
        //@}
        
        /// This will remove a doc from anywhere in the study guide if it exists - used for UI updates.
        public virtual void RemoveDocumentFromStudyGuide(otDocument doc) {
            if (mSections == null) GetUserSectionConfiguration(false);
            // Calls RemoveDocument and Save on every section, including sections that never held
            // the document.
            if (mSections != null) {
                int i = mSections.Length();
                for (int j=0; j<i; j++) {
                    RCContentSection section = mSections.GetAt(j) as RCContentSection;
                    section.RemoveDocument(doc);
                    section.Save();
                }
            }
        }
        
        /// Checking if the document should be added to any user sections
        public virtual void CheckDocumentShouldBeAddedToSection(otDocument doc) {

            // Documents that are null or not downloaded are ignored entirely, with no setting
            // change and no reset of mSections.
            if (doc == null || doc.IsDownloaded() == false) return;
            
            if (doc.GetManager().LocalLibraryScanComplete() == false) { //Can't trust things yet
                if (mSetRescanLibraryFlag == false) { //So we don't do this multiple times in one instance- Slows teh UI...
                    RCSetting doRescanSetting = RCUserSectionDataManager.Instance().GetSettingsForIdentifier(RCSetting.RESCAN_LIBRARY_ID_WCHAR);
                    if (doRescanSetting == null) {
                        doRescanSetting = RCUserSectionDataManager.Instance().CreateNewSetting(RCSetting.RESCAN_LIBRARY_ID_UDID, RCSetting.RESCAN_LIBRARY_ID_WCHAR);
                    }
                    if (doRescanSetting != null) {
                        doRescanSetting.SetSettingValueAsBool(true);
                        mSetRescanLibraryFlag = true;
                        doRescanSetting.Save();
                    }
                    doRescanSetting = null; //Clean Memory
                    
                    //Cleanup our info because it might be out of date now
                    mSections = null;
                }
            }
            else {
                // The library is ready here, so the flag is cleared; a later not-ready document
                // will then store the setting again.
                mSetRescanLibraryFlag = false;
                
                if (mSections == null) { //We were previously not setup when the library was not ready- lazy setup when we can actually do it
                    // With true, no build happens while the data manager reports a pending scan,
                    // and no default set is created when storage holds no sections. In both cases
                    // mSections stays null and the method returns on the next check.
                    GetUserSectionConfiguration(true);
                }
                
                if (mSections == null) return;
                RCUserSectionDataManager.Instance().GetManagedDataContext().BeginContextTransaction(); //speeds things up about 10x
                
                otSQLDatabase db = null;		//We will need to cleanup our own SQLite connections
                IStorageFile modelContentDatabaseFile = doc.GetContentDatabaseFile();
                // A connection is opened only when the document has a content database file.
                // Otherwise db stays null and the product id is logged.
                if (modelContentDatabaseFile != null) {
                    db = otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);
                    db.Open(modelContentDatabaseFile, 1);
                }
                else {
                    otLogger.Instance().LogInfo((string)core.talleVia.types.otString.StringWithFormat("Product %1$lli checked against Resource Guide without a content database.", doc.GetProductId()));
                }
                
                // cats is used as a bit mask tested with &. The tables below turn a class
                // identifier into the bit to test, and a class with no entry gives 0, so the mask
                // test fails and only the content database can decide.
                long cats = doc.GetUserCategories(); //Used for calculating the location
                
                //============================================================
                //Location book Setup - Commentary, bible, outline, table, etc
                //============================================================
                int count = mSections.Length();
                // Sections that already list the document are left untouched and are not saved
                // again.
                for (int i=0; i<count; i++) { //Go through each section and see if it needs to be added
                    RCContentSection section = mSections.GetAt(i) as RCContentSection;
                    
                    if (section.IsDocumentInList(doc) == false) {
                        bool found = false;
                        if (section is RCContentBookCategorySection) {
                            otArray<otObject> classes = (section as RCContentBookCategorySection).GetBookClasses();
                            // Stops at the first class that matches, so the document is added at
                            // most once per section. Example: "Commentaries" holds classes 2 then
                            // 1, so a document whose mask has bit 2 set matches on class 2 and is
                            // added without a query.
                            for (int j=classes.Length(), o=0; found == false && o<j; o++) {
                                int categoryInt = ((RCContentLocationClass)classes.GetAt(o)).GetIntIdentifier();
                                int userCategory = 0;
                                if (categoryInt == 1) {
                                    userCategory = 512;
                                } else if (categoryInt == 2) {
                                    userCategory = 2;
                                } else if (categoryInt == 10) {
                                    userCategory = 16;
                                } else if (categoryInt == 9) {
                                    userCategory = 16;
                                } else if (categoryInt == 14) {
                                    userCategory = 1;
                                } else if (categoryInt == 17 && doc.IsVisible(false)) { //Assume it's a table
                                    userCategory = 4;
                                }

                                if ((cats & userCategory) != 0) {
                                    found = true;
                                    section.AddDocument(doc);
                                }
                                else { //Look in content DB
                                    if (doc.HasContentDatabase()) {
                                        // Any single content_locations row with this class
                                        // identifier counts as a match, hence LIMIT 0, 1. The
                                        // format fills %1$d with categoryInt.
                                        talleVia.types.otString query = talleVia.types.otString.StringWithFormat(@"                        SELECT *                         FROM content_locations                         WHERE content_class_int_identifier = %1$d                         LIMIT 0, 1                         ",
                                                                                                                         categoryInt);
                                        ISQLCursor subtopicCurs = db.CreateCursorFromQuery(query);
                                        if (subtopicCurs!=null && subtopicCurs.First()) {
                                            found = true;
                                            section.AddDocument(doc);
                                        }
                                        subtopicCurs = null;
                                    }
                                }
                            }
                        }
                        else if (section is RCContentEntitySection) { //Dictionary
                            // Entity sections match on mask bit 4, or on any row in
                            // entity_content_locations. The section's entity type is not
                            // consulted, so every entity section gives the same answer for a given
                            // document. These branches do not set found.
                            if ((cats & 4) != 0) {
                                section.AddDocument(doc);
                            }
                            else { //Look in content DB
                                if (doc.HasContentDatabase()) {
                                    string query = @"                        SELECT *                         FROM entity_content_locations                         LIMIT 0, 1                         ";
                                    ISQLCursor subtopicCurs = db.CreateCursorFromQuery(query);
                                    if (subtopicCurs!=null && subtopicCurs.First()) {
                                        section.AddDocument(doc);
                                    }
                                    subtopicCurs = null;
                                }
                            }
                        }
                        else if (section is RCContentLocationClassSection) { //Location Type
                            otArray<otObject> types = (section as RCContentLocationClassSection).GetContentClasses();
                            // One class among the section's content classes is enough for a match.
                            for (int l=types.Length(), o=0; found == false && types != null && o<l; o++) { //Only one (or more?) of the types need to be found
                                int categoryInt = ((RCContentLocationClass)types.GetAt(o)).GetIntIdentifier();
                                // Only classes 1, 2, 9, 10 and 17 are tested against the mask. Any
                                // class not yet matched then falls back to the content database
                                // query below.
                                if (categoryInt == 2 || categoryInt == 1 || categoryInt == 10 || categoryInt == 9 || categoryInt == 17) {
                                    int userCategory = 0;
                                    if (categoryInt == 1) {
                                        userCategory = 512;
                                    } else if (categoryInt == 2) {
                                        userCategory = 2;
                                    } else if (categoryInt == 10) {
                                        userCategory = 16;
                                    } else if (categoryInt == 9) {
                                        userCategory = 16;
                                    } else if (categoryInt == 14) {
                                        userCategory = 1;
                                    } else if (categoryInt == 17 && doc.IsVisible(false)) { //Assume it's a table
                                        userCategory = 4;
                                    }
                                    if ((cats & userCategory) != 0) {
                                        section.AddDocument(doc);
                                        found = true;
                                    }
                                }
                                
                                // Example: "Maps" holds classes 7 and 107, neither of which is in
                                // the mask list, so each is queried in turn until a row is found.
                                if (found == false && doc.HasContentDatabase()) { //Look in content DB
                                    talleVia.types.otString query = talleVia.types.otString.StringWithFormat(@"                        SELECT id                         FROM content_locations                         WHERE content_class_int_identifier = %1$d                         LIMIT 0, 1                         ",
                                                                                                                     categoryInt);
                                    ISQLCursor subtopicCurs = db.CreateCursorFromQuery(query);
                                    if (subtopicCurs!=null && subtopicCurs.First()) {
                                        found = true;
                                        section.AddDocument(doc);
                                    }
                                    subtopicCurs = null; //Clean Memory
                                }
                            }
                        }
                        
                        //Turn on videos if some are found
                        talleVia.types.otString title = section.GetTitle();
                        // A match in any section titled "Videos" sets mSectionToHide to -1,
                        // showing whatever section was hidden.
                        if (title != null) {
                            if (found && title.Equals("Videos", true)) {
                                mSectionToHide = -1;
                            }
                        }
                        
                        // Saved even when nothing matched, because the section was not yet listing
                        // this document.
                        section.Save();
                    }
                }
                
                if (db != null) {
                    // Closes the connection this method opened, before the transaction ends.
                    db.Close();
                }
                db = null; //Clean memory - not sure if needed...
                
                // Ends the transaction begun above. It is reached only on the library-ready path
                // and after the null-sections return.
                RCUserSectionDataManager.Instance().GetManagedDataContext().EndContextTransaction();
            }
        }
        
        
        
        /// <summary>
        /// Index-based enumerator that asks the configuration for the count and the item on every
        /// step, instead of copying the list.
        /// </summary>
        class RCContentSectionsEnumerator : System.Collections.Generic.IEnumerator<IRCContentSection> {

            private RCUserSectionConfiguration _configuration;

            /// <summary>
            /// Starts before the first item, as IEnumerator requires. Reading Current before the
            /// first MoveNext asks for index -1.
            /// </summary>
            private int _index = -1;
            public RCContentSectionsEnumerator(RCUserSectionConfiguration configuration)
            {
                _configuration = configuration;
            }
            public void Dispose()
            {
                _configuration = null;
            }
            public bool MoveNext()
            {
                CheckAccess ();
                // The count is re-read on each step with hidden sections included, so the trailing
                // lookup section is never yielded.
                return ++_index < _configuration.GetNumberOfSections (true);
            }
            public void Reset()
            {
                CheckAccess ();
                _index = -1; 
            }
            public IRCContentSection Current
            {
                get {
                    CheckAccess ();
                    // Reads the raw position, matching the count, which was taken with hidden
                    // sections included.
                    return _configuration.GetContentSectionAtIndex (_index, true);
                }
            }
            object System.Collections.IEnumerator.Current {
                get {
                    return Current;
                }
            }
            /// <summary>
            /// Dispose nulls the configuration, so every member except Dispose throws afterwards.
            /// </summary>
            private void CheckAccess() {
                if(_configuration == null) {
                    throw new InvalidOperationException("Cannot access a disposed enumerable");
                }
            }
        }
        
        
        
    }
}
