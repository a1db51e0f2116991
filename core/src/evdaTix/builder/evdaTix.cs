/*
 * Turns a zipped ePub into an otPub package. BuildRalvoLiaEPubFile unzips the input into a working
 * folder and passes each spine text file through a fixed chain of DOM transforms. It writes each
 * file back and feeds the written node tree to several SQLite index builders and to per-spine
 * search files. Every index database, search file, the fast verse index, the word dictionary and a
 * downloaded cover are queued in mNewItemsToAddToManifest, and
 * CreateNewManifestForEPubFileInDirectory appends them to the OPF in one pass near the end, before
 * an SQL copy of the OPF is written and the folder is zipped. Progress, timings and errors go to
 * an optional delegate, and an otException ends the build and is handed to it. Static helpers
 * build a small ePub from HTML strings in the temporary folder, run a whole build on it, and
 * classify elements as blocks, word breaks or left-justified points.
 */
using System;
using System.Linq;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.exception;
using core.talleVia.xml.dom2;
using core.talleVia.file;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.zip;
using core.otData.sql;
using core.talleVia.network;
using core.sybeTor.ePub.util;
using core.evdaTix.docBuilder;
using core.evdaTix.builder.domTransforms;
using core.evdaTix.builder.workers;
using core.evdaTix.builder.util;
using core.evdaTix.toc;
using core.sybeTor.util;
using core.sybeTor.library;
using core.talleVia.storage;
using core.talleVia.device;
using core.sybeTor.library.util;
using core.sybeTor.ePub;
using core.melreTor.buildIdDiviner;
using core.melreTor.decrypt;
using static core.deprecated.dortaRia.common.otEnum;
using core.talleVia.prideDexs;

namespace core.evdaTix.builder
{
    internal class evdaTix : otObject
    {
        internal static int BLOCK_WORD_THRESHHOLD = 50;
        /// <summary>
        /// Relative to the working folder root. Index databases and search files are created under
        /// this path, while the manifest hrefs queued for the same files start with "indexes/" and
        /// leave out the OEBPS part.
        /// </summary>
        internal static string INDEX_FILES_PATH = "OEBPS/indexes/";

        /// <summary>
        /// Optional. Every call on it is guarded by a null check, so a build without a delegate
        /// sends no messages at all, and an otException caught in BuildRalvoLiaEPubFile is then
        /// reported to no one.
        /// </summary>
        private evdaTixDelegate mDelegate;
        /// <summary>
        /// Manifest items produced during one build, waiting for
        /// CreateNewManifestForEPubFileInDirectory to append them to the OPF. The list is typed as
        /// otObject, but everything this class appends is an otEPubManifestItem, and the readers
        /// cast with as. It is cleared on entry to each build and again right after the manifest is
        /// rewritten, so items never carry over between builds that reach the manifest step.
        /// </summary>
        private otMutableArray<otObject> mNewItemsToAddToManifest;

        /// <summary>
        /// Created on the first build and then kept, so later builds on the same instance write
        /// into the same log. It is passed to the word encryption transform and to each search
        /// index file builder, so both report into one place.
        /// </summary>
        private BuildMessageLog mDocBuilderBuildMessageLog;
        /// <summary>
        /// Reset to OT_PUB_MIN_API_INITIAL at the start of each build and written into the OPF
        /// metadata as otdc:min_api_level by AddNewManifestDataForEPubToDOM.
        /// </summary>
        private int mMinOtPubApiVersion;
        /// <summary>
        /// Holds the encryptFileForDRM argument of the current build so that
        /// AddNewManifestDataForEPubToDOM, which does not receive it as a parameter, can decide
        /// whether the three rights values come from the definition or are written as 0.
        /// </summary>
        private bool mEncryptFile;
        /// <summary>
        /// The input file name for the build in progress. It is set before the try block and reset
        /// to null at the very end, which runs after success and after a caught otException, but
        /// not when some other exception leaves the method.
        /// </summary>
        private otString mCurrentEpubName;

        public evdaTix ()
        {
            mDocBuilderBuildMessageLog = null;
            mNewItemsToAddToManifest = new otMutableArray<otObject> ();
            mDelegate = null;
        }

        public virtual void SetDelegate (evdaTixDelegate _delegate)
        {
            mDelegate = _delegate;
        }

        /// <summary>
        /// Lets a delegate callback find out which input is being converted while messages arrive.
        /// Returns null before the first build and after a build has ended normally or through a
        /// caught otException.
        /// </summary>
        public virtual otString GetCurrentEpubName ()
        {
            return mCurrentEpubName;
        }

