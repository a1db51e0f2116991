/*
 * Represents one result row as an ordered list of otSQLCol values. It is built with AddColumn or
 * with the typed Add*Column helpers, which create and name a column in one step. Values are read
 * either by position or by column name, and each read delegates to the column's own conversion. A
 * lookup outside the range, or with no matching name, gives 0 or null instead of failing. The
 * explicit implementations of the windows ISQLRow interface forward to the index-based getters, so
 * both interfaces see the same values.
 */
using System;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.otData.sql.windows;


namespace core.otData.sql
{
	//! @file
	//! Contains the implementation of an SQL row (a base case for its use in queryresults)

	//! The implementation of an SQL row
	/*!
		Initially to be used for SQL queries where the results are cached
	*/
	internal class otSQLRow : otObject, core.otData.sql.windows.ISQLRow, ISQLRow
	{
		/// <summary>
		/// The order of appends sets the column indexes. The cursor takes column names and counts
		/// from this list.
		/// </summary>
		protected otMutableArray<otSQLCol> mCols;

		long core.otData.sql.windows.ISQLRow.GetInt64AtCol (int columnIndex)
		{
			// Follows the public getter's rules, so an out-of-range index gives 0.
			return GetValueAsIntegerForColumnAtIndex (columnIndex);
		}

		string core.otData.sql.windows.ISQLRow.GetStringAtCol (int columnIndex)
		{
			// Casts the otString result through its explicit conversion to string.
			return (string)GetValueAsStringForColumnAtIndex (columnIndex);
		}


		//! Empty constructor
		public otSQLRow ()
		{
			mCols = new otMutableArray<otSQLCol> ();
		}
		//! Function to add a column to this row
		public virtual void AddColumn (otSQLCol column)
		{
			// Appends the given instance as it is. No name or type is checked, so duplicate names
			// are possible.
			mCols.Append (column);
		}
		public virtual void AddIntegerColumn (otString name, long value)
		{
			otSQLCol newColumn = new otSQLCol ();
			newColumn.SetName (name);
			newColumn.SetIntegerValue (value);
			mCols.Append (newColumn);
			newColumn = null;
		}
		public virtual void AddStringColumn (otString name, otString value)
		{
			otSQLCol newColumn = new otSQLCol ();
			newColumn.SetName (name);
			newColumn.SetStringValue (value);
			mCols.Append (newColumn);
			newColumn = null;
		}
		public virtual void AddDoubleColumn (otString name, double value)
		{
			otSQLCol newColumn = new otSQLCol ();
			newColumn.SetName (name);
			newColumn.SetDoubleValue (value);
			mCols.Append (newColumn);
			newColumn = null;
		}
		public virtual void AddNullColumn (otString name)
		{
			otSQLCol newColumn = new otSQLCol ();
			newColumn.SetName (name);
			newColumn.SetValueAsNull ();
			mCols.Append (newColumn);
			newColumn = null;
		}


		public virtual long GetValueAsIntegerForColumnAtIndex (int index)
		{
			long retVal = 0;
			// A negative index, or one at or past the count, yields 0, which is the same value a
			// NULL or zero-valued column gives.
			if (index >= 0 && index < mCols.Length ()) {
				otSQLCol theCol = mCols.GetAt (index);
				if (theCol != null) {
					retVal = theCol.GetValueAsInteger ();
				}
			}
			return retVal;
		}
		public virtual long GetValueAsIntegerForColumnNamed (otString colName)
		{
			long retVal = 0;
			// Linear scan in which the first column whose name matches wins, so with duplicate
			// names the later columns are never read. No match returns 0.
			for (int i = 0; i < mCols.Length (); i++) {
				otSQLCol theCol = mCols.GetAt (i);
				if (theCol != null) {
					if (theCol.GetName ().Equals ((string)colName, true)) {
						retVal = theCol.GetValueAsInteger ();
						break;
					}
				}
			}
			return retVal;
		}
		public virtual double GetValueAsDoubleForColumnAtIndex (int index)
		{
			double retVal = 0;
			if (index >= 0 && index < mCols.Length ()) {
				otSQLCol theCol = mCols.GetAt (index);
				if (theCol != null) {
					retVal = theCol.GetValueAsDouble ();
				}
			}
			return retVal;
		}
		public virtual double GetValueAsDoubleForColumnNamed (otString colName)
		{
			double retVal = 0;
			for (int i = 0; i < mCols.Length (); i++) {
				otSQLCol theCol = mCols.GetAt (i);
				if (theCol != null) {
					if (theCol.GetName ().Equals ((string)colName, true)) {
						retVal = theCol.GetValueAsDouble ();
						break;
					}
				}
			}
			return retVal;
		}
		public virtual otString GetValueAsStringForColumnAtIndex (int index)
		{
			otString retVal = null;
			if (index >= 0 && index < mCols.Length ()) {
				otSQLCol theCol = mCols.GetAt (index);
				if (theCol != null) {
					retVal = theCol.GetValueAsString ();
				}
			}
			return retVal;
		}
		public virtual otString GetValueAsStringForColumnNamed (otString colName)
		{
			otString retVal = null;
			for (int i = 0; i < mCols.Length (); i++) {
				otSQLCol theCol = mCols.GetAt (i);
				if (theCol != null) {
					if (theCol.GetName ().Equals ((string)colName, true)) {
						retVal = theCol.GetValueAsString ();
						break;
					}
				}
			}
			return retVal;
		}
		public virtual otByteArray GetValueAsBlobForColumnAtIndex (int index)
		{
			// Returns the stored blob reference. Nothing is converted from other types, and their
			// setters clear the blob, so non-blob columns give null.
			if (index >= 0 && index < mCols.Length ()) {
				otSQLCol theCol = mCols.GetAt (index);
				if (theCol != null) {
					return theCol.GetValueAsBlob ();
				}
			}
			return null;
		}
		public virtual otByteArray GetValueAsBlobForColumnNamed (otString colName)
		{
			for (int i = 0; i < mCols.Length (); i++) {
				otSQLCol theCol = mCols.GetAt (i);
				if (theCol != null) {
					if (theCol.GetName ().Equals ((string)colName, true)) {
						return theCol.GetValueAsBlob ();
					}
				}
			}
			return null;
		}
		public virtual otString GetColumnName (int index)
		{
			otString retVal = null;
			if ((mCols != null) && (index >= 0) && (index < mCols.Length ())) {
				retVal = mCols.GetAt (index).GetName ();
			}
			return retVal;
		}
		public virtual int GetColumnCount ()
		{
			int retVal = 0;
			if (mCols != null) {
				retVal = mCols.Length ();
			}
			return retVal;
		}
		public virtual int GetSQLTypeForColumnAtIndex (int index)
		{
			// An out-of-range index gives 0, the same code an unset column reports.
			int retVal = 0;
			if (index >= 0 && index < mCols.Length ()) {
				otSQLCol theCol = mCols.GetAt (index);
				if (theCol != null) {
					retVal = theCol.GetSQLType ();
				}
			}
			return retVal;
		}
	}
}
