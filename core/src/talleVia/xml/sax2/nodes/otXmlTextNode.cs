/*
 * Holds a run of character text in a leaf node with an empty name. Serializers escape this text,
 * and IsEqual compares only the text, using string equality.
 */
namespace core.talleVia.xml.sax2.nodes
{
	using otObject = core.talleVia.prideDexs.otObject;
	using System.Diagnostics;

	[DebuggerDisplay("#text - {mText}")]
	internal class otXmlTextNode : otXmlNode
	{
		protected string mText;
		private void convHelper() { }
		#region Constructors

		public otXmlTextNode(string text)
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
			// Replaces the stored text only when it differs from the new text.
			if (text != mText)
			{
				mText = null;
				mText = text;
			}
		}
		#endregion
		public override bool IsEqual(otObject obj)
		{
			otXmlTextNode tNode = obj as otXmlTextNode;
			if (obj == null || tNode == null)
				return false;
			return mText == tNode.GetText();
		}
	}
}
