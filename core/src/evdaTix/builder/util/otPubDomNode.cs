/*
 * Wraps an XML node, and recursively each of an element's children, in a parallel tree built
 * eagerly in the constructor. Text and other non-element nodes keep a null child array. Each
 * wrapper carries a document location slot that starts null and is filled later through
 * SetLocation. A static depth-first search returns the first element with a given name, compared
 * ignoring case.
 */
using core.talleVia.types;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.sybeTor.location;


namespace core.evdaTix.builder.util
{
	internal class otPubDomNode : otObject
	{
		protected otXmlNode mNode;
		protected otDocumentLocation mLocation;
		protected otArray<otPubDomNode> mChildren;

		private void convHelper()
		{
		}

		/// <summary>
		/// Preorder search: each element child is tested before its own subtree, and only element
		/// children are descended into, so the first match in document order wins. parentNode
		/// itself is never tested. Returns null when nothing matches.
		/// </summary>
		public static otPubDomNode GetFirstChildWithName(otPubDomNode parentNode, string tagName)
		{
			otArray<otPubDomNode> children = parentNode.GetChildren();
			for(int i = 0; i < children.Length(); i++)
			{
				otPubDomNode child = children.GetAt(i);
				otXmlNode childnode = child.GetNode();
				if(childnode is otXmlElement)
				{
					if(childnode.GetName().Equals(tagName, System.StringComparison.OrdinalIgnoreCase))
					{
						return child;
					}
					otPubDomNode subchild = GetFirstChildWithName(child, tagName);
					if(subchild != null)
					{
						return subchild;
					}
				}
			}
			return null;
		}

		public otPubDomNode(otXmlNode node)
		{
			mNode = node;
			mLocation = null;
			mChildren = null;
			otXmlElement elem = node as otXmlElement;
			if(elem != null)
			{
				otArray<otXmlNode> tempChildren = elem.GetChildren();
				int len = tempChildren.Length();
				otMutableArray<otPubDomNode> myChildren = new otMutableArray<otPubDomNode>();
				for(int i = 0; i < len; i++)
				{
					otPubDomNode node2 = new otPubDomNode(tempChildren.GetAt(i));
					myChildren.Append(node2);
					node2 = null;
				}
				// The children are frozen into an array, so the tree shape cannot change after
				// construction.
				mChildren = myChildren.CopyToArray<otPubDomNode>();
				myChildren = null;
			}
		}

		public virtual otXmlNode GetNode()
		{
			return mNode;
		}

		public virtual otDocumentLocation GetLocation()
		{
			return mLocation;
		}

		public virtual void SetLocation(otDocumentLocation location)
		{
			mLocation = null;
			mLocation = location;
		}

		public virtual otArray<otPubDomNode> GetChildren()
		{
			return mChildren;
		}
	}
}
