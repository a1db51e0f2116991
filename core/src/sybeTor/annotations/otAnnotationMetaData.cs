using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.annotations
{
    /// <summary>
    /// Defines a managed data object for annotation meta data
    /// <list>
    /// <para>meta_data_title: The title of meta data</para>
    /// <para>meta_data_value: Integer value of meta data</para>
    /// </list>
    /// </summary>
    internal class otAnnotationMetaData : otManagedData
    {
        #region Public Properties
        #endregion Public Properties
		
        #region Other Methods
        void convHelper()
        {}
		/// <summary>
		/// Gets the meta data title.
		/// </summary>
		/// <returns>The meta data title.</returns>
		internal virtual otString GetMetaDataTitle()
		{
			return getStringAtColumnNamed(META_DATA_TITLE_COL_WCHAR);
		}

		/// <summary>
		/// Sets the meta data title.
		/// </summary>
		/// <param name="MetaDataTitle">Meta data title.</param>
		internal virtual void SetMetaDataTitle(otString MetaDataTitle)
		{ 
			putStringAtColumnNamed(META_DATA_TITLE_COL_WCHAR, MetaDataTitle);
		}

		/// <summary>
		/// Sets the meta data title.
		/// </summary>
		/// <param name="MetaDataTitle">Meta data title.</param>
		internal virtual void SetMetaDataTitle(string MetaDataTitle)
		{ 
			otString mdt = otString.CreateString(MetaDataTitle);
			SetMetaDataTitle(mdt);
			mdt = null;
		}

		/// <summary>
		/// Gets the meta data value as int.
		/// </summary>
		/// <returns>The meta data value as int.</returns>
		internal virtual long GetMetaDataValueAsInt()
		{
			return getInt64AtColumnNamed(META_DATA_VALUE_COL_WCHAR);
		}

		/// <summary>
		/// Sets the meta data value as int.
		/// </summary>
		/// <param name="MetaDataValueAsInt">Meta data value as int.</param>
		internal virtual void SetMetaDataValueAsInt(long MetaDataValueAsInt)
		{ 
			putInt64AtColumnNamed(META_DATA_VALUE_COL_WCHAR, MetaDataValueAsInt);
		}

        #endregion Other Methods
        #region Static Variables Declarations
	        internal static string TABLE_NAME_WCHAR 								= "annotation_meta_data";
			internal static string META_DATA_TITLE_COL_WCHAR 						= "meta_data_title";
			internal static string META_DATA_VALUE_COL_WCHAR 						= "meta_data_value";
			/// <summary>
			/// Titles that keys are stored under; each one names a single metadata record found
			/// with GetMetadataForKey.
			/// </summary>
			internal static string ANNOTATIONS_UPDATED_SQUENCE_NUMBER_META_DATA_TITLE_WCHAR = "annotations_updated_sequence_number";
			internal static string ANNOTATIONS_MISSING_BCV_FIXUP_DONE = "ANNOTATIONS_MISSING_BCV_FIXUP_DONE";
        #endregion Static Variables Declarations

        #region Instance Variables Declarations
        #endregion Instance Variables Declarations


        #region Constructors
		public otAnnotationMetaData(long iuid, otAnnotationManager manager) : 
			base(iuid, TableName(),  manager != null ? manager.GetManagedDataContext() : null)
		{}
        #endregion Constructors

        #region Static Model Initialization Methods
		/// <summary>
		/// Table model cache
		/// </summary>
			internal static otTableModel mTableModel = null;

		public override otString GetTableName()
		{
			return mTableModel.GetTableName();
		}

		public static otString TableName()
		{
			return TableModel().GetTableName();
		}

		public static otTableModel TableModel()
		{
			if(mTableModel == null)
			{
				// The second argument false marks this table model differently from the others,
				// which use the one-argument form.
				mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);

				otTableModelAttribute titleAttribute = new otTableModelAttribute();
				titleAttribute.SetName(META_DATA_TITLE_COL_WCHAR);
				titleAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				titleAttribute.SetOptional(true);
				titleAttribute.SetUnique(false);
				mTableModel.AddAttribute(titleAttribute);
				titleAttribute = null;

				otTableModelAttribute valueAttribute = new otTableModelAttribute();
				valueAttribute.SetName(META_DATA_VALUE_COL_WCHAR);
				valueAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				valueAttribute.SetOptional(true);
				valueAttribute.SetUnique(false);
				mTableModel.AddAttribute(valueAttribute);
				valueAttribute = null;
			}
			return mTableModel;
		}

        #endregion Static Model Initialization Methods

        #region Static Management Methods
		/// <summary>
		/// Returns null when there is no manager, no context, or the row could not be created.
		/// </summary>
		public static otAnnotationMetaData CreateNewMetadataWithGeneratedID()
		{
			otAnnotationMetaData tagableGroup = null;
			otAnnotationManager manager = otAnnotationManager.Instance();
			if(manager != null)
			{
				otManagedDataContext context = manager.GetManagedDataContext();
				if(context != null)
				{
					// Only a positive generated id counts as created; zero or a negative value
					// leaves the result null.
					long newEntityID = context.CreateNewManagedDataWithGeneratedIdInTable(TableName());
					if(newEntityID > 0)
					{
						tagableGroup = new otAnnotationMetaData(newEntityID, manager);
					}
				}
			}
			return tagableGroup;
		}

		/// <summary>
		/// Gets the metadata for key.
		/// </summary>
		/// <returns>The metadata for key.</returns>
		/// <param name="key">Key you are looking for, or null.</param>
		public static otAnnotationMetaData GetMetadataForKey(string key)
		{
			otAnnotationManager manager = otAnnotationManager.Instance();
			otFetchRequest request = new otFetchRequest(TableName());

			otFetchPredicate predicate = new otFetchPredicate();
			// Titles are not unique in the model, so several rows can match one key.
			predicate.AndColumnConstraint(META_DATA_TITLE_COL_WCHAR, key);
			request.SetPredicate(predicate);
			predicate = null;

			// Unlike CreateNewMetadataWithGeneratedID, there is no null check on the manager here.
			otArray<otInt64> results = manager.PerformFetchRequest(request);

			otAnnotationMetaData managedObject = null;
			if((results != null) && (results.Length() > 0))
			{
				// Only the first match is returned; any other rows with the same title are
				// ignored.
				managedObject = new otAnnotationMetaData(results.GetAt(0).GetValue(), manager);
			}
			request = null;

			return managedObject;
		}
        #endregion Static Management Methods

        #region Instance Management Methods
		#endregion Instance Management Methods
    }
}
