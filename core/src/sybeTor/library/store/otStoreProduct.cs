/*
 * Wraps one row of the products table, reading and writing its columns by name through the owning
 * store manager's managed data context, and links each product to its file rows through the
 * manager's association calls. Static helpers load products by id, create missing rows, list every
 * product and filter products by install or update state, which is derived from their non-manifest
 * files. UpdateProductFromXML fills rows from server XML: it reads title, id, thumbnail, price and
 * file ids, loads or creates the row, replaces its file links, stamps the metadata time and saves.
 * The table schema is built once in TableModel and must exist before GetTableName runs.
 */
using System;
using core.talleVia.device;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;
using core.otData.managedData;
using core.pelmeTia;
using System.Linq;

namespace core.sybeTor.library.store {
	internal class otStoreProduct : otManagedData {
	
		/// <summary>
		/// Name given to the table model; TableName() returns it through the built model.
		/// </summary>
		internal static string TABLE_NAME_WCHAR = "products";
        /// <summary>
        /// Built on the first TableModel call; GetTableName reads this field directly, so it stays
        /// null until TableModel or TableName has run.
        /// </summary>
        internal static otTableModel mTableModel = null;
	
		internal static string STORE_PRODUCT_TITLE_COL_WCHAR					= "title";
		internal static string STORE_PRODUCT_THUMBNAIL_COL_WCHAR				= "thumbnail";
		internal static string STORE_PRODUCT_COLLECTION_COL_WCHAR				= "collection";
		internal static string STORE_PRODUCT_PRIMARY_COLLECTION_ID_COL_WCHAR	= "primary_collection_id";
		internal static string STORE_PRODUCT_MAIN_METADATA_LAST_UPDATED_COL_WCHAR = "main_metadata_last_updated";
		internal static string STORE_PRODUCT_IN_APP_PRICE_COL_WCHAR				= "in_app_price";
		internal static string STORE_PRODUCT_PRICE_METADATA_LAST_UPDATED_COL_WCHAR = "price_metadata_last_updated";

	    /// <summary>
	    /// Manager passed to the constructor; every file association call goes through it, so
	    /// GetFiles and the add and remove methods need it non-null.
	    /// </summary>
	    private otStore mStoreManager;
		/// <summary>
		/// Cached result of IsFree: -1 until first computed, then 1 for free and 0 otherwise.
		/// </summary>
		private int mIsFree;

        /// <summary>
        /// Returns an otArray that contains only the otStoreProduct objects from <paramref name="typeObjects"/> that are updateable.
        /// </summary>
        internal static otArray<otStoreProduct> FilterProductsByIsUpdateableStatus(otArray<otStoreProduct> typeObjects)
        {
            // Null or empty input yields null rather than an empty array.
            if (typeObjects == null || typeObjects.Length() == 0)
            {
                return null;
            }

            // Each product's IsUpdateable loads its file list from the store, so filtering costs
            // one file lookup per product.
            return typeObjects.Where(sp => sp.IsUpdateable()).ToOTArray();
        }

        /// <summary>
        /// Returns an otArray that contains the otStoreProduct objects from all products that are installed.
        /// </summary>
        internal static otArray<otStoreProduct> FilterAllProductsByIsInstalledStatus()
        {
            // GetAllProducts returns null for an empty table, which the filter passes on as a null
            // result.
            return FilterProductsByIsInstalledStatus(GetAllProducts());
        }

        /// <summary>
        /// Returns an otArray that contains only the otStoreProduct objects from <paramref name="typeObjects"/> that are installed.
        /// </summary>
        internal static otArray<otStoreProduct> FilterProductsByIsInstalledStatus(otArray<otStoreProduct> typeObjects)
        {
            // Same null rule as the updateable filter: null or empty input returns null.
            if (typeObjects == null || typeObjects.Length() == 0)
            {
                return null;
            }

            return typeObjects.Where(sp => sp.IsInstalled()).ToOTArray();
        }

