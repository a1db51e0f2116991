using System;
using core.talleVia.exception;
using core.deprecated.dortaRia.common;
using core.otData.sql;
using core.talleVia.types;
using Int64 = System.Int64;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.logging;

namespace core.sybeTor.ePub.util
{
    internal class otEPubResourceSqlContent : otObject, IEPubResourceContent
    {
        // NOTE: the xml resource needs to be the fallback for sql manifests and spines
        // because we need to use the handling code
        protected otEPubResourceXMLContent mXmlContent;


        protected otEPubResource                mEPub;
        protected otDictionary                  mManifest;
        protected otArray<otEPubSpineItem>      mSpineItems;
        protected otArray<otObject>             mGuideItems;
        protected otString                      mRootOpfPath;
        protected otSQLDatabase                 mDatabase;  // sqlite database file
        protected IStorageFile                  mDbFile;
        protected bool                          mHasSqlManifest = false;
        protected bool                          mHasSqlSpines = false;
        protected bool                          mHasSqlMetadata = false;
        protected bool                          mHasSqlGuide = false;
        protected otDictionary                  mCacheDict; // a dictionary holding all cached metadata values
        protected otArray<otString>             mSpineIds;
        protected otThreadMutex                 mLock;

        private void convHelper()
        {
        }
        public otEPubResourceSqlContent(otEPubResource ePub)
        {
            // set the private ivars
            this.mEPub = ePub;
            this.mRootOpfPath = null;
            this.mDatabase = null;
            this.mDbFile = null;

            // get the rootOpfPath
            try
            {
                mRootOpfPath = otEPubResourceXMLContent.ParseContainerXMLForOPFPath(ePub);
            }
            catch (otException ex)
            {
                otLogger.Instance().LogException("Failed to parse epub", ex);
            }

            if(mRootOpfPath != null)
            {
                // now get the matching sqlite db file
                otString dbRelPath = otString.StringWithFormat("%1$@.sqlite", mRootOpfPath.ToPlatformString());
                this.mDbFile = ePub.GetFileAtPath(dbRelPath);
            }

            if ( this.mDbFile != null )
            {

                // try to open the database file and get an idea what tables we got
                otSQLDatabase testDb = otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);
                int moduleFlags = 1;
                int sqliteRes = testDb.Open(mDbFile, moduleFlags);
                if (sqliteRes != 0)
                {
                    // can't open sqlite 
                    testDb = null;
                }
                else
                {
                    // we've got a properly opened sqlite database
                    // let's hold on to it
                    this.mDatabase = testDb;

                    // we want to know if we've got any information in the manifest and spine table
                    ISQLCursor cursor = null;

                    // ok, let's query the manifest
                    cursor = this.mDatabase.CreateCursorFromQuery("SELECT * FROM sqlite_master WHERE name = 'manifest_items'");
                    this.mHasSqlManifest = (cursor != null && cursor.First());
                    cursor = null;

                    // ok, let's query the spine
                    cursor = this.mDatabase.CreateCursorFromQuery("SELECT * FROM sqlite_master WHERE name = 'spine_items'");
                    this.mHasSqlSpines = (cursor != null && cursor.First());
                    cursor = null;

                    // let's check the metadata
                    cursor = this.mDatabase.CreateCursorFromQuery("SELECT * FROM sqlite_master WHERE name = 'metadata'");
                    this.mHasSqlMetadata = (cursor != null && cursor.First());
                    cursor = null;

                    // check Guides
                    cursor = this.mDatabase.CreateCursorFromQuery("SELECT * FROM sqlite_master WHERE name = 'guide_items'");
                    this.mHasSqlGuide = (cursor != null && cursor.First());
                    cursor = null;
                    mDatabase.Close();
                }
            }

            // create a cache dictionary
            mCacheDict = new otDictionary();

            // we should also create a mutex here
            mLock = new otThreadMutex();

            // any other stuff?
            mXmlContent = null;
            this.mManifest = null;
            this.mSpineItems = null;
            this.mGuideItems = null;
            this.mSpineIds = null;
        }

