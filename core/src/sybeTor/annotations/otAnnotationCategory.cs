/*
 * Maps one row of the annotation_categories table to a managed object with name, user sort index
 * and parent id columns, described by a static table model that is built on first use. Categories
 * form a tree through parent_category_id: the subcategory queries select rows whose parent is this
 * id, the parent lookup follows the stored id, and Depth walks the chain upward in SQL. Category
 * objects are obtained from the manager's CreateExistingManagedCategoryHavingId rather than
 * constructed here. The interface members run the synchronous methods on Task.Run, and annotation
 * listing delegates to otAnnotationFetchController with a type bitmask.
 */
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using core.pelmeTia;

namespace core.sybeTor.annotations
{
	internal class otAnnotationCategory : otManagedData, IAnnotationCategory
	{
		/// <summary>
		/// Manager given to the constructor; when it is null, GetSubCategoryNamed,
		/// GetParentCategory and GetSubCategories return null without running any query.
		/// </summary>
		private otAnnotationManager mManager;

		public string Name
		{
			get { return (string)GetName(); }
			// The column is written, then Save is called, and only then is the change announced,
			// so listeners run after the save attempt.
			set
			{
				SetName(value);
				Save();
				RaisePropertyChanged("Name");
			}
		}

		#region IAnnotationCategory Members
		/// <summary>
		/// The cast means only otAnnotation implementations are accepted; any other IAnnotation
		/// makes the task fault with InvalidCastException.
		/// </summary>
		Task<bool> IAnnotationCategory.AddManagedAnnotationAsync(IAnnotation annotation)
		{
			return Task.Run(() => AddManagedAnnotation((otAnnotation)annotation));
		}

		Task IAnnotationCategory.SetParentCategoryIdAsync(long parentId)
		{
			return Task.Run(() => SetParentCategoryId(parentId));
		}

		Task<IAnnotationCategory> IAnnotationCategory.GetParentCategoryAsync()
		{
			return Task.Run(() => (IAnnotationCategory)GetParentCategory());
		}

		public long Depth
		{
			get
			{
				// The recursive CTE starts at this row's id and repeatedly adds each id's parent
				// id; UNION drops repeats, so a cycle in the parent chain still terminates. The
				// count keeps only rows whose parent is not -1, so with A (parent -1), B under A
				// and C under B, from C the set is {C, B, A, -1} and Depth is 2: C and B count, A
				// is excluded and -1 matches no row.
				var sQuery = $@"
                    WITH RECURSIVE
                      in_cat(n) AS (
                        VALUES({mObjectId})
                        UNION
                        SELECT {ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR} FROM {TableName()}, in_cat
                        WHERE id=in_cat.n
                      )

                    SELECT count(*)
                    FROM {TableName()}
                    WHERE id IN in_cat
                      AND {ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR} != -1
                ";

				var cs = mManagedDataContext.GetAccessor().GetDatabase().CreateRowsArrayFromQueryNonVirtualized(sQuery, null);
				// No result row yields a depth of 0.
				var r = cs.FirstOrDefault();
				return r == null
					? 0
					: r.GetValueAsIntegerForColumnAtIndex(0);
			}
		}

		IAnnotationCategory IAnnotationCategory.GetSubCategoryNamed(string name)
		{
			return (IAnnotationCategory)GetSubCategoryNamed((otMutableString)name);
		}

		public virtual Task<IList<IAnnotationCategory>> GetSubcategoriesAsync()
		{
			return Task.Run(() => GetSubCategories().SafeToList<otAnnotationCategory, IAnnotationCategory>(false));
		}

		public Task<IList<IAnnotation>> GetAnnotationsAsync(long type, string brushId)
		{
			// Finds this category's annotations whose type id shares at least one bit with type,
			// optionally limited to one highlighter; only section 0 of the fetch is read.
			return Task.Run(
				() =>
				{
					var recordIdReturn = new otAnnotationFetchController(otAnnotationManager.Instance());
					// The bitwise & makes type a mask: with type 6, annotations of type id 2 or 4
					// match but type id 1 does not.
					var sql = $"{"annotation_type_id"} & ? AND {otAnnotation.GetCategoryMappingColumnName()} = ?";
					var sqlArgs = new otSQLArgs();
					sqlArgs.AddInt64(type);
					sqlArgs.AddInt64(GetObjectId());
					if (!string.IsNullOrWhiteSpace(brushId))
					{
						sql += $" AND {otAnnotation.GetHighlighterMappingColumnName()} = ?";
						// A non-numeric brushId throws FormatException inside the task, surfacing
						// when the task is awaited.
						sqlArgs.AddInt64(long.Parse(brushId));
					}
					recordIdReturn.SetPredicate((otString)sql, sqlArgs);
					var annos = recordIdReturn.GetResultsAsAnnotationsForSection(0);
					return annos.SafeToList<otAnnotation, IAnnotation>(false);
				});
		}