        /// <summary>
        /// A product is defined as Updatable if:
        /// 1) All of the special product files it contains are downloaded.
        /// 2) At least 1 product file is updateable.
        /// </summary>
        public virtual bool IsUpdateable() {
            // A missing file list becomes an empty one, and manifest files are left out of both
            // checks below.
            var productFiles = (GetFiles() ?? new otMutableArray<otStoreFile>()).Where(sf => !sf.IsManifest()).ToArray();

            bool allDownloaded = productFiles.All(sf => sf.IsInstalled());
            bool anyUpdatable = productFiles.Any(sf => sf.IsUpdateable());

            // With no non-manifest files allDownloaded is true but anyUpdatable is false, so such
            // a product is never updateable.
            return allDownloaded && anyUpdatable;
        }

        /// <summary>
        /// A product is defined as Installed if all of the product files are already
        /// downloaded.
        /// </summary>
        public virtual bool IsInstalled() {
            // All over an empty sequence is true, so a product with no files, or with only
            // manifest files, counts as installed.
            return (GetFiles() ?? new otMutableArray<otStoreFile>()).Where(sf => !sf.IsManifest()).All(sf => sf.IsInstalled());
        }

        // MARK: - Common methods for otStoreProduct

		private void convHelper() {}
	
        /*!
        *******************************************************************************
        * @fn GetTitle
        * @return a string
        *******************************************************************************/
    	internal virtual otString GetTitle() {
    	    return this.getStringAtColumnNamed(STORE_PRODUCT_TITLE_COL_WCHAR);
    	}
    	/*!
    	*******************************************************************************
    	* @fn SetTitle
    	* @param a string
    	*******************************************************************************/
    	internal virtual void SetTitle(otString Title) {
    	    this.putStringAtColumnNamed(STORE_PRODUCT_TITLE_COL_WCHAR, Title);
    	}
    	
        /*!
        *******************************************************************************
        * @fn SetTitle
        * @param a string
        *******************************************************************************/
    	internal virtual void SetTitle(string Title) {
    	    // Converts the plain string and stores it through the otString overload.
    	    otString pTitle = otString.CreateString(Title);
    	    this.SetTitle(pTitle);
    	    pTitle = null;
    	}
    	
        /*!
        *******************************************************************************
        * @fn GetThumbnail
        * @return a string
        *******************************************************************************/
    	internal virtual otString GetThumbnail() {
    	    return this.getStringAtColumnNamed(STORE_PRODUCT_THUMBNAIL_COL_WCHAR);
    	}
    	/*!
    	*******************************************************************************
    	* @fn SetThumbnail
    	* @param a string
    	*******************************************************************************/
    	internal virtual void SetThumbnail(otString Thumbnail) {
    	    this.putStringAtColumnNamed(STORE_PRODUCT_THUMBNAIL_COL_WCHAR, Thumbnail);
    	}
    	
        /*!
        *******************************************************************************
        * @fn SetThumbnail
        * @param a string
        *******************************************************************************/
    	internal virtual void SetThumbnail(string Thumbnail) {
    	    otString pThumbnail = otString.CreateString(Thumbnail);
    	    this.SetThumbnail(pThumbnail);
    	    pThumbnail = null;
    	}
    	
        /*!
        *******************************************************************************
        * @fn IsCollection
        * @return a bool
        *******************************************************************************/
    	internal virtual bool IsCollection() {
    	    // Any non-zero stored value counts as a collection, while SetCollection writes only 1
    	    // or 0.
    	    return this.getInt64AtColumnNamed(STORE_PRODUCT_COLLECTION_COL_WCHAR) != 0;
    	}
    	/*!
    	*******************************************************************************
    	* @fn SetCollection
    	* @param a bool
    	*******************************************************************************/
    	internal virtual void SetCollection(bool Collection) {
    	    this.putInt64AtColumnNamed(STORE_PRODUCT_COLLECTION_COL_WCHAR, Collection ? 1 : 0);
    	}
    	