        ~otEPubResourceSqlContent()
        {
            // close the database
            if (this.mDatabase != null)
            {
                mDatabase.Close();
            }
        }

        protected virtual bool _prepDatabase()
        {
            // reopen the database file, if we've got one
            return (this.mDatabase != null && this.mDbFile != null && this.mDatabase.Open(this.mDbFile, 1) == 0);
        }

        #region pure virtuals of otEPubResourceContent.public
        public virtual otString GetRootOPFPath()
        {
            return this.mRootOpfPath;
        }

        public virtual otString GetTitle()
        {
            otString sValue = this.GetMetaDataAsString("title");
            if (sValue != null)
            {
                return sValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetTitle();
            }
            return null;
        }

        public virtual otString GetAbbreviatedTitle()
        {
            otString sValue = this.GetMetaDataAsString("abbr_title");
            if (sValue != null)
            {
                return sValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetAbbreviatedTitle();
            }
            return null;
        }

        public virtual otArray<otString> GetCreators()
        {
            otArray<otString> aValue = this.GetMetaDataAsArray("creator");
            if (aValue != null)
            {
                return aValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetCreators();
            }
            return null;
        }

        public virtual otArray<otString> GetCategories()
        {
            otArray<otString> aValue = this.GetMetaDataAsArray("category");
            if (aValue != null)
            {
                return aValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetCategories();
            }
            return null;
        }

        public virtual otArray<otString> GetResourceTypes()
        {
            otArray<otString> aValue = this.GetMetaDataAsArray("resource_type");
            if (aValue != null)
            {
                return aValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetResourceTypes();
            }
            return null;
        }

        public virtual otString GetPublisherName()
        {
            otString sValue = this.GetMetaDataAsString("publisher_name");
            if (sValue != null)
            {
                return sValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetPublisherName();
            }
            return null;
        }

        public virtual otString GetCopyright()
        {
            otString sValue = this.GetMetaDataAsString("copyright");
            if (sValue != null)
            {
                return sValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetCopyright();
            }
            return null;
        }

        public virtual int GetLanguage()
        {
            int value = (int)this.GetMetaDataAsInt64("language", -1);
            if (value > 0)
            {
                return value;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetLanguage();
            }
            return 0;
        }

        public virtual Int64 GetProductId()
        {
            Int64 value = this.GetMetaDataAsInt64("product_id", -1);
            if (value > 0)
            {
                return value;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetProductId();
            }
            return 0;
        }

        public virtual int GetMinApiLevel()
        {
            int value = (int)this.GetMetaDataAsInt64("min_api_level", -1);
            if (value > 0)
            {
                return value;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetMinApiLevel();
            }
            return 0;
        }

        public virtual Int64 GetBuildTimeStamp()
        {
            Int64 value = this.GetMetaDataAsInt64("build_time_stamp", -1);
            if (value > 0)
            {
                return value;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetBuildTimeStamp();
            }
            return 0;
        }

        public virtual otString GetTOCItemID()
        {
            otString sValue = this.GetMetaDataAsString("toc_item_id");
            if (sValue != null)
            {
                return sValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetTOCItemID();
            }
            return null;
        }

        public virtual otArray<otEPubSpineItem> GetSpineItems()
        {
            otArray<otEPubSpineItem> aValue = null;
            lock (this.mLock)
            {
                if (this.mSpineItems == null)
                {
                    // should we build a new one?
                    if (this.mHasSqlSpines)
                    {
                        if (this._prepDatabase())
                        {
                            // enumerate
                            ISQLCursor cursor = this.mDatabase.CreateCursorFromQuery("SELECT * FROM spine_items");
                            if (cursor != null)
                            {
                                otMutableArray<otEPubSpineItem> spineItems = null;
                                while (cursor.Next())
                                {
                                    if (spineItems == null)
                                    {
                                        spineItems = new otMutableArray<otEPubSpineItem>();
                                    }
                                    otEPubSpineItem spineItem = this._spineItemFromCursor(cursor);
                                    if (spineItem != null)
                                    {
                                        spineItems.Append(spineItem);
                                    }
                                }
                                cursor = null;

                                if (spineItems != null)
                                {
                                    aValue = spineItems.CopyToArray<otEPubSpineItem>();
                                    spineItems = null;
                                }
                            }


                            this.mDatabase.Close();
                        }
                    }

                    if (aValue == null)
                    {
                        // use the old parsing code
                        otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                        if (xmlContent != null)
                        {
                            aValue = xmlContent.GetSpineItems();
                        }
                    }

                    // and store the value
                    if (aValue != null)
                    {
                        this.mSpineItems = aValue;
                    }
                }
                else
                {
                    aValue = this.mSpineItems;
                }
            }
            return aValue;
        }

