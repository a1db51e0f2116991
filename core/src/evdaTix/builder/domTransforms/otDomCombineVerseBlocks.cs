/*
 * Moves data-verse attributes from verse markers that have no block id onto neighbouring block
 * elements that do have a block id. It reads data-block_id, so it only has an effect after block
 * ids have been assigned. _combine recurses over the body and, for each child element, uses
 * _getNextNonWhitespaceElement to find the node that follows it. When a verse marker is an anchor
 * left with no attributes, the marker is removed.
 */
using System;
using core.talleVia.prideDexs;

namespace core.evdaTix.builder.domTransforms
{
	
	using evdaTix = core.evdaTix.builder.evdaTix;
	
	using core.talleVia.util;
	
	using otString = core.talleVia.types.otString;
	
	using otStringExtensions = core.talleVia.types.otStringExtensions;
	
	using otDomTree = core.talleVia.xml.dom2.otDomTree;
	
	using otXmlElement = core.talleVia.xml.sax2.nodes.otXmlElement;
	
	using otXmlNode = core.talleVia.xml.sax2.nodes.otXmlNode;
	
	using otXmlTextNode = core.talleVia.xml.sax2.nodes.otXmlTextNode;
	
	internal class otDomCombineVerseBlocks : otObject
	{
		private void convHelper()
		{
		}

		public otDomCombineVerseBlocks()
		{
		}

		public virtual void Transform(otDomTree tree)
		{
			otXmlElement body = tree.GetBodyElement();
			if (body == (otXmlElement)null)
			{
				return;
			}
			_combine(body);
		}

		/// <summary>
		/// Two cases are checked for each child element. A verse element without a block id can
		/// give its verse to the block element that follows it, provided that block has no verse of
		/// its own. A block element can take the verse from a verse element that follows it.
		/// </summary>
		private void _combine(otXmlElement element)
		{
			otArray<otXmlNode> children = element.GetChildren();
			for (int i = children.Length(), len = 0; len < i; len++)
			{
				otXmlElement childElement = children.GetAt(len) as otXmlElement;
				if (childElement != (otXmlElement)null)
				{
					otXmlElement combineTo = null;
					otXmlElement toCombine = null;
					if (((string)childElement.GetAttr("data-verse")) != null && ((string)childElement.GetAttr("data-block_id")) == null)
					{
						//It's a verse without a block, consider combining with the next block
						toCombine = childElement;
						// "Next" means the child's own first non-whitespace node if it has one,
						// otherwise the following sibling. For <a data-verse="3"/> followed by
						// <p>, the result is the p. If the result is a text node, the cast yields
						// null and nothing is combined.
						otXmlElement nextNonWSTag = _getNextNonWhitespaceElement(element, childElement) as otXmlElement;
						if (nextNonWSTag != (otXmlElement)null && evdaTix.IsBlockElement(nextNonWSTag) && ((string)nextNonWSTag.GetAttr("data-verse")) == null)
						{
							combineTo = nextNonWSTag;
						}
					}
					else
					{
						if (childElement != (otXmlElement)null && evdaTix.IsBlockElement(childElement))
						{
							//It's a block, consider combining with a preceding verse
							combineTo = childElement;
							// Because the search looks inside the block first, a block like <p
							// data-block_id="5"><a data-verse="3"/>text</p> finds its own leading
							// anchor and takes verse 3.
							otXmlElement nextNonWSTag = _getNextNonWhitespaceElement(element, childElement) as otXmlElement;
							if (nextNonWSTag != (otXmlElement)null && ((string)nextNonWSTag.GetAttr("data-verse")) != null)
							{
								toCombine = nextNonWSTag;
							}
						}
					}
					if (combineTo != (otXmlElement)null && toCombine != (otXmlElement)null)
					{
						// The verse is moved only when the target already has a block id;
						// otherwise both elements are left unchanged.
						if (((string)combineTo.GetAttr("data-block_id")) != null)
						{
							//Move the verse attribute to the block element
							string verseStr = toCombine.GetAttr("data-verse");
							toCombine.RemoveAttr("data-verse");
							combineTo.SetAttr("data-verse", verseStr);
							// Only an anchor that now has no attribute left is removed,
							// so anchors with other attributes stay.
							if (toCombine.GetName().Equals("a", StringComparison.OrdinalIgnoreCase) && toCombine.GetAttributes().GetNumberOfKeys() == 0)
							{
								//A verse tag that has become empty this way
								//serves no purpose, so remove it
								toCombine.GetParent().Remove(toCombine);
								// i is reduced to match the shorter child list. When the removed
								// node is the current child, len steps back so the next pass uses
								// the same index, and childElement is cleared so nothing recurses
								// into the removed node.
								i--;
								if ((object)toCombine == (object)childElement)
								{
									len--;
									childElement = null;
								}
								toCombine = null;
							}
							verseStr = null;
						}
					}
					// Recursion runs after any merge at this level, so verse markers nested deeper
					// are handled with the updated attributes.
					if (childElement != (otXmlElement)null)
					{
						_combine(childElement);
					}
				}
			}
		}

		/// <summary>
		/// Scans parent's children for child. When child is found, it first looks among child's own
		/// children; if that gives nothing, the scan continues to the following siblings and
		/// returns the first element or text node with non-whitespace text. It returns null if
		/// child is absent or nothing qualifies.
		/// </summary>
		private otXmlNode _getNextNonWhitespaceElement(otXmlNode parent, otXmlNode child)
		{
			otXmlNode retVal = null;
			otXmlElement parentElement = parent as otXmlElement;
			if (parentElement != (otXmlElement)null)
			{
				otArray<otXmlNode> children = parentElement.GetChildren();
				// A null child means the scan accepts a match starting from the first child, which
				// is how the search inside child itself works.
				bool foundChild = child == (otXmlNode)null;
				for (int i = children.Length(), len = 0; retVal == (otXmlNode)null && len < i; len++)
				{
					otXmlNode node = children.GetAt(len);
					if (!(foundChild) && (object)node == (object)child)
					{
						foundChild = true;
						retVal = _getNextNonWhitespaceElement(child, (otXmlNode)null);
					}
					else
					{
						if (foundChild)
						{
							if (node is otXmlTextNode && ((string)node.GetText()) != null)
							{
								otString text = otString.CreateString((string)node.GetText());
								//Found a text node
								if (text.Length() > 0 && !otStringExtensions.IsWhitespace(text))
								{
									retVal = node;
								}
								text = null;
							}
							else
							{
								if (node is otXmlElement)
								{
									retVal = node;
								}
							}
						}
					}
				}
				children = null;
			}
			return retVal;
		}
	}
}
