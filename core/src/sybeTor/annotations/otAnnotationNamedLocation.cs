/*
 * Wraps one row of the named_gps_locations table: a name, a centroid latitude and longitude, a
 * radius, and a user sort index. Each getter and setter reads or writes one column through the
 * base otManagedData accessors, keyed by the column-name constants. The static TableModel builds
 * the five-column schema on first use and caches it in mTableModel. The constructor reaches that
 * model through TableName(), so the cache is filled before GetTableName can be called on any
 * instance.
 */
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;

namespace core.sybeTor.annotations
{
    /// <summary>
    /// Defines a managed data object for named GPS locations
    /// </summary>
    internal class otAnnotationNamedLocation : otManagedData
    {
        #region Public Properties
        #endregion Public Properties
		
        #region Other Methods
        void convHelper()
        {}
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>The name.</returns>
		internal virtual otString GetName()
		{
			// Returns the stored name column, which the schema marks optional, so a row may have
			// no name set.
			return getStringAtColumnNamed(NAMED_GPS_LOCATION_NAME_COL_WCHAR);
		}

		/// <summary>
		/// Sets the name.
		/// </summary>
		/// <param name="Name">Name.</param>
		internal virtual void SetName(otString Name)
		{ 
			putStringAtColumnNamed(NAMED_GPS_LOCATION_NAME_COL_WCHAR, Name);
		}

		/// <summary>
		/// Sets the name.
		/// </summary>
		/// <param name="Name">Name.</param>
		internal virtual void SetName(string Name)
		{ 
			// Wraps the plain string in an otString and delegates, so both overloads write the
			// same column.
			otString name = otString.CreateString(Name);
			SetName(name);
			name = null;
		}

		/// <summary>
		/// Gets the centroid lattitude.
		/// </summary>
		/// <returns>The centroid lattitude.</returns>
		internal virtual double GetCentroidLattitude()
		{
			// Latitude and longitude are separate double columns, and the schema makes both of
			// them required.
			return getDoubleAtColumnNamed(NAMED_GPS_LOCATION_CENT_LAT_COL_WCHAR);
		}

		/// <summary>
		/// Sets the centroid lattitude.
		/// </summary>
		/// <param name="CentroidLattitude">Centroid lattitude.</param>
		internal virtual void SetCentroidLattitude(double CentroidLattitude)
		{ 
			putDoubleAtColumnNamed(NAMED_GPS_LOCATION_CENT_LAT_COL_WCHAR, CentroidLattitude);
		}

		/// <summary>
		/// Gets the centroid longitude.
		/// </summary>
		/// <returns>The centroid longitude.</returns>
		internal virtual double GetCentroidLongitude()
		{
			return getDoubleAtColumnNamed(NAMED_GPS_LOCATION_CENT_LONG_COL_WCHAR);
		}

		/// <summary>
		/// Sets the centroid longitude.
		/// </summary>
		/// <param name="CentroidLongitude">Centroid longitude.</param>
		internal virtual void SetCentroidLongitude(double CentroidLongitude)
		{ 
			putDoubleAtColumnNamed(NAMED_GPS_LOCATION_CENT_LONG_COL_WCHAR, CentroidLongitude);
		}

		/// <summary>
		/// Gets the radius.
		/// </summary>
		/// <returns>The radius.</returns>
		internal virtual double GetRadius()
		{
			// Radius is a required double column; no unit or range is checked here.
			return getDoubleAtColumnNamed(NAMED_GPS_LOCATION_RADIUS_COL_WCHAR);
		}

		/// <summary>
		/// Sets the radius.
		/// </summary>
		/// <param name="Radius">Radius.</param>
		internal virtual void SetRadius(double Radius)
		{ 
			putDoubleAtColumnNamed(NAMED_GPS_LOCATION_RADIUS_COL_WCHAR, Radius);
		}

		/// <summary>
		/// Gets the user sort index.
		/// </summary>
		/// <returns>The user sort index.</returns>
		internal virtual long GetUserSortIndex()
		{
			// TableModel declares a default of 99999 for this optional column, which applies to
			// rows that are given no sort index.
			return getInt64AtColumnNamed(NAMED_GPS_LOCATION_USER_SORT_INDEX_COL_WCHAR);
		}

		/// <summary>
		/// Sets the user sort index.
		/// </summary>
		/// <param name="UserSortIndex">User sort index.</param>
		internal virtual void SetUserSortIndex(long UserSortIndex)
		{ 
			putInt64AtColumnNamed(NAMED_GPS_LOCATION_USER_SORT_INDEX_COL_WCHAR, UserSortIndex);
		}