        public virtual otDictionary GetManifest()
        {
            otDictionary dValue = null;
            lock (this.mLock)
            {
                if (this.mManifest == null)
                {
                    // should we build a new one?
                    if (this.mHasSqlManifest)
                    {
                        if (this._prepDatabase())
                        {
                            // enumerate
                            ISQLCursor cursor = this.mDatabase.CreateCursorFromQuery("SELECT * FROM manifest_items");
                            if (cursor != null)
                            {
                                while (cursor.Next())
                                {
                                    if (dValue == null)
                                    {
                                        dValue = new otDictionary();
                                    }
                                    otEPubManifestItem manifestItem = this._manifestItemFromCursor(cursor);
                                    if (manifestItem != null)
                                    {
                                        dValue.SetValueForKey(manifestItem.GetID(), manifestItem);
                                    }

                                }
                                cursor = null;
                            }

                            this.mDatabase.Close();
                        }

                    }

                    if (dValue == null)
                    {
                        // use the old parsing code
                        otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                        if (xmlContent != null)
                        {
                            dValue = xmlContent.GetManifest();
                        }
                    }

                    // and store the value
                    if (dValue != null)
                    {
                        this.mManifest = dValue;
                    }
                }
                else
                {
                    dValue = this.mManifest;
                }
            }
            return dValue;
        }

        public virtual otArray<otEPubManifestItem> GetManifestAsArray()
        {
            otDictionary dict = GetManifest();
            if (dict != null)
            {
                return dict.GetValues().CopyToArray<otEPubManifestItem>();
            }
            return null;
        }

        public virtual otArray<otObject> GetGuideItems()
        {
            otArray<otObject> aValue = null;
            lock (this.mLock)
            {
                if (this.mGuideItems == null)
                {
                    // should we build a new one?
                    if (this.mHasSqlGuide)
                    {
                        if (this._prepDatabase())
                        {
                            // enumerate
                            ISQLCursor cursor = this.mDatabase.CreateCursorFromQuery("SELECT * FROM guide_items");
                            if (cursor != null)
                            {
                                otMutableArray<otObject> guideItems = null;
                                while (cursor.Next())
                                {
                                    if (guideItems == null)
                                    {
                                        guideItems = new otMutableArray<otObject>();
                                    }
                                    otEPubManifestItem guideItem = this._manifestItemFromCursor(cursor);
                                    if (guideItem != null)
                                    {
                                        guideItems.Append(guideItem);
                                    }
                                }
                                aValue = guideItems;
                                cursor = null;
                            }
                            this.mDatabase.Close();
                        }
                    }

                    if (aValue == null)
                    {
                        // use the old parsing code
                        otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                        if (xmlContent != null)
                        {
                            aValue = xmlContent.GetGuideItems();
                        }
                    }

                    // and store the value
                    if (aValue != null)
                    {
                        this.mGuideItems = aValue;
                    }
                }
                else
                {
                    aValue = this.mGuideItems;
                }
            }
            return aValue;

        }

        public virtual bool IsApp()
        {
            Int64 sValue = this.GetMetaDataAsInt64("is_app", -1);
            if (sValue == -1)
            {
                // fallback to xml content
                otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                if (xmlContent != null)
                {
                    return xmlContent.IsApp();
                }
            }
            return (sValue != 0);   // no record: false
        }

