/*
 * Base for every node in the tree. It holds the tag name and a weak link to the parent element, so
 * the parent is found through GetParent and can be null once it has been collected. SetParent
 * keeps that link in step with the parent's child list.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using System.Collections.Generic;

namespace core.talleVia.xml.sax2.nodes
{
    internal class otXmlNode : otObject
	{
        protected string mName;
        protected otWeakReference<otXmlElement> mParent;
		private void convHelper() { }
		#region Constructors

		public otXmlNode(string name)
		{
			mName = name;
			mParent = null;
		}

		#endregion

		#region Methods
		public virtual string GetName()
		{
			return mName;
		}

		public virtual string GetText()
		{
			return null;
		}

		public virtual otXmlElement GetParent()
		{
			otWeakReference<otXmlElement> wref = mParent;
			return wref == null ? null : wref.Get();
		}

		public virtual void SetParent(otXmlElement node)
		{
			otWeakReference<otXmlElement> wref = mParent;
			if (wref != null)
			{
				otXmlElement parent = wref.Get();
				// The link is cleared before parent.Remove(this), because Remove calls
				// SetParent(null) again. That second call finds no link, which stops the
				// recursion.
				mParent = null;
				if (parent != null && parent != node)
					parent.Remove(this);
			}
			if (node != null)
				mParent = new otWeakReference<otXmlElement>(node);
		}
		#endregion
	}
}
