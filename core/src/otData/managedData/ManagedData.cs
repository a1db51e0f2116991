/*
 * Holds string constants for removing managed-data objects and for creating them in a table. Their
 * values match the equally named constants in otManagedDataContext.
 */
namespace core.otData.managedData
{
    public static class ManagedData
    {
                public const string REMOVED_MANAGED_DATA_OBJECT = "RemovedManagedDataObject";

                public const string REMOVED_MANAGED_DATA_OBJECT_IN_TABLE = "RemovedManagedDataObjectFromTable";

                public const string CREATED_NEW_MANAGED_DATA_OBJECT_IN_TABLE = "CreateNewManagedDataObjectInTable";
    }
}
