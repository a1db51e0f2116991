/*
 * String constants naming managed-data object events: created, removed and changed objects, plus
 * removal from a table and creation in a table.
 */
namespace core.otData.managedData.windows
{
    public static class otManagedDataContext
    {
                /// <summary>
                /// These two values are identical to the matching constants in ManagedData, so a
                /// comparison against either class gives the same result.
                /// </summary>
                public const string REMOVED_MANAGED_DATA_OBJECT_IN_TABLE = "RemovedManagedDataObjectFromTable";
                public const string CREATED_NEW_MANAGED_DATA_OBJECT_IN_TABLE = "CreateNewManagedDataObjectInTable";

                public const string CreatedManagedDataObject = "CreatedManagedDataObject";

                public const string RemovedManagedDataObject = "RemovedManagedDataObject";

                public const string ChangedManagedDataObject = "ChangedManagedDataObject";
    }
}
