/*
 * Works out how two tables in a data model are linked: the mapping table name, the column that
 * refers to each side, which sides keep a sort order, and whether the link is many-to-many,
 * one-to-many or many-to-one. The constructor computes all of this once from the first
 * relationship on the first table whose destination matches the second table. The getters only
 * read that result, except the sorting column names, which are formatted on first request and then
 * kept. Left and right may come out swapped relative to the constructor arguments.
 */
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.util;

namespace core.otData.managedData
{
    internal class otManagedDataMappingTableStrings : otObject
    {
		protected otString mMappingTableName;
		protected otString mLeftMappingColName; // mLeftMappingColName corresponds to mLeftTableName.
		protected otString mRightMappingColName; // corresponds to mRightTableName.
		protected otString mLeftSortingColName;
		protected otString mRightSortingColName;
		protected otString mLeftTableName;
		protected otString mRightTableName;
		/// <summary>
		/// mRightSortable comes from DestinationSortable in both the many-to-many and the
		/// one-to-many cases, while mLeftSortable can be true only for many-to-many.
		/// </summary>
		protected bool mRightSortable;
		protected bool mLeftSortable;
		protected bool mManyToMany;
		protected bool mManyToOne;
		protected bool mOneToMany;

		private void convHelper()
		{
		}

		public otManagedDataMappingTableStrings(otString table1, otString table2, otDataModel model)
		{
			mManyToOne = false;
			bool work_needed = false;

			if ((table1 != null) && (table2 != null) && (model != null))
			{
				mLeftTableName = table1;
				mRightTableName = table2;

				otArray<otTableModelRelationship> l_rels = model.GetTableModel(mLeftTableName).GetAllRelationships();

				if (l_rels != null)
				{
					// The !work_needed test ends the scan at the first relationship whose
					// destination matches table2, so any later matching relationships are ignored.
					for (int i = l_rels.Length(), j = 0; (j < i) && !work_needed; j++)
					{
						otTableModelRelationship curr_rels = l_rels.GetAt(j);
						if ((curr_rels != null) && (curr_rels.GetDestinationTable() != null) && curr_rels.GetDestinationTable().GetTableName().Equals(mRightTableName, true))
						{
							if (curr_rels.IsManyToMany())
							{
								otTableModelRelationship inverse_rels = curr_rels.GetInverseRelationship();

								// Orders many-to-many sides by name. For example, with table1
								// "tags" and table2 "posts", Stricmp("posts", "tags") < 0, so left
								// becomes "posts", right becomes "tags", and the relationship pair
								// is swapped to match. Both argument orders therefore give the
								// same result.
								if (otStringUtilities.Stricmp(mRightTableName, mLeftTableName) < 0)
								{
									otString temp = mLeftTableName;
									mLeftTableName = mRightTableName;
									mRightTableName = temp;

									otTableModelRelationship temp2 = curr_rels;
									curr_rels = inverse_rels;
									inverse_rels = temp2;
								}

								// After the swap, curr_rels belongs to the left table, so the left
								// column comes from it and the mapping table name comes from its
								// inverse.
								mMappingTableName = inverse_rels.GetToManyInverseMappingTableName();
								mLeftMappingColName = curr_rels.GetToManyAndInverseMappingTableIdColName();
								mRightMappingColName = inverse_rels.GetToManyAndInverseMappingTableIdColName();

								mRightSortable = curr_rels.DestinationSortable();
								mLeftSortable = inverse_rels.DestinationSortable();

								mManyToMany = true;
								mManyToOne = false;
								mOneToMany = false;

								work_needed = true;
							}
							else if (curr_rels.IsOneToMany() || curr_rels.IsManyToOne())
							{
								// A many-to-one relationship is handled through its inverse, with
								// the table names swapped, so that left and right follow cool_rel
								// rather than the argument order.
								otTableModelRelationship cool_rel = curr_rels;
								if (curr_rels.IsManyToOne())
								{
									cool_rel = curr_rels.GetInverseRelationship();
									otString temp = mLeftTableName;

									mLeftTableName = mRightTableName;
									mRightTableName = temp;
								}

								// The mapping table is the right table itself, so no separate join
								// table is named.
								mMappingTableName = mRightTableName;
								mLeftMappingColName = cool_rel.GetToManyAndInverseMappingTableIdColName();
								mRightMappingColName = cool_rel.GetInverseRelationship().GetToManyAndInverseMappingTableIdColName();

								mRightSortable = cool_rel.DestinationSortable();
								mLeftSortable = false;

								mManyToMany = false;

								work_needed = true;

								// These flags describe cool_rel, which after a many-to-one swap is
								// the inverse relationship rather than the one that matched.
								if (cool_rel.IsManyToOne())
								{
									mManyToOne = true;
									mOneToMany = false;
								}
								else
								{
									mOneToMany = true;
									mManyToOne = false;
								}
							}
							else if (curr_rels.IsOneToOne())
							{
								// One-to-one keeps the argument order, names no mapping table and
								// sets all three kind flags to false.
								otTableModelRelationship my_rels = curr_rels.GetInverseRelationship();
								mMappingTableName = null;

								mLeftMappingColName = curr_rels.GetToManyAndInverseMappingTableIdColName();
								mRightMappingColName = my_rels.GetToManyAndInverseMappingTableIdColName();

								mRightSortable = false;
								mLeftSortable = false;
								mManyToMany = false;
								mManyToOne = false;
								mOneToMany = false;

								work_needed = true;
							}
						}
					}
				}
			}

			mLeftSortingColName = null;
			mRightSortingColName = null;

			// When the arguments are null or nothing matched, every name is cleared, so the
			// getters return null or false and GetHash falls back to the base hash.
			if (!work_needed)
			{
				mMappingTableName = null;
				mLeftTableName = null;
				mLeftMappingColName = null;
				mRightTableName = null;
				mRightMappingColName = null;
				mLeftSortingColName = null;
				mRightSortingColName = null;
				mRightSortable = false;
				mLeftSortable = false;
				mManyToMany = false;
			}
		}

