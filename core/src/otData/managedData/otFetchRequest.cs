using core.otData.sql;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.otData.managedData
{
	// A class used to convey information about what you want a database fetch request to do.
	// Use setPredicate(...) to create restrictions that a table row has to match in order to be selected. 
	// The predicate string uses SQLite syntax, so an example predicate might be:
	// "email == ? AND password == ?" (which would perform a case SENSITIVE search on the User table for rows where the user has a specific email and password combination).
	//
	// Use setSortDescriptors(...) to create an ordered list of sort requirements.
	// The sort description also uses standard SQLite syntax.
	// For example:
	// String[] sort_descriptors = {"last_name ASC" , "first_name ASC", "age DESC"}
	//
	// The previous sort descriptors array works as follows:
	// First, it will sort all rows by the last_name column
	// Second, it will sort all rows that are still equal by the first_name column
	// Third, it will sort all rows that are still equal by the age column
	//
	// This gives the result suggested by the array (sort the results lexicographically by last name, then first name, and finally by age so that the eldest persons appear in the first rows).
	internal class otFetchRequest : otObject
	{
		/// <summary>
		/// Fields are left unset until used. A null predicate or null sort list means no WHERE or
		/// ORDER BY clause.
		/// </summary>
		protected otString mTableName;
		protected otFetchPredicate mPredicate;
		protected otString mSelectStatement;
		protected otSQLArgs mSelectArgs;
		/// <summary>
		/// -1 means no LIMIT clause.
		/// </summary>
		protected int mFetchLimit;
		protected bool mDistinct;
		protected otArray<otString> mSortDescriptors;
		// 0 = none.
		// 1 = rowid (database rowid automatically generated for each table).
		// 2 = uuid (the universally unique rowid column guaranteed for each table).
		protected int mUniqueIDColumn;
		protected int mResultColumn;

		private void convHelper()
		{
			mTableName = null;
			mPredicate = null;
			mSelectStatement = null;
			mSelectArgs = null;
			mSortDescriptors = null;
		}

		public otFetchRequest()
		{
			_init(null);
		}

		public otFetchRequest(string tableName)
		{
			otString table_name = otString.CreateString(tableName);
			_init(table_name);

			table_name = null;
		}

		public otFetchRequest(otString tableName)
		{
			_init(tableName);
		}
		
		protected virtual void _init(otString tableName)
		{
			mTableName = tableName;
			mPredicate = null;
			mSortDescriptors = null;
			mFetchLimit = -1;
			mSelectStatement = null;
			mDistinct = false;
			mUniqueIDColumn = 0;
			mResultColumn = 0;
			mSelectArgs = null;
		}

		// Sets the table name that the fetch request will execute against.
		public virtual void SetTableName(otString tableName)
		{
			mTableName = null;
			mTableName = tableName;
		}

		public virtual otString GetTableName()
		{
			return mTableName;
		}

		// Sets the predicate that rows must match to be selected.
		public virtual void SetPredicate(otFetchPredicate predicate)
		{
			mPredicate = null;
			mPredicate = predicate;
		}

		// Creates the predicate from a predicate string and its arguments.
		public virtual void SetPredicate(otString predicateString, otSQLArgs predicateArgs)
		{
			mPredicate = new otFetchPredicate(predicateString, predicateArgs);
		}
	
		// Sets a user specified select statement to use for the fetch (the predicate, sort descriptors and fetch limit are still appended to it).
		public virtual void SetSelectStatement(otString selectStatement, otSQLArgs optionalSelectArgs = null)
		{
			// Reference comparison, so assigning the same object again does nothing.
			if ((object)mSelectStatement != (object)selectStatement)
			{
				mSelectStatement = null;
				mSelectStatement = selectStatement;
			}
			if (mSelectArgs != optionalSelectArgs)
			{
				mSelectArgs = null;
				mSelectArgs = optionalSelectArgs;
			}
		}

		// Gets the request's predicate.
		public virtual otFetchPredicate GetPredicate()
		{
			return mPredicate;
		}
	
		// Sets the maximum number of records to retrieve. Defaults to -1 (all records that meets the given predicate).
		public virtual void SetFetchLimit(int limit)
		{
			this.mFetchLimit = limit;
		}

		// Gets the maximum number of records that will be retrieved by the request.
		public virtual int GetFetchLimit()
		{
			return mFetchLimit;
		}
	
		// If set to true, this request will only return distinct results. Defaults to false.
		public virtual void setDistinct(bool distinct)
		{
			this.mDistinct = distinct;
		}

		// Default: 0, aka no unique ID col. The caller can request that the select statement returns either a uniqueID column (using the internal sqlite rowid) or a global uuid column.
		public virtual void SetUniqueIdColumnIndex(int index)
		{
			mUniqueIDColumn = index;
		}

		public virtual int GetUniqueIdColumnIndex()
		{
			return mUniqueIDColumn;
		}

		// Default: 0, aka no result col. The caller can request that the selection statement result return the value of a particular column, by index (index starts from zero).
		public virtual void SetResultColumnIndex(int index)
		{
			mResultColumn = index;
		}

		public virtual int GetResultColumnIndex()
		{
			return mResultColumn;
		}

		// Sets an array of sort descriptors to apply to the fetch results.
		public virtual void SetSortDescriptors(otArray<otString> descriptors)
		{
			if (mSortDescriptors != descriptors)
			{
				mSortDescriptors = null;
				this.mSortDescriptors = descriptors;
			}
		}

		// Gets the sort descriptors to use for the fetch request.
		public virtual otArray<otString> GetSortDescriptors()
		{
			return mSortDescriptors;
		}

		public override otString ToOTString()
		{
			return GetFetchRequestStatementString();
		}

		/// <summary>
		/// Predicate arguments take priority. The select arguments are used only when the predicate
		/// has none, so a custom select with its own placeholders cannot also use a parameterised
		/// predicate.
		/// </summary>
		public virtual otSQLArgs GetFetchRequestStatementArgs()
		{
			otSQLArgs retVal = null;

			if ((mPredicate != null) && (mPredicate.GetPredicateArgs() != null) && (mPredicate.GetPredicateArgs().Length() > 0) )
			{
				retVal = mPredicate.GetPredicateArgs();
			}
			else
			{
				retVal = mSelectArgs;
			}
			return retVal;
		}

		/// <summary>
		/// Returns null when neither a select statement nor a table name is set. Otherwise the
		/// clauses are added in SQL order: WHERE, ORDER BY, LIMIT.
		/// </summary>
		public virtual otString GetFetchRequestStatementString()
		{
			otMutableString retVal = null;
			
			// A custom select statement takes priority over the table name. The WHERE text is
			// appended directly to it.
			if (mSelectStatement != null)
			{
				retVal = otMutableString.CreateMutableString(mSelectStatement);
			}
			else if (mTableName != null)
			{
				retVal = otMutableString.CreateMutableString(2048);
				if (mDistinct)
				{
					retVal.Append("SELECT DISTINCT rowid FROM ");
				}
				else
				{
					retVal.Append("SELECT rowid FROM ");
				}
				retVal.Append(mTableName);
			}
			
			if (retVal != null)
			{
				if (mPredicate != null)
				{
					// Set even when the predicate string is empty, which produces a bare " WHERE
					// ".
					retVal.Append(" WHERE ");
					retVal.Append(mPredicate.GetPredicateString());
				}
				
				if ((mSortDescriptors != null) && (mSortDescriptors.Length() > 0))
				{
					retVal.Append(" ORDER BY ");
					for (int i = mSortDescriptors.Length(), j = 0; j < i; j++)
					{
						otString sort = mSortDescriptors.GetAt(j);
						if (sort != null)
						{
							// The separator depends on the array index, so a null entry at index 0
							// results in a leading ", ".
							if (j != 0)
							{
								retVal.Append(", ");
							}
							retVal.Append(sort);
						}
					}
				}
				
				if (mFetchLimit != -1)
				{
					retVal.Append(" LIMIT ");
					retVal.AppendInt32(mFetchLimit);
				}
			}
			
			if (retVal == null)
			{
				return null;
			}
			return retVal.ToOTString();
		}
	}
}
