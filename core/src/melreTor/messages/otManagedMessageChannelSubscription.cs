/*
 * Wraps rows of the message channel subscription table as managed data and offers static helpers
 * to look them up or create them by ID. Every helper goes through the managed data context of an
 * otMessageDataManager; each form without a manager argument passes
 * otMessageDataManager.Instance(). Lookups check that a row exists before wrapping its ID, while
 * the create variants make the row first when it is missing. The table model is created once and
 * shared. The constructor's base call goes through TableName(), so the model exists before any
 * instance method reads it.
 */
using core.otData.managedData;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.melreTor.messages
{
    internal class otManagedMessageChannelSubscription : otManagedData {
        /// <summary>
        /// Shared table model, created on the first TableModel() call and reused by every instance
        /// and helper afterwards.
        /// </summary>
        internal static otTableModel mTableModel = null;
        internal static string TABLE_NAME_WCHAR = "message_channel_subscriptions";

        private void convHelper() {}

        /// <summary>
        /// A null manager hands a null context to the base class rather than failing here.
        /// </summary>
        public otManagedMessageChannelSubscription(long iuid, otMessageDataManager manager) : base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null) {
        }

        internal static otManagedMessageChannelSubscription GetExistingMessageChannelSubscriptionWithId(long objectId) {
            return GetExistingMessageChannelSubscriptionWithIdWithManager(otMessageDataManager.Instance(), objectId);
        }

        /// <summary>
        /// Never creates a row: returns null when the manager or its context is missing or when no
        /// row with this ID exists.
        /// </summary>
        internal static otManagedMessageChannelSubscription GetExistingMessageChannelSubscriptionWithIdWithManager(otMessageDataManager manager, long objectId) {
            otManagedMessageChannelSubscription outSubscription = null;
            if (manager != null) {
                otManagedDataContext context = manager.GetManagedDataContext();
                if (context != null) {
                    if (context.ObjectExistsWithIdInTable(objectId, TableName(), false)) {
                        outSubscription = new otManagedMessageChannelSubscription(objectId, manager);
                    }
                }
            }

            return outSubscription;
        }

        internal static otArray<otManagedMessageChannelSubscription> GetExistingMessageChannelSubscriptionsWithIds(otArray<otInt64> objectIds) {
            return GetExistingMessageChannelSubscriptionsWithIdsWithManager(otMessageDataManager.Instance(), objectIds);
        }

        /// <summary>
        /// Null or empty input returns null. The output array is allocated only at the first ID
        /// that exists, so if none exist the result is null, not an empty array. For IDs [5, 7, 9]
        /// where only 7 exists, the result holds one subscription.
        /// </summary>
        internal static otArray<otManagedMessageChannelSubscription> GetExistingMessageChannelSubscriptionsWithIdsWithManager(otMessageDataManager manager, otArray<otInt64> objectIds) {
            if (objectIds == null || objectIds.Length() == 0) {
                return null;
            }

            otMutableArray<otManagedMessageChannelSubscription> outManagedObjects = null;
            int len = objectIds.Length();
            for (int idx = 0; idx < len; idx++) {
                otInt64 messageID = objectIds.GetAt(idx);
                otManagedMessageChannelSubscription managedSubscription = GetExistingMessageChannelSubscriptionWithIdWithManager(manager, messageID.GetValue());
                if (managedSubscription != null) {
                    if (outManagedObjects == null) {
                        outManagedObjects = new otMutableArray<otManagedMessageChannelSubscription>(objectIds.Length(), 10);
                    }

                    outManagedObjects.Append(managedSubscription);
                }
            }

            return outManagedObjects;
        }

        internal static otManagedMessageChannelSubscription GetExistingOrCreateNewMessageChannelSubscriptionWithId(long objectId) {
            return GetExistingOrCreateNewMessageChannelSubscriptionWithIdWithManager(otMessageDataManager.Instance(), objectId);
        }

        /// <summary>
        /// Checks for an existing row first, so an existing row is never created again. A new row
        /// is wrapped only when the context reports it was created; otherwise the result stays
        /// null.
        /// </summary>
        internal static otManagedMessageChannelSubscription GetExistingOrCreateNewMessageChannelSubscriptionWithIdWithManager(otMessageDataManager manager,
            long objectId) {
            otManagedMessageChannelSubscription messageChannelSubscription = GetExistingMessageChannelSubscriptionWithIdWithManager(manager, objectId);
            if (messageChannelSubscription == null && manager != null) {
                otManagedDataContext context = manager.GetManagedDataContext();
                if (context != null) {
                    if (context.CreateNewManagedDataWithIdInTable(objectId, TableName())) {
                        messageChannelSubscription = new otManagedMessageChannelSubscription(objectId, manager);
                    }
                }
            }

            return messageChannelSubscription;
        }

        /// <summary>
        /// Unlike the lookup-only variant, the array is allocated up front and gets one entry per
        /// ID, including null where creation failed. The output length therefore equals the input
        /// length and positions line up. Empty or null input still returns null.
        /// </summary>
        internal static otArray<otManagedMessageChannelSubscription> GetExistingOrCreateNewMessageChannelSubscriptionsWithIdsWithManager(otMessageDataManager manager, otArray<otInt64> objectIds) {
            otMutableArray<otManagedMessageChannelSubscription> outManagedObjects = null;
            if (objectIds == null || objectIds.Length() == 0) {
                return outManagedObjects;
            }

            int len = objectIds.Length();
            outManagedObjects = new otMutableArray<otManagedMessageChannelSubscription>(len, 10);
            for (int idx = 0; idx < len; idx++) {
                otInt64 messageID = objectIds.GetAt(idx);
                otManagedMessageChannelSubscription managedSubscription = GetExistingOrCreateNewMessageChannelSubscriptionWithIdWithManager(manager, messageID.GetValue());
                outManagedObjects.Append(managedSubscription);
            }

            return outManagedObjects;
        }

        internal static otArray<otManagedMessageChannelSubscription> GetAllMessageChannelSubscriptions() {
            return GetAllMessageChannelSubscriptionsWithManager(otMessageDataManager.Instance());
        }

        /// <summary>
        /// Chains the ID fetch into the lookup helper, so each fetched ID is checked for existence
        /// again before it is wrapped.
        /// </summary>
        internal static otArray<otManagedMessageChannelSubscription> GetAllMessageChannelSubscriptionsWithManager(otMessageDataManager manager) {

            otArray<otInt64> allManagedSubscriptionIds = GetAllMessageChannelSubscriptionIdsWithManager(manager);
            return GetExistingMessageChannelSubscriptionsWithIdsWithManager(manager, allManagedSubscriptionIds);
        }

        internal static otArray<otInt64> GetAllMessageChannelSubscriptionIds() {
            return GetAllMessageChannelSubscriptionIdsWithManager(otMessageDataManager.Instance());
        }

        /// <summary>
        /// The manager is dereferenced directly here, so it must be non-null, unlike in the other
        /// helpers. An empty fetch is turned into null, so callers only need to test for null.
        /// </summary>
        internal static otArray<otInt64> GetAllMessageChannelSubscriptionIdsWithManager(otMessageDataManager manager) {
            otFetchRequest request = new otFetchRequest(TableName());
            otArray<otInt64> fetchedIds = manager.GetManagedDataContext().PerformFetchRequest(request);
            request = null;

            if (fetchedIds != null && fetchedIds.Length() == 0) {
                fetchedIds = null;
            }

            return fetchedIds;
        }

        /// <summary>
        /// Reads the shared static model, which the constructor's call to TableName() has already
        /// created.
        /// </summary>
        public override otString GetTableName() {
            return mTableModel.GetTableName();
        }

        public static otString TableName() {
            return TableModel().GetTableName();
        }

        /// <summary>
        /// Lazily creates the model from the fixed table name on first use; later calls return the
        /// same object.
        /// </summary>
        public static otTableModel TableModel() {
            if (mTableModel == null) {
                mTableModel = new otTableModel(TABLE_NAME_WCHAR);
            }

            return mTableModel;
        }

    }
}
