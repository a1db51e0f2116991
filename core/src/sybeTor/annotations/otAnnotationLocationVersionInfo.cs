/*
 * Maps one row of the annotation_location_version_info table, which pairs an annotation location
 * with a valid product timestamp. The static TableModel builds a one-column schema on first use
 * and caches it. TableName, GetTableName and the constructor all read that cached model, and the
 * constructor causes it to be built. AddVersionInfoForLocationAndProductTimestampWithManager
 * derives the row id from the two values and then creates the row, undeletes it or leaves it as it
 * is. The shorter overload only supplies the shared manager instance.
 */
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.annotations
{
    /// <summary>
    /// Defines a managed data object for annotation location version info
    /// <list>
    /// <para>valid_product_timestamp: 		Stores the valid product timestamp</para>
    /// </list>
    /// </summary>
    internal class otAnnotationLocationVersionInfo : otManagedData
    {
        #region Public Properties
        #endregion Public Properties
		
        #region Other Methods
        void convHelper()
        {}
		/// <summary>
		/// Gets the valid product timestamp.
		/// </summary>
		/// <returns>The valid product timestamp.</returns>
		internal virtual long GetValidProductTimestamp()
		{
			// Reads the int64 column through the base class's column-name accessors, so the value
			// comes from the stored row rather than from a field of this class.
			return getInt64AtColumnNamed(VALID_PRODUCT_TIMESTAMP_COL_WCHAR);
		}

		/// <summary>
		/// Sets the valid product timestamp.
		/// </summary>
		/// <param name="ValidProductTimestamp">Valid product timestamp.</param>
		internal virtual void SetValidProductTimestamp(long ValidProductTimestamp)
		{ 
			putInt64AtColumnNamed(VALID_PRODUCT_TIMESTAMP_COL_WCHAR, ValidProductTimestamp);
		}
        #endregion Other Methods
        #region Static Variables Declarations
	        internal static string ANNOTATION_LOCATION_VERSION_INFO_TABLE_NAME_WCHAR = "annotation_location_version_info";
			internal static long VALID_PRODUCT_TIMESTAMP_COL_ID 					= 1;
			internal static string VALID_PRODUCT_TIMESTAMP_COL_WCHAR 				= "valid_product_timestamp";
        #endregion Static Variables Declarations

        #region Instance Variables Declarations
        #endregion Instance Variables Declarations


        #region Constructors
		/// <summary>
		/// Passing TableName() to the base forces TableModel() to run, so mTableModel is set before
		/// any instance exists. A null manager gives the base a null data context instead of
		/// throwing here.
		/// </summary>
		public otAnnotationLocationVersionInfo(long iuid, otAnnotationManager manager) : 
			base(iuid, TableName(),  manager != null ? manager.GetManagedDataContext() : null)
		{}
        #endregion Constructors

        #region Static Model Initialization Methods
		/// <summary>
		/// Table model cache
		/// </summary>
			internal static otTableModel mTableModel = null;

		/// <summary>
		/// Mapping table strings cache
		/// </summary>
			internal static otManagedDataMappingTableStrings mMappingStrings = null;

		public override otString GetTableName()
		{
			// Reads the cached field without the lazy check, which relies on the constructor
			// having already built the model through TableName().
			return mTableModel.GetTableName();
		}

		public static otString TableName()
		{
			return TableModel().GetTableName();
		}

		public static otTableModel TableModel()
		{
			// Runs its body only on the first call; the resulting single-attribute model is shared
			// by every instance and by every static caller.
			if(mTableModel == null)
			{
				mTableModel = new otTableModel(ANNOTATION_LOCATION_VERSION_INFO_TABLE_NAME_WCHAR);

				otTableModelAttribute timestampAttribute = new otTableModelAttribute();
				timestampAttribute.SetName(VALID_PRODUCT_TIMESTAMP_COL_WCHAR);
				timestampAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				timestampAttribute.SetIndexed(true);
				timestampAttribute.SetOptional(false);
				timestampAttribute.SetUnique(false);
				mTableModel.AddAttribute(timestampAttribute);
				timestampAttribute = null;
			}
			return mTableModel;
		}

        #endregion Static Model Initialization Methods

        #region Static Management Methods

		public static bool AddVersionInfoForLocationAndProductTimestampWithManager(otAnnotationManager manager, long annotationLocationId, long validProductTimestamp)
		{
			// The result is true when a live row with the derived id exists afterwards, whether
			// newly created, undeleted or already present. It is false when the manager or its
			// context is null, or when the create or undelete call reports failure.
			bool status = false;
			if(manager != null)
			{
				otManagedDataContext context = manager.GetManagedDataContext();
				if(context != null)
				{
					// Built once from the first manager passed in and then reused on later calls,
					// even when a different manager is supplied.
					if(mMappingStrings == null)
					{
						mMappingStrings = new otManagedDataMappingTableStrings(TableName(), otAnnotationLocation.TableName(), manager.GetDataModel());
					}
					// Finds the column in this table that refers to the annotation location table,
					// so the location id is written under the column name the mapping chose.
					otString annotationLocationColRef = mMappingStrings.GetMappingColNameBasedOnTableName(otAnnotationLocation.TableName());

					otSQLContentValues annotationLocationInfoValues = new otSQLContentValues();
					annotationLocationInfoValues.AppendInt64Value(VALID_PRODUCT_TIMESTAMP_COL_WCHAR, validProductTimestamp);
					annotationLocationInfoValues.AppendInt64Value(annotationLocationColRef, annotationLocationId);
					// The id depends only on the two inputs: the timestamp is hashed first, and
					// the location id is then hashed together with that result. Calling again with
					// the same pair therefore produces the same id and reaches one of the
					// existing-row branches below instead of inserting again.
					long newObjId = GeneralHashFunctions.GetPersistentHash(validProductTimestamp);
					newObjId = GeneralHashFunctions.GetPersistentHash(annotationLocationId, newObjId);
					if(!context.ObjectExistsWithIdInTable(newObjId, TableName(), true))
					{
						status = context.CreateNewManagedDataWithIdInTableWithValues(newObjId, TableName(), annotationLocationInfoValues);
					}
					else if(context.IsObjectWithIdInTableDeleted(newObjId, TableName()))			
					{
						// A deleted row with this id is restored instead of recreated, and the
						// content values built above are not passed in this branch.
						status = context.UndeleteExistingManagedDataWithIdInTable(newObjId, TableName());
					}
					else
					{
						// The row already exists and is not deleted, so nothing is written and the
						// call counts as success.
						status = true;
					}
				}
			}
			return status;
		}

		/// <summary>
		/// Adds the version info for location and product timestamp.
		/// </summary>
		/// <returns>The version info for location and product timestamp.</returns>
		/// <param name="annotationLocationId">Annotation location identifier.</param>
		/// <param name="validProductTimestamp">Valid product timestamp.</param>
		public static bool AddVersionInfoForLocationAndProductTimestamp(long annotationLocationId, long validProductTimestamp)
		{
			return AddVersionInfoForLocationAndProductTimestampWithManager(otAnnotationManager.Instance(), annotationLocationId, validProductTimestamp);
		}
        #endregion Static Management Methods

        #region Instance Management Methods
		#endregion Instance Management Methods
    }
}