        /*!
        *******************************************************************************
        * @fn GetPrimaryCollectionId
        * @return a long
        *******************************************************************************/
    	internal virtual long GetPrimaryCollectionId() {
    	    return this.getInt64AtColumnNamed(STORE_PRODUCT_PRIMARY_COLLECTION_ID_COL_WCHAR);
    	}
    	/*!
    	*******************************************************************************
    	* @fn SetPrimaryCollectionId
    	* @param a long
    	*******************************************************************************/
    	internal virtual void SetPrimaryCollectionId(long PrimaryCollectionId) {
    	    this.putInt64AtColumnNamed(STORE_PRODUCT_PRIMARY_COLLECTION_ID_COL_WCHAR, PrimaryCollectionId);
    	}
    	
        /*!
        *******************************************************************************
        * @fn GetMainMetadataLastUpdated
        * @return a long
        *******************************************************************************/
    	internal virtual long GetMainMetadataLastUpdated() {
    	    return this.getInt64AtColumnNamed(STORE_PRODUCT_MAIN_METADATA_LAST_UPDATED_COL_WCHAR);
    	}
    	/*!
    	*******************************************************************************
    	* @fn SetMainMetadataLastUpdated
    	* @param a long
    	*******************************************************************************/
    	internal virtual void SetMainMetadataLastUpdated(long MainMetadataLastUpdated) {
    	    this.putInt64AtColumnNamed(STORE_PRODUCT_MAIN_METADATA_LAST_UPDATED_COL_WCHAR, MainMetadataLastUpdated);
    	}
    	
        /*!
        *******************************************************************************
        * @fn GetInAppPrice
        * @return a double
        *******************************************************************************/
    	internal virtual double GetInAppPrice() {
    	    // Prices filled from XML are stored negated, so this can be negative; IsFree counts
    	    // only values within 0.5 of zero as free.
    	    return this.getDoubleAtColumnNamed(STORE_PRODUCT_IN_APP_PRICE_COL_WCHAR);
    	}
    	/*!
    	*******************************************************************************
    	* @fn SetInAppPrice
    	* @param a double
    	*******************************************************************************/
    	internal virtual void SetInAppPrice(double InAppPrice) {
    	    this.putDoubleAtColumnNamed(STORE_PRODUCT_IN_APP_PRICE_COL_WCHAR, InAppPrice);
    	}
    	
        /*!
        *******************************************************************************
        * @fn GetPriceMetadataLastUpdated
        * @return a long
        *******************************************************************************/
    	internal virtual long GetPriceMetadataLastUpdated() {
    	    return this.getInt64AtColumnNamed(STORE_PRODUCT_PRICE_METADATA_LAST_UPDATED_COL_WCHAR);
    	}
    	/*!
    	*******************************************************************************
    	* @fn SetPriceMetadataLastUpdated
    	* @param a long
    	*******************************************************************************/
    	internal virtual void SetPriceMetadataLastUpdated(long PriceMetadataLastUpdated) {
    	    this.putInt64AtColumnNamed(STORE_PRODUCT_PRICE_METADATA_LAST_UPDATED_COL_WCHAR, PriceMetadataLastUpdated);
    	}
    	
        /*!
        *******************************************************************************
        * @fn GetExistingProductWithId
        *******************************************************************************/
        internal static otStoreProduct GetExistingProductWithId(long objectId)
        {
            // Uses the shared manager from otStore.Instance().
            return GetExistingProductWithIdWithManager(otStore.Instance(), objectId);
        }
    	
        /*!
        *******************************************************************************
        * @fn GetExistingProductWithIdWithManager
        *******************************************************************************/
        internal static otStoreProduct GetExistingProductWithIdWithManager(otStore manager, long objectId) {
            otStoreProduct obj = null;

            if (manager != null) {
                    otManagedDataContext context = manager.GetManagedDataContext();

                    // A wrapper is created only when the row already exists; a missing row, null
                    // manager or null context all give null.
                    if (context != null && context.ObjectExistsWithIdInTable(objectId, TableName(), false)) {
                            obj = new otStoreProduct(objectId, manager);
                    }
            }

            return obj;
        }
    	