        public virtual bool HasContentIndexFile()
        {
            Int64 sValue = this.GetMetaDataAsInt64("has_content_index_file", -1);
            if (sValue == -1)
            {
                // fallback
                return true;    // yes !
            }
            return (sValue != 0);   // yes if it's not 0
        }

        public virtual bool ShouldDisableBlockCache()
        {
            Int64 sValue = this.GetMetaDataAsInt64("disable_block_cache", -1);
            return (sValue != -1 && sValue != 0);   // no record or 0: false
        }

        public virtual bool ShouldForceVerticalScroll()
        {
            Int64 sValue = this.GetMetaDataAsInt64("force_vertical_scroll", -1);
            return (sValue != -1 && sValue != 0);   // no record or 0: false
        }

        // resource support
        public virtual bool GetCreateTocFromVerseData()
        {
            Int64 sValue = this.GetMetaDataAsInt64("create_toc_from_verse_data", -1);
            if (sValue == -1)
            {
                // fallback to xml content
                otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                if (xmlContent != null)
                {
                    return xmlContent.GetCreateTocFromVerseData();
                }
            }
            return (sValue != 0);   // no record: false
        }

        public virtual otArray<otString> GetSpineIDs()
        {
            otArray<otString> aValue = null;
            lock (this.mLock)
            {
                if (this.mSpineIds == null)
                {
                    // should we build a new one?
                    if (this.mHasSqlSpines)
                    {
                        if (this._prepDatabase())
                        {
                            otMutableArray<otString> spineIds = new otMutableArray<otString>();
                            otString spineId = null;

                            // query the distinct spine ids via sql
                            ISQLCursor cursor = this.mDatabase.CreateCursorFromQuery("SELECT DISTINCT spine_id FROM spine_items");
                            if (cursor != null)
                            {
                                while (cursor.Next())
                                {
                                    spineId = cursor.GetStringAtCol(0);
                                    if (spineId != null)
                                    {
                                        spineIds.Append(spineId);
                                    }
                                }
                            }
                            aValue = spineIds;

                            this.mDatabase.Close();
                        }
                    }

                    if (aValue == null)
                    {
                        // use the old parsing code
                        otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                        if (xmlContent != null)
                        {
                            aValue = xmlContent.GetSpineIDs();
                        }
                    }

                    // and store the value
                    if (aValue != null)
                    {
                        this.mSpineIds = aValue;
                    }
                }
                else
                {
                    aValue = this.mSpineIds;
                }
            }
            return aValue;
        }
        #endregion

        #region resource support
        public virtual otEPubSpineItem GetFirstItemInSpine()
        {
            otEPubSpineItem itemValue = null;
            lock (this.mLock)
            {
                // see if there is an sql value
                if (this.mHasSqlSpines)
                {
                    if (this._prepDatabase())
                    {
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQuery("SELECT * FROM spine_items ORDER BY id LIMIT 1");
                        if (cursor != null && cursor.First())
                        {
                            itemValue = this._spineItemFromCursor(cursor);
                        }
                        cursor = null;
                        this.mDatabase.Close();
                    }
                }
            }

            if (itemValue == null)
            {
                // fall back to non sql
                otArray<otEPubSpineItem> spines = GetSpineItems();
                itemValue = ((spines != null && spines.Length() > 0)) ? spines.GetAt(0) : null;
            }
            return itemValue;
        }

        public virtual otEPubSpineItem GetNextFileInSpine(otEPubSpineItem item)
        {
            int itemIndex = this.IndexOfFileItem(item.GetIdRef());
            if (itemIndex >= 0)
            {
                return this.SpineItemAtIndex(itemIndex + 1);
            }
            return null;
        }

        public virtual otEPubSpineItem GetPreviousFileInSpine(otEPubSpineItem item)
        {
            int itemIndex = this.IndexOfFileItem(item.GetIdRef());
            if (itemIndex >= 1)
            {
                return this.SpineItemAtIndex(itemIndex - 1);
            }
            return null;
        }

