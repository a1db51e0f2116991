/*
 * Models sync dependencies between tables as a tree of nodes. Each node holds a table name, a list
 * of child nodes, and a parallel list naming the column that links each child. addDependency is
 * the main entry point. It first breaks any loop the new link would form by walking up the parent
 * chain, then replaces an existing link to the same table and column, appends the new pair, and
 * sets the child's back-link only when this node counts as rooted. Every search of the child list
 * matches nodes by table name rather than by reference.
 */
using System;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.otData.syncservice
{
	internal class otSyncDependencyGraph : otObject
	{
		private otString mTableName;
		private otMutableArray<otObject> mChildren; // a collection of otSyncDependencyGraph objects
		private otMutableArray<otObject> mChildrenRefColNames; // a collection of column names that map to each child table
		/// <summary>
		/// Back-link to the node whose child list holds this one. addDependency sets it only under
		/// a rooted parent, so a listed child can still have null here.
		/// </summary>
		private otSyncDependencyGraph mParent;
		private bool mIsRoot;
		
		private void convHelper() 
		{
		}
		
		/// <summary>
		/// Both lists start null and are created on the first addDependency, clear or copy call.
		/// Every reader checks for null, so a new node reports zero children.
		/// </summary>
		public otSyncDependencyGraph()
		{
			mChildren = null;
			mTableName = null;
			mChildrenRefColNames = null;
			mParent = null;
			mIsRoot = false;
		}
		
		public virtual void SetTableName(otString tableName)
		{
			if (mTableName != tableName)
			{
				mTableName = null;
				mTableName = tableName;
			}
		}
        
		public virtual void SetTableName(string tableName)
		{
			otString string_tableName = otString.CreateString(tableName);
			SetTableName(string_tableName);
			string_tableName = null;
		}
		
		public virtual otString GetTableName()
		{
			return mTableName;
		}
		
		public virtual int getTotalChildren()
		{
			int total = 0;
			if (mChildren != null)
			{
				total = mChildren.Length();
			}
			return total;
		}
		
		/// <summary>
		/// Returns null for a negative or out-of-range index or an empty node; index i pairs with
		/// getChildRefColNameAt(i).
		/// </summary>
		public virtual otSyncDependencyGraph getChildAt(int index)
		{
			otSyncDependencyGraph child = null;
			if (mChildren != null && index >= 0 && index < mChildren.Length())
			{
				child = mChildren.GetAt(index) as otSyncDependencyGraph;
			}
			return child;
		}
		
		public virtual otString getChildRefColNameAt(int index)
		{
			otString refColName = null;
			if (mChildrenRefColNames != null && index >= 0 && index < mChildrenRefColNames.Length())
			{
				refColName = mChildrenRefColNames.GetAt(index) as otString;
			}
			return refColName;
		}
		
		/// <summary>
		/// Walks up from this node looking for the node whose parent is child, which means child is
		/// already an ancestor and linking it below would close a loop. That node is removed from
		/// child's list, its own children are re-added to child's parent (they are dropped if child
		/// has no parent), and its parent link is cleared.
		/// </summary>
		private void removeChildFromHierarchy(otSyncDependencyGraph child)
		{
			if (child != null && mParent != null)
			{
				if (mParent == child)
				{
					otSyncDependencyGraph originalParent = mParent.getParent();
					
					// remove this from the original parent
					mParent.removeChild(this);
					
					// add all the child to the original parent
					otSyncDependencyGraph snapshot = new otSyncDependencyGraph();
					snapshot.copy(this);
					int totalChildren = snapshot.getTotalChildren();
					for (int i = 0; i < totalChildren && originalParent != null; i++)
					{
						otSyncDependencyGraph child2 = snapshot.getChildAt(i);
						otString colName = snapshot.getChildRefColNameAt(i);
						
						originalParent.addDependency(child2, colName);
					}
					
					// clear the parent
					setParent(null);
				}
				else
				{
					mParent.removeChildFromHierarchy(child);
				}
			}
		}
		
		public virtual void addDependency(otSyncDependencyGraph child, string refColName)
		{
			otString string_refColName = otString.CreateString(refColName);
			addDependency(child, string_refColName);
			string_refColName = null;
		}
		
		public virtual void addDependency(otSyncDependencyGraph child, otString refColName)
		{
			if (child != null && refColName != null)
			{
				// Runs before anything is appended, so a link that would make child its own
				// ancestor is undone first.
				removeChildFromHierarchy(child);
				
				if (mChildren == null)
				{
					mChildren = new otMutableArray<otObject>();
				}
				
				if (mChildrenRefColNames == null)
				{
					mChildrenRefColNames = new otMutableArray<otObject>();
				}
				
				// first find out how many children
				int childrenCount = mChildren.Length();
				
				// loop through each child checking to see if it needs to be removed
				for (int i = 0; i < childrenCount; i++)
				{
					otSyncDependencyGraph child2 = mChildren.GetAt(i) as otSyncDependencyGraph;
					otString colName = mChildrenRefColNames.GetAt(i) as otString;
					
					if (child2 != null && child.GetTableName() != null && child.GetTableName().Equals(child2.GetTableName(), true) &&
					   colName != null && colName.Equals(refColName, true))
					{
						mChildren.RemoveAt(i);
						mChildrenRefColNames.RemoveAt(i);
						break;
					}
				}
				
				// Child and column are appended as a pair; both lists must stay the same length so
				// index i in one matches index i in the other.
				mChildren.Append(child);
				
				// isRooted checks this node's own root flag if it has no parent, otherwise only
				// its direct parent's flag, so the back-link is set just for a parentless root or
				// a node directly under a root.
				if (isRooted())
				{
					// The child is taken out of another parent's list first, if that parent still
					// lists its table name, so it is not listed under two parents.
					if (child.getParent() != null && child.getParent() != this && child.getParent().hasChild(child))
					{
						child.getParent().removeChild(child);
					}
					child.setParent(this);
				}
				
				// now add column being referenced to the column name list
				otString colName2 = otString.CreateString(refColName);
				mChildrenRefColNames.Append(colName2);
				colName2 = null;
			}
		}
		
		private bool isRooted()
		{
			if (mParent == null) return mIsRoot;
			return mParent.isRoot();
		}
		
		public virtual bool hasDependency(otSyncDependencyGraph child, string refColName)
		{
			otString string_refColName = otString.CreateString(refColName);
			bool depends = hasDependency(child, string_refColName);
			string_refColName = null;
			return depends;
		}
		
		/// <summary>
		/// True only when both table name and column match; hasChild ignores the column.
		/// </summary>
		public virtual bool hasDependency(otSyncDependencyGraph child, otString refColName)
		{
			bool depends = false;
			if (child != null && refColName != null && mChildren != null && mChildrenRefColNames != null)
			{
				// first find out how many children
				int childrenCount = mChildren.Length();
				
				// loop through each child checking for a match
				for (int i = 0; i < childrenCount; i++)
				{
					otSyncDependencyGraph child2 = mChildren.GetAt(i) as otSyncDependencyGraph;
					otString colName = mChildrenRefColNames.GetAt(i) as otString;
					
					if (child2 != null && child.GetTableName() != null && child.GetTableName().Equals(child2.GetTableName(), true) &&
					   colName != null && colName.Equals(refColName, true))
					{
						depends = true;
						break;
					}
				}
			}
			return depends;
		}
		
		/// <summary>
		/// Matches on table name alone, so a link to that table on any column counts.
		/// </summary>
		public virtual bool hasChild(otSyncDependencyGraph child)
		{
			bool found = false;
			if (child != null && mChildren != null)
			{
				// first find out how many children
				int childrenCount = mChildren.Length();
				
				// loop through each child checking for a match
				for (int i = 0; i < childrenCount; i++)
				{
					otSyncDependencyGraph child2 = mChildren.GetAt(i) as otSyncDependencyGraph;
					
					if (child2 != null && child.GetTableName() != null && child.GetTableName().Equals(child2.GetTableName(), true))
					{
						found = true;
						break;
					}
				}
			}
			return found;
		}
		
		public virtual void removeDependency(otSyncDependencyGraph child, string refColName)
		{
			otString string_refColName = otString.CreateString(refColName);
			removeDependency(child, string_refColName);
			string_refColName = null;
		}
		
		public virtual void removeDependency(otSyncDependencyGraph child, otString refColName)
		{
			if (child != null && refColName != null && mChildren != null && mChildrenRefColNames != null)
			{
				// The parent link is cleared before the search, so it is cleared even when no
				// matching pair is found.
				child.setParent(null);
				
				// first find out how many children
				int childrenCount = mChildren.Length();
				
				// loop through each child checking to see if it needs to be removed
				for (int i = 0; i < childrenCount; i++)
				{
					otSyncDependencyGraph child2 = mChildren.GetAt(i) as otSyncDependencyGraph;
					otString colName = mChildrenRefColNames.GetAt(i) as otString;
					
					if (child2 != null && child.GetTableName() != null && child.GetTableName().Equals(child2.GetTableName(), true) && 
					   colName != null && colName.Equals(refColName, true))
					{
						mChildren.RemoveAt(i);
						mChildrenRefColNames.RemoveAt(i);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Removes only the first entry with the same table name, whatever its column. It clears
		/// that entry's back-link only if it points here.
		/// </summary>
		public virtual void removeChild(otSyncDependencyGraph child)
		{
			if (child != null && mChildren != null)
			{
				int childrenCount = mChildren.Length();
				for (int i = 0; i < childrenCount; i++)
				{
					otSyncDependencyGraph child2 = mChildren.GetAt(i) as otSyncDependencyGraph;
					
					if (child2 != null && child.GetTableName() != null && child2.GetTableName() != null && 
					   child.GetTableName().Equals(child2.GetTableName(), true))
					{
						if (child2.getParent() == this)
						{
							child2.setParent(null);
						}
						
						mChildren.RemoveAt(i);
						mChildrenRefColNames.RemoveAt(i);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Leaves both lists allocated and empty rather than null, and drops the parent and the
		/// root flag.
		/// </summary>
		public virtual void clear()
		{
			mTableName = null;
			
			if (mChildren != null)
			{
				mChildren.Clear();
			}
			else
			{
				mChildren = new otMutableArray<otObject>();
			}
			
			if (mChildrenRefColNames != null)
			{
				mChildrenRefColNames.Clear();
			}
			else
			{
				mChildrenRefColNames = new otMutableArray<otObject>();
			}
			
			mParent = null;
			mIsRoot = false;
		}
		
		/// <summary>
		/// Shallow copy: child nodes are shared with src, and the parent and root flag are taken
		/// over. Pairs where the child or column is null are skipped, so indices can differ from
		/// src.
		/// </summary>
		public virtual void copy(otSyncDependencyGraph src)
		{
			clear();
			
			if (src != null)
			{
				SetTableName(src.mTableName);
				mIsRoot = src.isRoot();
				mParent = src.getParent();
				
				if (mChildren == null)
				{
					mChildren = new otMutableArray<otObject>();
				}
				if (mChildrenRefColNames == null)
				{
					mChildrenRefColNames = new otMutableArray<otObject>();
				}
				
				// now copy children
				int totalChildren = src.getTotalChildren();
				for (int i = 0; i < totalChildren; i++)
				{
					otSyncDependencyGraph child = src.getChildAt(i);
					otString childCol = src.getChildRefColNameAt(i);
					
					if (child != null && childCol != null)
					{
						mChildren.Append(child);
						
						otString childCol2 = otString.CreateString(childCol);
						mChildrenRefColNames.Append(childCol2);
						childCol2 = null;
					}
				}
			}
		}
		
		public virtual bool isRoot()
		{
			return mIsRoot;
		}
		
		public virtual otSyncDependencyGraph getParent()
		{
			return mParent;
		}
		
		public virtual void setIsRoot(bool isRoot)
		{
			mIsRoot = isRoot;
		}
		
		public virtual void setParent(otSyncDependencyGraph parent)
		{
			if (mParent != parent)
			{
				mParent = null;
				mParent = parent;
			}
		}
	}
}