        /*!
        *******************************************************************************
        * @fn GetExistingProductsWithIds
        *******************************************************************************/
        internal static otArray<otStoreProduct> GetExistingProductsWithIds(otArray<otInt64> objectIds) {
            return GetExistingProductsWithIdsWithManager(otStore.Instance(), objectIds);
        }
    	
        /*!
        *******************************************************************************
        * @fn GetExistingProductsWithIdsWthManager
        *******************************************************************************/
        internal static otArray<otStoreProduct> GetExistingProductsWithIdsWithManager(otStore manager, otArray<otInt64> objectIds) {
           // Returns null for null or empty input, and also when none of the ids exist, since the
           // result array is allocated only on the first hit.
           if (objectIds == null || objectIds.Length() == 0) {
                return null;
           }

           otMutableArray<otStoreProduct> objs = null;

           int count = objectIds.Length();

           for (int idx = 0; idx < count; idx++) {
               otInt64 objectId = objectIds.GetAt(idx);
               // Ids with no existing row are skipped, so the result can be shorter than the
               // input.
               otStoreProduct obj = GetExistingProductWithIdWithManager(manager, objectId.GetValue());

               if (obj != null) {
                   if (objs == null) {
                       objs = new otMutableArray<otStoreProduct>(objectIds.Length(), 10);
                   }

                   objs.Append(obj);
               }
           }
           return objs;
        }
    	
        /*!
        *******************************************************************************
        * @fn GetExistingOrCreateNewProductWithId
        *******************************************************************************/
        internal static otStoreProduct GetExistingOrCreateNewProductWithId(long objectId) {
            return GetExistingOrCreateNewProductWithIdWithManager(otStore.Instance(), objectId);
        }
    	
        /*!
        *******************************************************************************
        * @fn GetExistingOrCreateNewProductWithIdWithManager
        *******************************************************************************/
	    internal static otStoreProduct GetExistingOrCreateNewProductWithIdWithManager(otStore manager, long objectId) {
            // Looks the row up first so an existing row is never recreated; only a miss tries to
            // create one.
            otStoreProduct obj = GetExistingProductWithIdWithManager(manager, objectId);

            if (obj == null && manager != null) {
                otManagedDataContext context = manager.GetManagedDataContext();

                // If creation fails or there is no context, null is returned.
                if (context != null && context.CreateNewManagedDataWithIdInTable(objectId, TableName())) {
        				obj = new otStoreProduct(objectId, manager);
                }
            }
            return obj;
        }

        /*!
        *******************************************************************************
        * @fn GetExistingOrCreateNewProductsWthIdsWithManager
        *******************************************************************************/
	    internal static otArray<otStoreProduct> GetExistingOrCreateNewProductsWithIdsWithManager(otStore manager, otArray<otInt64> objectIds) {
	        otMutableArray<otStoreProduct> objs = null;

	        // Null or empty input returns null.
	        if (objectIds == null || objectIds.Length() == 0) {
	            return objs;
	        }

	        int count = objectIds.Length();
	        objs = new otMutableArray<otStoreProduct>(count, 10);

	        for (int idx = 0; idx < count; idx++) {
	            otInt64 objectId = objectIds.GetAt(idx);
	            otStoreProduct obj = GetExistingOrCreateNewProductWithIdWithManager(manager, objectId.GetValue());

	            // Null results are appended too, so the output has one entry per input id in the
	            // same order and can hold null entries.
	            objs.Append(obj);
	        }
	        return objs;
	    }
    	
	    internal static otArray<otStoreProduct> GetAllProducts() {
	        return GetAllProductsWithManager(otStore.Instance());
	    }
    	
	    internal static otArray<otStoreProduct> GetAllProductsWithManager(otStore manager) {
	        // An empty table gives null ids and therefore a null product array.
	        otArray<otInt64> objectIds = GetAllProductIdsWithManager(manager);
	        return GetExistingProductsWithIdsWithManager(manager, objectIds);
	    }
    	
	    internal static otArray<otInt64> GetAllProductIds() {
	        return GetAllProductIdsWithManager(otStore.Instance());
	    }
    	
