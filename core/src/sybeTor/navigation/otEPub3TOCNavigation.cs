/*
 * Reads an EPUB 3 navigation document and turns its table-of-contents list into the same
 * dictionary rows the parent TOC navigation class reads, keyed label, src and navmap. The factory
 * scans the manifest for a navigation item and parses it into a DOM. It then finds the nav element
 * marked as toc and parses that nav's first ol element recursively. Row titles, anchors and
 * locations are inherited; only child-node creation is overridden, so nested levels keep this
 * type.
 */
using core.sybeTor.ePub;
using core.sybeTor.ePub.util;
using core.sybeTor.location;
using core.talleVia.@file;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using System;

namespace core.sybeTor.navigation
{
	class otEPub3TOCNavigation : otEPubTOCNavigation
	{
		public static IDocumentNavigationNode CreateEPub3TOCNavigation(otEPubResource epub)
		{
			otArray<otEPubManifestItem> items = epub.GetContentData().GetManifestAsArray();
			int itemCount = items != null ? items.Length() : 0;
			for (int i = 0; i < itemCount; i++)
			{
				otEPubManifestItem item = items.GetAt(i);
				if (item.IsNavigationItem())
				{
					// A missing file, root element or toc nav ends the whole manifest scan with
					// null, not just this item. Only a nav that lacks an ol lets the scan go on to
					// later navigation items.
					otFile fileIO = epub.GetFileForManifestItem(item);
					if (fileIO == null)
					{
						break;
					}
					fileIO.Open(otFile.RDONLY);
					otXmlElement rootElement = otDomParser.CreateDOMFromStream(fileIO).GetRootElement();
					if (rootElement == null)
					{
						break;
					}
					otXmlElement tocNav = otEPub3TOCNavigation.FindTOCNavElement(rootElement);
					if (tocNav == null)
					{
						break;
					}
					otArray<core.talleVia.xml.sax2.nodes.otXmlNode> navChildren = tocNav.GetChildren();
					otXmlElement listElement = null;
					// Only the first ol child of the nav is used; the loop condition stops once
					// one is found.
					for (int j = 0; listElement == null && j < navChildren.Length(); j++)
					{
						otXmlElement element = navChildren.GetAt(j) as otXmlElement;
						if (element != null && element.GetName().Equals("ol", StringComparison.OrdinalIgnoreCase))
						{
							listElement = element;
						}
					}
					if (listElement != null)
					{
						return new otEPub3TOCNavigation(otEPub3TOCNavigation.ParseNodeList(listElement), epub);
					}
				}
			}
			return null;
		}

		protected otEPub3TOCNavigation(otArray<otDictionary> children, otEPubResource epub) : base(children, epub)
		{
		}

		public override IDocumentNavigationNode GetNodeForRow(long index)
		{
			if (mChildren != null)
			{
				otArray<otDictionary> childList = mChildren.GetAt(index).GetValueForKey("navmap") as otArray<otDictionary>;
				if (childList != null)
				{
					return new otEPub3TOCNavigation(childList, mEPub);
				}
			}
			return null;
		}

		private static otXmlElement FindTOCNavElement(otXmlElement element)
		{
			otXmlElement found = null;
			// Searches depth-first in document order, checking this element before its children.
			// The first nav whose epub:type is toc wins, and names compare case-insensitively.
			if (element.GetName().Equals("nav", StringComparison.OrdinalIgnoreCase))
			{
				string attr = element.GetAttr("epub:type");
				if (attr != null && attr.Equals("toc", StringComparison.OrdinalIgnoreCase))
				{
					found = element;
				}
			}
			if (found == null)
			{
				otArray<otXmlNode> children = element.GetChildren();
				for (int i = 0; found == null && i < children.Length(); i++)
				{
					otXmlElement child = children.GetAt(i) as otXmlElement;
					if (child != null)
					{
						found = otEPub3TOCNavigation.FindTOCNavElement(child);
					}
				}
			}
			return found;
		}

		private static otArray<otDictionary> ParseNodeList(otXmlElement listElement)
		{
			otMutableArray<otDictionary> items = new otMutableArray<otDictionary>();
			otArray<otXmlNode> children = listElement.GetChildren();
			for (int i = 0; i < children.Length(); i++)
			{
				otXmlElement child = children.GetAt(i) as otXmlElement;
				if (child != null && child.GetName().Equals("li", StringComparison.OrdinalIgnoreCase))
				{
					otDictionary item = otEPub3TOCNavigation.ParseListItem(child);
					items.Append(item);
				}
			}
			// A list with no li children yields null rather than an empty array. A nested empty ol
			// therefore stores null under navmap, and HasNodeForRow treats that row as a leaf.
			if (items.Length() <= 0)
			{
				return null;
			}
			return items;
		}

		private static otDictionary ParseListItem(otXmlElement listElement)
		{
			otDictionary entry = new otDictionary();
			otArray<otXmlNode> children = listElement.GetChildren();
			for (int i = 0; i < children.Length(); i++)
			{
				otXmlElement child = children.GetAt(i) as otXmlElement;
				string text = (child == null) ? null : child.GetName();
				if (text != null && text.Equals("ol", StringComparison.OrdinalIgnoreCase))
				{
					entry.SetValueForKey("navmap", otEPub3TOCNavigation.ParseNodeList(child));
				}
				else if (text != null && (text.Equals("a", StringComparison.OrdinalIgnoreCase) || text.Equals("span", StringComparison.OrdinalIgnoreCase)))
				{
					otString label = otString.StringWithWChars(child.GetText());
					// Empty or whitespace link text falls back to the title attribute. If there
					// are several a or span children, the last one sets the label.
					if (label == null || label.Length() == 0L || label.IsWhitespace())
					{
						label = otString.StringWithWChars(child.GetAttr("title"));
					}
					entry.SetValueForKey("label", label);
					// Only a links carry an href. A span gives a label with no src, so the
					// inherited location lookup returns null for that row.
					if (text.Equals("a", StringComparison.OrdinalIgnoreCase))
					{
						entry.SetValueForKey("src", child.GetAttr("href"));
					}
				}
			}
			return entry;
		}
	}

}
