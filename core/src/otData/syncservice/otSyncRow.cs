/*
 * Holds one table row as the sync code exchanges it: a table name and version, an ordered list of
 * otSyncAttribute columns, and three sync values (unique id, sequence number, deleted flag) that
 * start at the otSQLStatements invalid and not-deleted markers. Callers build a row through the
 * Add*Column overloads. Each overload that takes a String turns it into an otString and forwards,
 * until the three-argument otString form creates the attribute and appends it. Columns are read
 * back by index or by name, and Copy, Equals and GetItemUniqueId all walk the same column list.
 * Adding a column never checks whether its name is already present.
 */
namespace core.otData.syncservice {
	using System;
	using talleVia.prideDexs;
	using talleVia.types;
	using talleVia.util;
	using otData.sql;
	class otSyncRow : otObject , ISQLRow {
		protected otString			mTableName;
		protected int				mTableVersion;
		/// <summary>
		/// Columns in the order they were added. Name lookups scan from the front, so when two
		/// columns share a name the earlier one is found.
		/// </summary>
		protected otMutableArray<otSyncAttribute>	mColumns;
		protected long				mSyncUniqueId;
		protected long				mSequenceNumber;
		/// <summary>
		/// Equals compares this value before any column, and a mismatch alone makes two rows
		/// unequal.
		/// </summary>
		protected long				mDeletedFlag;

		public otSyncRow() {
			mTableName = null;
			mTableVersion = 0;
			mColumns = new otMutableArray<otSyncAttribute>();

			mSyncUniqueId = otSQLStatements.INVALID_SUID;
			mSequenceNumber = otSQLStatements.INVALID_SEQ_NUM;
			mDeletedFlag = otSQLStatements.SYNC_NOT_DELETED_MARKER;
		}

		public virtual void SetTableName(String name) {
			mTableName = otString.CreateString(name);
		}
		public virtual void SetTableName(otString name) {
			// This is a reference check only. Passing the same otString instance leaves the field
			// as it is, while an equal but distinct instance replaces it.
			if ((object)mTableName != (object)name) {
				mTableName = null;
				mTableName = name;
			}
		}
		/// <summary>
		/// Returns 0 when the column list is null.
		/// </summary>
		public virtual int GetColumnCount() {
			int total = 0;

			if (mColumns != null) {
				total = mColumns.Length();
			}

			return total;
		}
		/// <summary>
		/// An index below 0, or at or past the column count, gives null rather than an exception,
		/// so callers must check the result.
		/// </summary>
		public virtual otSyncAttribute GetColumnAt(int index) {
			otSyncAttribute attr = null;

			if (mColumns != null) {
				if (index >= 0 && index < mColumns.Length()) {
					attr = mColumns.GetAt(index);
				}
			}

			return attr;
		}
		/// <summary>
		/// Scans the columns linearly from index 0, skipping null entries and unnamed columns, and
		/// returns the first one whose name matches. Returns null when nothing matches.
		/// </summary>
		public virtual otSyncAttribute GetColumnNamed(otString columnName) {
			otSyncAttribute attr = null;

			if (mColumns != null) {
				int count = mColumns.Length();
				int i;

				for (i = 0; i < count; i++) {
					otSyncAttribute thisAttr = mColumns.GetAt(i);

					if (thisAttr != null) {
						otString name = thisAttr.GetName();
						if (name != null && name.Equals((string)columnName, true)) {
							attr = thisAttr;
							break;
						}
					}
				}
			}

			return attr;
		}

		/// <summary>
		/// Wraps the plain string in an otString and delegates to the otString overload, so both
		/// forms match names in the same way.
		/// </summary>
		public virtual otSyncAttribute GetColumnNamed(String columnName) {
			otString columnNameString = otString.CreateString(columnName);
			otSyncAttribute retVal = GetColumnNamed(columnNameString);
			columnNameString = null;
			return retVal;
		}
		/// <summary>
		/// Every integer overload converges on AddIntegerColumn(otString, long, otString). A
		/// missing constraints argument is passed on as null.
		/// </summary>
		public virtual void AddIntegerColumn(String name, long value) {
			otString nameString = otString.CreateString(name);
			AddIntegerColumn(nameString, value);
			nameString = null;
		}
		public virtual void AddIntegerColumn(otString name, long value) {
			AddIntegerColumn(name,value,(otString)null);
		}

