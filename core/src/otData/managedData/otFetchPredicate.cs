using core.talleVia.types;
using core.talleVia.util;
using core.otData.sql;
using core.talleVia.prideDexs;

namespace core.otData.managedData
{
	/// <summary>
	/// Builds a SQL WHERE fragment with "?" placeholders and, alongside it, the argument list that
	/// fills them in order.
	/// </summary>
	internal class otFetchPredicate : otObject
	{
		/// <summary>
		/// Comparison operators are spliced into the SQL text, so each one carries its own
		/// surrounding spaces.
		/// </summary>
		internal static string COND_EQ = " == ";
		internal static string COND_LT = " < ";
		internal static string COND_NOT_EQ = " != ";
		internal static string COND_LT_EQ = " <= ";
		internal static string COND_GT = " > ";
		internal static string COND_GT_EQ = " >= ";
		internal static string COND_IS_null = " IS NULL";
		internal static string COND_IS_NOT_null = " IS NOT NULL";
		internal static string PARTIAL_COND_IN_SET_START = " IN (";
		internal static string PARTIAL_COND_IN_SET_END = ")";

		protected otMutableString mPredicateString;
		protected otSQLArgs mPredicateArgs;
		/// <summary>
		/// The number of placeholders and null tests added so far. Any value above zero makes the
		/// next constraint get an AND or OR prefix.
		/// </summary>
		protected int mTotalConstraints;

		private void convHelper()
		{
			mPredicateString = null;
			mPredicateArgs = null;
		}

		public otFetchPredicate(otString predicate, otSQLArgs predicateArgs)
		{
			_init(predicate, predicateArgs);
		}

		public otFetchPredicate(otMutableString predicate, otSQLArgs predicateArgs)
		{
			_init(predicate.ToOTString(), predicateArgs);
		}

		/// <summary>
		/// Creates a blank predicate. Useful if you are trying to do a search that provides no constraints for matching rows.
		/// </summary>
		public otFetchPredicate()
		{
			_init(null, null);
		}

		/// <summary>
		/// The copy gets its own string and argument list, so later appends to either predicate do
		/// not affect the other.
		/// </summary>
		public virtual otFetchPredicate CreateCopy()
		{
			otFetchPredicate retVal = new otFetchPredicate();

			retVal.mPredicateString = mPredicateString.CreateCopy();
			retVal.mPredicateArgs = mPredicateArgs.CreateCopy();
			retVal.mTotalConstraints = this.mTotalConstraints;

			return retVal;
		}

		/// <summary>
		/// A null predicate or null args gives an empty string or an empty list, so later appends
		/// never see null. When args are passed in, the constraint count starts at their length, so
		/// the next append is joined with AND or OR.
		/// </summary>
		protected virtual void _init(otString predicate, otSQLArgs predicateArgs)
		{
			if (predicate != null)
			{
				mPredicateString = predicate.ToOTMutableString();
			}
			else
			{
				mPredicateString = otMutableString.CreateMutableString();
			}

			if (predicateArgs != null)
			{
				mPredicateArgs = predicateArgs;
				mTotalConstraints = mPredicateArgs.Length();
			}
			else
			{
				mPredicateArgs = new otSQLArgs();
				mTotalConstraints = 0;
			}
		}

		/// <summary>
		/// Unlike _init, this does not reset mTotalConstraints. The connector logic for later
		/// appends keeps the count from before the call.
		/// </summary>
		public virtual void SetPredicate(otMutableString predicate, otSQLArgs predicateArgs)
		{
			mPredicateString = null;
			mPredicateString = otMutableString.CreateMutableString(predicate);
			mPredicateArgs = null;
			mPredicateArgs = predicateArgs;
		}

		/// <summary>
		/// Same as the other overload. The given args object is kept by reference, not copied.
		/// </summary>
		public virtual void SetPredicate(otString predicate, otSQLArgs predicateArgs)
		{
			mPredicateString = null;
			mPredicateString = predicate.ToOTMutableString();
			mPredicateArgs = null;
			mPredicateArgs = predicateArgs;
		}

		public virtual otSQLArgs GetPredicateArgs()
		{
			return mPredicateArgs;
		}

		public virtual otString GetPredicateString()
		{
			return mPredicateString.ToOTString();
		}

		/// <summary>
		/// Adds a left parenthesis to the predicate for precedence.
		/// </summary>
		public virtual void StartGroup()
		{
			mPredicateString.Append("(");
		}
		
		/// <summary>
		/// Adds a right parenthesis to the predicate for precedence.
		/// </summary>
		public virtual void EndGroup()
		{
			mPredicateString.Append(")");
		}