		public virtual bool IsLeftSortable()
		{
			return mLeftSortable;
		}

		public virtual bool IsRightSortable()
		{
			return mRightSortable;
		}

		public virtual otString GetLeftSortingColName()
		{
			if (mLeftSortable && (mLeftSortingColName == null))
			{
				// Formatted on first request from the mapping column, for example "post_id" gives
				// "post_id_sort_index". The method returns null while the side is not sortable.
				mLeftSortingColName = otString.StringWithFormat("%1$@_sort_index", new object[]{mLeftMappingColName.ToPlatformString()});
			}
			return mLeftSortingColName;
		}

		public virtual otString GetRightSortingColName()
		{
			if (mRightSortable && (mRightSortingColName == null))
			{
				mRightSortingColName = otString.StringWithFormat("%1$@_sort_index", new object[]{mRightMappingColName.ToPlatformString()});
			}
			return mRightSortingColName;
		}

		public virtual bool IsColForTableNameSortable(otString tableName)
		{
			bool retVal = false;
			if (tableName != null)
			{
				// The left side is tested first, so when both names match (a table related to
				// itself) the left value wins. A null or unmatched name yields false.
				if (tableName.Equals(mLeftTableName, true))
				{
					retVal = mLeftSortable;
				}
				else
				{
					if (tableName.Equals(mRightTableName, true))
					{
						retVal = mRightSortable;
					}
				}
			}
			return retVal;
		}
		
		public virtual otString GetMappingColNameBasedOnTableName(otString tableName)
		{
			otString retVal = null;
			if (tableName != null)
			{
				// As in IsColForTableNameSortable, the left side wins when both names match, and
				// an unmatched or null name returns null.
				if (tableName.Equals(mLeftTableName, true))
				{
					retVal = mLeftMappingColName;
				}
				else
				{
					if (tableName.Equals(mRightTableName, true))
					{
						retVal = mRightMappingColName;
					}
				}
			}
			return retVal;
		}

		public virtual otString GetMappingTableName()
		{
			return mMappingTableName;
		}
		
		public virtual otString GetLeftMappingColName()
		{
			return mLeftMappingColName;
		}
		
		public virtual otString GetRightMappingColName()
		{
			return mRightMappingColName;
		}

		public virtual otString GetLeftTableName()
		{
			return mLeftTableName;
		}

		public virtual otString GetRightTableName()
		{
			return mRightTableName;
		}

		public virtual bool IsManyToMany()
		{
			return mManyToMany;
		}

		public virtual bool IsManyToOne()
		{
			return mManyToOne;
		}

		public virtual bool IsOneToMany()
		{
			return mOneToMany;
		}

		public override long GetHash()
		{
			// Combines both names, so for a many-to-many pair, where the sides are ordered by
			// name, either argument order yields the same hash.
			if ((mLeftTableName != null) && (mRightTableName != null))
			{
				return mLeftTableName.GetHash(mRightTableName.GetHash());
			}
			return base.GetHash();
		}
    }
}