		public virtual void AddIntegerColumn(String name, long value,otString constraints) {
			otString nameString = otString.CreateString(name);
			AddIntegerColumn(nameString, value, constraints);
			nameString = null;
		}
			
		public virtual void AddIntegerColumn(otString name, long value,String constraints) {
			otString constraintsString = otString.CreateString(constraints);
			AddIntegerColumn(name, value, constraintsString);
			constraintsString = null;
		}
			
		public virtual void AddIntegerColumn(String name, long value,String constraints) {
			otString nameString = otString.CreateString(name);
			otString constraintsString = otString.CreateString(constraints);
			AddIntegerColumn(nameString, value, constraintsString);
			nameString = null;
			constraintsString = null;
		}

		/// <summary>
		/// Creates the attribute and sets its name and integer value. Constraints are attached only
		/// when given, so a null argument leaves the attribute's own default. Nothing is appended
		/// when the column list is null, and an existing column with the same name stays in place
		/// beside the new one.
		/// </summary>
		public virtual void AddIntegerColumn(otString name, long value,otString constraints) {
			if (mColumns != null) {
				otSyncAttribute attr = new otSyncAttribute();

				attr.SetName(name);
				attr.SetIntegerValue(value);

				if (constraints != null) {
					attr.SetConstraints(constraints);
				}

				mColumns.Append(attr);
				attr = null;
			}
		}
			
		/// <summary>
		/// The double overloads turn a String name or String constraints into otString and end in
		/// AddDoubleColumn(otString, double, otString).
		/// </summary>
		public virtual void AddDoubleColumn(String name, double value,otString constraints) {
			otString nameString = otString.CreateString(name);
			AddDoubleColumn(nameString, value, constraints);
			nameString = null;
		}

		public virtual void AddDoubleColumn(String name, double value) {
			otString nameString  = otString.CreateString(name);
			AddDoubleColumn(nameString, value);
			nameString = null;
		}

		public virtual void AddDoubleColumn(otString name, double value) {
			AddDoubleColumn(name, value, (otString)null);
		}

		public virtual void AddDoubleColumn(String name, double value,String constraints) {
			otString nameString  = otString.CreateString(name);
			otString constraintsString = otString.CreateString(constraints);
			AddDoubleColumn(nameString, value, constraintsString);
			nameString = null;
			constraintsString = null;
		}

		public virtual void AddDoubleColumn(otString name, double value,String constraints) {
			otString constraintsString = otString.CreateString(constraints);
			AddDoubleColumn(name, value, constraintsString);
			constraintsString = null;
		}

		/// <summary>
		/// Follows the same steps as the integer form but stores the value with SetDoubleValue.
		/// </summary>
		public virtual void AddDoubleColumn(otString name, double value,otString constraints) {
			if (mColumns != null) {
				otSyncAttribute attr = new otSyncAttribute();

				attr.SetName(name);
				attr.SetDoubleValue(value);

				if (constraints != null) {
					attr.SetConstraints(constraints);
				}

				mColumns.Append(attr);
				attr = null;
			}
		}
			
		/// <summary>
		/// The string-valued overloads cover every mix of String and otString for name, value and
		/// constraints. Each one converts its String arguments and ends in
		/// AddStringColumn(otString, otString, otString).
		/// </summary>
		public virtual void AddStringColumn(otString name,otString value,String constraints) {
			otString constraintsString = otString.CreateString(constraints);
			AddStringColumn(name, value, constraintsString);
			constraintsString = null;
		}

		public virtual void AddStringColumn(String name, otString value,otString constraints) {
			otString nameString = otString.CreateString(name);
			AddStringColumn(nameString, value, constraints);
			nameString = null;
		}
			
