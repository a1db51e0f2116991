/*
 * Builds table-of-contents navigation from an EPUB 2 NCX file. The factory follows the content
 * data's TOC item id to a manifest item, opens and parses that file, finds the first navMap and
 * converts its navPoints into a tree of dictionaries. Each dictionary holds a label, a src href
 * and, when it has nested points, a navmap array of child dictionaries. A node object wraps one
 * such array and answers row queries against it. Locations are resolved lazily from src through
 * the anchor index and cached back into the dictionary under location.
 */
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.location;
using core.talleVia.@file;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using System;

namespace core.sybeTor.navigation
{
	class otEPubTOCNavigation : otObject, IDocumentNavigationNode
	{
		protected otArray<otDictionary> mChildren;

		protected otEPubResource mEPub;

		public static IDocumentNavigationNode CreateEPubTOCNavigation(otEPubResource epub)
		{
			IEPubResourceContent contentData = epub.GetContentData();
			otString tocItemId = contentData.GetTOCItemID();
			if (tocItemId != null)
			{
				otEPubManifestItem manifestItemForId = contentData.GetManifestItemForId(tocItemId);
				if (manifestItemForId != null)
				{
					otFile fileForManifestItem = epub.GetFileForManifestItem(manifestItemForId);
					if (fileForManifestItem != null)
					{
						// Once opened, the file is closed on both the success path and the failure
						// paths below.
						fileForManifestItem.Open(core.talleVia.@file.otFile.RDONLY);
						otXmlElement rootElement = otDomParser.CreateDOMFromStream(fileForManifestItem).GetRootElement();
						if (rootElement != null)
						{
							otXmlElement navMap = otEPubTOCNavigation.FindRootNavMap(rootElement);
							if (navMap != null)
							{
								otArray<otDictionary> children = otEPubTOCNavigation.ParseNavMap(navMap);
								fileForManifestItem.Close();
								return new otEPubTOCNavigation(children, epub);
							}
						}
						fileForManifestItem.Close();
					}
				}
			}
			return null;
		}

		protected otEPubTOCNavigation(otArray<otDictionary> children, otEPubResource epub)
		{
			mEPub = epub;
			mChildren = children;
		}

		public virtual int GetNumberOfRows()
		{
			// A null child array, which ParseNavMap returns only when the navMap has no child
			// list, reads as zero rows.
			if (mChildren != null)
			{
				return mChildren.Length();
			}
			return 0;
		}

		public virtual otMutableString GetTitleForRow(long index)
		{
			if (mChildren != null)
			{
				IString label = mChildren.GetAt(index).GetValueForKey("label") as IString;
				if (label != null)
				{
					return label.ToOTMutableString();
				}
			}
			return null;
		}

		public virtual long GetWordCountForRow(long index)
		{
			return 0L;
		}

		public virtual otString GetAnchorForRow(long index)
		{
			if (mChildren != null && index >= 0L && index < mChildren.Length())
			{
				otString src = mChildren.GetAt(index).GetValueForKey("src") as otString;
				if (src != null)
				{
					// Returns only the text after the first '#', so chapter2.xhtml#sec3 gives
					// sec3; an href with no '#' gives null.
					int hashIndex = src.IndexOf(0, '#');
					if (hashIndex >= 0)
					{
						return src.Substring(hashIndex + 1, src.Length()).ToOTString();
					}
				}
			}
			return null;
		}

		public virtual otDocumentLocation GetLocationForRow(long index)
		{
			return GetLocationForRow(index, mEPub.GetAnchorIndex());
		}

