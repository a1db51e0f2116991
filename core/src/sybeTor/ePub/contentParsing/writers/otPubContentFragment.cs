/*
 * Reproduces the markup of part of a book. Each Create overload looks up the book by the start's
 * product id and runs a word-range or verse-range filter over its content with a new instance as
 * the writer. It returns the collected string, or null when the book is missing. The handlers
 * serialize start and end tags and append text, whitespace and punctuation as received, in event
 * order, so the result is the range's HTML as the filter passes it on.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.types;

using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.location;
using core.sybeTor.library;
using core.talleVia.xml.sax2.nodes;

namespace core.sybeTor.ePub.contentParsing.writers
{
	class otPubContentFragment : otObject, IContentWriter
	{
		protected otMutableString mStringBuilder;
		
		static public String Create(otEPubWordLocation start, otEPubWordLocation end)
		{
			otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
			
			if (epub == null)
			{
				return null;
			}
			
			otPubContentReaderBase contentParser = otPubContentReaderBase.CreateContentReaderForOTPub(epub);
			otContentWordRange filter = new otContentWordRange(start, end);
			
			otPubContentFragment pubFragment = new otPubContentFragment();
			
			// Parsing fills the fragment's builder; its text is read only after the filter
			// returns.
			filter.Parse(contentParser, pubFragment);
			
			String documentString = pubFragment.GetTextFragment();
			
			pubFragment = null;
			contentParser = null;
			
			return documentString;
		}
		
		static public String Create(otVerseLocation start, otVerseLocation end)
		{
			otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
			
			if (epub == null)
			{
				return null;
			}
			
			otPubContentReaderBase contentParser = otPubContentReaderBase.CreateContentReaderForOTPub(epub);
			// Same flow as the word-range overload, with the range bounded by verse locations
			// instead of word locations.
			otContentVerseRange filter = new otContentVerseRange(start, end);
			
			otPubContentFragment pubFragment = new otPubContentFragment();
			filter.Parse(contentParser, pubFragment);
			
			String documentString = pubFragment.GetTextFragment();
			
			pubFragment = null;
			contentParser = null;
			
			return documentString;
		}
		
		public otPubContentFragment()
		{
			mStringBuilder = otMutableString.CreateMutableString();
		}
		
		virtual public String GetTextFragment()
		{
			return mStringBuilder.ToPlatformString();
		}
		
		virtual public void HandleStartTag(IContentReader parser, otXmlElement tag)
		{
			tag.AppendStartTagString(mStringBuilder);
		}
		
		virtual public void HandleEndTag(IContentReader parser, otXmlElement tag)
		{
			tag.AppendEndTagString(mStringBuilder);
		}
		
		/// <summary>
		/// Word boundaries add nothing to the markup.
		/// </summary>
		virtual public void HandleStartWord(IContentReader parser) { }
		
		virtual public void HandleText(IContentReader parser, String text)
		{
			mStringBuilder.Append(text);
		}

		virtual public void HandleEndWord(IContentReader parser) { }
		
		virtual public void HandleWhitespace(IContentReader parser, String text)
		{
			mStringBuilder.Append(text);
		}
		virtual public void HandlePunctuation(IContentReader parser, String text)
		{
			mStringBuilder.Append(text);
		}

	}
}