        public virtual otEPubSpineItem GetSpineItemForIdRef(otString idref)
        {
            otEPubSpineItem itemValue = null;
            lock (this.mLock)
            {
                if (this.mHasSqlSpines)
                {
                    if (this._prepDatabase())
                    {
                        otString sqlQuery = otString.CreateString("SELECT * FROM spine_items WHERE id_ref = ?");
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(idref);
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQueryWithBindArgs(sqlQuery, args);
                        sqlQuery = null;
                        args = null;
                        if (cursor != null && cursor.First())
                        {
                            itemValue = this._spineItemFromCursor(cursor);
                        }
                        cursor = null;

                        this.mDatabase.Close();
                    }
                }
            }
            
            if (itemValue == null)
            {
                otArray<otEPubSpineItem> spines = GetSpineItems();
                if (spines != null)
                {
                    int itemCount = spines.Length();
                    for (int i = 0; i < itemCount; i++)
                    {
                        otEPubSpineItem spineItem = spines.GetAt(i);
                        if (otStringUtilities.Strcmp(idref, spineItem.GetIdRef()) == 0)
                        {
                            itemValue = spineItem;
                            break;
                        }
                    }
                }
            }
            return itemValue;
        }

        public virtual int IndexOfFileItem(otString idRef)
        {
            int itemValue = -1;
            lock (this.mLock)
            {
                if (this.mHasSqlSpines)
                {
                    if (this._prepDatabase())
                    {
                        otString sqlQuery = otString.CreateString("SELECT id FROM spine_items WHERE id_ref = ?");
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(idRef);
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQueryWithBindArgs(sqlQuery, args);
                        if (cursor != null)
                        {
                            if (cursor.First())
                            {
                                // our database record ids are 1-based, our index is zero based
                                itemValue = (int)cursor.GetInt64AtCol(0) - 1;
                            }
                            cursor = null;
                        }
                        sqlQuery = null;
                        args = null;

                        this.mDatabase.Close();
                    }
                }
            }

            if (itemValue < 0)
            {
                otArray<otEPubSpineItem> spines = GetSpineItems();
                if (spines != null)
                {
                    int itemCount = spines.Length();
                    for (int i = 0; i < itemCount; i++)
                    {
                        otEPubSpineItem spineItem = spines.GetAt(i);
                        if (idRef.Equals(spineItem.GetIdRef().ToPlatformString(), false))
                        {
                            itemValue = i;
                            break;
                        }
                    }
                }
            }
            return itemValue;
        }

        public virtual otEPubSpineItem SpineItemAtIndex(int index)
        {
            otEPubSpineItem itemValue = null;
            lock (this.mLock)
            {
                if (this.mHasSqlSpines)
                {
                    if (this._prepDatabase())
                    {
                        // database ids are one-based, our pos is zero based
                        otString sqlQuery = otString.CreateStringWithFormat("SELECT * FROM spine_items WHERE id = %1$i",
                            index + 1);
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQuery(sqlQuery);
                        sqlQuery = null;
                        if (cursor != null && cursor.First())
                        {
                            itemValue = this._spineItemFromCursor(cursor);
                        }
                        cursor = null;
                        this.mDatabase.Close();
                    }
                }
            }

            if (itemValue == null)
            {
                otArray<otEPubSpineItem> spines = GetSpineItems();
                if (index >= 0 && spines != null && index < spines.Length())
                {
                    itemValue = spines.GetAt(index);
                }
            }
            return itemValue;
        }

        public virtual otEPubManifestItem GetManifestItemForId(otString _id)
        {
            otEPubManifestItem itemValue = null;
            lock (this.mLock)
            {
                if (this.mManifest != null)
                {
                    itemValue = this.mManifest.GetValueForKey(_id) as otEPubManifestItem;
                }

                if (itemValue == null && this.mHasSqlManifest)
                {
                    if (this._prepDatabase())
                    {
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(_id);
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQueryWithBindArgs(otString.StringWithWChars("SELECT * FROM manifest_items WHERE identifier = ?"), args);
                        args = null;
                        if (cursor != null && cursor.First())
                        {
                            itemValue = this._manifestItemFromCursor(cursor);
                        }

                        cursor = null;
                        this.mDatabase.Close();
                    }
                }

                // fallback to xml content
                if (itemValue == null)
                {
                    otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                    if (xmlContent != null)
                    {
                        itemValue = xmlContent.GetManifestItemForId(_id);
                    }
                }
            }
            return itemValue;
        }

