/*
 * Forwards every reader event straight to a writer and cancels the reader once the first element
 * it opened has closed, which yields that element and its contents. Each start tag is pushed on a
 * stack and written. Each end tag is written and popped, and an empty stack cancels parsing. If
 * the document ends first, end tags are written for the tags still open, innermost first.
 */
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.contentParsing.writers;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;

namespace core.sybeTor.ePub.contentParsing.filters
{
	internal class otContentTagRange : otObject, IContentFilter {
		private void convHelper ()
		{
		}
		#region IContentFilter implementation
		#region Member Variables
		protected otStack<otXmlElement> mFragmentTagStack;
		protected IContentWriter mWriter;
		#endregion
		
      public	otContentTagRange(IContentWriter writer) {
			this.mWriter = writer;
			this.mFragmentTagStack = new otStack<otXmlElement> ();
		}
		public virtual void DidStartDocument(IContentReader parser) { }
		public virtual void DidEndDocument(IContentReader parser) {
			while (this.mFragmentTagStack.Length() > 0) {
				this.mWriter.HandleEndTag(parser,this.mFragmentTagStack.Pop());
			}
		}
		public virtual void ParserError(string errorMessage) { }
		
		public virtual void DidStartTag(IContentReader parser, otXmlElement tag) {
			this.mFragmentTagStack.Push (tag);
			this.mWriter.HandleStartTag(parser,tag);
		}
		public virtual void DidEndTag(IContentReader parser, otXmlElement tag) {
			// End tags that arrive while nothing is open, such as the closings of enclosing
			// elements, are dropped.
			if (this.mFragmentTagStack.Length() > 0) {
				this.mWriter.HandleEndTag(parser,tag);
				this.mFragmentTagStack.Pop();
				if (this.mFragmentTagStack.Length() == 0) {
					parser.CancelParsing();
				}
			}
		}
		public virtual void DidFindWhitespace(IContentReader parser, string text) {
			this.mWriter.HandleWhitespace(parser,text);
		}
		public virtual void DidFindPunctuation(IContentReader parser, string text) {
			this.mWriter.HandlePunctuation(parser,text);
		}
		public virtual void DidStartWord(IContentReader parser) {
			this.mWriter.HandleStartWord(parser);
		}
		public virtual void DidFindTextInWord(IContentReader parser, string text) {
			this.mWriter.HandleText(parser,text);
		}
		public virtual void DidEndWord(IContentReader parser) {
			this.mWriter.HandleEndWord(parser);
		}
		#endregion
	}
}
