/*
 * Collects the lemma of each word in a word range from JSON in the data-parse attribute of a
 * elements. GetLemmaString runs a word-range filter over the book with this object as the writer;
 * only HandleStartTag does work, appending lemmas that are then joined with spaces.
 */
using System;
using core.talleVia.prideDexs;
using core.sybeTor.ePub.contentParsing.readers;
using core.talleVia.util;
using core.sybeTor.location;
using core.talleVia.types;
using core.sybeTor.ePub.contentParsing.filters;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.json;
using core.sybeTor.library;
using core.sybeTor.util;


namespace core.sybeTor.ePub.contentParsing.writers
{
	class otParsedFragment : otObject, IContentWriter
	{
		protected otLocationRange mLocationRange;
		protected otMutableArray<otString> mLemmas; 
		
		public otParsedFragment(long productId, otLocationRange fragmentRange)
		{
			mLocationRange = fragmentRange;
			mLemmas = new otMutableArray<otString>();
		}
		
		virtual public otString GetLemmaString()
		{
			// A missing range or start gives an empty string, while missing word locations or a
			// missing book give null.
			if (mLocationRange == null || mLocationRange.GetStartLocation() == null)
			{
				return otString.StringWithWChars("");
			}
			
			otEPubWordLocation startLocation = mLocationRange.GetStartLocation().GetWordLocation();
			otEPubWordLocation endLocation = mLocationRange.GetEndLocation().GetWordLocation();
			
			if (startLocation == null || endLocation == null)
			{
				return null;
			}
			
			otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(startLocation.GetProductId());
			
			if (epub == null)
			{
				return null;
			}
			
			otPubContentReaderBase contentParser = otPubContentReaderBase.CreateContentReaderForOTPub(epub);
			otContentWordRange filter = new otContentWordRange(startLocation, endLocation);
			
			filter.Parse(contentParser, this);
			
			contentParser = null;
			
			return mLemmas.Implode(' ');
		}
		
		virtual public void HandleStartTag(IContentReader parser, otXmlElement tag)
		{
			if (tag != null && tag.IsTagNamed("a"))
			{
				String dataParse = tag.GetAttr("data-parse");
				// Only values starting with [ and ending with ] are parsed, and only the first
				// object's lemma is kept: [{"lemma":"x"},{"lemma":"y"}] adds x.
				if (dataParse != null && dataParse.Length > 0 && dataParse[0] == '[' && dataParse[dataParse.Length - 1] == ']')
				{
					IJsonObject firstDataParse = (global::core.talleVia.json.otJsonUtility.Parse(dataParse) as IJsonArray).GetObject(0);
					if (firstDataParse != null)
					{
						String lemma = firstDataParse.GetAsString("lemma");
						mLemmas.Append(otString.StringWithWChars(lemma));
					}
				}
			}
		}
		
		virtual public void HandleEndTag(IContentReader parser, otXmlElement tag) { }
		
		/// <summary>
		/// Word, text, whitespace and punctuation events carry no lemmas and are ignored.
		/// </summary>
		virtual public void HandleStartWord(IContentReader parser) { }
		
		virtual public void HandleText(IContentReader parser, String text) { }

		virtual public void HandleEndWord(IContentReader parser) { }
		
		virtual public void HandleWhitespace(IContentReader parser, String text) { }
		virtual public void HandlePunctuation(IContentReader parser, String text) { }
		
		
	}
}