		/// <summary>
		/// Appends a connector when constraints already exist, then the column and operator, then a
		/// placeholder unless the operator takes no value. The caller must add the matching
		/// argument afterwards, in the same order.
		/// </summary>
		protected virtual void appendConditional(string colName, string comparisonOp, bool andCondition)
		{
			otString colName_string = otString.CreateString(colName);
			appendConditional(colName_string, comparisonOp, andCondition);

			colName_string = null;
		}
		
		/// <summary>
		/// Null tests still raise the count, so a constraint added after "x IS NULL" is joined
		/// correctly.
		/// </summary>
		protected virtual void appendConditional(otString colName, string comparisonOp, bool andCondition)
		{
			if (mTotalConstraints > 0)
			{
				if (andCondition)
				{
					mPredicateString.Append(" AND ");
				}
				else
				{
					mPredicateString.Append(" OR ");
				}
			}
			
			mPredicateString.Append(colName);
			mPredicateString.Append(comparisonOp);
			
			if (comparisonOp != COND_IS_null && comparisonOp != COND_IS_NOT_null && comparisonOp != PARTIAL_COND_IN_SET_START && comparisonOp != PARTIAL_COND_IN_SET_START)
			{
				mPredicateString.Append(" ? ");
			}
			
			mTotalConstraints++;
		}
		
		/// <summary>
		/// Appends "col IN ( ? , ? ...)" with one placeholder per value. Three values give " IN ( ?
		/// , ? , ? )" and raise the count by 3.
		/// </summary>
		protected virtual void appendContainedInSet(string colName, long setPopulation, bool andCondition)
		{
			otString colName_string = otString.CreateString(colName);
			appendContainedInSet(colName_string, setPopulation, andCondition);

			colName_string = null;
		}
		
		/// <summary>
		/// The count only grows inside the loop, so an empty set adds "col IN ()" without raising
		/// the count.
		/// </summary>
		protected virtual void appendContainedInSet(otString colName, long setPopulation, bool andCondition)
		{
			if (mTotalConstraints > 0)
			{
				if (andCondition)
				{
					mPredicateString.Append(" AND ");
				}
				else
				{
					mPredicateString.Append(" OR ");
				}
			}
			
			mPredicateString.Append(colName);
			mPredicateString.Append(PARTIAL_COND_IN_SET_START);
			for (int i = 0; i < setPopulation; i++)
			{
				if (i > 0)
				{
					mPredicateString.Append(',');
				}
				mPredicateString.Append(" ? ");
				mTotalConstraints++;
			}
			mPredicateString.Append(PARTIAL_COND_IN_SET_END);
		}

		/// <summary>
		/// Shortcut for AndColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void AndColumnConstraint(otString colName, long value)
		{
			appendConditional(colName, COND_EQ, true);
			mPredicateArgs.AddInt64(value);
		}
		

		/// <summary>
		/// Shortcut for AndColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void AndColumnConstraint(string colName, long value)
		{
			appendConditional(colName, COND_EQ, true);
			mPredicateArgs.AddInt64(value);
		}
		
		/// <summary>
		/// Shortcut for AndColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void AndColumnConstraint(otString colName, otString value)
		{
			appendConditional(colName, COND_EQ, true);
			mPredicateArgs.AddString(value);
		}


		/// <summary>
		/// Shortcut for AndColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void AndColumnConstraint(string colName, otString value)
		{
			appendConditional(colName, COND_EQ, true);
			mPredicateArgs.AddString(value);
		}
		
		/// <summary>
		/// Shortcut for AndColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void AndColumnConstraint(otString colName, string value)
		{
			appendConditional(colName, COND_EQ, true);
			mPredicateArgs.AddString(value);
		}


		/// <summary>
		/// Shortcut for AndColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void AndColumnConstraint(string colName, string value)
		{
			appendConditional(colName, COND_EQ, true);
			mPredicateArgs.AddString(value);
		}

		/// <summary>
		/// Shortcut for AndColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void AndColumnConstraint(otString colName, double value)
		{
			appendConditional(colName, COND_EQ, true);
			mPredicateArgs.AddDouble(value);
		}


		/// <summary>
		/// Shortcut for AndColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void AndColumnConstraint(string colName, double value)
		{
			appendConditional(colName, COND_EQ, true);
			mPredicateArgs.AddDouble(value);
		}

		/// <summary>
		/// Appends a phrase of the form "colName IS NULL".
		/// </summary>
		public virtual void AndColumnConstraintIsNull(otString colName)
		{
			appendConditional(colName, COND_IS_null, true);
		}