        public virtual otEPubManifestItem GetManifestItemForPath(otString path)
        {
            otEPubManifestItem itemValue = null;
            lock (this.mLock)
            {
                if (this.mHasSqlManifest)
                {
                    if (this._prepDatabase())
                    {
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(path);
                        otString sqlString = otString.CreateString("SELECT * FROM manifest_items WHERE href = ?");
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQueryWithBindArgs(sqlString, args);
                        args = null;
                        sqlString = null;
                        if (cursor != null && cursor.First())
                        {
                            itemValue = this._manifestItemFromCursor(cursor);
                        }

                        cursor = null;
                        this.mDatabase.Close();
                    }
                }
            }
            return itemValue;
        }

        public virtual otArray<otEPubManifestItem> GetManifestItemsWithHrefSuffix(otString suffix)
        {
            otMutableArray<otEPubManifestItem> aValue = null;
            lock (this.mLock)
            {
                if (this.mHasSqlManifest)
                {
                    if (this._prepDatabase())
                    {
                        // create the array
                        aValue = new otMutableArray<otEPubManifestItem>();

                        // & wildcard
                        otMutableString mutSuffix = otMutableString.CreateMutableStringWithFormat("%%%1$@", suffix.ToPlatformString());
                        mutSuffix.ToUpperCase();

                        // prepare the args
                        otString sqlString = otString.CreateString("SELECT * FROM manifest_items WHERE UPPER(href) LIKE ?");
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(mutSuffix.ToOTString());
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQueryWithBindArgs(sqlString, args);
                        args = null;
                        sqlString = null;

                        // any records
                        if (cursor != null)
                        {
                            // loop thru all records
                            while (cursor.Next())
                            {
                                otEPubManifestItem item = this._manifestItemFromCursor(cursor);
                                if (item != null)
                                {
                                    aValue.Append(item);
                                }
                            }
                            cursor = null;
                        }

                        this.mDatabase.Close();
                    }
                }
            }

            if (aValue != null)
            {
                // we're done
                return aValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetManifestItemsWithHrefSuffix(suffix);
            }
            return null;
        }

        public virtual otArray<otEPubManifestItem> GetCSSManifestItems()
        {
            otMutableArray<otEPubManifestItem> aValue = null;
            lock (this.mLock)
            {
                if (this.mHasSqlManifest)
                {
                    if (this._prepDatabase())
                    {
                        // create the array
                        aValue = new otMutableArray<otEPubManifestItem>();

                        otString sqlString = otString.CreateString("SELECT * FROM manifest_items WHERE UPPER(media_type) LIKE '%CSS%'");
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQuery(sqlString);
                        sqlString = null;

                        // any records
                        if (cursor != null)
                        {
                            // loop thru all records
                            while (cursor.Next())
                            {
                                otEPubManifestItem item = this._manifestItemFromCursor(cursor);
                                if (item != null)
                                {
                                    aValue.Append(item);
                                }
                            }
                            cursor = null;
                        }
                        
                        this.mDatabase.Close();
                    }
                }
            }

            if (aValue != null)
            {
                // we're done
                return aValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetCSSManifestItems();
            }
            return null;
        }

        public virtual bool IsItemInSpine(otEPubManifestItem item)
        {
            return (this.GetSpineItemForIdRef(item.GetID()) != null);
        }

        public virtual bool ShouldForceSingleColumn()
        {
            Int64 sValue = this.GetMetaDataAsInt64("force_single_column", -1);
            if (sValue == -1)
            {
                // fallback to xml content
                otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                if (xmlContent != null)
                {
                    return xmlContent.ShouldForceSingleColumn();
                }
            }
            return (sValue != 0);   // no record: false
        }

