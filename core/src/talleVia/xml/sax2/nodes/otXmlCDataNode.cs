/*
 * Holds the raw text of a CDATA section in a leaf node with an empty name. GetText returns the
 * text unchanged, and IsEqual compares only that text with another CDATA node.
 */
using core.talleVia.prideDexs;

namespace core.talleVia.xml.sax2.nodes
{
	internal class otXmlCDataNode : otXmlNode
	{
		protected string mText;
		private void convHelper() { }
		#region Constructors

		public otXmlCDataNode(string text)
			: base("")
		{
			mText = text;
		}

		#endregion

		#region Methods
		public override string GetText()
		{
			return mText;
		}

		public virtual void SetText(string text)
		{
			// Assigns only when the new text differs from the stored one.
			if (text != mText)
			{
				mText = null;
				mText = text;
			}
		}
		#endregion
		public override bool IsEqual(otObject obj)
		{
			otXmlCDataNode tNode = obj as otXmlCDataNode;
			if (obj == null || tNode == null)
				return false;
			return mText == tNode.GetText();
		}
	}
}
