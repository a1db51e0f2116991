/*
 * Serves table-of-contents rows from the EPUB's SQL-backed TOC index instead of parsing a
 * navigation document. Each instance stands for one node id, with -1 as the root. It loads that
 * node's children from the index on first use and caches them. Child nodes are new instances keyed
 * by the child item's index.
 */
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.navigation
{
	class otEPubSqlTOCNavigation : otObject, IDocumentNavigationNode
	{
		protected otEPubResource mEPub;

		protected long mNodeId;

		protected otArray<otEPubNavDataItem> mChildren;

		public static IDocumentNavigationNode CreateEPubSqlTOCNavigation(otEPubResource epub)
		{
			if (epub.GetTocIndex() == null)
			{
				return null;
			}
			return new otEPubSqlTOCNavigation(epub, -1L);
		}

		protected otEPubSqlTOCNavigation(otEPubResource epub, long nodeId)
		{
			mChildren = null;
			mEPub = epub;
			mNodeId = nodeId;
		}

		public virtual int GetNumberOfRows()
		{
			// The row count is asked of the index on every call rather than taken from the cached
			// children.
			otEPubTocIndex tocIndex = mEPub.GetTocIndex();
			if (tocIndex != null)
			{
				return tocIndex.GetChildrenCountFromId(mNodeId);
			}
			return 0;
		}

		public virtual otMutableString GetTitleForRow(long index)
		{
			otArray<otEPubNavDataItem> children = GetChildren();
			if (children != null && children.Length() > 0L && index >= 0L && index < children.Length())
			{
				return children.GetAt(index).getTitle();
			}
			return null;
		}

		public virtual otString GetAnchorForRow(long index)
		{
			return null;
		}

		public virtual long GetWordCountForRow(long index)
		{
			otArray<otEPubNavDataItem> children = GetChildren();
			if (children != null && children.Length() > 0L && index >= 0L && index < children.Length())
			{
				return children.GetAt(index).getWordCount();
			}
			return 0L;
		}

		public virtual otDocumentLocation GetLocationForRow(long index, otEPubAnchorIndex anchorIndex)
		{
			// The anchor index is not used here; locations come from the stored items.
			return GetLocationForRow(index);
		}

		public virtual otDocumentLocation GetLocationForRow(long index)
		{
			otArray<otEPubNavDataItem> children = GetChildren();
			if (children != null && children.Length() > 0L && index >= 0L && index < children.Length())
			{
				return children.GetAt(index).getLocation();
			}
			return null;
		}

		public virtual bool HasNodeForRow(long index)
		{
			otArray<otEPubNavDataItem> children = GetChildren();
			// A row has a nested node only when it is in range and its item is not marked as a
			// leaf.
			return children != null && children.Length() > 0L && index >= 0L && index < children.Length() && !children.GetAt(index).isLeaf();
		}

		public virtual IDocumentNavigationNode GetNodeForRow(long index)
		{
			otArray<otEPubNavDataItem> children = GetChildren();
			if (children != null && children.Length() > 0L && index >= 0L && index < children.Length())
			{
				long childNodeId = children.GetAt(index).getIndex();
				return new otEPubSqlTOCNavigation(mEPub, childNodeId);
			}
			return null;
		}

		public virtual otMutableString GetTitleForLocation(otEPubLocation location)
		{
			if (location == null)
			{
				return null;
			}
			otEPubTocIndex tocIndex = mEPub.GetTocIndex();
			if (tocIndex != null && !tocIndex.isEmpty())
			{
				// The title comes from the whole index by physical location, not from this node's
				// own rows.
				return tocIndex.GetTitleForPhysicalLocation(location);
			}
			return null;
		}

		public virtual int GetRowForLocation(otEPubLocation location)
		{
			if (location != null)
			{
				otArray<otEPubNavDataItem> children = GetChildren();
				if (children != null)
				{
					// Expects rows in ascending location order and returns the last row whose
					// location does not compare greater than the target. For rows at offsets 10,
					// 50 and 90, a target at 60 returns 1, a target at 5 returns -1 and a target
					// at 100 returns 2. Rows with no location are skipped.
					for (int i = 0; i < children.Length(); i++)
					{
						otDocumentLocation rowLocation = children.GetAt(i).getLocation();
						if (rowLocation != null)
						{
							long comparison = rowLocation.CompareToLocation(location);
							if (comparison == 0L)
							{
								return i;
							}
							if (comparison > 0L)
							{
								if (i != 0)
								{
									return i - 1;
								}
								return -1;
							}
							if (comparison < 0L && i == children.Length() - 1)
							{
								return i;
							}
						}
					}
				}
			}
			return -1;
		}

		public virtual long GetNodeID()
		{
			return mNodeId;
		}

		protected virtual otArray<otEPubNavDataItem> GetChildren()
		{
			// Stays uncached until a non-null array is loaded, so a missing index or missing
			// children are retried on the next call.
			if (mChildren == null)
			{
				otEPubTocIndex tocIndex = mEPub.GetTocIndex();
				if (tocIndex != null)
				{
					mChildren = tocIndex.GetChildrenFromId(mNodeId);
				}
			}
			return mChildren;
		}
	}

}
