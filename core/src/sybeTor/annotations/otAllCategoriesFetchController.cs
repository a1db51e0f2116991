using System.Linq;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.annotations
{
    /// <summary>
    /// Defines a fetch controller to get results from a table    
    /// </summary>
    internal class otAllCategoriesFetchController : otFetchController
    {
        #region Public Properties
        #endregion Public Properties
		
        #region Other Methods
        void convHelper()
        {}
		
        #endregion Other Methods
        #region Static Variables Declarations
        #endregion Static Variables Declarations

        #region Instance Variables Declarations
			private otAnnotationManager mContextManager;
			private otAnnotationCategory mCategoryInTransit;
			private otMutableArray<otAnnotationCategory> mCategories;
			private otMutableArray<otInt64> mDepths;
        #endregion Instance Variables Declarations


        #region Constructors
		public static otAllCategoriesFetchController CreateWithCategoryInTransit(otAnnotationCategory categoryInTransit)
		{
			return new otAllCategoriesFetchController(categoryInTransit, otAnnotationManager.Instance(), otAnnotationCategory.TableName());
		}
		
		private otAllCategoriesFetchController(otAnnotationCategory categoryInTransit, otAnnotationManager context, otString tableName) : base(context, tableName)
		{
			mContextManager = otAnnotationManager.Instance();
			mCategoryInTransit = categoryInTransit;
			mDepths = new otMutableArray<otInt64>();
			mCategories = new otMutableArray<otAnnotationCategory>();
		}
        #endregion Constructors

        #region Static Model Initialization Methods
        #endregion Static Model Initialization Methods

        #region Static Management Methods
        #endregion Static Management Methods

        #region Instance Management Methods
		
		/// <summary>
		/// Depth-first walk: each child is added right after its parent, followed by all of its own
		/// children, so rows come out in tree order. Children of one parent are sorted by name.
		/// Example: root at depth 0, then child A at depth 1, A's child at depth 2, then child B at
		/// depth 1.
		/// </summary>
		private void processCategoryAtDepth(long categoryId, int depth)
		{
			otInt64 childDepth = new otInt64(depth + 1);
			otFetchRequest request = new otFetchRequest();
			request.SetTableName(otAnnotationCategory.TableName());

			otMutableString predArgs = otMutableString.CreateMutableString();
			predArgs.Append("parent_category_id");
			// The rowid check drops a category that names itself as its parent, which would
			// otherwise recurse without end.
			predArgs.Append(" = ? AND ");
			predArgs.Append("parent_category_id");
			predArgs.Append(" <> rowid");
			otSQLArgs args = new otSQLArgs();
			args.AddInt64(categoryId);

			otFetchPredicate predicate = new otFetchPredicate(predArgs, args);
			request.SetPredicate(predicate);

			otString sortOrder = otString.CreateString("name");
			otMutableArray<otString> sortDescriptors = new otMutableArray<otString>();
			sortDescriptors.Append(sortOrder);
			request.SetSortDescriptors(sortDescriptors);

			if(mDataContext != null)
			{
				otArray<otInt64> childIDs = mDataContext.PerformFetchRequest(request);
				if(childIDs != null)
				{
					for(int i = 0, total = childIDs.Length(); i < total; i++)
					{
						otInt64 childID = childIDs.GetAt(i);
						if(childID != null)
						{
							otAnnotationCategory childCategory = mContextManager.CreateExistingManagedCategoryHavingId(childID.GetValue());
							if(childCategory != null)
							{
								// Skipping the category in transit also skips its whole subtree,
								// so a category cannot be listed as a place under itself or its
								// own descendants.
								if((mCategoryInTransit == null) || 
								   (childCategory.GetObjectId() != mCategoryInTransit.GetObjectId()))
								{
									mCategories.Append (childCategory);
									mDepths.Append(childDepth);
									// The recursion only ends when there are no more children; a
									// cycle longer than one row is not detected here.
									processCategoryAtDepth(childID.GetValue(), (int)childDepth.GetValue());
								}
							}
						}				
					}
				}
			}
		}

		public override void ReloadData()
		{
			// Both lists are cleared together because row i of mCategories always matches row i of
			// mDepths.
			mDepths.Clear();
			mCategories.Clear();
			// Category id 1 is taken as the root; if it does not exist the list stays empty.
			otAnnotationCategory rootCategory = mContextManager.CreateExistingManagedCategoryHavingId(1);
			if(rootCategory != null)
			{
				otInt64 initDepth = new otInt64(0);
				mCategories.Append(rootCategory);
				mDepths.Append(initDepth);
				processCategoryAtDepth(1, (int)initDepth.GetValue());
			}
		}

		public override void RowInTableChanged(core.talleVia.types.otString tableName, long rowid)
		{
			// Any change to a watched row rebuilds the whole tree rather than updating one row.
			ReloadData();
		}


		/// <summary>
		/// Returns the number of sections of the table
		/// </summary>
		/// <returns>Number of sections of the table</returns>
		public override int GetTotalSections()
		{
			// All categories sit in one section, so the section argument is ignored by the row
			// accessors below.
			return 1;
		}

		/// <summary>
		/// Returns the number of rows in the table for the specified section
		/// </summary>
		/// <returns>Number of rows in the table of the specified section</returns>
		/// <param name="section">Section in the table to count the number of rows</param>
		public virtual int GetTotalRowsInSection(int section)
		{
			return mCategories.Length();
		}

		/// <summary>
		/// Gets the depth at row at the specified section.        
		/// </summary>
		/// <returns>the depth at row at the specified section</returns>
		/// <param name="section">Section in the table</param>
        /// <param name="row">Row in the table</param>
		public virtual int GetDepthAt(int section, int row)
		{
			// The row must be below GetTotalRowsInSection, since depths are read by position.
			return (int)(mDepths.GetAt(row).GetValue());
		}

		/// <summary>
		/// Gets the category at row at the specified section.        
		/// </summary>
		/// <returns>The category item at row at the specified section</returns>
		/// <param name="section">Section in the table</param>
        /// <param name="row">Row in the table</param>
		public virtual otAnnotationCategory GetCategoryAt(int section, int row)
		{
			return mCategories.GetAt(row);
		}

        /// <summary>
        /// Gets the resulting IDs for the specified table section.        
        /// </summary>
        /// <returns>The IDs for the specified section</returns>
        /// <param name="section">Section in the table</param>
        public virtual otArray<otInt64> GetResultIdsForSection(int section)
        {
			return null;
        }

        /// <summary>
        /// Gets the section value as string at the specified section.        
        /// </summary>
        /// <returns>The section value as string</returns>
        /// <param name="section">Section in the table</param>
        public virtual otString GetSectionValueAsString(int section)
        {
            return null;
        }
        #endregion Instance Management Methods
    }
}
