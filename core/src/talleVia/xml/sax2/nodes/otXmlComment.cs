/*
 * Keeps a comment's text in a leaf node with an empty name; GetText is not overridden, so it
 * returns the base null.
 */
namespace core.talleVia.xml.sax2.nodes
{
	internal class otXmlComment : otXmlNode
	{
		protected string mComment;
		private void convHelper() { }
		#region Constructors

		public otXmlComment(string comment)
			: base("")
		{
			mComment = comment;
		}

		#endregion

		#region Methods
		public virtual string GetComment()
		{
			return mComment;
		}
		#endregion
	}
}