		public virtual void AddStringColumn(String name, String value,String constraints) {
			otString nameString = otString.CreateString(name);
			otString constraintsString = otString.CreateString(constraints);
			otString valueString = otString.CreateString(value);

			AddStringColumn(nameString, valueString, constraintsString);			
			valueString = null;
			constraintsString = null;
			nameString = null;			
		}

		public virtual void AddStringColumn(otString name, String value,String constraints) {
			otString constraintsString = otString.CreateString(constraints);
			otString valueString = otString.CreateString(value);
			
			AddStringColumn(name, valueString, constraintsString);			
			valueString = null;
			constraintsString = null;			
		}

		public virtual void AddStringColumn(String name, String value,otString constraints) {
			otString nameString = otString.CreateString(name);
			otString valueString = otString.CreateString(value);
			
			AddStringColumn(nameString, valueString, constraints);			
			valueString = null;
			nameString = null;			
		}

		public virtual void AddStringColumn(otString name, String value,otString constraints) {
			otString valueString = otString.CreateString(value);
			
			AddStringColumn(name, valueString, constraints);			
			valueString = null;
		}

		public virtual void AddStringColumn(String name, otString value,String constraints) {
			otString nameString = otString.CreateString(name);
			otString constraintsString = otString.CreateString(constraints);
			
			AddStringColumn(nameString, value, constraintsString);			
			constraintsString = null;
			nameString = null;			
		}

		public virtual void AddStringColumn(String name, String value) {
			otString nameString = otString.CreateString(name);
			otString valueString = otString.CreateString(value);
			AddStringColumn(nameString, valueString);
			valueString = null;
			nameString = null;
		}
		public virtual void AddStringColumn(otString name, String value) {
			otString valueString = otString.CreateString(value);
			AddStringColumn(name, valueString);
			valueString = null;
		}
		public virtual void AddStringColumn(String name, otString value) {
			otString nameString = otString.CreateString(name);
			AddStringColumn(nameString, value);
			nameString = null;
		}
		public virtual void AddNullColumn(String name) {
			otString nameString = otString.CreateString(name);
			AddNullColumn(nameString);
			nameString = null;
		}
		/// <summary>
		/// Appends a named column that SetValueAsNull marks as null, with no constraints. Equals
		/// treats such a column like an empty string.
		/// </summary>
		public virtual void AddNullColumn(otString name) {
			otSyncAttribute attr = new otSyncAttribute();

			attr.SetName(name);
			attr.SetValueAsNull();
			mColumns.Append(attr);

			attr = null;
		}

		public virtual void AddStringColumn(otString name,otString value) {
			AddStringColumn(name, value, (otString)null);
		}
			
		/// <summary>
		/// This is the final form for string columns and keeps the same append and constraints
		/// rules as the integer form.
		/// </summary>
		public virtual void AddStringColumn(otString name,otString value,otString constraints) {
			if (mColumns != null) {
				otSyncAttribute attr = new otSyncAttribute();

				attr.SetName(name);
				attr.SetStringValue(value);

				if (constraints != null) {
					attr.SetConstraints(constraints);
				}

				mColumns.Append(attr);
				attr = null;
			}
		}