        public virtual otEPubManifestItem GuideItemForType(String type)
        {
            otArray<otObject> guideItems = this.GetGuideItems();
            if (guideItems != null)
            {
                for (int i = 0; i < guideItems.Length(); i++)
                {
                    otEPubManifestItem mi = guideItems.GetAt(i) as otEPubManifestItem;
                    if (mi.GetID().Equals(type, false))
                    {
                        return mi;
                    }
                }
            }
            return null;
        }

        // dictionary support
        public virtual Int64 GetStrongsDictionaryId()
        {
            Int64 sValue = this.GetMetaDataAsInt64("strongs_dictionary_id", -1);
            if (sValue > 0)
            {
                return sValue;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetStrongsDictionaryId();
            }
            return 0;
        }

        public virtual Int64 GetDefaultDictionaryId()
        {
            Int64 value = this.GetMetaDataAsInt64("default_dictionary_id", -1);
            if (value > 0)
            {
                return value;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetDefaultDictionaryId();
            }
            return 0;
        }

        public virtual bool IsForceVerseCanonical()
        {
            Int64 sValue = this.GetMetaDataAsInt64("canonical_forced", -1);
            if (sValue == -1)
            {
                // fallback to xml content
                otEPubResourceXMLContent xmlContent = this.GetXmlContent();
                if (xmlContent != null)
                {
                    return xmlContent.IsForceVerseCanonical();
                }
            }
            return (sValue != 0);   // no record: false
        }
        #endregion

        #region DRM support
        public virtual int GetDRMViolationAction()
        {
            int value = (int)this.GetMetaDataAsInt64("drm_violation_action", -1L);
            if (value != -1)
            {
                return value;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetDRMViolationAction();
            }
            return 0;   // per default
        }

        public virtual int GetDRMTrialPeriod()
        {
            int value = (int)this.GetMetaDataAsInt64("drm_trial_period", -1L);
            if (value != -1)
            {
                return value;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetDRMTrialPeriod();
            }
            return 0;   // per default
        }

        public virtual int GetDRMMaxDevices()
        {
            int value = (int)this.GetMetaDataAsInt64("drm_max_devices", -1L);
            if (value != -1)
            {
                return value;
            }

            // fallback to xml content
            otEPubResourceXMLContent xmlContent = this.GetXmlContent();
            if (xmlContent != null)
            {
                return xmlContent.GetDRMMaxDevices();
            }
            return 0;   // per default
        }
        #endregion

        #region internal helper methods
        protected virtual otString GetMetaDataAsString(String key)
        {
            // return directly if there's no sql db
            if (!this.mHasSqlMetadata)
            {
                return null;
            }

            otString value = null;
            lock (this.mLock)
            {
                // see if we've got a cached value already
                value = this.mCacheDict.GetValueForKey(otString.StringWithWChars(key)) as otString;

                // if we don't have a cache ...
                if (value == null)
                {
                    // prepare the database
                    if (this._prepDatabase())
                    {
                        // query database
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(otString.StringWithWChars(key));
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQueryWithBindArgs(otString.CreateString("SELECT meta_value FROM metadata WHERE meta_key = ?"), args);
                        args = null;

                        // we should only have one row ...
                        if (cursor != null && cursor.First())
                        {
                            // try to get the string value
                            value = cursor.GetStringAtCol(0);
                            cursor = null;

                            // let's cache the value
                            this.mCacheDict.SetValueForKey(otString.StringWithWChars(key), value);
                        }
                        cursor = null;

                        // close database
                        this.mDatabase.Close();
                    }
                }
            }

            return value;
        }

