/*
 * Stores one raw GPS reading as a row in the raw_gps_points table: latitude, longitude, radius and
 * altitude, each paired with an error value, all typed as doubles. Every getter and setter passes
 * a column-name constant to the otManagedData base, which does the actual read or write.
 * TableModel builds the schema lazily into a static field shared by all instances; the four main
 * values are declared required and the four error values optional with a default of 0.0. The
 * constructor calls TableName() while invoking the base constructor, so the model exists before
 * any instance method such as GetTableName runs.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.otData.managedData;


namespace core.sybeTor.annotations
{
	internal class otAnnotationRawLocation : otManagedData
	{		
		/// <summary>
		/// Physical table name handed to otTableModel when the schema is built; TableName and
		/// GetTableName report it back through the model rather than reading this constant.
		/// </summary>
		internal static string RAW_GPS_POINT_TABLE_NAME_WCHAR = "raw_gps_points";

		//////////////////////////////////////////////////////////////////////////////

		internal static long RAW_GPS_POINT_LATTITUDE_COL_ID = 1;
		/// <summary>
		/// Each column has a numeric id and a name; the accessors and the schema in this file use
		/// only the name, so changing one of these strings changes both where values are stored and
		/// the declared attribute.
		/// </summary>
		internal static string RAW_GPS_POINT_LATTITUDE_COL_WCHAR = "lattitude";

		//////////////////////////////////////////////////////////////////////////////

		internal static long RAW_GPS_POINT_LATTITUDE_ERROR_COL_ID = 2;
		internal static string RAW_GPS_POINT_LATTITUDE_ERROR_COL_WCHAR = "lattitude_error";

		//////////////////////////////////////////////////////////////////////////////

		internal static long RAW_GPS_POINT_LONGITUDE_COL_ID = 3;
		internal static string RAW_GPS_POINT_LONGITUDE_COL_WCHAR = "longitude";

		//////////////////////////////////////////////////////////////////////////////

		internal static long RAW_GPS_POINT_LONGITUDE_ERROR_COL_ID = 4;
		internal static string RAW_GPS_POINT_LONGITUDE_ERROR_COL_WCHAR = "longitude_error";

		//////////////////////////////////////////////////////////////////////////////

		internal static long RAW_GPS_POINT_RADIUS_COL_ID = 5;
		internal static string RAW_GPS_POINT_RADIUS_COL_WCHAR = "radius";

		//////////////////////////////////////////////////////////////////////////////

		internal static long RAW_GPS_POINT_RADIUS_ERROR_COL_ID = 6;
		internal static string RAW_GPS_POINT_RADIUS_ERROR_COL_WCHAR = "radius_error";

		//////////////////////////////////////////////////////////////////////////////

		internal static long RAW_GPS_POINT_ALTITUDE_COL_ID = 7;
		internal static string RAW_GPS_POINT_ALTITUDE_COL_WCHAR = "altitude";

		//////////////////////////////////////////////////////////////////////////////

		internal static long RAW_GPS_POINT_ALTITUDE_ERROR_COL_ID = 8;
		internal static string RAW_GPS_POINT_ALTITUDE_ERROR_COL_WCHAR = "altitude_error";

		//////////////////////////////////////////////////////////////////////////////

		private void convHelper()
		{
		}

		internal virtual double GetLattitude()
		{
			// Latitude is declared non-optional in TableModel, so every stored row is expected to
			// carry it; the base class decides how the double is read from the column.
			return this.getDoubleAtColumnNamed(RAW_GPS_POINT_LATTITUDE_COL_WCHAR);
		}

		internal virtual void SetLattitude(double Lattitude)
		{
			// Writes through the base class by column name; nothing here limits the value to a
			// latitude range, so any double is stored as given.
			this.putDoubleAtColumnNamed(RAW_GPS_POINT_LATTITUDE_COL_WCHAR, Lattitude);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual double GetLattitudeError()
		{
			// The error columns are optional with a declared default of 0.0, so a row whose error
			// was never set is modeled as having zero error rather than no value.
			return this.getDoubleAtColumnNamed(RAW_GPS_POINT_LATTITUDE_ERROR_COL_WCHAR);
		}

		internal virtual void SetLattitudeError(double LattitudeError)
		{
			this.putDoubleAtColumnNamed(RAW_GPS_POINT_LATTITUDE_ERROR_COL_WCHAR, LattitudeError);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual double GetLongitude()
		{
			// Same pattern as latitude: a required column, read by name through the base class.
			return this.getDoubleAtColumnNamed(RAW_GPS_POINT_LONGITUDE_COL_WCHAR);
		}

		internal virtual void SetLongitude(double Longitude)
		{
			this.putDoubleAtColumnNamed(RAW_GPS_POINT_LONGITUDE_COL_WCHAR, Longitude);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual double GetLongitudeError()
		{
			return this.getDoubleAtColumnNamed(RAW_GPS_POINT_LONGITUDE_ERROR_COL_WCHAR);
		}

		internal virtual void SetLongitudeError(double LongitudeError)
		{
			this.putDoubleAtColumnNamed(RAW_GPS_POINT_LONGITUDE_ERROR_COL_WCHAR, LongitudeError);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual double GetRadius()
		{
			// Radius is another required double column; this class enforces no unit or range on
			// it.
			return this.getDoubleAtColumnNamed(RAW_GPS_POINT_RADIUS_COL_WCHAR);
		}

		internal virtual void SetRadius(double Radius)
		{
			this.putDoubleAtColumnNamed(RAW_GPS_POINT_RADIUS_COL_WCHAR, Radius);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual double GetRadiusError()
		{
			return this.getDoubleAtColumnNamed(RAW_GPS_POINT_RADIUS_ERROR_COL_WCHAR);
		}

		internal virtual void SetRadiusError(double RadiusError)
		{
			this.putDoubleAtColumnNamed(RAW_GPS_POINT_RADIUS_ERROR_COL_WCHAR, RadiusError);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual double GetAltitude()
		{
			// Altitude is required like the other three main values; its error column below
			// follows the optional, 0.0-default rule.
			return this.getDoubleAtColumnNamed(RAW_GPS_POINT_ALTITUDE_COL_WCHAR);
		}

		internal virtual void SetAltitude(double Altitude)
		{
			this.putDoubleAtColumnNamed(RAW_GPS_POINT_ALTITUDE_COL_WCHAR, Altitude);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual double GetAltitudeError()
		{
			return this.getDoubleAtColumnNamed(RAW_GPS_POINT_ALTITUDE_ERROR_COL_WCHAR);
		}

		internal virtual void SetAltitudeError(double AltitudeError)
		{
			this.putDoubleAtColumnNamed(RAW_GPS_POINT_ALTITUDE_ERROR_COL_WCHAR, AltitudeError);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal static otTableModel mTableModel = null;

		//////////////////////////////////////////////////////////////////////////////

		public otAnnotationRawLocation(long iuid, core.sybeTor.annotations.otAnnotationManager manager) : base(iuid, otAnnotationRawLocation.TableName(), manager == null ? (otManagedDataContext)null : manager.GetManagedDataContext())
		{

		}

		//////////////////////////////////////////////////////////////////////////////
		/* @Override */
		public override otString GetTableName()
		{
			// Reads the static model without the null check in TableModel; this holds because the
			// constructor's base call runs TableName(), which builds the model before the instance
			// exists.
			return mTableModel.GetTableName();
		}

		//////////////////////////////////////////////////////////////////////////////

		public static otString TableName()
		{
			// Going through TableModel() lets callers, including the constructor's base call, get
			// the name before any instance is created.
			return otAnnotationRawLocation.TableModel().GetTableName();
		}

		//////////////////////////////////////////////////////////////////////////////

		public static otTableModel TableModel()
		{
			// Built once on first use and then shared by every instance; later calls return the
			// cached model unchanged.
			if (mTableModel == null)
			{

				mTableModel = new otTableModel(RAW_GPS_POINT_TABLE_NAME_WCHAR);

				// Each column is configured the same way: name, double type, optional flag, a
				// unique flag of false, then added to the model.
				otTableModelAttribute LattitudeCol = new otTableModelAttribute();
				LattitudeCol.SetName(RAW_GPS_POINT_LATTITUDE_COL_WCHAR);
				LattitudeCol.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				LattitudeCol.SetOptional(false);
				LattitudeCol.SetUnique(false);
				mTableModel.AddAttribute(LattitudeCol);
				LattitudeCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute LattitudeErrorCol = new otTableModelAttribute();
				LattitudeErrorCol.SetName(RAW_GPS_POINT_LATTITUDE_ERROR_COL_WCHAR);
				LattitudeErrorCol.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				// Optional plus a 0.0 default is the pattern for all four error columns, while the
				// four main values are required and get no default.
				LattitudeErrorCol.SetOptional(true);
				LattitudeErrorCol.SetDefaultValue(0.0);
				LattitudeErrorCol.SetUnique(false);
				mTableModel.AddAttribute(LattitudeErrorCol);
				LattitudeErrorCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute LongitudeCol = new otTableModelAttribute();
				LongitudeCol.SetName(RAW_GPS_POINT_LONGITUDE_COL_WCHAR);
				LongitudeCol.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				LongitudeCol.SetOptional(false);
				LongitudeCol.SetUnique(false);
				mTableModel.AddAttribute(LongitudeCol);
				LongitudeCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute LongitudeErrorCol = new otTableModelAttribute();
				LongitudeErrorCol.SetName(RAW_GPS_POINT_LONGITUDE_ERROR_COL_WCHAR);
				LongitudeErrorCol.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				LongitudeErrorCol.SetOptional(true);
				LongitudeErrorCol.SetDefaultValue(0.0);
				LongitudeErrorCol.SetUnique(false);
				mTableModel.AddAttribute(LongitudeErrorCol);
				LongitudeErrorCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute RadiusCol = new otTableModelAttribute();
				RadiusCol.SetName(RAW_GPS_POINT_RADIUS_COL_WCHAR);
				RadiusCol.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				RadiusCol.SetOptional(false);
				RadiusCol.SetUnique(false);
				mTableModel.AddAttribute(RadiusCol);
				RadiusCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute RadiusErrorCol = new otTableModelAttribute();
				RadiusErrorCol.SetName(RAW_GPS_POINT_RADIUS_ERROR_COL_WCHAR);
				RadiusErrorCol.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				RadiusErrorCol.SetOptional(true);
				RadiusErrorCol.SetDefaultValue(0.0);
				RadiusErrorCol.SetUnique(false);
				mTableModel.AddAttribute(RadiusErrorCol);
				RadiusErrorCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute AltitudeCol = new otTableModelAttribute();
				AltitudeCol.SetName(RAW_GPS_POINT_ALTITUDE_COL_WCHAR);
				AltitudeCol.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				AltitudeCol.SetOptional(false);
				AltitudeCol.SetUnique(false);
				mTableModel.AddAttribute(AltitudeCol);
				AltitudeCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute AltitudeErrorCol = new otTableModelAttribute();
				AltitudeErrorCol.SetName(RAW_GPS_POINT_ALTITUDE_ERROR_COL_WCHAR);
				AltitudeErrorCol.SetType(otDataModel.MODEL_TYPE_DOUBLE);
				AltitudeErrorCol.SetOptional(true);
				AltitudeErrorCol.SetDefaultValue(0.0);
				AltitudeErrorCol.SetUnique(false);
				mTableModel.AddAttribute(AltitudeErrorCol);
				AltitudeErrorCol = null;

			}

			// The same object is returned on every call after the first, so attribute setup above
			// only applies when the model is first built.
			return mTableModel;
		}
	}

}