		public virtual otDocumentLocation GetLocationForRow(long index, otEPubAnchorIndex anchorIndex)
		{
			if (mChildren != null && index >= 0L && index < mChildren.Length())
			{
				otDictionary entry = mChildren.GetAt(index);
				// A location cached by an earlier call is returned as is. An entry with no src, or
				// whose href matches no manifest item, returns null and is not cached.
				otEPubLocation location = entry.GetValueForKey("location") as otEPubLocation;
				if (location == null)
				{
					IString src = entry.GetValueForKey("src") as IString;
					if (src != null)
					{
						otEPubManifestItem manifestItem = this.mEPub.FileItemForHref(src.ToOTString());
						if (manifestItem != null)
						{
							// The fragment after '#' becomes the anchor name; without a '#', the
							// full href is passed to the anchor lookup.
							int hashIndex = src.IndexOf(0, '#');
							if (hashIndex >= 0)
							{
								src = src.Substring(hashIndex + 1, src.Length());
							}
							int fileIndex = this.mEPub.IndexOfFileItem(manifestItem);
							location = anchorIndex.GetDocumentLocationForAnchorInFileAtIndex(src.ToOTString(), fileIndex) as otEPubLocation;
							otEPubBlockElement block = null;
							// With no anchor match, the row points at the start of the item's
							// first block. That means the block's file offset, or 0 if the block
							// has no location, plus a word location at word 0 of that block.
							if (location == null)
							{
								block = this.mEPub.GetFirstBlockInItem(manifestItem);
								long fileOffset = 0L;
								if (block != null)
								{
									otEPubLocation blockLocation = block.GetLocation();
									if (blockLocation != null)
									{
										fileOffset = blockLocation.GetFileOffset();
									}
									location = otEPubLocation.CreateFromPhysicalLocation(this.mEPub.GetProductId(), fileIndex, fileOffset);
									otEPubWordLocation wordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(this.mEPub.GetProductId(), block.GetBlockId(), 0L);
									location.SetWordLocation(wordLocation);
									wordLocation = null;
								}
							}
							// Reached only when the item has no first block. The anchor's file
							// offset is used when the index returns one above -1; otherwise the
							// item's first-block offset is used.
							if (location == null)
							{
								long anchorOffset = anchorIndex.GetFileOffsetForAnchorInFileAtIndex(src.ToOTString(), fileIndex);
								location = otEPubLocation.CreateFromPhysicalLocation(this.mEPub.GetProductId(), fileIndex, (anchorOffset > -1L) ? anchorOffset : manifestItem.GetFileOffsetForFirstBlockInItem());
							}
							// When the location came from the anchor index or a file offset, its
							// enclosing block supplies the block id for the anchor.
							if (block == null)
							{
								block = location.GetEnclosingBlock();
							}
							if (block != null)
							{
								// The anchor is a selector on the block id attribute; for example,
								// block id 42 gives [data-block_id="42"].
								otString anchor = otString.CreateStringWithFormat("[%@=\"%lld\"]", new object[]
								{
									"data-block_id",
									block.GetBlockId()
								});
								location.SetAnchor(anchor);
								anchor = null;
							}
							// Cached so later calls for this row skip the lookup.
							entry.SetValueForKey("location", location);
							return location;
						}
					}
				}
				return location;
			}
			return null;
		}

		public virtual bool HasNodeForRow(long index)
		{
			// Only an array stored under navmap counts; a null value leaves the row as a leaf.
			return this.mChildren != null && index >= 0L && index < this.mChildren.Length() && this.mChildren.GetAt(index).GetValueForKey("navmap") is otArray<otDictionary>;
		}

		public virtual int GetRowForLocation(otEPubLocation location)
		{
			int count = GetNumberOfRows();
			// Expects rows in ascending location order and returns the last row whose location
			// does not compare greater than the target, or -1 when the first located row already
			// does. With rows resolving to offsets 10, 50 and 90, a target at 60 gives 1. Each
			// call resolves, and so caches, row locations up to the answer.
			for (int i = 0; i < count; i++)
			{
				otDocumentLocation rowLocation = GetLocationForRow(i);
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
					if (comparison < 0L && i == count - 1)
					{
						return i;
					}
				}
			}
			return -1;
		}

		public virtual IDocumentNavigationNode GetNodeForRow(long index)
		{
			if (this.mChildren != null)
			{
				otArray<otDictionary> childList = this.mChildren.GetAt(index).GetValueForKey("navmap") as otArray<otDictionary>;
				if (childList != null)
				{
					return new otEPubTOCNavigation(childList, this.mEPub);
				}
			}
			return null;
		}

		public virtual otMutableString GetTitleForLocation(otEPubLocation location)
		{
			// Scans from the last row back, so the first row found at or before the target is the
			// closest preceding one. If that row has nested rows, a title found among them is
			// preferred as more specific; otherwise the row's own title is returned. Null means
			// the target precedes every row.
			for (int i = GetNumberOfRows() - 1; i >= 0; i--)
			{
				otEPubLocation physicalLocation = null;
				otDocumentLocation rowLocation = GetLocationForRow(i);
				IDocumentNavigationNode documentNavigationNode = this;
				int row = i;
				// A row with no location of its own borrows one from its first descendant. It
				// follows first children down until one resolves or a level has no child node.
				while (rowLocation == null)
				{
					documentNavigationNode = documentNavigationNode.GetNodeForRow(row);
					if (documentNavigationNode == null)
					{
						break;
					}
					row = 0;
					rowLocation = documentNavigationNode.GetLocationForRow(0L);
				}
				if (rowLocation != null && (physicalLocation = rowLocation.GetPhysicalLocationAsEPubLocation()) != null)
				{
					long comparison = location.CompareToEPubLocation(physicalLocation);
					if (comparison == 0L)
					{
						return GetTitleForRow(i);
					}
					if (comparison > 0L)
					{
						documentNavigationNode = GetNodeForRow(i);
						if (documentNavigationNode != null)
						{
							otMutableString childTitle = documentNavigationNode.GetTitleForLocation(location);
							if (childTitle != null)
							{
								return childTitle;
							}
						}
						return GetTitleForRow(i);
					}
				}
			}
			return null;
		}