		/// <summary>
		/// Appends a phrase of the form "colName IS NULL".
		/// </summary>
		public virtual void AndColumnConstraintIsNull(string colName)
		{
			appendConditional(colName, COND_IS_null, true);
		}

		/// <summary>
		/// Appends a phrase of the form "colName IS NOT NULL".
		/// </summary>
		public virtual void AndColumnConstraintIsNotNull(otString colName)
		{
			appendConditional(colName, COND_IS_NOT_null, true);
		}

		/// <summary>
		/// Appends a phrase of the form "colName IS NOT NULL".
		/// </summary>
		public virtual void AndColumnConstraintIsNotNull(string colName)
		{
			appendConditional(colName, COND_IS_NOT_null, true);
		}

		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.AndColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 AND x > 45"
		/// </summary>
		public virtual void AndColumnConstraint(otString colName, long value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, true);
			mPredicateArgs.AddInt64(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.AndColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 AND x > 45"
		/// </summary>
		public virtual void AndColumnConstraint(string colName, long value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, true);
			mPredicateArgs.AddInt64(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.AndColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 AND x > 45"
		/// </summary>
		public virtual void AndColumnConstraint(otString colName, otString value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, true);
			mPredicateArgs.AddString(value);
		}


		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.AndColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 AND x > 45"
		/// </summary>
		public virtual void AndColumnConstraint(string colName, otString value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, true);
			mPredicateArgs.AddString(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.AndColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 AND x > 45"
		/// </summary>
		public virtual void AndColumnConstraint(otString colName, string value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, true);
			mPredicateArgs.AddString(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.AndColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 AND x > 45"
		/// </summary>
		public virtual void AndColumnConstraint(string colName, string value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, true);
			mPredicateArgs.AddString(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.AndColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 AND x > 45"
		/// </summary>
		public virtual void AndColumnConstraint(otString colName, double value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, true);
			mPredicateArgs.AddDouble(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.AndColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 AND x > 45"
		/// </summary>
		public virtual void AndColumnConstraint(string colName, double value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, true);
			mPredicateArgs.AddDouble(value);
		}

		/// <summary>
		/// Appends a phrase of the form colName IN (x1, x2, x3, ..., xN).
		/// 
		/// This API is useful for predicates of the form "where id in (select id from tbl where col_id_condition=true)". Since we cannot create new fetch requests anywhere near a sqlite cursor, we have to implement as two separate queries (one to pull back the full result set of the inner select statement into memory, and again to use the results as the predicate for the outer query statement).
		/// </summary>
		public virtual void AndContainedInSet(string colName, otArray<otObject> values)
		{
			// The placeholders are appended before the values, matching the order used by the
			// single-value overloads.
			appendContainedInSet(colName, values.Length(), true);
			mPredicateArgs.AddAllFromArray(values);
		}

		/// <summary>
		/// Appends a phrase of the form colName IN (x1, x2, x3, ..., xN).
		/// 
		/// This API is useful for predicates of the form "where id in (select id from tbl where col_id_condition=true)". Since we cannot create new fetch requests anywhere near a sqlite cursor, we have to implement as two separate queries (one to pull back the full result set of the inner select statement into memory, and again to use the results as the predicate for the outer query statement).
		/// </summary>
		public virtual void AndContainedInSet(otString colName, otArray<otObject> values)
		{
			appendContainedInSet(colName, values.Length(), true);
			mPredicateArgs.AddAllFromArray(values);
		}

		/// <summary>
		/// Shortcut for OrColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void OrColumnConstraint(otString colName, long value)
		{
			appendConditional(colName, COND_EQ, false);
			mPredicateArgs.AddInt64(value);
		}


		/// <summary>
		/// Shortcut for OrColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void OrColumnConstraint(string colName, long value)
		{
			appendConditional(colName, COND_EQ, false);
			mPredicateArgs.AddInt64(value);
		}

		/// <summary>
		/// Shortcut for OrColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void OrColumnConstraint(otString colName, otString value)
		{
			appendConditional(colName, COND_EQ, false);
			mPredicateArgs.AddString(value);
		}


		/// <summary>
		/// Shortcut for OrColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void OrColumnConstraint(string colName, otString value)
		{
			appendConditional(colName, COND_EQ, false);
			mPredicateArgs.AddString(value);
		}

		/// <summary>
		/// Shortcut for OrColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void OrColumnConstraint(otString colName, string value)
		{
			appendConditional(colName, COND_EQ, false);
			mPredicateArgs.AddString(value);
		}


		/// <summary>
		/// Shortcut for OrColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void OrColumnConstraint(string colName, string value)
		{
			appendConditional(colName, COND_EQ, false);
			mPredicateArgs.AddString(value);
		}

		/// <summary>
		/// Shortcut for OrColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void OrColumnConstraint(otString colName, double value)
		{
			appendConditional(colName, COND_EQ, false);
			mPredicateArgs.AddDouble(value);
		}


		/// <summary>
		/// Shortcut for OrColumnConstraint(colName, value, COND_EQ);
		/// </summary>
		public virtual void OrColumnConstraint(string colName, double value)
		{
			appendConditional(colName, COND_EQ, false);
			mPredicateArgs.AddDouble(value);
		}

		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.OrColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 OR x > 45"
		/// </summary>
		public virtual void OrColumnConstraint(otString colName, long value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, false);
			mPredicateArgs.AddInt64(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.OrColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 OR x > 45"
		/// </summary>
		public virtual void OrColumnConstraint(string colName, long value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, false);
			mPredicateArgs.AddInt64(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.OrColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 OR x > 45"
		/// </summary>
		public virtual void OrColumnConstraint(otString colName, otString value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, false);
			mPredicateArgs.AddString(value);
		}


		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.OrColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 OR x > 45"
		/// </summary>
		public virtual void OrColumnConstraint(string colName, otString value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, false);
			mPredicateArgs.AddString(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.OrColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 OR x > 45"
		/// </summary>
		public virtual void OrColumnConstraint(otString colName, string value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, false);
			mPredicateArgs.AddString(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.OrColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 OR x > 45"
		/// </summary>
		public virtual void OrColumnConstraint(string colName, string value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, false);
			mPredicateArgs.AddString(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.OrColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 OR x > 45"
		/// </summary>
		public virtual void OrColumnConstraint(otString colName, double value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, false);
			mPredicateArgs.AddDouble(value);
		}

		
		/// <summary>
		/// Appends a phrase of the form
		/// colName comparisonSign value
		/// where value is from which ever data type accessor the user decides to use.
		/// 
		/// for example assume the predicate already contained the phrase "uuid == 123 "
		/// and you call "predicate.OrColumnConstraint( "x", 45, otFetchPredicate.COND_GT );"
		/// 
		/// the new predicate would be "uuid == 123 OR x > 45"
		/// </summary>
		public virtual void OrColumnConstraint(string colName, double value, string comparisonOp)
		{
			appendConditional(colName, comparisonOp, false);
			mPredicateArgs.AddDouble(value);
		}

		/// <summary>
		/// Appends a phrase of the form "colName IS NULL".
		/// </summary>
		public virtual void OrColumnConstraintIsNull(otString colName)
		{
			appendConditional(colName, COND_IS_null, false);
		}

		/// <summary>
		/// Appends a phrase of the form "colName IS NULL".
		/// </summary>
		public virtual void OrColumnConstraintIsNull(string colName)
		{
			appendConditional(colName, COND_IS_null, false);
		}

		/// <summary>
		/// Appends a phrase of the form "colName IS NOT NULL".
		/// </summary>
		public virtual void OrColumnConstraintIsNotNull(otString colName)
		{
			appendConditional(colName, COND_IS_NOT_null, false);
		}

		/// <summary>
		/// Appends a phrase of the form "colName IS NOT NULL".
		/// </summary>
		public virtual void OrColumnConstraintIsNotNull(string colName)
		{
			appendConditional(colName, COND_IS_NOT_null, false);
		}

		/// <summary>
		/// Appends a phrase of the form colName IN (x1, x2, x3, ..., xN).
		/// 
		/// This API is useful for predicates of the form "where id IN (select id from tbl where col_id_condition=true)". Since we cannot create new fetch requests anywhere near a sqlite cursor, we have to implement as two separate queries (one to pull back the full result set of the inner select statement into memory, and again to use the results as the predicate for the outer query statement).
		/// </summary>
		public virtual void orContainedInSet(string colName, otArray<otObject> values)
		{
			appendContainedInSet(colName, values.Length(), false);
			mPredicateArgs.AddAllFromArray(values);
		}

		/// <summary>
		/// Appends a phrase of the form colName IN (x1, x2, x3, ..., xN).
		/// 
		/// This API is useful for predicates of the form "where id IN (select id from tbl where col_id_condition=true)". Since we cannot create new fetch requests anywhere near a sqlite cursor, we have to implement as two separate queries (one to pull back the full result set of the inner select statement into memory, and again to use the results as the predicate for the outer query statement).
		/// </summary>
		public virtual void orContainedInSet(otString colName, otArray<otObject> values)
		{
			appendContainedInSet(colName, values.Length(), false);
			mPredicateArgs.AddAllFromArray(values);
		}
	}
}