	    internal static otArray<otInt64> GetAllProductIdsWithManager(otStore manager) {
	        otFetchRequest fetchRequest = new otFetchRequest(TableName());
	        // The manager must be non-null here, since it is dereferenced directly; a request with
	        // no predicate returns the id of every product row.
	        otArray<otInt64>objectIds = manager.GetManagedDataContext().PerformFetchRequest(fetchRequest);
	        fetchRequest = null;

	        // An empty result is turned into null so callers need only test for null.
	        if (objectIds != null && objectIds.Length() == 0) {
	            objectIds = null;
	        }

	        return objectIds;
	    }
    	
	    internal otArray<otStoreFile> GetFiles() {
            // Ids come back in ascending order, and each becomes a new file wrapper bound to the
            // same manager.
            otArray<otInt64> objectIds = mStoreManager.GetAssociatedObjectIds(this, otStoreFile.TableName(), otStore.MANAGED_DATA_SORT_ASC);

	        // No associated files yields null, which IsUpdateable and IsInstalled treat as an
	        // empty list.
	        if (objectIds == null || objectIds.Length() == 0) {
	            return null;
	        }

	        int count = objectIds.Length();

	        otMutableArray<otStoreFile> datObjs = new otMutableArray<otStoreFile>(count, 10);

	        for (int idx = 0; idx < count; idx++) {
	            otStoreFile datObj = new otStoreFile(objectIds.GetAt(idx).GetValue(), mStoreManager);

	            datObjs.Append(datObj);
	            datObj = null;
	        }
	        return datObjs;
	    }
    	
	    internal bool HasFiles() {
            // Checks only whether any associated ids exist, skipping sorting and wrapper creation.
            otArray<otInt64> dataObjectIds = mStoreManager.GetAssociatedObjectIds(this, otStoreFile.TableName(), otStore.MANAGED_DATA_IGNORE_SORT);
            return (dataObjectIds != null && dataObjectIds.Length() > 0);
	    }
    	
	    internal void AddFile(otManagedData datum) {
            mStoreManager.AssociateManagedDataObjects(this, datum);
	    }
    	
	    internal void RemoveFile(otManagedData datum) {
            mStoreManager.DeassociateManagedDataObjects(this, datum);
	    }
    	
	    internal void SetFiles(otArray<otStoreFile> dataObjects) {
	        // Existing links are always removed first, so passing null or an empty array clears
	        // every file link from the product.
	        RemoveAllFiles();

	        if (dataObjects == null || dataObjects.Length() == 0) {
	            return;
	        }

	        int count = dataObjects.Length();
	        for (int idx = 0; idx < count; idx++) {
	            otManagedData datObj = dataObjects.GetAt(idx);

	            AddFile(datObj);
	        }
	    }
    	
	    internal void AddFileById(long objectId) {
	        // Loads the file row by id and associates it only if that row exists; unknown ids are
	        // ignored.
	        otManagedData obj = mStoreManager.GetManagedDataContext().CreateExistingManagedDataHavingIdInTable(objectId, otStoreFile.TableName(), mStoreManager);

	        if (obj != null) {
	            mStoreManager.AssociateManagedDataObjects(this, obj);
	        }

	        obj = null;
	    }
    	
	    internal void RemoveFileById(long objectId) {
	        // As with AddFileById, an id with no existing file row leaves the links unchanged.
	        otManagedData obj = mStoreManager.GetManagedDataContext().CreateExistingManagedDataHavingIdInTable(objectId, otStoreFile.TableName(), mStoreManager);

	        if (obj != null) {
	            mStoreManager.DeassociateManagedDataObjects(this, obj);
	        }

	        obj = null;
	    }
    	
	    internal void SetFilesByIds(otArray<otInt64> objectIds) {
	        // Clears all links first, then adds each id that has an existing file row.
	        RemoveAllFiles();

	        if (objectIds == null || objectIds.Length() == 0) {
	            return;
	        }

	        int count = objectIds.Length();

	        for (int idx = 0; idx < count; idx++) {
	            otInt64 objectId = objectIds.GetAt(idx);

	            AddFileById(objectId.GetValue());
	        }
	    }
    	