        /// <summary>
        /// encryptFileForDRM turns on word encryption, the word id dictionary and definition-based
        /// rights metadata; encryptImagesForDRM separately turns on image encryption; encryptionKey
        /// serves both. outputOtPubName names the final zip in outputFolder and also gives the
        /// working folder name. The working folder is never deleted here, whether the build
        /// succeeds, reports delegate errors or stops on an exception.
        /// </summary>
        public virtual void BuildRalvoLiaEPubFile(IStorageFile inputEPub, IStorageFolder outputFolder,
                                                   string outputOtPubName, bool encryptFileForDRM,
                                                   bool encryptImagesForDRM, otByteArray encryptionKey)
        {
            new otAutoReleasePool ();

            mEncryptFile = encryptFileForDRM;
            mCurrentEpubName = otString.CreateString (inputEPub.GetName ());

            // startMs stays fixed and gives the total time reported at the end. start is reset
            // after each step, so every step message reports only the time since the previous step
            // finished, not since the build began.
            long startMs = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();
            long start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

            try
            {
                // A build that failed earlier on this instance may have left queued items behind,
                // because the list is otherwise cleared only after the manifest is rewritten.
                // Without this clear those stale items would be written into this build's
                // manifest.
                mNewItemsToAddToManifest.Clear ();
                mMinOtPubApiVersion = otEPubResource.OT_PUB_MIN_API_INITIAL;

                // The output name must end in ".otPub", compared without case. The working folder
                // name is derived from it by changing the last dot to an underscore, for example
                // "Book.otPub" becomes "Book_otPub".
                if(!otString.StringWithWChars(outputOtPubName).EndsWith(".otPub", false))
                {
                    throw new evdaTixException("The output ePub file does not end in .otPub");
                }

                otMutableString workingFilename = otMutableString.CreateMutableString(outputOtPubName);

                // The check above guarantees a dot, so this is never -1 here. Only the last dot
                // changes, so a name such as "My.Book.otPub" becomes "My.Book_otPub" and earlier
                // dots stay.
                int extensionDot = workingFilename.LastIndexOf ('.');
                workingFilename.ReplaceCharAt ('_', extensionDot);

                // Any existing folder of that name is replaced, so every build starts from a
                // freshly unzipped copy.
                IStorageFolder workingDirectory = outputFolder.CreateFolder (workingFilename.ToPlatformString(),
                    CreationOptions.CreationOptionReplaceExisting);
                workingFilename = null;

                // Created before the unzip, inside the folder that then receives the archive
                // contents. Processed text files are moved here during the spine loop and the
                // folder is zipped as OEBPS/zz_Text.zip at the end, then deleted.
                IStorageFolder textDirectory = workingDirectory.CreateFolder ("OEBPS/zz_Text");

                // From here on the working folder holds the whole unzipped package, and every
                // later step edits these files in place rather than reading the input archive
                // again.
                otZipArchive.CreateInstance (inputEPub).UnzipContentsToFolder (workingDirectory);

                otEPubResource ePub = otEPubResource.CreateInstance (workingDirectory);

                // A warning is sent first so a delegate sees the message before the exception
                // below aborts the build.
                if (ePub.GetProductId () <= 0 && mDelegate != null) {
                    mDelegate.EPubBuilderMessage (otString.StringWithWChars ("Warning: this document has no doc id!"));
                }


                // A product id of zero or less is fatal. The id names the cover image, the
                // manifest identifier and the metadata row.
                if (ePub.GetProductId () <= 0) {
                    otMutableString errorMessage = otMutableString.CreateMutableString ("ERROR: This document has no product id! \"");
                    errorMessage.Append (outputOtPubName, -1);
                    errorMessage.Append ("\"", -1);
                    throw new evdaTixException (errorMessage);
                }

                // Used here only for the store lookup. Later steps call GetProductId again on the
                // package instead of reading this local value.
                long productId = ePub.GetProductId ();

                DocumentDefinition def = null;
                // May return null. Each later use checks for that: a null definition keeps the
                // package's own metadata in the OPF and makes IsBible read the package instead of
                // the store categories.
                def = IoC.Get<IBuilderDefinitionFetcher>().GetFromStore( inputEPub.GetPath(), productId );

                if (mDocBuilderBuildMessageLog == null)
                {
                    this.mDocBuilderBuildMessageLog = new BuildMessageLog();
                }

                // Each IndexDatabaseWithName call replaces any old file, opens a new database and
                // queues its manifest item at once, so every index created in this group ends up
                // in the manifest even when no rows are ever added to it.
                otDomAssignBlockIds blockIdTransform = otDomAssignBlockIds.CreateBuilder (IndexDatabaseWithName (workingDirectory, "BlocksIndex.sqlite"));

                otPubVerseIndexBuilder verseIndexBuilder =
                    otPubVerseIndexBuilder.CreateBuilder (IndexDatabaseWithName (workingDirectory, "VerseIndex.sqlite"), ePub);

                otPubDictionaryBuilder dictionaryIndexBuilder =
                    otPubDictionaryBuilder.CreateBuilder (IndexDatabaseWithName (workingDirectory, "DictionaryIndex.sqlite"));

                otPubAnchorBuilder anchorIndexBuilder =
                    otPubAnchorBuilder.CreateBuilder (IndexDatabaseWithName (workingDirectory, "AnchorIndex.sqlite"));

                // Besides its own database, Content.sqlite, the content builder receives the
                // package title and user category id taken from the package at this point.
                otPubRCContentBuilder relatedContentBuilder =
                    otPubRCContentBuilder.CreateBuilder (
                        IndexDatabaseWithName (workingDirectory, "Content.sqlite"), ePub.GetTitle (), ePub.GetUserCategoryId ());

                // Declared outside the block below so it is still in scope for WriteFiles after
                // the whole spine loop has added its words.
                otPubSearchIndexBuilder searchIndexBuilder = null;
                //BuildSearchIndex
                {
                    // Strong's numbers are assumed present only when the package names a Strong's
                    // dictionary with an id above zero.
                    bool containsStrongsNumbers = (ePub.GetStrongsDictionaryId () > 0);

                    // Maps each spine id to its search file builder. The search index builder
                    // receives this map in its constructor, and the local reference is dropped
                    // once it has been handed over.
                    otDictionary indexFilesDictionary = new otDictionary ();
                    // One search index file and one manifest entry are created per spine id up
                    // front. AddWordsFromDom later looks up the file by the same spine id.
                    otArray<otString> spineIDs = ePub.GetSpineIDs ();
                    for (int spineItemIndex = 0;
                         spineItemIndex < spineIDs.Length ();
                         spineItemIndex++)
                    {
                        otString spineId = spineIDs.GetAt (spineItemIndex);
                        // Each call creates the search file on disk and queues its manifest item
                        // straight away, before any words exist, so every spine id gets a listed
                        // search file even if no text is ever added for it.
                        InvertedIndexSearchFileBuilder indexFileBuilder = SearchIndexFileForSpine (workingDirectory, spineId);
                        indexFilesDictionary.SetValueForKey (spineId, indexFileBuilder);
                    }
    
                    // A non-Bible flag is passed as the first argument. IsBible prefers the store
                    // definition's categories and falls back to the package only when no
                    // definition was found.
                    searchIndexBuilder = new otPubSearchIndexBuilder (!IsBible (def, ePub), containsStrongsNumbers, blockIdTransform.GetDatabase (), indexFilesDictionary, mDelegate);

                    indexFilesDictionary = null;
                }

                // Stays false when no file adds content items. In that case the fast verse index
                // is skipped, no Content.fvi entry is queued, and CreateSQLContentOPF later
                // records has_content_index_file as 0.
                bool foundFirstIndex = false;
                // These transforms are created once and reused for every file of the build, so
                // whatever state they keep carries across files within one call.
                otDomCombineVerseBlocks combineVerseTransform = new otDomCombineVerseBlocks ();
                otDomOTPubForm otpubTransform = new otDomOTPubForm ();
                // Null when word encryption is off. Its Transform call sits behind
                // encryptFileForDRM and its dictionary step behind a null check, and both
                // conditions come from the same flag, so they agree.
                otDomEncryptWords wordEncryptionTransform = encryptFileForDRM ? new otDomEncryptWords (mDocBuilderBuildMessageLog) : null;

                //IterateOverSpineItems
                {
                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithWChars ("Building files..."));
                    }

                    // Items are visited in spine order. A spine item whose idref matches no
                    // manifest item is passed over with no message and no error.
                    otEPubSpineItem inSpineItem = ePub.GetFirstItemInSpine ();

                    // A float so that currentFile / spineItemCount is not integer division, which
                    // would truncate every progress value to 0%.
                    float currentFile = 0.0f;
                    int spineItemCount = ePub.GetNumberOfSpineItems ();

                    while (inSpineItem != null)
                    {
                        if (mDelegate != null) {
                            // The percentage is taken before this file is counted, so it runs from
                            // 0 up to (n-1)/n*100. For example, with 4 items the values are 0, 25,
                            // 50 and 75.
                            mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@: %2$f%%", outputOtPubName, (currentFile / spineItemCount) * 100));
                        }
                        currentFile += 1.0f;

                        otEPubManifestItem manifestItem = ePub.GetManifestItemForId (inSpineItem.GetIdRef ());
                        if (manifestItem != null)
                        {
                            // Extensions are matched without case sensitivity. Images, styles and
                            // other manifest items in the spine are skipped and left in place.
                            if (manifestItem.GetHref ().EndsWith (".html", false) ||
                                manifestItem.GetHref ().EndsWith (".xhtml", false) ||
                                manifestItem.GetHref ().EndsWith (".htm", false) ||
                                manifestItem.GetHref ().EndsWith (".xml", false))
                            {
                                new otAutoReleasePool();

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("Processing %1$@", manifestItem.GetHref ()));
                                }

                                // Stays null when the file is not in the spine or when no spine
                                // item matches its manifest id. That null reaches the block
                                // transform and the dictionary, anchor and content builders below,
                                // and it keeps the search and verse steps from running when the
                                // file is not in the spine.
                                string spineId = null;
                                bool isSpineFile = ePub.IsItemInSpine (manifestItem);
                                if (isSpineFile)
                                {
                                    otEPubSpineItem spineItem = ePub.GetSpineItemForIdRef (manifestItem.GetID ());
                                    if (spineItem != null)
                                    {
                                        spineId = spineItem.GetSpineId ().ToPlatformString ();
                                    }
                                }

                                // The whole file is parsed into memory, and the stream is closed
                                // and its reference released straight after. Only the tree is used
                                // from here until the writer puts the result back at this manifest
                                // item.
                                otFile inFile = ePub.GetFileForManifestItem (manifestItem);

                                inFile.Open (otFile.RDONLY);
                                otDomTree tree = otDomParser.CreateDOMFromStream (inFile);
                                inFile.Close ();
                                inFile.SetFileReference (null);

                                otXmlElement rootElement = tree.GetRootElement ();

                                if (mDelegate != null) {
                                    // Each step message reports the time elapsed since start, and
                                    // start is then reset. The same pattern follows every
                                    // transform and index step below.
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- ParsedFileIntoDOM", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                // A file that parses to no root element stops the whole build
                                // through the catch at the end, not just the processing of this
                                // one file.
                                if (rootElement == null)
                                {
                                    otMutableString exceptionText = otMutableString.CreateMutableString ("There was an error parsing \"");
                                    exceptionText.Append (manifestItem.GetHref (), -1);
                                    exceptionText.Append ("\"", -1);
                                    throw new evdaTixException (exceptionText);
                                }

                                otXmlElement bodyElement = otXmlElement.GetFirstChildWithName (rootElement, "body");
                                // A missing or childless body is treated as a fatal error for the
                                // whole build, not a skipped file.
                                if (bodyElement == null || bodyElement.GetChildren () == null || bodyElement.GetChildren ().Length () <= 0)
                                {
                                    otMutableString exceptionText = otMutableString.CreateMutableString ("The body is empty in \"");
                                    exceptionText.Append (manifestItem.GetHref (), -1);
                                    exceptionText.Append ("\"", -1);
                                    throw new evdaTixException (exceptionText);
                                }

                                // The transform order matters. Block ids must exist before verses
                                // are combined and the tree is rewritten to the package form.
                                // Search words are taken before word encryption replaces them.
                                // Index builders read the written node tree, which holds file
                                // locations.
                                blockIdTransform.Transform (tree, spineId);

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- IdentifyBlocksInDOM", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                combineVerseTransform.Transform (tree);

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- CombineVerseAndBlockTags", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                otpubTransform.Transform (tree);

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- ModifyDomToOTPubForm", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                if (isSpineFile)
                                {
                                    // Only spine files get search words and verse data. A file
                                    // outside the spine has a null spineId and still feeds the
                                    // block, dictionary, anchor and content indexes.
                                    searchIndexBuilder.AddWordsFromDom (tree, spineId);

                                    if (mDelegate != null) {
                                        mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- AddWordsFromDOMToSearchIndex", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                    }
                                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();
                                }

                                if (encryptFileForDRM)
                                {
                                    wordEncryptionTransform.Transform (tree);

                                    if (mDelegate != null) {
                                        mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- ReplaceWordsWithDictionaryIds", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                    }
                                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();
                                }

                                // Writing assigns the file locations that the block, verse,
                                // dictionary, anchor and content indexes below record, so those
                                // builders must run after this call.
                                otPubDomNode rootNode = new otPubDomWriter ().WriteToFile (tree.GetRootElement (), manifestItem, ePub);

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- WriteDOMToFileAtItemAndAssignFileLocations", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                // Runs for every processed file, in or out of the spine. It stores
                                // the block locations from the written node tree in
                                // BlocksIndex.sqlite, the database this transform was created
                                // with.
                                blockIdTransform.SaveBlocksLocations (rootNode);

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- AddBlocksFromDomToIndex", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                if (isSpineFile)
                                {
                                    // Verse data goes into VerseIndex.sqlite under this file's
                                    // spine id. Its book_index table may later be reordered by
                                    // ReorderVerseIndex when the package is force-canonical.
                                    verseIndexBuilder.AddVerseDataFromDom (rootNode, spineId);

                                    
                                    if (mDelegate != null) {
                                        mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- AddVerseDataFromDomToIndex", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                    }
                                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();


                                }

                                dictionaryIndexBuilder.AddDictionaryDataFromDom (rootNode, spineId);

                               

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- AddDictionaryDataFromDomToIndex", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                // The anchor database filled here is read again by the TOC step
                                // after the loop, so it has to stay open until then, which it does
                                // because it is closed only near the end.
                                anchorIndexBuilder.AddAnchorDataFromDom (rootNode, spineId);

                               

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- AddAnchorLocationsFromDomToIndex", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                // This flag stays true once any file adds content items. It
                                // decides later whether the fast verse index is built.
                                foundFirstIndex |= relatedContentBuilder.AddContentItems (rootNode, spineId);

                             

                                if (mDelegate != null) {
                                    mDelegate.EPubBuilderMessage (otString.CreateStringWithFormat ("%1$@ (%2$@)", "   -- AddContentItems", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                                }
                                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                                // The stream was already closed after parsing. Closing it again
                                // here only repeats that step.
                                inFile.Close ();
                                rootNode = null;
                                tree = null;

                                //MOVE_ITEM_TO_NUMBERED_FOLDER
                                {
                                    // Navigation items stay where they are so the TOC step can
                                    // still read them by their original path. Every other
                                    // processed file moves under zz_Text, keeping its subfolder.
                                    if (!manifestItem.IsNavigationItem ()) {
                                        // Relative to the working folder root. For example
                                        // "OEBPS/Text/ch1.xhtml" gives the subfolder "OEBPS/Text",
                                        // so the file ends up at
                                        // OEBPS/zz_Text/OEBPS/Text/ch1.xhtml.
                                        otString essentialPathFromRoot = ePub.GetPathFromRootForItem (manifestItem);
                                        int positionOfSeparator =
                                            essentialPathFromRoot.LastIndexOf ('/');
                                        IStorageFolder newDirectory = textDirectory;
                                        // A separator at position 0 or none at all means the file
                                        // sits at the root, so it goes directly into zz_Text. For
                                        // example "OEBPS/ch1.xhtml" becomes
                                        // zz_Text/OEBPS/ch1.xhtml.
                                        if (positionOfSeparator > 0) {
                                            otString subsubdir = essentialPathFromRoot.Substring (0, positionOfSeparator);
                                            // OpenIfExists lets later files with the same
                                            // subfolder join the ones already moved there instead
                                            // of replacing the folder and losing them.
                                            newDirectory =
                                                textDirectory.CreateFolder (subsubdir.ToPlatformString(), CreationOptions.CreationOptionOpenIfExists);
                                        }
                                        // Only the file on disk moves, keeping its name; the
                                        // manifest item and its href are left unchanged in the
                                        // package.
                                        workingDirectory.GetFile (essentialPathFromRoot.ToPlatformString())
                                                        .Move (newDirectory);
                                    }
                                }  
                            }
                        }
                        // Advanced after every spine item, whether it was processed or skipped, so
                        // the loop ends only when the spine runs out.
                        inSpineItem = ePub.GetNextFileInSpine (inSpineItem);
                    }

                    combineVerseTransform = null;
                    otpubTransform = null;


                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("Finishing conversion of %1$@", outputOtPubName));
                    }
                }

                //BuildTOC
                {
                    // Reads the anchor database while it is still open and creates
                    // TocIndex.sqlite, which is queued for the manifest like the other index
                    // databases.
                    otTOCBuilder.BuildTOCFromEPub (ePub, IndexDatabaseWithName (workingDirectory, "TocIndex.sqlite"), anchorIndexBuilder.GetDatabase ());

                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Building TOC", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                    }
                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();
                }

                // Content.fvi is created only on this path, so its manifest entry and the
                // has_content_index_file flag both depend on this flag.
                if (foundFirstIndex)
                {
                    // The content database is still open at this point, since it is closed only
                    // after the reorder step near the end.
                    CreateFastVerseIndexForContentDatabase (relatedContentBuilder.GetDatabase (), ePub.GetProductId ());

                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Building FVI File", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                    }
                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();
                }

                // Images are encrypted after all HTML has been written and before zipping. The key
                // is used with AES-128 through otCryptoWriteStream.
                if (encryptImagesForDRM)
                {
                    // Walks the whole working folder, zz_Text included. It runs before
                    // CheckAndDownloadCoverImage, so a cover downloaded later is written after it
                    // and stays unencrypted, while a cover already in the package is encrypted
                    // here and later copied as those encrypted bytes.
                    EncryptAllImagesInDirectory (workingDirectory, encryptionKey);


                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Encrypting Images", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                    }
                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();
                }

                // Search files are written only after every spine item has added its words.
                searchIndexBuilder.WriteFiles ();

                if (mDelegate != null) {
                    mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Creating Search Index", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                }
                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();


                searchIndexBuilder = null;

                // The word dictionary exists only when word encryption ran. It is added to the
                // manifest here, before the manifest is rewritten.
                if (wordEncryptionTransform != null) {
                    // encryptFileForDRM is always true at this point, because the transform exists
                    // only when that flag was set.
                    otEPubManifestItem dictFile = wordEncryptionTransform.WriteDictionaryToFile (workingDirectory, encryptFileForDRM, encryptionKey);
                    mNewItemsToAddToManifest.Append (dictFile);

                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Creating word id dictionary", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                    }
                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();
                }

                // Has to run before the manifest rewrite below so that the queued item for a
                // downloaded cover is included in the OPF.
                CheckAndDownloadCoverImage (workingDirectory, ePub);
                if (mDelegate != null) {
                    mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Getting cover image", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                }
                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();


                // This runs after every step that adds to mNewItemsToAddToManifest (index
                // databases, search files, the content index, the word dictionary and the cover
                // image). Anything appended after this call never reaches the manifest, because
                // the method clears the list.
                CreateNewManifestForEPubFileInDirectory (ePub, workingDirectory, false, def);

                if (mDelegate != null) {
                    mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Creating new manifest", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                }
                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();


                // Text files were moved into zz_Text while the spine was processed. They are
                // zipped into one archive and the loose folder is deleted, so the final package
                // holds only the zip.
                otZipArchive.CreateInstance (workingDirectory, "OEBPS/zz_Text.zip",
                    CreationOptions.CreationOptionReplaceExisting).ZipContentsOfFolder (textDirectory);

                textDirectory.Delete ();

                if (mDelegate != null) {
                    mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Zipping text", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                }
                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();


                // Indexes are closed before the SQL OPF step, which opens its own resource over
                // the same working folder.
                ePub.CloseIndexes ();
                ePub = null;

                CreateSQLContentOPF (workingDirectory);
                if (mDelegate != null) {
                    mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Creating SQL Content OPF", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                }
                start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                // Reopening the working folder reads the rewritten manifest rather than the state
                // held by the resource closed above.
                otEPubResource resource = otEPubResource.CreateInstance (workingDirectory);
                // The canonical reorder and the apocrypha rejection read the manifest and metadata
                // just written, so they need a fresh resource opened after CreateSQLContentOPF.
                if (resource.IsForceVerseCanonical () &&
                    resource.GetVerseData ().HasApocryphaBooks ()) {
                    throw new otException ("Cannot build an otPub with force-canonical that includes apocryphal books");
                } else if (resource.IsForceVerseCanonical ()) {
                    // Opens its own resource on the working folder and checks the flag again
                    // before editing VerseIndex.sqlite, while verseIndexBuilder still holds its
                    // own open connection to that file.
                    ReorderVerseIndex (workingDirectory);
                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Reordering verse index for force-canonical", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                    }
                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();
                }

                resource = null;

                // The index databases stay open through the manifest, SQL OPF and reorder steps
                // and are closed here, before the final zip reads the working folder.
                blockIdTransform.CloseDatabase ();
                verseIndexBuilder.CloseDatabase ();
                dictionaryIndexBuilder.CloseDatabase ();
                anchorIndexBuilder.CloseDatabase ();
                relatedContentBuilder.CloseDatabase ();

                blockIdTransform = null;
                verseIndexBuilder = null;
                dictionaryIndexBuilder = null;
                anchorIndexBuilder = null;
                relatedContentBuilder = null;

                // With a delegate that reports errors, the working folder is left in place and no
                // package is produced. Without a delegate, output is always zipped.
                if (mDelegate == null || !mDelegate.HasErrors ())
                {
                    // Zips the whole working folder, including zz_Text.zip, the index databases
                    // and the SQL copy of the OPF. The working folder itself is kept, and
                    // BuildOTPub opens it afterwards.
                    otZipArchive.CreateInstance (outputFolder, outputOtPubName, CreationOptions.CreationOptionReplaceExisting).ZipContentsOfFolder (workingDirectory);

                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Zipping up otPub contents", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
                    }
                    start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("Finished conversion of %1$@", outputOtPubName));
                    }
                } else
                {
                    if (mDelegate != null) {
                        mDelegate.EPubBuilderMessage (otString.StringWithFormat ("Conversion errors with %1$@. No file output.", outputOtPubName));
                    }
                }

                workingDirectory = null;
            } 
            catch(otException ex)
            {
                // Only otException is caught here. After it, the timing messages and the reset of
                // mCurrentEpubName below still run; any other exception leaves the method before
                // them and leaves the name set.
                if (mDelegate != null) {
                    mDelegate.EPubBuilderException (ex);
                }
            }

            if (mDelegate != null) {
                // Also sent after a caught exception, measuring from whichever step last reset
                // start.
                mDelegate.EPubBuilderMessage (otString.StringWithFormat ("%1$@ (%2$@)", "Cleaning up memory", FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - start).ToPlatformString ()));
            }
            start = core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds ();

            if (mDelegate != null) {
                // Measured from startMs, so it covers the whole call, including a build that
                // stopped early on an otException.
                mDelegate.EPubBuilderMessage (otString.StringWithFormat ("Total Conversion Time for %1$@: %2$@", outputOtPubName, FormattedTime (core.talleVia.device.otDevice.Instance ().GetUTCTimeInMilliseconds () - startMs).ToPlatformString ()));
            }
            mCurrentEpubName = null;
        }

        /// <summary>
        /// Below 60 seconds the value is fractional seconds. Otherwise it is whole minutes and
        /// seconds, for example 125000 ms gives "2:5" with no zero padding.
        /// </summary>
        private otMutableString FormattedTime(long ms)
        {
            double floatMs = ms / 1000.0;
            // For example 59999 ms gives 59.999 in the seconds format, while 60000 ms switches to
            // the minutes form and gives "1:0".
            if (floatMs < 60.0f) {
                return otMutableString.MutableStringWithFormat ("%1$f secs", floatMs);
            }

            // Integer division drops the milliseconds, so 125999 ms becomes 125 seconds, which is
            // 2 minutes and 5 seconds, shown as "2:5".
            long LocalMs = ms / 1000;
            long minutes = LocalMs / 60;
            LocalMs = LocalMs % 60;

            return otMutableString.MutableStringWithFormat ("%1$lld:%2$lld", minutes, LocalMs);
        }

        /// <summary>
        /// The cover is looked up by manifest id "cover-image", first in the package and then among
        /// items added during this build. If neither has one, it is downloaded by product id.
        /// Whatever is found is copied to the working root as ot_cover_image with a .jpg or .png
        /// extension.
        /// </summary>
        private void CheckAndDownloadCoverImage(IStorageFolder workingDirectory, otEPubResource epub)
        {
            otEPubManifestItem imageFile = null;

            otString idLocation = otString.CreateString ("cover-image");
            // Looks only at items read from the package. Items queued during this build, which are
            // not yet in the OPF, are searched next.
            imageFile = epub.GetManifestItemForId (idLocation);
            idLocation = null;


            if (imageFile == null)
            {
                // The queue at this point holds the index databases, search files and possibly the
                // fast verse index and word dictionary, and each is checked for the cover id.
                for (int itemIndex = 0; itemIndex < mNewItemsToAddToManifest.Length (); itemIndex++)
                {
                    otEPubManifestItem testItem = mNewItemsToAddToManifest.GetAt (itemIndex) as otEPubManifestItem;
                    // Entries without an id are skipped. The id is compared without case.
                    if (testItem.GetID () != null && testItem.GetID ().Equals ("cover-image", true))
                    {
                        imageFile = testItem;
                        break;
                    }
                }
            }


            if (imageFile == null)
            {
                // The download is tried only when no cover item exists in the package or the
                // queue. The address is built from the product id followed by a .jpg suffix.
                otMutableString imageURLBase =
                    otMutableString.CreateMutableString ("http://media.bookstore.example/store/images40/");
                imageURLBase.AppendInt64 (epub.GetProductId ());
                imageURLBase.Append (".jpg", -1);

                otHTTPURL imageURL = new otHTTPURL (imageURLBase.ToOTString ());

                otHTTPConnection connection = otHTTPConnection.CreateInstance ();

                // When no connection or no stream is available, nothing is written or queued, and
                // the error message at the end of the method reports that no cover was copied.
                if (connection != null)
                {
                    otInputStream stream =
                        connection.Open (imageURL);

                    if (stream != null)
                    {
                        otMutableString coverImageName =
                            otMutableString.CreateMutableString ();
                        coverImageName.AppendInt64 (epub.GetProductId ());
                        coverImageName.Append (".jpg", -1);


                        otFile outFile = null;
                        // Copies in 1024-byte chunks. Read returns how many bytes it filled, and a
                        // result of zero or less ends the loop.
                        byte[] str = new byte[1024];

                        // The output file is created only once the first chunk arrives, so an
                        // empty response leaves no file and no manifest item.
                        int strLength = stream.Read (str, 1024);
                        while (strLength > 0)
                        {
                            if (outFile == null)
                            {
                                // For product id 1234 the file is OEBPS/1234.jpg, while the queued
                                // href is "1234.jpg", without the OEBPS part.
                                IStorageFile otpubCoverImage =
                                    workingDirectory.CreateFile (otString.StringWithFormat ("OEBPS/%1$@", coverImageName.ToPlatformString()).ToPlatformString(), CreationOptions.CreationOptionReplaceExisting);

                                outFile = otFile.CreateInstance ();
                                outFile.Open (otpubCoverImage, otFile.WRONLY);
                                otpubCoverImage = null;
                            }

                            outFile.Write (str, strLength);
                            strLength = stream.Read (str, 1024);
                        }


                        if (outFile != null)
                        {
                            outFile.Close ();
                            otEPubManifestItem manifestItem =
                                new otEPubManifestItem ("cover-image", coverImageName.ToPlatformString(), "image/jpeg", -1);
                            mNewItemsToAddToManifest.Append (manifestItem);

                            imageFile = manifestItem;
                        }

                        // The stream is closed whether or not any bytes arrived.
                        stream.Close ();
                        outFile = null;
                        str = null;
                        coverImageName = null;
                    }
                }
                connection = null;
                imageURL = null;

            }

            // imageFile may be the package's own cover, a queued cover or the newly downloaded
            // one; all three go through the same copy step.
            if (imageFile != null)
            {
                otString path = epub.GetPathFromRootForItem (imageFile);

                // When no file is found at the path, nothing is copied and no message is sent.
                IStorageFile resourceFile = epub.GetFileAtPath (path);
                if (resourceFile != null)
                {
                    otString fileExtension = null;
                    // Only jpg, jpeg and png are copied. A jpeg source is saved with a .jpg
                    // extension. Any other extension is reported and nothing is copied.
                    if (path.EndsWith (".jpg", false) ||
                        path.EndsWith (".jpeg", false))
                    {
                        fileExtension = otString.StringWithWChars (".jpg");
                    }
                    else if (path.EndsWith (".png", false))
                    {
                        fileExtension = otString.StringWithWChars (".png");
                    }
                    else if (mDelegate != null)
                    {
                        // The message names the file, and the build continues without a cover
                        // copy.
                        mDelegate.EPubBuilderErrorMessage (otString.StringWithFormat ("Unknown cover image file extension on filename: '%1$@'", resourceFile.GetName ()));
                    }


                    if (fileExtension != null)
                    {
                        otString coverImageName = otString.StringWithFormat ("ot_cover_image%1$@", fileExtension.ToPlatformString());

                        // The copy goes to the working folder root, not into OEBPS, and no
                        // manifest item is queued for it.
                        resourceFile.Copy (workingDirectory, coverImageName.ToPlatformString(), true);
                    }
                }
            }
            else if (mDelegate != null)
            {
                mDelegate.EPubBuilderErrorMessage (otString.StringWithFormat ("Failed to copy cover image for this resource"));
            }
        }

        /// <summary>
        /// Creates or replaces a database under OEBPS/indexes/ and registers it in the manifest
        /// with id "otIndex_&lt;name&gt;" and href "indexes/&lt;name&gt;". A non-zero open result
        /// throws.
        /// </summary>
        private otSQLDatabase IndexDatabaseWithName(IStorageFolder workingDirectory, string databaseName)
        {
            // The indexes folder is opened if it exists and created otherwise, while the database
            // file itself always replaces any older one of that name.
            IStorageFile indexFile =
                workingDirectory.CreateFolder (INDEX_FILES_PATH, CreationOptions.CreationOptionOpenIfExists).CreateFile (databaseName, CreationOptions.CreationOptionReplaceExisting);

            otSQLDatabase db = otSQLDatabase.Create (TextEncodingType.Encoding_UTF_8);
            // A non-zero result throws before the manifest item is queued, so a database that
            // failed to open is never listed in the manifest.
            if (db.Open (indexFile, (int)OpenModeEnum.otOpenModeCreateOrOpen) != 0)
            {
                otMutableString exceptionText = otMutableString.CreateMutableString ("could not create ");
                exceptionText.Append (databaseName, -1);
                throw new evdaTixException (exceptionText.ToPlatformString());
            }

            indexFile = null;

            // For "BlocksIndex.sqlite" the id is "otIndex_BlocksIndex.sqlite" and the href is
            // "indexes/BlocksIndex.sqlite".
            otString itemId = otString.StringWithFormat ("otIndex_%1$@", databaseName);
            otString indexPath = otString.StringWithFormat ("indexes/%1$@", databaseName);
            otEPubManifestItem manifest =
                new otEPubManifestItem (itemId.ToPlatformString(), indexPath.ToPlatformString(), "application/x-sqlite3", -1);
            mNewItemsToAddToManifest.Append (manifest);

            manifest = null;

            return db;
        }

        /// <summary>
        /// Each spine id gets "indexes/search_&lt;spineId&gt;.otsi" with manifest id
        /// "otIndex_searchindex_&lt;spineId&gt;". The same spine id must not be passed twice,
        /// because the file is replaced and a duplicate manifest item would be added.
        /// </summary>
        private InvertedIndexSearchFileBuilder SearchIndexFileForSpine(IStorageFolder workingDirectory, otString spineId)
        {
            // For spine id "main" the file is OEBPS/indexes/search_main.otsi, and the queued item
            // has id "otIndex_searchindex_main" and href "indexes/search_main.otsi".
            string indexFilePath = otString.StringWithFormat ("search_%1$@.otsi", spineId.ToPlatformString()).ToPlatformString();
            IStorageFolder indexFileFolder = workingDirectory.CreateFolder(INDEX_FILES_PATH, CreationOptions.CreationOptionOpenIfExists);
            IStorageFile indexFile = indexFileFolder.CreateFile (indexFilePath, CreationOptions.CreationOptionReplaceExisting);

            InvertedIndexSearchFileBuilder builder =
                new InvertedIndexSearchFileBuilder (indexFile);

            // BuildRalvoLiaEPubFile creates the instance-wide message log before it calls this
            // method, so every search file builder receives that same log.
            builder.setBuildMessageLog (mDocBuilderBuildMessageLog);

            otMutableString itemId =
                otMutableString.CreateMutableString ("otIndex_searchindex_");
            itemId.Append (spineId, -1);

            otMutableString indexPath = otMutableString.CreateMutableString ("indexes/search_");
            indexPath.Append (spineId, -1);
            indexPath.Append (".otsi", -1);

            otEPubManifestItem manifest =
                new otEPubManifestItem (itemId.ToPlatformString(), indexPath.ToPlatformString(), "application/otsi", -1);
            mNewItemsToAddToManifest.Append (manifest);

            indexPath = null;
            manifest = null;

            return builder;
        }

        /// <summary>
        /// Only the first img child found by GetFirstChildWithName is used. Returns null when there
        /// is none.
        /// </summary>
        public static string FindImageSource (otXmlElement parentElement)
        {
            otXmlElement image = otXmlElement.GetFirstChildWithName (parentElement, "img");
            if(image != null)
            {
           
                return image.GetAttr ("src");
            }
           
            return null;
      
        }

        /// <summary>
        /// A src on the video element wins. Otherwise the src of the first source child is used.
        /// </summary>
        public static string FindVideoSource (otXmlElement parentElement)
        {
            otXmlElement video = otXmlElement.GetFirstChildWithName (parentElement, "video");
            if(video != null)
            {
                string src = video.GetAttr("src");
                if(src == null)
                {
                    src = otXmlElement.GetFirstChildWithName(video, "source").GetAttr("src");
                }
                return src; 
            }
            return null;
        }

        /// <summary>
        /// Reads the poster attribute of the first video child. Returns null when there is no video
        /// child.
        /// </summary>
        public static string FindVideoPreviewImageSource (otXmlElement parentElement)
        {
            otXmlElement video = otXmlElement.GetFirstChildWithName (parentElement, "video");
            if(video != null)
            {
                return video.GetAttr("poster");
            }
            return null;
        }

        /// <summary>
        /// Every link with data-vlink must parse as a verse range, or the whole call throws. Links
        /// without the attribute are ignored. Returns an empty array when there are no links.
        /// </summary>
        public static otArray<otVerseRange> FindLinksVerseRanges (otXmlElement parentElement)
        {
            otArray<otXmlElement> links = otXmlElement.GetChildrenWithName (parentElement, "a", true);
            otMutableArray<otVerseRange> outRanges = new otMutableArray<otVerseRange> ();
            if(links != null)
            {
                // OfType skips any entry that is not an otXmlElement.
                foreach (otXmlElement link in links.OfType<otXmlElement>()) {
                    String linkVal = link.GetAttr("data-vlink");
                    if(linkVal != null)
                    {
                        // Each value is parsed from dot notation. A null result throws
                        // evdaTixException, and the ranges already collected are not returned.
                        otVerseRange range = otVerseRange.ParseBCVFromDotNotation(otString.StringWithWChars(linkVal));
                        if(range == null)
                        {
                            throw new evdaTixException(otMutableString.MutableStringWithFormat("Invalid verse in data-vlink %1$@", linkVal));
                        }
                        outRanges.Append(range);
                    }
                }
            }
            links = null;
            return outRanges;
        }

        /// <summary>
        /// Builds the fast verse index from the content database and registers it as
        /// indexes/Content.fvi. CreateSQLContentOPF later records whether that file exists.
        /// </summary>
        private void CreateFastVerseIndexForContentDatabase(otSQLDatabase contentDB, long productId)
        {
            if (contentDB != null)
            {
                // The href queued below is fixed at indexes/Content.fvi, and CreateSQLContentOPF
                // looks for Content.fvi by name, so this call and those two places have to agree
                // on the file name.
                pelteTo.RCRelatedContent.Instance ().BuildVerseIndexFromDatabase (contentDB, productId);

                otMutableString indexPath = otMutableString.CreateMutableString ("Content.fvi");
                indexPath.Prepend ("indexes/");
                otEPubManifestItem manifest =
                    new otEPubManifestItem ("otIndex_contentindex", indexPath.ToPlatformString (), "application/fvi", -1);
                indexPath = null;
                mNewItemsToAddToManifest.Append (manifest);
                manifest = null;
            }
        }

        /// <summary>
        /// The manifest is parsed, edited in memory, then written to a recreated file. The file
        /// reference is dropped before the old file is deleted.
        /// </summary>
        private void CreateNewManifestForEPubFileInDirectory(otEPubResource ePub, IStorageFolder workingDirectory,
                                                             bool replaceManifestWithNewItems,
                                                             DocumentDefinition def)
        {
            ePub.GetTitle ();

            otFile manifestFile = ePub.GetManifestFile ();
            manifestFile.Open ( otFile.RDONLY );
            otDomTree tree = otDomParser.CreateDOMFromStream (manifestFile);
            manifestFile.Close ();
            manifestFile.SetFileReference (null);

            otXmlElement rootElement = tree.GetRootElement ();
            // All queued items and metadata changes are applied to the in-memory tree in one
            // recursive pass, starting from the package root.
            AddNewManifestDataForEPubToDOM (rootElement, ePub, replaceManifestWithNewItems, def);

            // Fetched again after parsing, and the reference is cleared on this otFile before the
            // file is deleted.
            manifestFile = ePub.GetManifestFile ();
            IStorageFile inFile = manifestFile.GetFileReference ();

            manifestFile.SetFileReference (null);
            inFile.Delete ();

            // Recreated in the same parent with the same name, so the path the package uses to
            // find its OPF stays the same.
            inFile =
                inFile.GetParent ().CreateFile (inFile.GetName (), CreationOptions.CreationOptionReplaceExisting);
            manifestFile = otFile.CreateInstance ();
            manifestFile.SetFileReference (inFile);

            manifestFile.Open (otFile.WRONLY);
            // The whole edited root element is written, so every part of the OPF that the walk did
            // not change, such as the spine, is kept.
            otXmlElement.WriteToFile (rootElement, manifestFile);
            manifestFile.Close ();

            manifestFile = null;
            inFile = null;

            // The list is cleared so a later build on this instance does not write the same items
            // again. BuildRalvoLiaEPubFile also clears it on entry.
            mNewItemsToAddToManifest.Clear ();
        }

        /// <summary>
        /// Walks the OPF tree recursively. Metadata and manifest elements are edited, and all other
        /// elements only recurse.
        /// </summary>
        private void AddNewManifestDataForEPubToDOM(otXmlElement element, otEPubResource inEPub, bool replaceManifestWithNewItems, DocumentDefinition def)
        {
            // Metadata and manifest are edited in place and not walked further. Any other element
            // only passes the walk down to its children.
            if (element.IsTagNamed ("metadata")) {
               
                otArray<otXmlNode> children = element.GetChildren ();
                // Children are walked backwards so removing one does not shift the indexes still
                // to visit.
                for(int childIndex = children.Length() - 1; childIndex >= 0; childIndex--)
                {
                    // Text and other non-element children fail the cast and are skipped.
                    otXmlElement child = children.GetAt (childIndex) as otXmlElement;
                    if (child != null) {
                        // Entries this method writes are removed first so repeated builds do not
                        // pile up duplicates. Definition-owned fields are removed only when a
                        // definition exists to replace them.
                        if (child.IsTagNamed ("dc:identifier")) {
                            string curScheme = child.GetAttr ("opf:scheme");
                            // Only the identifier with scheme ot_productid is removed. Other
                            // identifiers, such as the one with scheme productid written by
                            // BuildEPubFromHTMLStrings, stay in place.
                            if (curScheme != null && String.Equals (curScheme, "ot_productid", StringComparison.OrdinalIgnoreCase)) {
                                element.Remove (child);
                            }
                        } else if (child.IsTagNamed ("otdc:buildtimestamp")) {
                            element.Remove (child);
                        } else if (def != null) {
                            if (child.IsTagNamed ("dc:subject")) 
                            {
                                string type = child.GetAttr ("type");
                                if (type != null && String.Equals (type, "ot", StringComparison.OrdinalIgnoreCase)) {
                                    element.Remove (child);
                                }

                            }
                            else if (child.IsTagNamed ("meta")) 
                            {
                                string refines = child.GetAttr ("refines");
                                string property = child.GetAttr ("property");

                                if (refines != null && String.Equals (refines, "#sybeTorID", StringComparison.OrdinalIgnoreCase)) {
                                    if (property != null && String.Equals (property, "ot:abbrtitle", StringComparison.OrdinalIgnoreCase)) {
                                        element.Remove (child);
                                    }
                                }


                            }
                            else if (child.IsTagNamed ("dc:creator") || child.IsTagNamed ("dc:publisher") || child.IsTagNamed ("dc:title") || child.IsTagNamed("dc:resourceType"))
                            {
                                element.Remove (child);
                            }
                        }
                    }
                }

                // The identifier, core hash, min API level and build time stamp are always
                // written. Their old copies were removed above.
                otString productIdValue = otString.CreateStringWithFormat ("urn:ot_productid:%1$lli", inEPub.GetProductId ());
                otXmlElement productElement = new otXmlElement ("dc:identifier", null);
                productElement.SetAttr ("opf:scheme", "ot_productid");
                otXmlTextNode productNode = new otXmlTextNode (productIdValue.ToPlatformString ());
                productElement.AppendChild (productNode);
                element.AppendChild (productElement);

                productElement = null;
                productNode = null;

                otXmlElement hashElement = new otXmlElement ("meta", null);
                hashElement.SetAttr ("refines", "#sybeTorID");
                hashElement.SetAttr ("property", "ot:builder_core_hash");
                // Written with refines #sybeTorID, the same target that the abbreviated title and
                // the rights entries use.
                otXmlTextNode hashNode = new otXmlTextNode (new BuildId ().GetCoreVersionControlIdString().ToPlatformString());
                hashElement.AppendChild (hashNode);
                element.AppendChild (hashElement);

                hashElement = null;
                hashNode = null;

                otString minApiStr = otString.StringWithFormat ("%1$d", mMinOtPubApiVersion);
                otXmlElement minApiElement = new otXmlElement ("otdc:min_api_level", null);
                otXmlTextNode minApiNode = new otXmlTextNode (minApiStr.ToPlatformString ());
                minApiElement.AppendChild (minApiNode);
                element.AppendChild (minApiElement);

                minApiElement = null;
                minApiNode = null;

                // Taken at the moment this element is written, not at the start of the build.
                long buildTime = otDevice.Instance ().GetUTCTime ();
                otString buildTimeStr = otString.CreateStringWithFormat ("%1$lli", buildTime);
                otXmlElement buildTimeStamp = new otXmlElement ("otdc:buildtimestamp", null);
                otXmlTextNode buildTimeNode = new otXmlTextNode (buildTimeStr.ToPlatformString ());
                buildTimeStamp.AppendChild (buildTimeNode);
                element.AppendChild (buildTimeStamp);
                buildTimeStamp = null;
                buildTimeNode = null;


                if (def != null)
                {
                    otArray<otObject> categories = def.GetCategories ();
                    if(categories != null)
                    {
                        for (int i = 0; i < categories.Length (); i++)
                        {
                            // Every entry is cast and used without a null check, so categories
                            // must hold only otLibraryCategory.
                            otLibraryCategory cat = categories.GetAt (i) as otLibraryCategory;

                            otXmlElement subjectElement = new otXmlElement ("dc:subject", null);
                            subjectElement.SetAttr ("type", "ot");
                            otXmlTextNode subjectNode = new otXmlTextNode (cat.GetTitle ().ToPlatformString());
                            subjectElement.AppendChild (subjectNode);
                            element.AppendChild (subjectElement);

                            subjectElement = null;
                            subjectNode = null;

                        }
                    }

                    otArray<otObject> publishers = def.GetPublishers ();
                    if (publishers != null) {
                        for (int i = 0; i < publishers.Length (); i++) {
                            // Entries that are not otPublisher are skipped here, unlike in the
                            // category loop above.
                            otPublisher publisher = publishers.GetAt (i) as otPublisher;
                            if (publisher != null) {
                                otXmlElement publisherElement = new otXmlElement ("dc:publisher", null);
                                otXmlTextNode publisherNode = new otXmlTextNode (publisher.GetName ().ToPlatformString());
                                publisherElement.AppendChild (publisherNode);
                                element.AppendChild (publisherElement);

                                publisherElement = null;
                                publisherNode = null;
                            }
                        }
                    }

                    otArray<otObject> authors = def.GetAuthors ();
                    if (authors != null) {
                        for (int i = 0; i < authors.Length (); i++) {
                            otAuthor author = authors.GetAt (i) as otAuthor;
                            if (author != null) {
                                otXmlElement authorElement = new otXmlElement ("dc:creator", null);
                                otXmlTextNode authorNode = new otXmlTextNode (author.GetName (true).ToPlatformString());
                                authorElement.AppendChild (authorNode);
                                element.AppendChild (authorElement);

                                authorElement = null;
                                authorNode = null;
                            }
                        }
                    }

                    otArray<otString> types = def.GetResourceTypes ();
                    if(types != null)
                    {
                        for(int i = 0; i < types.Length(); i++)
                        {
                            otString resourceType = types.GetAt (i);
                            // Null entries in the resource type list are skipped.
                            if (resourceType != null) {
                                otXmlElement typeElement = new otXmlElement ("dc:resourceType", null);
                                otXmlTextNode typeNode = new otXmlTextNode(resourceType.ToPlatformString());
                                typeElement.AppendChild(typeNode);
                                element.AppendChild(typeElement);
                                
                                typeElement = null;
                                typeNode = null;
                            }
                        }
                    }

                    // The old abbreviated title was removed above, so a definition with an empty
                    // or null one leaves the OPF without any.
                    otString abbreviatedTitle = def.GetAbbreviatedTitle ();
                    if (abbreviatedTitle != null && abbreviatedTitle.Length() > 0) {
                        otXmlElement abbreviatedElement = new otXmlElement ("meta", null);
                        abbreviatedElement.SetAttr ("refines", "#sybeTorID");
                        abbreviatedElement.SetAttr ("property", "ot:abbrtitle");
                        otXmlTextNode abbreviatedNode = new otXmlTextNode (abbreviatedTitle.ToPlatformString ());
                        abbreviatedElement.AppendChild (abbreviatedNode);
                        element.AppendChild (abbreviatedElement);

                        abbreviatedElement = null;
                        abbreviatedNode = null;
                    }

                    otString title = def.GetTitle ();

                    // The same holds for dc:title. With a definition whose title is empty, the
                    // package title has already been removed and nothing replaces it.
                    if (title != null && title.Length() > 0) {
                        otXmlElement titleElement = new otXmlElement ("dc:title", null);
                        otXmlTextNode titleNode = new otXmlTextNode (title.ToPlatformString ());
                        titleElement.AppendChild (titleNode);
                        element.AppendChild (titleElement);

                        titleElement = null;
                        titleNode = null;
                    }

                    // Rights values come from the definition only when file encryption is on.
                    // Otherwise each is written as 0.
                    int violationAction = mEncryptFile ? def.GetViolationAction () : 0;

                    // All three rights entries are written whenever a definition exists, with the
                    // value 0 when file encryption was off.
                    otXmlElement violationActionElement = new otXmlElement ("meta", null);
                    violationActionElement.SetAttr ("refines", "#sybeTorID");
                    violationActionElement.SetAttr ("property", "ot:drm_violation_action");
                    otXmlTextNode violationActionNode = new otXmlTextNode(otString.StringWithInteger(violationAction).ToPlatformString());
                    violationActionElement.AppendChild (violationActionNode);
                    element.AppendChild (violationActionElement);

                    violationActionElement = null;
                    violationActionNode = null;



                    int trialPeriod = mEncryptFile ? def.GetTrialPeriod () : 0;

                    otXmlElement trialPeriodElement = new otXmlElement ("meta", null);
                    trialPeriodElement.SetAttr ("refines", "#sybeTorID");
                    trialPeriodElement.SetAttr ("property", "ot:drm_trial_period");
                    otXmlTextNode trialPeriodNode = new otXmlTextNode(otString.StringWithInteger(trialPeriod).ToPlatformString());
                    trialPeriodElement.AppendChild (trialPeriodNode);
                    element.AppendChild (trialPeriodElement);

                    trialPeriodElement = null;
                    trialPeriodNode = null;


                    int maxDevices = mEncryptFile ? def.GetMaxDevices () : 0;

                    otXmlElement maxDevicesElement = new otXmlElement ("meta", null);
                    maxDevicesElement.SetAttr ("refines", "#sybeTorID");
                    maxDevicesElement.SetAttr ("property", "ot:drm_max_devices");
                    otXmlTextNode maxDevicesNode = new otXmlTextNode(otString.StringWithInteger(maxDevices).ToPlatformString());
                    maxDevicesElement.AppendChild (maxDevicesNode);
                    element.AppendChild (maxDevicesElement);

                    maxDevicesElement = null;
                    maxDevicesNode = null;
                }
            }
            else if (element.IsTagNamed ("manifest"))
            {
                // With false, which is the only value passed here, existing items are kept and the
                // new ones are appended.
                if(replaceManifestWithNewItems)
                {
                    element.RemoveAllChildren();
                }

                // Each queued item becomes one manifest item element with id, href and media type,
                // and its product id is not written. Every item this class queues is an
                // otEPubManifestItem, which the unchecked cast depends on.
                for (int itemIndex = 0; itemIndex < mNewItemsToAddToManifest.Length (); itemIndex++)
                {
                    otEPubManifestItem item =
                        mNewItemsToAddToManifest.GetAt (itemIndex) as otEPubManifestItem;

                    otXmlElement itemElement = new otXmlElement (otEPubManifestItem.TAG_NAME, null);
                    itemElement.SetAttr (otEPubManifestItem.ATTRIBUTE_ID, item.GetID().ToPlatformString());
                    itemElement.SetAttr (otEPubManifestItem.ATTRIBUTE_HREF, item.GetHref().ToPlatformString());
                    itemElement.SetAttr (otEPubManifestItem.ATTRIBUTE_MEDIA_TYPE, item.GetMediaType().ToPlatformString());
                    element.AppendChild (itemElement);
                    itemElement = null;
                }
            }
            else
            {
                // The walk continues into every element child, so metadata and manifest are found
                // at any depth under the package root.
                otArray<otXmlNode> children = element.GetChildren ();

                int numChildren = children.Length ();
                for (int childIndex = 0; childIndex < numChildren; childIndex++)
                {
                    otXmlElement child = children.GetAt (childIndex) as otXmlElement;
                    if (child != null) {
                        AddNewManifestDataForEPubToDOM (child, inEPub, replaceManifestWithNewItems, def);
                    }
                }
            }
        }

        private void ReorderVerseIndex(IStorageFolder workingDirectory)
        {
            // A fresh resource is opened on the working folder, so the rewritten OPF is what
            // decides whether the reorder runs.
            otEPubResource ePub = otEPubResource.CreateInstance (workingDirectory);
            if (ePub.IsForceVerseCanonical ())
            {
                IStorageFile dbFile = ePub.FindIndexDatabase ("VerseIndex.sqlite");
                if (dbFile != null)
                {
                    otSQLDatabase db = otSQLDatabase.Create (TextEncodingType.Encoding_UTF_8);
                    // If the database cannot be opened, the reorder is skipped without a message.
                    if (db.Open (dbFile, (int)OpenModeEnum.otOpenModeCreateOrOpen) == 0)
                    {
                        // Rows are copied out, deleted and reinserted so book_index gets new ids
                        // in the new order. chapter_index is then relinked to those ids.
                        db.ExecuteSchemaChange ("CREATE TABLE tmp (file_io_location integer, book integer, block_id integer, word_in_block integer, spine_id varchar)");
                        db.Execute ("INSERT INTO tmp (file_io_location, book, block_id, word_in_block, spine_id) SELECT file_io_location, book, block_id, word_in_block, spine_id FROM book_index");
                        db.Execute ("DELETE FROM book_index");
                        // Books sort by their own number, except six. 221, 220 and 222 get the
                        // keys 0.1, 0.2 and 0.3, so they come first in that order. 231, 230 and
                        // 232 get the keys 39.91 to 39.93, so they fall between book 39 and book
                        // 40.
                        db.Execute (otString.StringWithFormat ("INSERT INTO book_index (file_io_location, book, block_id, word_in_block, spine_id) SELECT file_io_location, book, block_id, word_in_block, spine_id " +
                                                       "                                                       FROM tmp ORDER BY CASE WHEN book = %1$i THEN %2$f WHEN book = %3$i THEN %4$f WHEN book = %5$i THEN %6$f " +
                                                       "                                                       WHEN book = %7$i THEN %8$f WHEN book = %9$i THEN %10$f WHEN book = %11$i THEN %12$f ELSE book END",221,0.1,220,0.2,222,0.3,231,39.91,230,39.92,232,39.93));
                        db.ExecuteSchemaChange ("DROP TABLE tmp");

                        // This must run after the reinsert, because chapter_index stores ids from
                        // book_index and the old ids no longer match after the delete.
                        db.Execute ("UPDATE chapter_index SET book_id = (SELECT id FROM book_index WHERE book = chapter_index.book)");
                    }

                    db = null;
                }
            }
            ePub = null;
        }

        /// <summary>
        /// Writes "&lt;root OPF path&gt;.sqlite" with metadata, manifest, spine and guide tables,
        /// read from the manifest just rewritten.
        /// </summary>
        private void CreateSQLContentOPF(IStorageFolder workingDirectory)
        {
            otEPubResource ePub = otEPubResource.CreateInstance (workingDirectory);
            // For a root OPF path of "OEBPS/content.opf" the database is
            // "OEBPS/content.opf.sqlite", next to the OPF.
            otMutableString sqliteName = ePub.GetContentData().GetRootOPFPath ().ToOTMutableString ();
            sqliteName.Append (".sqlite", -1);

            IStorageFile sqliteFile = workingDirectory.CreateFile (sqliteName.ToPlatformString (),
                                                                   CreationOptions.CreationOptionReplaceExisting);

            otSQLDatabase db = otSQLDatabase.Create (TextEncodingType.Encoding_UTF_8);
            db.Open (sqliteFile, (int)OpenModeEnum.otOpenModeCreateOrOpen);

            // DELETE journal mode leaves no extra WAL file beside the database in the package.
            db.Execute ("PRAGMA journal_mode=DELETE");

            // A key and value table. List values such as resource types, creators and categories
            // get one row per entry under a repeated key.
            db.ExecuteSchemaChange ("CREATE TABLE metadata(id INTEGER PRIMARY KEY, meta_key VARCHAR, meta_value VARCHAR)");

            // Numbers and flags are formatted straight into the statement, while the text values
            // further down are passed as bound arguments instead.
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('product_id', %1$lli)", ePub.GetProductId()));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('language', %1$i)", ePub.GetLanguage()));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('build_time_stamp', %1$lli)", ePub.GetBuildTimeStamp()));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('strongs_dictionary_id', %1$lli)", ePub.GetStrongsDictionaryId()));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('default_dictionary_id', %1$lli)", ePub.GetDefaultDictionaryId()));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('min_api_level', %1$i)", ePub.GetMinApiLevel()));
            // Boolean settings are stored as 1 or 0.
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('disable_block_cache', %1$i)", ePub.ShouldDisableBlockCache() ? 1 : 0));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('force_single_column', %1$i)", ePub.ShouldForceSingleColumn() ? 1 : 0));
            // Set to 1 only when the fast verse index file was created during this build.
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('has_content_index_file', %1$i)", ePub.FindIndexDatabase("Content.fvi") == null ? 0 : 1));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('create_toc_from_verse_data', %1$i)", ePub.GetCreateTocFromVerseData() ? 1 : 0));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('drm_max_devices', %1$i)", ePub.GetDRMMaxDevices()));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('drm_violation_action', %1$i)", ePub.GetDRMViolationAction()));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('drm_trial_period', %1$i)", ePub.GetDRMTrialPeriod()));
            db.Execute(otString.StringWithFormat("INSERT INTO metadata (meta_key, meta_value) VALUES ('is_app', %1$i)", ePub.IsApp() ? 1 : 0));


            //insert those strings that can be null
            {
                //id
                {
                    otString tocItemId = ePub.GetContentData().GetTOCItemID();
                    if (tocItemId != null)
                    {
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(tocItemId);
                        db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO metadata (meta_key, meta_value) VALUES ('toc_item_id', ?)"), args);
                        args = null;
                    }
                }


                // Each optional text is written only when present, so a missing title leaves no
                // title row rather than an empty one.
                otString str = ePub.GetTitle();
                if (str != null)
                {
                    otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(str);
                    db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO metadata (meta_key, meta_value) VALUES ('title', ?)"), args);
                    args = null;
                }

                str = ePub.GetAbbreviatedTitle();
                if (str != null)
                {
                    otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(str);
                    db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO metadata (meta_key, meta_value) VALUES ('abbr_title', ?)"), args);
                    args = null;
                }

                str = ePub.GetPublisherName();
                if (str != null)
                {
                    otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(str);
                    db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO metadata (meta_key, meta_value) VALUES ('publisher_name', ?)"), args);
                    args = null;
                }


                str = ePub.GetCopyright();
                if (str != null)
                {
                    otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(str);
                    db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO metadata (meta_key, meta_value) VALUES ('copyright', ?)"), args);
                    args = null;
                }


                otArray<otString> array = ePub.GetResourceTypes();
                if (array != null)
                {
                    for (int index = 0; index < array.Length(); index++)
                    {
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(array.GetAt(index));
                        db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO metadata (meta_key, meta_value) VALUES ('resource_type', ?)"), args);
                        args = null;
                    }
                }


                // For example, three creators give three rows, each with meta_key "creator".
                array = ePub.GetCreators();
                if (array != null)
                {
                    for (int index = 0; index < array.Length(); index++)
                    {
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(array.GetAt(index));
                        db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO metadata (meta_key, meta_value) VALUES ('creator', ?)"), args);
                        args = null;
                    }
                }


                array = ePub.GetCategories();
                if (array != null)
                {
                    for (int index = 0; index < array.Length(); index++)
                    {
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(array.GetAt(index));
                        db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO metadata (meta_key, meta_value) VALUES ('category', ?)"), args);
                        args = null;
                    }
                }
            }

            db.ExecuteSchemaChange ("CREATE TABLE manifest_items (id INTEGER PRIMARY KEY, identifier VARCHAR, href VARCHAR, media_type VARCHAR, product_id INTEGER)");
            // Read from the rewritten OPF, so this table also lists the items queued during this
            // build.
            otArray<otEPubManifestItem> fileList = ePub.GetContentData().GetManifestAsArray();
            if (fileList != null)
            {
                for (int index = 0; index < fileList.Length(); index++)
                {
                    otEPubManifestItem content = fileList.GetAt(index);
                    otSQLArgs args = new otSQLArgs();
                    args.AddString(content.GetID());
                    args.AddString(content.GetHref());
                    args.AddString(content.GetMediaType());
                    args.AddInt64(content.GetProductId());
                    db.ExecuteWithBindArgs(otString.StringWithWChars("INSERT INTO manifest_items (identifier, href, media_type, product_id) VALUES (?, ?, ?, ?)"), args);
                    args = null;
                }
            }

            db.ExecuteSchemaChange ("CREATE TABLE spine_items (id INTEGER PRIMARY KEY, id_ref VARCHAR, spine_id VARCHAR)");
            otArray<otEPubSpineItem> spineItems = ePub.GetContentData().GetSpineItems ();
            if (spineItems != null)
            {
                for (int item = 0; item < spineItems.Length (); item++)
                {
                    otEPubSpineItem spineItem = spineItems.GetAt (item);
                    otSQLContentValues values = new otSQLContentValues ();
                    // A null id_ref or spine_id is stored as an empty string, not NULL.
                    values.AppendStringValue ("id_ref", spineItem.GetIdRef () == null ? "" : spineItem.GetIdRef ().ToPlatformString());
                    values.AppendStringValue ("spine_id", spineItem.GetSpineId () == null ? "" : spineItem.GetSpineId ().ToPlatformString());

                    db.Insert ("spine_items", values);
                    values = null;
                }
            }

            db.ExecuteSchemaChange ("CREATE TABLE guide_items (id INTEGER PRIMARY KEY, title VARCHAR, href VARCHAR, type VARCHAR, product_id INTEGER)");
            otArray<otObject> guideItems = ePub.GetContentData().GetGuideItems ();
            if (guideItems != null)
            {
                for (int item = 0; item < guideItems.Length (); item++)
                {
                    otEPubManifestItem guideItem = guideItems.GetAt (item) as otEPubManifestItem;
                    if(guideItem != null)
                    {
                        otSQLContentValues values = new otSQLContentValues ();
                        // Guide rows keep the title in the id field and the type in the media-type
                        // field of the manifest item, so they are stored under those column names.
                        values.AppendStringValue ("title", guideItem.GetID () == null ? "" : guideItem.GetID ().ToPlatformString ());
                        values.AppendStringValue ("href", guideItem.GetHref () == null ? "" : guideItem.GetHref ().ToPlatformString ());
                        values.AppendStringValue ("type", guideItem.GetMediaType () == null ? "" : guideItem.GetMediaType ().ToPlatformString ());
                        // The product id is stored as a number for each guide row, next to the
                        // three text columns.
                        values.AppendInt64Value ("product_id", guideItem.GetProductId ());

                        db.Insert ("guide_items", values);
                        values = null;
                    }
                }
            }

            db.Close ();
            db = null;

            ePub = null;
        }

        /// <summary>
        /// Walks folders recursively and encrypts files by extension, compared without case.
        /// </summary>
        private void EncryptAllImagesInDirectory(IStorageFolder directory, otByteArray encryptionKey)
        {
            // A folder that returns no item list is treated as empty.
            otArray<IStorageItem> items = directory.GetItems ();
            if (items == null) {
                return;
            }
            for(int itemIndex = 0; itemIndex < items.Length(); itemIndex++)
            {
                IStorageItem item = items.GetAt (itemIndex);
                otString filename = otString.StringWithWChars (item.GetName ());
                IStorageFile file = item as IStorageFile;

                if (file != null) {
                    // Only these five extensions count. Other image types, such as .gif or .svg,
                    // are left unencrypted.
                    if (filename.EndsWith (".jpg", false) ||
                        filename.EndsWith (".png", false) ||
                        filename.EndsWith (".jpeg", false) ||
                        filename.EndsWith (".tif", false) ||
                        filename.EndsWith (".tiff", false)) {
                        if (mDelegate != null) {
                            mDelegate.EPubBuilderMessage (otString.StringWithFormat ("Encrypting %1$@", filename.ToPlatformString ()));
                        }

                        EncryptImage (file, encryptionKey);
                    }
                }
                else {
                    IStorageFolder subDirectory = item as IStorageFolder;
                    if (subDirectory != null) {
                        // Subfolders are handled depth first, so zz_Text, indexes and every other
                        // folder under the working root are all covered.
                        EncryptAllImagesInDirectory (subDirectory, encryptionKey);
                    }
                }
            }
        }

        /// <summary>
        /// The whole file is read into memory, then the same file is overwritten with the encrypted
        /// bytes.
        /// </summary>
        private void EncryptImage(IStorageFile file, otByteArray encryptionKey)
        {
            otFile reader = otFile.CreateInstance();
            reader.SetFileReference(file);
            // FileContents reads the whole file before the writer is created on the same
            // reference, so the source bytes are already in memory when the file is overwritten.
            otByteArray unencryptedBytes = reader.FileContents();
            reader.Close();

            otFile writer = otFile.CreateInstance();
            writer.SetFileReference(file);
            // The crypto stream wraps the second otFile and applies AES-128 with the given key as
            // bytes are written through it.
            IWriteStream crypto = new otCryptoWriteStream(writer, encryptionKey, otCryptoAlgorithm.CCAlgorithmAES128);
            crypto.OpenWriteOnly();

            crypto.Write(unencryptedBytes.GetBytes(), unencryptedBytes.Length());
            crypto.Close();
        }

        /// <summary>
        /// With a definition, only a category whose object id equals 262 marks a Bible. Every
        /// category entry must be otLibraryCategory.
        /// </summary>
        private bool IsBible(DocumentDefinition def, otEPubResource ePub)
        {
            if(def == null)
            {
                // Without a definition the package decides, and a null package counts as not a
                // Bible.
                return ePub != null && ePub.IsBible();
            }
            otArray<otObject> categories = def.GetCategories();
            if (categories != null)
            {
                for (int catIndex = 0; catIndex < categories.Length(); catIndex++)
                {
                    if( (categories.GetAt(catIndex) as otLibraryCategory).GetObjectId() ==
                        262)
                    {
                        return true;
                    }
                }
            }
            // A definition with no categories, or with none whose id is 262, gives false even when
            // the package itself is marked as a Bible.
            return false;
        }

        public static otEPubResource BuildHTMLIntoOTPub(otString html, string title)
        {
            return BuildHTMLIntoOTPub (html, title, null);
        }

        public static otEPubResource BuildHTMLIntoOTPub(otString html, string title, evdaTixDelegate builderDelegate)
        {
            return BuildHTMLIntoOTPub (html.ToPlatformString (), title, builderDelegate);
        }

        public static otEPubResource BuildHTMLIntoOTPub(string html)
        {
            return BuildHTMLIntoOTPub (html, false);
        }

        /// <summary>
        /// Uses the fixed title "My Title" and a generated product id, so each call works in its
        /// own otPubTest_&lt;id&gt; temporary folder.
        /// </summary>
        public static otEPubResource BuildHTMLIntoOTPub(string html, bool encrypt)
        {
            return BuildHTMLIntoOTPub (html, "My Title", otInt64.GenerateUniqueId (), false, encrypt, null);
        }

        public static otEPubResource BuildHTMLIntoOTPub(string html, string title)
        {
            return BuildHTMLIntoOTPub (html, title, otInt64.GenerateUniqueId (), false, false, null);
        }

        public static otEPubResource BuildHTMLIntoOTPub(string html, string title, evdaTixDelegate builderDelegate)
        {
            return BuildHTMLIntoOTPub (html, title, otInt64.GenerateUniqueId (), false, false, builderDelegate);
        }

        /// <summary>
        /// isBible only adds a dc:resourceType of Bible to the generated OPF. Whether the build
        /// treats the package as a Bible is then decided by IsBible.
        /// </summary>
        public static otEPubResource BuildHTMLIntoOTPub(string html, string title, long productId, bool isBible, bool encrypt, evdaTixDelegate builderDelegate)
        {
            otString htmlStr = otString.CreateString (html);
            otMutableArray<otString> htmlArray = new otMutableArray<otString>();
            // A one-item array, so the generated package has a single file0.xhtml.
            htmlArray.Append (htmlStr);

            IStorageFile inEPub = BuildEPubFromHTMLStrings (htmlArray, title, productId, isBible);

            otEPubResource resource = BuildOTPub (inEPub, encrypt, builderDelegate);
            // Only the temporary .epub is deleted. The output .otPub and the working folder beside
            // it remain, and the returned resource points into that folder.
            inEPub.Delete ();

            htmlStr = null;

            return resource;
        }

        /// <summary>
        /// Builds a minimal package in the temp folder: mimetype, container.xml pointing at
        /// OEBPS/content.opf, and one file&lt;n&gt;.xhtml per string, all in spine "main". The
        /// folder is zipped to otPubTest_&lt;id&gt;.epub and then deleted.
        /// </summary>
        public static IStorageFile BuildEPubFromHTMLStrings(otMutableArray<otString> html, string title, long productId, bool isBible)
        {
            IStorageFolder appDataFolder =
                otApplicationData.Instance ().GetTemporaryFolder ();


            otString folderName =
                otString.StringWithFormat ("otPubTest_%1$lli", productId);
            
            // Replaces any folder left from an earlier call with the same product id.
            IStorageFolder baseFolder =
                appDataFolder.CreateFolder (folderName.ToPlatformString (), CreationOptions.CreationOptionReplaceExisting);

            IStorageFolder contentFolder =  baseFolder.CreateFolder ("OEBPS");

            IStorageFolder metaFolder = 
                baseFolder.CreateFolder ("META-INF");


    
            IStorageFile testFile = null;

            // The mimetype file is written at the package root, holding only the media type with
            // no trailing newline.
            testFile = baseFolder.CreateFile ("mimetype");
            otFile file = otFile.CreateInstance ();
            file.Open (testFile, otFile.WRONLY);
            file.otWriteStringAsUTF8 (otString.StringWithFormat ("application/epub+zip"));
            
            file.Close ();

            file = null;
            testFile = null;    

            testFile = metaFolder.CreateFile ("container.xml");
            file = otFile.CreateInstance ();
            file.Open (testFile, otFile.WRONLY);
            // Points at OEBPS/content.opf, which is the file written next.
            file.otWriteStringAsUTF8 (otString.StringWithFormat ("<?xml version=\"1.0\"?>" +
                "<container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
                "<rootfiles>" +
                "<rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/>" +
                "</rootfiles></container>"));
            
            file.Close ();

            file = null;
            testFile = null;

            testFile = contentFolder.CreateFile ("content.opf");
            file = otFile.CreateInstance ();
            file.Open (testFile, otFile.WRONLY);

            
            otMutableString contentStr = otMutableString.CreateMutableString ();
            contentStr.Append ("<package  version=\"2.0\" unique-identifier=\"sybeTorID\" xmlns=\"http://www.idpf.org/2007/opf\">\n" +
                             "                             <metadata  xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:opf=\"http://www.idpf.org/2007/opf\">\n" +
                             "                             <meta  name=\"pdb2epub version\" content=\"1.0\" />\n", -1);
            // With isBible set, the resource type is written before the identifiers.
            if (isBible)
            {
                contentStr.Append ("<dc:resourceType>Bible</dc:resourceType>", -1);
            }
            // The first identifier has id sybeTorID, matching the package's unique-identifier. The
            // ot_productid one is the entry that AddNewManifestDataForEPubToDOM later removes and
            // writes again.
            contentStr.AppendFormat ("<dc:identifier  id=\"sybeTorID\" opf:scheme=\"productid\">urn:ot_productid:%1$lld</dc:identifier>\n" +
                             "                             <dc:identifier  opf:scheme=\"ot_productid\">urn:ot_productid:%2$lld</dc:identifier>\n", productId, productId);
            
            
            contentStr.AppendFormat("<dc:title>%1$@</dc:title>\n</metadata>\n<manifest>\n", title);

            for (int itemIndex = 0; itemIndex < html.Length (); itemIndex++) {
                // Item ids equal their hrefs, so the spine refers to file0.xhtml, file1.xhtml and
                // so on by those same names.
                contentStr.Append (otString.StringWithFormat ("<item  href=\"file%1$d.xhtml\" id=\"file%2$d.xhtml\" media-type=\"application/xhtml+xml\" />\n", itemIndex, itemIndex), -1);
            }

            contentStr.Append ("</manifest>\n <spine  toc=\"ncx\">\n", -1);

            for (int itemIndex = 0; itemIndex < html.Length (); itemIndex++) {
                // Every itemref gets spine id "main", so the build writes the search words of all
                // these files to search_main.otsi.
                contentStr.Append (otString.StringWithFormat ("<itemref  idref=\"file%1$d.xhtml\" spineid=\"main\" />\n", itemIndex), -1);
            }

            contentStr.Append ("</spine>\n</package>", -1);
            file.otWriteStringAsUTF8 (contentStr.ToOTString());
            contentStr = null;

            file.Close ();

            file = null;
            testFile = null;

            for (int itemIndex = 0; itemIndex < html.Length (); itemIndex++) {
                otString thisString = html.GetAt (itemIndex);


                testFile = contentFolder.CreateFile (otString.StringWithFormat ("file%1$d.xhtml", itemIndex).ToPlatformString ());
                file = otFile.CreateInstance ();
                file.Open (testFile, otFile.WRONLY);

                // A string without "<body" is wrapped in a bare html document. A string that has
                // one is written as given.
                bool containsBody = thisString.IndexOfSubstring (0, "<body", false) >= 0;
                if (!containsBody) {
                    file.otWriteStringAsUTF8 (otString.StringWithFormat ("<html><head></head><body>"));
                }

                file.otWriteStringAsUTF8 (thisString);

                if (!containsBody) {
                    file.otWriteStringAsUTF8 (otString.StringWithFormat ("</body></html>"));
                }

                file.Close ();

                file = null;
                testFile = null;
            }

            // For product id 42 the archive is otPubTest_42.epub in the temporary folder, next to
            // the folder that is then deleted.
            string archiveName = otObjectFactory.CreateFormatString ("%1$@.epub", folderName.ToPlatformString ());

            otZipArchive.CreateInstance (appDataFolder, archiveName, CreationOptions.CreationOptionReplaceExisting).ZipContentsOfFolder(baseFolder);
            IStorageFile outFile =  appDataFolder.GetFile (archiveName);

            archiveName = null;
            // The zip is made first, so deleting the folder loses nothing that the build reads.
            baseFolder.Delete ();

            return outFile;
        }

        /// <summary>
        /// The package is written beside the input. The returned resource opens the working folder,
        /// named from the input name without its five-character ".epub" plus "_otPub", which the
        /// build leaves in place.
        /// </summary>
        public static otEPubResource BuildOTPub(IStorageFile ePub, bool encrypt, evdaTixDelegate builderDelegate)
        {
            IStorageFolder containerFolder = ePub.GetParent ();
            otMutableString outFilename = otMutableString.CreateMutableString (ePub.GetName ());

            // Only the text after the last dot is replaced, so "Book.epub" gives "Book.otPub".
            int extensionDot = outFilename.LastIndexOf ('.');
            outFilename.RemoveSubstring (extensionDot, outFilename.Length () - extensionDot);
            outFilename.Append (".otPub", -1);

            otByteArray encryptionKey = otByteArray.CreateFromHexString (otMutableString.StringWithWChars("123456789ABCDEF123456789ABCDEF12"));

            evdaTix builder = new evdaTix ();
            builder.SetDelegate (builderDelegate);
            // The same flag drives both word and image encryption.
            builder.BuildRalvoLiaEPubFile (ePub, containerFolder, outFilename.ToPlatformString (), encrypt, encrypt, encryptionKey);

            otMutableString outFoldername = otMutableString.CreateMutableString ();
            outFoldername.Strcpy (ePub.GetName());
            // Cuts the last five characters, so "Book.epub" gives "Book" and then "Book_otPub".
            // This is the same folder BuildRalvoLiaEPubFile derives from "Book.otPub".
            outFoldername.SetToSubstring (0, outFoldername.Length() - 5);
            outFoldername.Append("_otPub", -1);
            otEPubResource outEPub =
                otEPubResource.CreateInstance (ePub.GetParent().CreateFolder (outFoldername.ToPlatformString (), CreationOptions.CreationOptionOpenIfExists));

            outFilename = null;
            outFoldername = null;

            return outEPub;
        }

        /// <summary>
        /// Any element already carrying data-block_id counts as a block, whatever its tag. A dl
        /// counts only when its class is "interlinear".
        /// </summary>
        public static bool IsBlockElement(otXmlElement element)
        {
            string tempBlockId = element.GetAttr("data-block_id");
	
            // An id left by an earlier pass settles the answer before the tag is checked.
            if (tempBlockId != null)
            {
                return true;
            }


            String tagName = element.GetName();

            // These tags always count as blocks, whatever their attributes.
            if (element.IsTagNamed ("p") || element.IsTagNamed ("div") ||
                element.IsTagNamed ("section") || element.IsTagNamed ("table") ||
                element.IsTagNamed ("ol") || element.IsTagNamed ("ul") ||
                element.IsTagNamed ("h1") || element.IsTagNamed ("h2") ||
                element.IsTagNamed ("h3") || element.IsTagNamed ("h4") ||
				element.IsTagNamed ("h5") || element.IsTagNamed ("h6") ||
				element.IsTagNamed ("df") || element.IsTagNamed ("form"))
            {
                return true;
            }
            // The whole attribute is compared without case, so class "Interlinear" counts, but
            // "interlinear wide" does not.
            if (element.IsTagNamed ("dl")) {
                string className = element.GetAttr ("class");
                if (className != null && className.Equals ("interlinear", StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsWordBreakElement(otXmlElement element)
        {
            element.GetName();

            // Every block also breaks words, as do dl, dd, dt and any element with data-verse.
            return IsBlockElement(element) || element.IsTagNamed("dl") ||
                element.IsTagNamed("dd") || element.IsTagNamed("dt") ||
                element.GetAttr("data-verse") != null;
        }

        /// <summary>
        /// Covers more tags than IsBlockElement, adding h, br, body and any dl, but it leaves out
        /// form and df and does not check data-block_id.
        /// </summary>
        public static bool IsLeftJustifiedPoint(otXmlElement element)
        {
            element.GetName();

            if (element.IsTagNamed("p") || element.IsTagNamed("div") ||
                element.IsTagNamed("h") || element.IsTagNamed("h1") ||
                element.IsTagNamed("h2") || element.IsTagNamed("h3") ||
                element.IsTagNamed("h4") || element.IsTagNamed("h5") ||
                element.IsTagNamed("h6") || element.IsTagNamed("dl") ||
                element.IsTagNamed("ul") || element.IsTagNamed("ol") ||
                element.IsTagNamed("br") || element.IsTagNamed("table") ||
                element.IsTagNamed("body") || element.IsTagNamed("section"))
            {
                return true;
            }
            return false;
        }
    }
}