		#endregion

		internal const string ANNOTATION_CATEGORY_TABLE_NAME_WCHAR = "annotation_categories";

		/// <summary>
		/// Each column has a numeric id and a name; the accessors below address columns by name.
		/// </summary>
		internal const long ANNOTATION_CATEGORY_NAME_COL_ID = 1;
		internal const string ANNOTATION_CATEGORY_NAME_COL_WCHAR = "name";
		internal const long ANNOTATION_CATEGORY_USER_SORT_INDEX_COL_ID = 2;
		internal const string ANNOTATION_CATEGORY_USER_SORT_INDEX_COL_WCHAR = "user_sort_index";
		internal const long ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_ID = 3;
		internal const string ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR = "parent_category_id";

		/// <summary>
		/// Filled by TableModel(); GetTableName reads it directly, which works because the
		/// constructor's base call runs TableName() first and so builds the model.
		/// </summary>
		internal static otTableModel mTableModel;

		internal virtual otString GetName()
		{
			return getStringAtColumnNamed(otAnnotationCategory.ANNOTATION_CATEGORY_NAME_COL_WCHAR);
		}

		internal virtual void SetName(otString Name)
		{
			putStringAtColumnNamed(otAnnotationCategory.ANNOTATION_CATEGORY_NAME_COL_WCHAR, Name);
		}

		internal virtual void SetName(String Name)
		{
			otString NameOString = otString.CreateString(Name);
			this.SetName(NameOString);
			NameOString = null;
		}

		internal virtual long GetUserSortIndex()
		{
			return this.getInt64AtColumnNamed(ANNOTATION_CATEGORY_USER_SORT_INDEX_COL_WCHAR);
		}

		internal virtual void SetUserSortIndex(long UserSortIndex)
		{
			this.putInt64AtColumnNamed(ANNOTATION_CATEGORY_USER_SORT_INDEX_COL_WCHAR, UserSortIndex);
		}

		internal virtual long GetParentCategoryId()
		{
			return this.getInt64AtColumnNamed(ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR);
		}

		internal virtual void SetParentCategoryId(long ParentCategoryId)
		{
			this.putInt64AtColumnNamed(ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR, ParentCategoryId);
		}

		/// <summary>
		/// A null manager passes a null data context to the base class as well.
		/// </summary>
		public otAnnotationCategory(long iuid, otAnnotationManager manager) : base(iuid, TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
		{
			this.mManager = manager;
		}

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
			// Name is a required string; user_sort_index and parent_category_id are optional int64
			// columns with defaults 99999 and 1.
			if (mTableModel == null)
			{
				mTableModel = new otTableModel(otAnnotationCategory.ANNOTATION_CATEGORY_TABLE_NAME_WCHAR);
				otTableModelAttribute nameAttribute = new otTableModelAttribute();
				nameAttribute.SetName(otAnnotationCategory.ANNOTATION_CATEGORY_NAME_COL_WCHAR);
				nameAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				nameAttribute.SetOptional(false);
				nameAttribute.SetUnique(false);
				mTableModel.AddAttribute(nameAttribute);
				nameAttribute = null;
				otTableModelAttribute sortIndexAttribute = new otTableModelAttribute();
				sortIndexAttribute.SetName(otAnnotationCategory.ANNOTATION_CATEGORY_USER_SORT_INDEX_COL_WCHAR);
				sortIndexAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				sortIndexAttribute.SetOptional(true);
				sortIndexAttribute.SetDefaultValue(99999);
				sortIndexAttribute.SetUnique(false);
				mTableModel.AddAttribute(sortIndexAttribute);
				sortIndexAttribute = null;
				otTableModelAttribute parentIdAttribute = new otTableModelAttribute();
				parentIdAttribute.SetName(otAnnotationCategory.ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR);
				parentIdAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				parentIdAttribute.SetOptional(true);
				parentIdAttribute.SetDefaultValue(1);
				parentIdAttribute.SetUnique(false);
				mTableModel.AddAttribute(parentIdAttribute);
				parentIdAttribute = null;
			}
			return mTableModel;
		}

		/// <summary>
		/// Returns false for a null annotation; otherwise returns the association result from the
		/// manager singleton, not from mManager.
		/// </summary>
		public virtual bool AddManagedAnnotation(otAnnotation annotation)
		{
			bool isAssoc = false;
			if (annotation != null)
			{
				isAssoc = otAnnotationManager.Instance().AssociateManagedDataObjects(this, (otManagedData)annotation);
			}
			return isAssoc;
		}

