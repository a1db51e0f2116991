/*
 * Keeps one shared store manager that owns the managed data set of products and files, defines its
 * table schema, and turns caller requests into background work. The interface entry point converts
 * string product ids into 64-bit ids and wraps the listener, then hands both to the overridable
 * method that queues an update task on a serial queue. Product registration goes through
 * otStoreRegisterTask, and bundled products are registered again only when the current customer id
 * differs from the one last stored in reader settings. The schema is built once and returned by
 * every GetDataModel call.
 */
using System;
using System.Linq;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.settings;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor.readerSettings;
using core.otData.managedData;
using core.talleVia.thread;
using core.pelmeTia;
using core.talleVia.prideDexs;
using core.talleVia.xml.sax2.nodes;

namespace core.sybeTor.library.store {

    internal class otStore : otManagedDataManager, IStore {

        /// <summary>
        /// Guards creation of the singleton in Instance so that concurrent first calls build only
        /// one manager.
        /// </summary>
        private static otThreadMutex mLock = new otThreadMutex();

        /// <summary>
        /// Created lazily by Instance and null until its first call.
        /// </summary>
        private static otStore mInstance = null;

        /// <summary>
        /// These two names are passed to the base constructor as the data set's name and its
        /// display name.
        /// </summary>
        private static string MANAGED_DATA_SET_NAME_WCHAR = "managed_store";
        private static string MANAGED_DATA_SET_NAME_FOR_UI_WCHAR = "Store";
        /// <summary>
        /// Shared schema built on the first DataModel call and reused afterwards.
        /// </summary>
        private static otDataModel mDataModel = null;
        /// <summary>
        /// Reported by GetExpectedVersion as the database version this manager expects.
        /// </summary>
        private static int CURRENT_VERSION = 2;

        internal static string AccountDataUpdated = "AccountDataUpdated";
        internal static string ProductDataUpdated = "ProductDataUpdated";

        /// <summary>
        /// Runs update tasks one after another; each manager creates its own queue in the
        /// constructor.
        /// </summary>
        protected otSerialTaskController mTaskQueue;

        void IStore.CheckUpdateDataForProducts(System.Collections.Generic.IEnumerable<string> productIds, bool forceAccountUpdate, windows.IStoreUpdateListener listener)
        {
            if (productIds == null)
            {
                throw new ArgumentNullException("productIds");
            }

            // long.Parse throws on any id that is not a whole number before anything is queued;
            // for example "42" becomes otInt64 42, while "abc" aborts the whole call.
            otInt64[] productsArray = productIds.Select(x => new otInt64(long.Parse(x))).ToArray();

            otArray<otInt64> productIdsArray = new otArray<otInt64>(productsArray, productsArray.Length);

            // The caller's listener is wrapped so the queued task receives the core listener type.
            CheckUpdateDataForProducts(productIdsArray, forceAccountUpdate, new windows.StoreUpdateListener(listener));
        }

        private void convHelper() { }

        /// <summary>
        /// Callers should use this rather than the public constructor, because only this path calls
        /// InitContextManager.
        /// </summary>
        public static otStore Instance()
        {

            lock (mLock)
            {
                if (mInstance == null)
                {
                    mInstance = new otStore();
                    // Context setup runs inside the lock, so no other caller can obtain the
                    // instance before it is initialised.
                    mInstance.InitContextManager(false, false);
                }
            }
            return mInstance;

        }

        // MARK: - Constructor(s) ============================================

        public otStore() : base(MANAGED_DATA_SET_NAME_WCHAR, MANAGED_DATA_SET_NAME_FOR_UI_WCHAR)
        {
            mTaskQueue = new otSerialTaskController();
        }