	    internal void RemoveAllFiles() {
	        // Works from the current ascending file list and removes each link through RemoveFile.
	        otArray<otStoreFile> objs = GetFiles();

	        if (objs == null || objs.Length() == 0) {
	            return;
	        }

	        int count = objs.Length();

	        for (int idx = 0; idx < count; idx++) {
	            otStoreFile obj = objs.GetAt(idx);

	            RemoveFile(obj);
	        }
	    }
	
			/// <summary>
			/// Uses the given table name instead of the product table; a null manager gives the
			/// base a null context.
			/// </summary>
			public otStoreProduct(long objectId, otString tableName, otStore manager) : base(objectId, tableName, manager != null ? manager.GetManagedDataContext() : null)
		{
			init(manager);
		}
	
			/// <summary>
			/// Calling TableName() here also builds the shared table model on first use.
			/// </summary>
			public otStoreProduct(long iuid, otStore manager) : base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
		{
			init(manager);
		}

		// MARK: - common methods for otStoreProduct

		private void init(otStore manager) {
			// -1 marks the free status as not yet computed.
			mIsFree = -1;
			mStoreManager = manager;
		}

		// MARK: - required otManagedData Methods
	
	public override otString GetTableName() {
		// Reads the static field directly, so the model must already have been built by
		// TableModel.
		return mTableModel.GetTableName();
	}
        public static otString TableName()
        {
		return TableModel().GetTableName();
	}

        /**
        *******************************************************************************
        * @fn TableModel
        *******************************************************************************/
        public static otTableModel TableModel()
        {
            // Built once and reused; every column is optional and non-unique, with title and
            // thumbnail as strings, price as a double and the rest as 64-bit integers.
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);

                otTableModelAttribute cTitle = new otTableModelAttribute();
                cTitle.SetName(STORE_PRODUCT_TITLE_COL_WCHAR);
                cTitle.SetType(otDataModel.MODEL_TYPE_STRING);
                cTitle.SetOptional(true);
                cTitle.SetUnique(false);
                mTableModel.AddAttribute(cTitle);
                cTitle = null;

                otTableModelAttribute cThumbnail = new otTableModelAttribute();
                cThumbnail.SetName(STORE_PRODUCT_THUMBNAIL_COL_WCHAR);
                cThumbnail.SetType(otDataModel.MODEL_TYPE_STRING);
                cThumbnail.SetOptional(true);
                cThumbnail.SetUnique(false);
                mTableModel.AddAttribute(cThumbnail);
                cThumbnail = null;

                otTableModelAttribute cCollection = new otTableModelAttribute();
                cCollection.SetName(STORE_PRODUCT_COLLECTION_COL_WCHAR);
                cCollection.SetType(otDataModel.MODEL_TYPE_INT64);
                cCollection.SetOptional(true);
                cCollection.SetUnique(false);
                mTableModel.AddAttribute(cCollection);
                cCollection = null;

                otTableModelAttribute cPrimaryCollectionId = new otTableModelAttribute();
                cPrimaryCollectionId.SetName(STORE_PRODUCT_PRIMARY_COLLECTION_ID_COL_WCHAR);
                cPrimaryCollectionId.SetType(otDataModel.MODEL_TYPE_INT64);
                cPrimaryCollectionId.SetOptional(true);
                cPrimaryCollectionId.SetUnique(false);
                mTableModel.AddAttribute(cPrimaryCollectionId);
                cPrimaryCollectionId = null;

                otTableModelAttribute cMainMetadataLastUpdated = new otTableModelAttribute();
                cMainMetadataLastUpdated.SetName(STORE_PRODUCT_MAIN_METADATA_LAST_UPDATED_COL_WCHAR);
                cMainMetadataLastUpdated.SetType(otDataModel.MODEL_TYPE_INT64);
                cMainMetadataLastUpdated.SetOptional(true);
                cMainMetadataLastUpdated.SetUnique(false);
                mTableModel.AddAttribute(cMainMetadataLastUpdated);
                cMainMetadataLastUpdated = null;