        protected virtual Int64 GetMetaDataAsInt64(String key, Int64 sentinel)
        {
            // the default return result
            Int64 result = sentinel;

            // return directly if there's no sql db
            if (this.mHasSqlMetadata)
            {
                otInt64 intValue = null;
                lock (this.mLock)
                {
                    // see if we've got a cached value already
                    intValue = this.mCacheDict.GetValueForKey(otString.StringWithWChars(key)) as otInt64;

                    // if we don't have a cache ...
                    if (intValue == null)
                    {
                        // prepare the database
                        if (this._prepDatabase())
                        {
                            // query database
                            otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(otString.StringWithWChars(key));
                            ISQLCursor cursor = this.mDatabase.CreateCursorFromQueryWithBindArgs(otString.CreateString("SELECT meta_value FROM metadata WHERE meta_key = ?"), args);
                            args = null;

                            // we should only have one row ...
                            if (cursor != null && cursor.First())
                            {
                                // try to get the int64 value
                                intValue = otInt64.Int64WithValue(cursor.GetInt64AtCol(0));

                                // let's cache the value
                                this.mCacheDict.SetValueForKey(otString.StringWithWChars(key), intValue);
                            }
                            cursor = null;

                            // close database
                            this.mDatabase.Close();
                        }
                    }
                }
                // if we have a result
                if (intValue != null)
                {
                    result = intValue.GetValue();
                }
            }
            return result;
        }

        protected virtual otArray<otString> GetMetaDataAsArray(String key)
        {
            // return directly if there's no sql db
            if (!this.mHasSqlMetadata)
            {
                return null;
            }

            otMutableArray<otString> aValue = null;
            lock (this.mLock)
            {
                // see if we've got a cached value already
                aValue = this.mCacheDict.GetValueForKey(otString.StringWithWChars(key)) as otMutableArray<otString>;

                // if we don't have a cache ...
                if (aValue == null)
                {
                    // prepare the database
                    if (this._prepDatabase())
                    {
                        // query database
                        otMutableArray<otString> strValue = null;
                        otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(otString.StringWithWChars(key));
                        ISQLCursor cursor = this.mDatabase.CreateCursorFromQueryWithBindArgs(otString.CreateString("SELECT meta_value FROM metadata WHERE meta_key = ?"), args);
                        args = null;

                        if (cursor != null)
                        {
                            strValue = new otMutableArray<otString>();
                            while (cursor.Next())
                            {
                                strValue.Append(cursor.GetStringAtCol(0));
                            }
                            cursor = null;

                            // let's cache the value
                            this.mCacheDict.SetValueForKey(otString.StringWithWChars(key), strValue);

                            // let's get the value as an array
                            aValue = strValue;
                        }

                        // close database
                        this.mDatabase.Close();
                    }
                }
            }

            return aValue;
        }

        protected virtual otEPubManifestItem _manifestItemFromCursor(ISQLCursor cursor)
        {
            if (cursor != null)
            {
                otString idValue = cursor.GetStringAtCol(cursor.GetColumnIndex("identifier"));
                otString hrefValue = cursor.GetStringAtCol(cursor.GetColumnIndex("href"));
                otString mediaTypeValue = cursor.GetStringAtCol(cursor.GetColumnIndex("media_type"));
                Int64 productIdValue = cursor.GetInt64AtCol(cursor.GetColumnIndex("product_id"));
                return new otEPubManifestItem(idValue, hrefValue, mediaTypeValue, productIdValue);
            }
            return null;
        }

        protected virtual otEPubSpineItem _spineItemFromCursor(ISQLCursor cursor)
        {
            if (cursor != null)
            {
                otString spineIdValue = cursor.GetStringAtCol(cursor.GetColumnIndex("spine_id"));
                otString idRefValue = cursor.GetStringAtCol(cursor.GetColumnIndex("id_ref"));
                return new otEPubSpineItem(spineIdValue, idRefValue);
            }
            return null;
        }

        protected virtual otEPubResourceXMLContent GetXmlContent()
        {
            lock (this.mLock)
            {
                // if we dont have already an xml content, create one
                if (this.mXmlContent == null)
                {
                    // okay, we should store the otEPubResource within mXmlContent
                    this.mXmlContent = new otEPubResourceXMLContent(this.mEPub);
                }
            }
            return this.mXmlContent;
        }
        #endregion
    }
}