        /**
        *******************************************************************************
        * @fn DataModel
        * @brief Returns the data model for this manager - singleton
        *******************************************************************************/
        public static otDataModel DataModel()
        {

            if (mDataModel == null)
            {
                mDataModel = new otDataModel();

                otTableModel productModel = otStoreProduct.TableModel();
                otTableModel fileModel = otStoreFile.TableModel();

                mDataModel.AddTable(productModel);
                mDataModel.AddTable(fileModel);

                otTableModelRelationship relate1 = null;
                otTableModelRelationship relate2 = null;

                // Each table gets a relationship aimed at the other, both to-many, so a product
                // can link to many files and a file to many products.
                relate1 = new otTableModelRelationship(fileModel);
                relate2 = new otTableModelRelationship(productModel);

                relate1.SetToMany(true);
                relate2.SetToMany(true);

                // Making each side the other's inverse ties them into one two-way link; both sides
                // then use the same nullify delete rule.
                relate1.SetInverseRelationship(relate2);
                relate2.SetInverseRelationship(relate1);

                relate1.SetDestinationTable(productModel);
                relate2.SetDestinationTable(fileModel);

                relate1.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
                relate2.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);

                fileModel.AddRelationship(relate1);
                productModel.AddRelationship(relate2);
            }
            return mDataModel;
        }

        protected override bool performUpgradePreDataManager()
        {
            int currentVers = 0;
            GetCurrentDatabaseVersion();
            return currentVers == 0;
        }

        protected override bool performUpgradePostDataManager()
        {
            return 0 == 0;
        }

        // MARK: - Common methods for otManagedDataManager

        /*!
        *******************************************************************************
        * @fn GetDataModel
        * @return The data model of the managed data manager.
        *******************************************************************************/
        public override otDataModel GetDataModel()
        {
            return DataModel();
        }

        /*!
        *******************************************************************************
        * @fn GetExpectedVersion
        * @return The expected db version for this manager.
        *******************************************************************************/
        public override int GetExpectedVersion()
        {
            return CURRENT_VERSION;
        }

        // MARK: - task management methods

        public virtual void CheckUpdateDataForProducts(otArray<otInt64> productIds, bool forceUpdate, IStoreUpdateListener listener)
        {
            // The task is queued before the queue is started, so tasks queued by earlier calls run
            // before this one.
            otStoreUpdateTask task = new otStoreUpdateTask(productIds, forceUpdate, listener);
            mTaskQueue.EnqueueTask(task);
            task = null;
            mTaskQueue.StartQueuedTasks();
        }

        public virtual void CheckAndRegisterBundledProducts()
        {
            // make sure we reregister the bundled ids upon user change
            otReaderSettings settings = otReaderSettings.Instance();
            otString customerIdString = otString.StringWithInteger(otPasswordManager.Instance().GetRalvoLiaCustomerId(false));

            // No registration happens without a customer id: a null or empty string, or one
            // starting with '0' such as "0", returns early.
            if (customerIdString == null || customerIdString.Length() == 0 || customerIdString.CharAt(0) == '0')
            {
                return;
            }

            // The setting holds the customer id for which bundled products were last registered;
            // null means none has been stored yet.
            otString registeredCustomerIdString = settings.GetStringForId(1291, null);

            if (registeredCustomerIdString == null || !customerIdString.Equals((string)registeredCustomerIdString, true))
            {
                otArray<otInt64> bundledProductIds = otApplication.Instance().GetBundledProductIds();

                if (bundledProductIds != null && bundledProductIds.Length() > 0)
                {
                    // Registration is launched only when the application reports at least one
                    // bundled product id.
                    otStoreRegisterTask.LaunchForProducts(bundledProductIds, false);
                }
                bundledProductIds = null;

                // The id is stored even when there were no bundled products, so later calls for
                // the same customer skip this block entirely.
                settings.PutStringForId(1291, customerIdString, false);
            }
        }

        public virtual void RegisterAndDownloadProduct(long productId)
        {
            // Same as RegisterProduct with a download requested after registration.
            RegisterProduct(productId, true);
        }

        public virtual void RegisterProduct(long productId, bool startDownload)
        {
            otStoreRegisterTask.LaunchForProduct(productId, startDownload);
        }

        public override void SyncClientDatabaseHandleChanged()
        {
            // The database is prepared for this manager before the base class handles the new
            // handle.
            PrepareDatabaseForFirstUse();
            base.SyncClientDatabaseHandleChanged();
        }
    }
}