                otTableModelAttribute cInAppPrice = new otTableModelAttribute();
                cInAppPrice.SetName(STORE_PRODUCT_IN_APP_PRICE_COL_WCHAR);
                cInAppPrice.SetType(otDataModel.MODEL_TYPE_DOUBLE);
                cInAppPrice.SetOptional(true);
                cInAppPrice.SetUnique(false);
                mTableModel.AddAttribute(cInAppPrice);
                cInAppPrice = null;

                otTableModelAttribute cPriceMetadataLastUpdated = new otTableModelAttribute();
                cPriceMetadataLastUpdated.SetName(STORE_PRODUCT_PRICE_METADATA_LAST_UPDATED_COL_WCHAR);
                cPriceMetadataLastUpdated.SetType(otDataModel.MODEL_TYPE_INT64);
                cPriceMetadataLastUpdated.SetOptional(true);
                cPriceMetadataLastUpdated.SetUnique(false);
                mTableModel.AddAttribute(cPriceMetadataLastUpdated);
                cPriceMetadataLastUpdated = null;
            }

            return mTableModel;
        }

    	public virtual bool IsFree() {
    		// Computed once per object and cached, so a later price change on the same object does
    		// not change the answer; for example 0.3 is free, while 0.5 or -2.99 is not.
    		if (mIsFree == -1) {
    			double price = GetInAppPrice();
	    		
				// if the product is within .5 of 0, i.e. 0, then it is free and I should set it as such.
				if (price > (0.0 - 0.5) && price < (0.0 + 0.5)) {
					mIsFree = 1;
				}
				else {
					mIsFree = 0;
				}
			}
			return (mIsFree == 1);
		}
	
		/// <summary>
		/// A null or empty productIds array makes the check cover every product row.
		/// </summary>
		public static bool ShouldUpdateMetaDataForProductIdsWithManager(otStore storeManager, otArray<otObject> productIds) {
			// if no manager, we will never update, always return false
			if (storeManager == null) {return false;}
		
			// return true if no storeproduct with id in the given productIds (or no storeproduct at all,
			//	if no ids are given) was updated within the last 24 hours.
			
			// get the UTC time of 24 hours ago
			long updatedAgo = (otDevice.Instance().GetUTCTime() - 86400);

			// Matches rows whose main metadata time is at or after the threshold; with a current
			// time of 100000 the threshold is 13600, so a row stamped 20000 matches and the result
			// is false.
			otFetchPredicate cond = new otFetchPredicate();
			cond.AndColumnConstraint(STORE_PRODUCT_MAIN_METADATA_LAST_UPDATED_COL_WCHAR, updatedAgo, otFetchPredicate.COND_GT_EQ);

			if (productIds != null && productIds.Length() > 0) {
				// Narrows the match to the given row ids when any are passed.
				cond.AndContainedInSet("rowid", productIds);
			}

			otFetchRequest fetchRequest = new otFetchRequest(TableName());
			fetchRequest.SetPredicate(cond);
			cond = null;

			otArray<otInt64>objectIds = storeManager.GetManagedDataContext().PerformFetchRequest(fetchRequest);
			fetchRequest = null;

			// determine how many results found (just need to know if at least one was found)
			// if no results found, return true, as the metadata for the items has not been updated.
			return (objectIds == null || objectIds.Length() == 0);
		}

		/// <summary>
		/// Parses one product element and upserts the matching row; returns the product id read, or
		/// -1 when none was found.
		/// </summary>
		public static long UpdateProductFromXML(otXmlElement tag, otStore storeManager) {
			long productId = -1;
			otMutableArray<otInt64> fileIds = new otMutableArray<otInt64>();
			otString name = null;
			otString thumbnail = null;
			// -1.0 means no usable price was read, which keeps the stored price unchanged below.
			double price = -1.0;
		
			// find any children that we need to know about
			// XML processing so not inside a 'try catch' block
			otArray<otXmlNode> children = tag.GetChildren();
			int count = children.Length();
			for(int idx = 0; idx < count; idx++) {
				// The tag parameter is reused as a cursor over child elements, so after the loop
				// it no longer refers to the element passed in.
				tag = children.GetAt(idx) as otXmlElement;
				if (tag != null) {
					// File ids come from fileProducts, then product, then id elements; only
					// positive ids are kept.
					if (tag.IsTagNamed("fileProducts")) {
						otArray<otXmlNode> fileElements = tag.GetChildren();
						int fileCount = fileElements.Length();
				
						for (int fileIdx = 0; fileIdx < fileCount; fileIdx++) {
							tag = fileElements.GetAt(fileIdx) as otXmlElement;
							if (tag != null) {
								if (tag.IsTagNamed("product")) {
									otArray<otXmlNode> productElements = tag.GetChildren();
									int productCount = productElements.Length();
						
									for (int productIdx = 0; productIdx < productCount; productIdx++) {
										tag = productElements.GetAt(productIdx) as otXmlElement;
										if (tag != null) {
											if (tag.IsTagNamed("id")) {
												long fileId = otString.StringWithWChars(tag.GetText()).ToINT64();
										
												if (fileId > 0) {
													fileIds.Append(otInt64.Int64WithValue(fileId));
												}
											}
										}
									}
								}
							}
						}
					}
					else {
						// Other child elements are used only when their text is non-empty; unknown
						// tag names are ignored and a repeated tag overrides the earlier value.
						otString text = otString.StringWithWChars(tag.GetText());
				
						if (text.Length() > 0) {
							if (tag.IsTagNamed("title")) {
								name = null;
								name = otString.CreateString(text);
							}
							else if (tag.IsTagNamed("id")) {
								productId = text.ToINT64();
							}
							else if (tag.IsTagNamed("thumbnail")) {
								thumbnail = null;
								thumbnail = otString.CreateString(text);
							}
							else if (tag.IsTagNamed("price")) {
								// "free" maps to 0.0; other text is parsed as a number, so "2.99"
								// stays 2.99 while "0.3" becomes -1.0.
								if (text.Equals("free",true)) {
									price = 0.0;
								}
								else {
									price = text.ToDouble();
		                    
									// if this is < 0.5, i.e. round to 0, not for sale
									if (price < 0.5) {
										price = -1.0;
									}
								}
							}
						}
					}
				}
			}
		
			// Nothing is written unless a positive product id was found.
			if (productId > 0) {
				otStoreProduct product = GetExistingOrCreateNewProductWithIdWithManager(storeManager, productId);
		 		if (product != null) {
					if (name != null) {
						product.SetTitle(name);
					}
			
					if (thumbnail != null) {
						product.SetThumbnail(thumbnail);
					}
			
					// File links are replaced only when at least one file id was read, so XML
					// without files keeps the product's current links.
					if (fileIds.Length() > 0) {
						otArray<otStoreFile> files = otStoreFile.GetExistingOrCreateNewFilesWithProductIds(fileIds);
    				    product.SetFiles(files);
    			    }
    			    
    			    // The main metadata time is stamped on every update;
    			    // ShouldUpdateMetaDataForProductIdsWithManager reads it to skip products
    			    // refreshed in the last day.
    			    product.SetMainMetadataLastUpdated(otDevice.Instance().GetUTCTime());
    			    
    			    // only update the price field if the value in the db rounds to zero or less and the value of price archived
    			    //	from the server is zero or greater; the archived server price is stored negated.
    			    if (product.GetInAppPrice() < (0.0 + 0.5) && price > (0.0 - 0.5)) {
    			        // Example: a stored 0 and a server price of 2.99 store -2.99 and reset the
    			        // price time to 0; -2.99 is below 0.5, so a later update may rewrite it,
    			        // but a stored 3.0 is left alone and a server price of -1.0 never passes.
    			        product.SetInAppPrice(-1 * price);
    			        product.SetPriceMetadataLastUpdated(0);
    			    }
    			    
	    			// Save persists the column and link changes made above.
	    			product.Save();
	        	}
    		}
    	
    		name = null;
    		fileIds = null;

    		return productId;
		}
    }

}