		/// <summary>
		/// Resets this row first, so nothing from its old state survives. It then takes src's table
		/// name, a fresh copy of each non-null source column in order, and src's three sync values.
		/// Null source columns are skipped, so column indices can shift. A null src leaves the row
		/// cleared.
		/// </summary>
		public virtual void Copy(otSyncRow src) {
			Clear();
			if (src != null) {
				int total,i;

				if ((object)mTableName != (object)src.mTableName) {
					SetTableName(src.mTableName);
				}

				if (mColumns != null) {
					total = src.GetColumnCount();
					for (i=0;i<total;++i) {
						otSyncAttribute sourceAttr = src.GetColumnAt(i);
						otSyncAttribute attr = new otSyncAttribute();

						if (sourceAttr != null) {
							attr.Copy(sourceAttr);
							mColumns.Append(attr);
						}
						attr = null;
					}		
				}

				// The sync values are copied after the columns. mTableVersion is not copied.
				mSyncUniqueId = src.GetSyncUniqueId();
				mSequenceNumber = src.GetSequenceNumber();
				mDeletedFlag = src.GetDeletedFlag();
			}
		}
		public virtual otString GetTableName() {			
			return mTableName;
		}
		/// <summary>
		/// Empties the existing column list in place rather than replacing it, and returns the
		/// unique id and sequence number to their invalid markers.
		/// </summary>
		public virtual void Clear() {
			mTableName = null;
			if (mColumns != null) {
				mColumns.Clear();
			}
			mSyncUniqueId = otSQLStatements.INVALID_SUID;
			mSequenceNumber = otSQLStatements.INVALID_SEQ_NUM;
			mDeletedFlag = 0;
		}
		/// <summary>
		/// Two rows match when their deleted flags match, their table names match (both null counts
		/// as a match), and each of this row's columns agrees with the same-named column in src.
		/// Columns missing from src, and columns found only in src, are not compared. A mismatched
		/// flag or name sets the result to false, but the column loop still runs.
		/// </summary>
		public virtual bool Equals(otSyncRow src) {
			bool ret = true;

			if (src != null) {
				if (mDeletedFlag != src.GetDeletedFlag()) {
					ret = false;
				} else if ((object)mTableName == null ? (object)src.GetTableName() != null : !mTableName.Equals((string)src.GetTableName(),true)) {
					ret = false;
				}

				if (mColumns != null) {
					int total = mColumns.Length();
					int i;
					for (i=0;i<total;++i) {
						otSyncAttribute localCol = mColumns.GetAt(i);
						if (localCol != null) {
							otSyncAttribute otherCol = src.GetColumnNamed(localCol.GetName());
							if (otherCol != null) {
								// A pair is compared only when at least one side holds a non-empty
								// value, so null against an empty string counts as equal. For
								// example, local "" and other null are skipped. Local "5" and
								// other null fail because one side is null, while "5" and "5"
								// pass.
								if ((!localCol.IsNull() && localCol.GetValueAsString().Length() != 0) || (!otherCol.IsNull() && otherCol.GetValueAsString().Length() != 0)) {
									if (localCol.IsNull() || otherCol.IsNull() || !localCol.GetValueAsString().Equals((string)otherCol.GetValueAsString(),true)) {
										ret = false;
										break;
									}
								}
							}
						}
					}
				}
			}

			return ret;
		}
		public virtual long GetSyncUniqueId() {
			return mSyncUniqueId;
		}
		public virtual long GetSequenceNumber() {
			return mSequenceNumber;
		}
		public virtual long GetDeletedFlag() {
			return mDeletedFlag;
		}
		public virtual void SetSyncUniqueId(long syncUniqueId) {
			mSyncUniqueId = syncUniqueId;
		}
		public virtual void SetSequenceNumber(long sequenceNumber) {
			mSequenceNumber = sequenceNumber;
		}			
		public virtual void SetDeletedFlag(long deleted) {
			mDeletedFlag = deleted;			
		}
		/// <summary>
		/// Scans every column and keeps the integer value of the last one named "id". With no such
		/// column the result is INVALID_IUID. GetColumnNamed returns the first match, so the two
		/// can disagree when "id" appears twice.
		/// </summary>
		public virtual long GetItemUniqueId()  {
			long retVal = otSQLStatements.INVALID_IUID;

			if (mColumns != null && mColumns.Length() > 0) {
				int total = mColumns.Length();
				int i;

				for (i=0;i<total;++i) {
					otSyncAttribute attr = mColumns.GetAt(i);
					if (attr != null) {
						otString attrName = attr.GetName();
						if (attrName != null && attrName.Equals("id",true)) {
							retVal = attr.GetValueAsInteger();
						}
					}
				}
			}

			return retVal;
		}
		public virtual int GetTableVersion() {
			return mTableVersion;
		}
		/// <summary>
		/// This and the constructor, which sets 0, are the only writers of mTableVersion.
		/// </summary>
		public virtual void setTableVersion(int version) {
			mTableVersion = version;
		}
	};
}