		private static otXmlElement FindRootNavMap(otXmlElement element)
		{
			otXmlElement found = null;
			// Searches depth-first in document order with a case-insensitive name match, so the
			// first navMap found wins.
			if (element.GetName().Equals("navmap", StringComparison.OrdinalIgnoreCase))
			{
				found = element;
			}
			if (found == null)
			{
				otArray<otXmlNode> children = element.GetChildren();
				for (int i = 0; found == null && i < children.Length(); i++)
				{
					otXmlElement child = children.GetAt(i) as otXmlElement;
					if (child != null)
					{
						found = otEPubTOCNavigation.FindRootNavMap(child);
					}
				}
			}
			return found;
		}

		private static otArray<otDictionary> ParseNavMap(otXmlElement navMap)
		{
			otMutableArray<otDictionary> items = null;
			otArray<otXmlNode> children = navMap.GetChildren();
			if (children != null)
			{
				items = new otMutableArray<otDictionary>();
				for (int i = 0; i < children.Length(); i++)
				{
					otXmlElement child = children.GetAt(i) as otXmlElement;
					if (child != null && child.GetName().Equals("navpoint", StringComparison.OrdinalIgnoreCase))
					{
						otDictionary item = otEPubTOCNavigation.ParseNavPoint(child);
						if (item != null)
						{
							items.Append(item);
						}
					}
				}
			}
			return items;
		}

		private static otDictionary ParseNavPoint(otXmlElement navPoint)
		{
			otDictionary result = null;
			otArray<otXmlNode> children = navPoint.GetChildren();
			// A navPoint with no child nodes yields null, and its caller drops it.
			if (children.Length() > 0)
			{
				otMutableArray<otDictionary> childItems = null;
				otDictionary entry = new otDictionary();
				for (int i = 0; i < children.Length(); i++)
				{
					otXmlElement child = children.GetAt(i) as otXmlElement;
					if (child != null && child.GetName().Equals("content", StringComparison.OrdinalIgnoreCase))
					{
						string attr = child.GetAttr("src");
						if (attr != null)
						{
							// The src attribute is URL-unescaped before it is stored; the label
							// text below is XML-unescaped.
							otMutableString src = otStringUtilities.CreateStringByUnescapingEntitiesForURL(otString.StringWithWChars(attr));
							entry.SetValueForKey("src", src.ToOTString());
							src = null;
						}
					}
					else if (child != null && child.GetName().Equals("navlabel", StringComparison.OrdinalIgnoreCase))
					{
						otArray<otXmlNode> labelChildren = child.GetChildren();
						for (int j = 0; j < labelChildren.Length(); j++)
						{
							otXmlElement labelChild = labelChildren.GetAt(j) as otXmlElement;
							if (labelChild != null && labelChild.GetName().Equals("text", StringComparison.OrdinalIgnoreCase))
							{
								otString label = otStringUtilities.CreateStringByUnescapingEntitiesForXML(otString.StringWithWChars(labelChild.GetText()));
								entry.SetValueForKey("label", label);
								label = null;
							}
						}
					}
					else if (child != null && child.GetName().Equals("navpoint", StringComparison.OrdinalIgnoreCase))
					{
						// Nested navPoints are parsed recursively. The navmap array is created
						// only with the first child, so leaf entries carry no navmap key.
						otDictionary childEntry = otEPubTOCNavigation.ParseNavPoint(child);
						if (childEntry != null)
						{
							if (childItems == null)
							{
								childItems = new otMutableArray<otDictionary>();
								entry.SetValueForKey("navmap", childItems);
							}
							childItems.Append(childEntry);
						}
					}
				}
				result = entry;
			}
			return result;
		}
	}

}
