/*
 * Holds the table models of a data model, looked up by name or walked in insertion order, and
 * derives from them a sync dependency graph. AddTable fills both the name dictionary and the
 * ordered array that the other methods read. GetAllTableNames lists the tables and then adds the
 * mapping table names of many-to-many relationships. GetDependencyGraph builds the graph from the
 * syncable tables and their relationships on the first call, caches it in mDependencyGraph and
 * returns the cached graph afterwards, so every table should be added before that first call.
 */
using core.talleVia.exception;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.syncservice;

namespace core.otData.managedData
{
	internal class otDataModel : otObject
	{
		/// <summary>
		/// Type codes whose values are distinct powers of two.
		/// </summary>
		internal static int MODEL_TYPE_STRING = 1;
		internal static int MODEL_TYPE_INT64 = 2;
		internal static int MODEL_TYPE_DOUBLE = 4;

		/// <summary>
		/// The dictionary and the array hold the same tables only because AddTable writes to both
		/// of them.
		/// </summary>
		protected otDictionary mTablesDictionary;
		protected otMutableArray<otTableModel> mTables;
		/// <summary>
		/// Built lazily by GetDependencyGraph and never cleared by the methods here, so tables
		/// added after the first build are missing from it.
		/// </summary>
		protected otSyncDependencyGraph mDependencyGraph;

		private void convHelper()
		{
			mTablesDictionary = new otDictionary();
			mTables = new otMutableArray<otTableModel>();
			mDependencyGraph = null;
		}

		public otDataModel ()
		{
			convHelper();
		}

		/// <summary>
		/// Adding a repeated name appends the table to mTables again, while the dictionary keeps
		/// whatever SetValueForKey stores for that key.
		/// </summary>
		public virtual void AddTable(otTableModel table)
		{
			mTablesDictionary.SetValueForKey(table.GetTableName(), table);

			mTables.Append(table);
		}

		public virtual otTableModel GetTableModel(otString tableName)
		{
			return mTablesDictionary.GetValueForKey(tableName) as otTableModel;
		}

		public virtual otArray<otTableModel> GetTableModels()
		{
			return mTables;
		}

		public virtual otArray<otString> GetAllTableNames()
		{
			otMutableArray<otString> retVal = new otMutableArray<otString>();

			otArray<otTableModel> tableModels = GetTableModels();
			if (tableModels != null)
			{
				for (int i = 0; i < tableModels.Length(); ++i)
				{
					otTableModel tableModel = tableModels.GetAt(i);
					if (tableModel != null)
					{
						retVal.Append(tableModel.GetTableName());

						otArray<otTableModelRelationship> relationships = tableModel.GetAllRelationships();
						if (relationships != null)
						{
							for (int j = 0; j < relationships.Length(); ++j)
							{
								otTableModelRelationship curRel = relationships.GetAt(j);
								// A mapping name is taken only from the side whose destination
								// name sorts before its own. This keeps a pair whose relationship
								// is declared on both tables from listing the same mapping table
								// twice.
								if (curRel != null && curRel.IsManyToMany() && (curRel.GetDestinationTable().GetTableName().Compare(tableModel.GetTableName()) < 0))
								{
									otString mappingTableName = curRel.GetToManyInverseMappingTableName();
									if (mappingTableName != null)
									{
										retVal.Append(mappingTableName);
									}
								}
							}
						}
					}
				}
			}

			return retVal;
		}

		public virtual otSyncDependencyGraph GetDependencyGraph()
		{
			if (mDependencyGraph == null)
			{
				otArray<otTableModel> tables = GetTableModels();
				mDependencyGraph = new otSyncDependencyGraph();
				// The root node ties every syncable table and every many-to-many mapping node into
				// one graph.
				mDependencyGraph.setIsRoot(true);

				// Edges attached directly to the root carry this "null" text in place of a real
				// column name.
				otString null_string = otString.CreateString("null");
				for (int i = 0, l = tables.Length(); i < l; i++)
				{
					otTableModel t = tables.GetAt(i);

					// A non-syncable table gets no node, and its relationships are skipped
					// entirely.
					if (t.IsSyncable())
					{
						otSyncDependencyGraph t_node = t.GetDependencyGraphNode();
						mDependencyGraph.addDependency(t_node, null_string);

						otArray<otTableModelRelationship> rels = t.GetAllRelationships();
						if (rels != null && rels.Length() > 0)
						{
							for (int j = rels.Length(), k = 0; k < j; k++)
							{
								otTableModelRelationship curr_rels = rels.GetAt(k);
								if (curr_rels != null)
								{
									otTableModel dest = curr_rels.GetDestinationTable();

									if (curr_rels.IsManyToMany())
									{
										// Here t is already known to be syncable, so the test
										// reduces to the destination being non-syncable. With dest
										// syncable=false, the outer condition is true and the
										// inner one (false || true) is true, so the exception is
										// thrown.
										if (!dest.IsSyncable() || !t.IsSyncable())
										{
											if (dest.IsSyncable() || t.IsSyncable())
											{
												throw new otBadDataModelException("This Data Model has a bad association between syncable and non-syncable tables.");
											}
										}
									}

									otTableModelRelationship inverse = curr_rels.GetInverseRelationship();
									// Only a to-many relationship that has both a destination and
									// an inverse adds edges; one without an inverse adds nothing.
									if (curr_rels.IsToMany() && (dest != null) && (inverse != null))
									{
										if (curr_rels.IsManyToMany())
										{
											// A many-to-many relationship gets its own node, named
											// after the mapping table. It depends on both table
											// nodes, each through the id column that the mapping
											// table uses for that side.
											otSyncDependencyGraph mapping = new otSyncDependencyGraph();
											mapping.SetTableName(curr_rels.GetToManyInverseMappingTableName());

											mapping.addDependency(dest.GetDependencyGraphNode(), inverse.GetToManyAndInverseMappingTableIdColName());
											mapping.addDependency(t.GetDependencyGraphNode(), curr_rels.GetToManyAndInverseMappingTableIdColName());

											mDependencyGraph.addDependency(mapping, null_string);
											mapping = null;
										}
										else if (curr_rels.IsOneToMany())
										{
											// For one-to-many, the node of the destination table
											// (the many side) gets a dependency on the source
											// table's node through the relationship's id column.
											otSyncDependencyGraph many_node = dest.GetDependencyGraphNode();

											otString primary_col = curr_rels.GetToManyAndInverseMappingTableIdColName();
											many_node.addDependency(t.GetDependencyGraphNode(), primary_col);
										}
									}
									else if (curr_rels.IsOneToOne() && (dest != null))
									{
										// For one-to-one, the source node depends on the
										// destination node through a column named from
										// StringWithSingularFormOfWord of the destination name
										// with "_id" appended.
										otSyncDependencyGraph one_node = t.GetDependencyGraphNode();

										otMutableString dest_foreign_col = otString.StringWithSingularFormOfWord(dest.GetTableName()).ToOTMutableString();
										dest_foreign_col.Append("_id", -1);

										one_node.addDependency(dest.GetDependencyGraphNode(), dest_foreign_col.ToOTString());
									}
								}
							}
						}
					}
				}
				null_string = null;
			}
			return mDependencyGraph;
		}
	}
}