        #endregion Other Methods
        #region Static Variables Declarations
	        internal static string NAMED_GPS_LOCATION_TABLE_NAME_WCHAR 				= "named_gps_locations";
			/// <summary>
			/// Each COL_ID matches the position in which TableModel adds its attribute: name 1,
			/// latitude 2, longitude 3, radius 4 and sort index 5.
			/// </summary>
			internal static long NAMED_GPS_LOCATION_NAME_COL_ID 					= 1;
			internal static string NAMED_GPS_LOCATION_NAME_COL_WCHAR 				= "name";
			internal static long NAMED_GPS_LOCATION_CENT_LAT_COL_ID 				= 2;
			internal static string NAMED_GPS_LOCATION_CENT_LAT_COL_WCHAR 			= "centroid_lat";
			internal static long NAMED_GPS_LOCATION_CENT_LONG_COL_ID 				= 3;
			internal static string NAMED_GPS_LOCATION_CENT_LONG_COL_WCHAR 			= "centroid_long";
			internal static long NAMED_GPS_LOCATION_RADIUS_COL_ID 					= 4;
			internal static string NAMED_GPS_LOCATION_RADIUS_COL_WCHAR 				= "radius";
			internal static long NAMED_GPS_LOCATION_USER_SORT_INDEX_COL_ID 			= 5;
			internal static string NAMED_GPS_LOCATION_USER_SORT_INDEX_COL_WCHAR 	= "user_sort_index";
        #endregion Static Variables Declarations

        #region Instance Variables Declarations
        #endregion Instance Variables Declarations


        #region Constructors
		/// <summary>
		/// The base call evaluates TableName(), which builds the cached table model if it is
		/// missing. A null manager passes a null data context to the base.
		/// </summary>
		public otAnnotationNamedLocation(long iuid, otAnnotationManager manager) : 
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
			// Uses the cached model directly; any instance has already caused it to be built
			// through its constructor.
			return mTableModel.GetTableName();
		}

		public static otString TableName()
		{
			return TableModel().GetTableName();
		}

		public static otTableModel TableModel()
		{
			// Runs only on the first call; every later call returns the same model object.
			if(mTableModel == null)
			{
				mTableModel = new otTableModel(NAMED_GPS_LOCATION_TABLE_NAME_WCHAR);

				otTableModelAttribute nameAttribute = new otTableModelAttribute();
				nameAttribute.SetName(NAMED_GPS_LOCATION_NAME_COL_WCHAR);
				nameAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				// Only the name and the sort index are optional, and the three geometry columns
				// are required. No column is unique, so several rows may share a name or the same
				// coordinates.
				nameAttribute.SetOptional(true);
				nameAttribute.SetUnique(false);
				mTableModel.AddAttribute(nameAttribute);
				nameAttribute = null;

				otTableModelAttribute latAttribute = new otTableModelAttribute();
				latAttribute.SetName(NAMED_GPS_LOCATION_CENT_LAT_COL_WCHAR);
				latAttribute.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				latAttribute.SetOptional(false);
				latAttribute.SetUnique(false);
				mTableModel.AddAttribute(latAttribute);
				latAttribute = null;

				otTableModelAttribute longAttribute = new otTableModelAttribute();
				longAttribute.SetName(NAMED_GPS_LOCATION_CENT_LONG_COL_WCHAR);
				longAttribute.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				longAttribute.SetOptional(false);
				longAttribute.SetUnique(false);
				mTableModel.AddAttribute(longAttribute);
				longAttribute = null;

				otTableModelAttribute radiusAttribute = new otTableModelAttribute();
				radiusAttribute.SetName(NAMED_GPS_LOCATION_RADIUS_COL_WCHAR);
				radiusAttribute.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				radiusAttribute.SetOptional(false);
				radiusAttribute.SetUnique(false);
				mTableModel.AddAttribute(radiusAttribute);
				radiusAttribute = null;

				otTableModelAttribute sortIndexAttribute = new otTableModelAttribute();
				sortIndexAttribute.SetName(NAMED_GPS_LOCATION_USER_SORT_INDEX_COL_WCHAR);
				sortIndexAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				sortIndexAttribute.SetOptional(true);
				sortIndexAttribute.SetDefaultValue(99999L);
				sortIndexAttribute.SetUnique(false);
				mTableModel.AddAttribute(sortIndexAttribute);
				sortIndexAttribute = null;
			}
			return mTableModel;
		}

        #endregion Static Model Initialization Methods

        #region Static Management Methods
        #endregion Static Management Methods

        #region Instance Management Methods
        #endregion Instance Management Methods
    }
}