		/// <summary>
		/// Finds a direct child whose name matches with LIKE, so % and _ in name act as wildcards;
		/// without a sort order, the first returned id decides which of several matches is used.
		/// </summary>
		public virtual otAnnotationCategory GetSubCategoryNamed(otMutableString name)
		{
			otAnnotationCategory category = null;
			if ((this.mManager != null) && (name != null))
			{
				otFetchRequest fetchRequest = new otFetchRequest();
				fetchRequest.SetTableName(TableName());

				otMutableString predicateString = otMutableString.CreateMutableString();
				predicateString.Append(ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR, -1);
				predicateString.Append(" = ? AND ", -1);
				predicateString.Append(ANNOTATION_CATEGORY_NAME_COL_WCHAR, -1);
				predicateString.Append(" LIKE ?", -1);
				otSQLArgs predicateArgs = new otSQLArgs();
				predicateArgs.AddInt64(this.GetObjectId());
				predicateArgs.AddString(name.ToOTString());
				otFetchPredicate predicate = new otFetchPredicate(predicateString, predicateArgs);

				fetchRequest.SetPredicate(predicate);

				otManagedDataContext context = this.mManager.GetManagedDataContext();
				if (context != null)
				{
					otArray<otInt64> ids = context.PerformFetchRequest(fetchRequest);
					// Null is returned when the context is missing or the fetch finds no id.
					if ((ids != null) && (ids.Length() > 0))
					{
						otInt64 categoryId = ids.GetAt(0);
						otAnnotationManager man = this.mManager;
						if (categoryId != null)
						{
							category = man.CreateExistingManagedCategoryHavingId(categoryId.GetValue());
						}
					}
				}
				fetchRequest = null;
				predicateArgs = null;
				predicate = null;
			}
			return category;
		}

		/// <summary>
		/// The stored parent id goes to the manager unchanged, including -1 for a top-level row;
		/// what comes back for that id is up to the manager.
		/// </summary>
		public virtual otAnnotationCategory GetParentCategory()
		{
			otAnnotationCategory category = null;
			if (this.mManager != null)
			{
				long parentId = this.GetParentCategoryId();
				category = this.mManager.CreateExistingManagedCategoryHavingId(parentId);
			}
			return category;
		}

		/// <summary>
		/// Lists direct children sorted by name ascending; returns null, not an empty array, when
		/// nothing matches or no child object could be created, so callers must check for null.
		/// </summary>
		public virtual otArray<otAnnotationCategory> GetSubCategories()
		{
			otMutableArray<otAnnotationCategory> results = null;
			if (this.mManager != null)
			{
				otFetchRequest fetchRequest = new otFetchRequest();
				fetchRequest.SetTableName(TableName());

				otMutableString predicateString = otMutableString.CreateMutableString();
				predicateString.Append(ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR, -1);
				predicateString.Append(" = ?", -1);
				otSQLArgs predicateArgs = new otSQLArgs();
				predicateArgs.AddInt64(this.GetObjectId());

				otMutableArray<otString> sortDescriptors = new otMutableArray<otString>();
				// The format puts the name column before ASC, giving the descriptor "name ASC".
				otString sortDescriptor = otString.StringWithFormat("%1$@ ASC", new object[1 ]{ otAnnotationCategory.ANNOTATION_CATEGORY_NAME_COL_WCHAR });
				sortDescriptors.Append(sortDescriptor);
                var predicate = new otFetchPredicate(predicateString, predicateArgs);

				fetchRequest.SetSortDescriptors(sortDescriptors);
				fetchRequest.SetPredicate(predicate);

				otAnnotationManager manager = this.mManager;
				otManagedDataContext context = this.mManager.GetManagedDataContext();
				if (context != null)
				{
					otArray<otInt64> ids = context.PerformFetchRequest(fetchRequest);
					if ((ids != null) && (ids.Length() > 0))
					{
						int count = ids.Length();
						for (int i = 0; i < count; i++)
						{
							otInt64 idTemp = ids.GetAt(i);
							if (idTemp != null)
							{
								otAnnotationCategory temp = manager.CreateExistingManagedCategoryHavingId(idTemp.GetValue());
								if (temp != null)
								{
									if (results == null)
									{
										results = new otMutableArray<otAnnotationCategory>();
									}
									results.Append(temp);
								}
								temp = null;
							}
						}
					}
				}
				fetchRequest = null;
				predicateArgs = null;
				predicate = null;
				predicateString = null;
				sortDescriptors = null;
			}
			return results;
		}

		/// <summary>
		/// Recurses up through GetParentCategory until it returns null, then appends separator and
		/// name at each level on the way back, so with '/' a root "Work" holding "Notes" gives
		/// "/Work/Notes", always with a leading separator.
		/// </summary>
		public virtual otMutableString GetFullPath(char separator)
		{
			otMutableString found = null;
			otAnnotationCategory parent = this.GetParentCategory();
			if (parent != null)
			{
				found = parent.GetFullPath(separator);
			}
			else
			{
				found = otMutableString.CreateMutableString();
			}
			found.Append(separator);
			found.Append((string)this.GetName(), -1);
			return found;
		}
	}
}
