/*
 * Turns an HTML fragment selected from a book into copyable text, optionally framed by quotes, a
 * title and a verse reference. GetTextFragment resets its builder and two tag stacks and writes
 * the prefixes. It then wraps the contents in a div and feeds them through an HTML reader and a
 * tag-range filter into this writer's handlers, then trims, writes the suffixes and unescapes XML
 * entities. Parsed text passes through _pushTextEvent, which drops it while the filtering stack is
 * non-empty; footnotes, drop caps, excluded headings and hidden verse numbers fill that stack.
 * Block ends become <br/> markers, inserted before the next event. FragmentAsPlainText separately
 * converts such markup to plain text with newlines.
 */
using System;
using System.Linq;

using core.talleVia.prideDexs;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.util;
using core.talleVia.types;

using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;
using core.sybeTor.location;
using System.Text.RegularExpressions;
using core.sybeTor.util;
using core.sybeTor.bibleInfo;
using core.sybeTor.library;
using core.sybeTor.ePub.index;
using core.talleVia.xml.dom2;
using core.melreTor;

namespace core.sybeTor.ePub.contentParsing.writers
{
	class otCopyFragment : otObject, IContentWriter
	{
		protected long mProductId;
		protected otDocumentLocation mStartLocation;
		protected otDocumentLocation mEndLocation;
		protected otMutableString mStringBuilder;
		protected otString mOriginalContents;
		/// <summary>
		/// Non-empty while inside an element whose contents are dropped; every descendant is pushed
		/// as well, so each end tag can pop one entry.
		/// </summary>
		protected otStack<otXmlElement> mFilteringTagStack;
		/// <summary>
		/// Each opened tag except img, popped on every end tag so HandleEndTag can inspect the
		/// class of the closing element.
		/// </summary>
		protected otStack<otXmlElement> mActiveTags;
		protected otCopyOptions mCopyOptions;
		/// <summary>
		/// Set by any text event since the last block end, filtered text included; decides whether
		/// a closing block element yields a line break.
		/// </summary>
		protected bool mFoundTextInTag;
		/// <summary>
		/// A block ended with text in it; its &lt;br/&gt; is written before the next tag, text,
		/// whitespace or punctuation event.
		/// </summary>
		protected bool mPendingEndBlock;

		public otCopyFragment(long productId, otString contents, otDocumentLocation start, otDocumentLocation end) : this(productId, contents, start, end, null) { }

		public otCopyFragment(long productId, otString contents, otDocumentLocation start, otDocumentLocation end, otCopyOptions options)
		{
			mActiveTags = null;
			mFilteringTagStack = null;
			mStringBuilder = null;

			mProductId = productId;
			mStartLocation = start;
			mEndLocation = end;
			mOriginalContents = contents;

			mFoundTextInTag = false;
			mPendingEndBlock = false;

			if (options != null)
			{
				mCopyOptions = options;
			}
			else
			{
				mCopyOptions = otCopyOptions.CreateDefaultForTextCopy();
			}

		}

		virtual public otString GetTextFragment()
		{

			// The builder and stacks are created on first use and cleared on later calls, so each
			// call rebuilds the fragment from scratch.
			if (mStringBuilder == null)
			{
				mStringBuilder = otMutableString.CreateMutableString();
			}
			else
			{
				mStringBuilder.Clear();
			}

			if (mFilteringTagStack == null)
			{
				mFilteringTagStack = new otStack<otXmlElement>();
			}
			else
			{
				mFilteringTagStack.Clear();
			}

			if (mActiveTags == null)
			{
				mActiveTags = new otStack<otXmlElement>();
			}
			else
			{
				mActiveTags.Clear();
			}

			// Null contents yield an empty string with no title, quotes or reference.
			if (mOriginalContents == null)
			{
				return otString.CreateString("");
			}

			_preParseHandling();

			otContentTagRange contentRange = new otContentTagRange(this);

			otHtmlContentReader contentReader = new otHtmlContentReader();

			// The div gives the reader a single root element even when the fragment has several
			// top-level nodes or bare text.
			otString docString = otString.CreateStringWithFormat("<div>%1$@</div>", mOriginalContents.ToPlatformString());
			contentReader.StartParsing(docString.ToPlatformString(), contentRange);

			docString = null;
			contentReader = null;
			contentRange = null;


			_postParseHandling();

			return otStringUtilities.CreateStringByUnescapingEntitiesForXML(mStringBuilder);
		}

		virtual protected void _preParseHandling()
		{

			// handle all the pre-copy append options
			if (mCopyOptions.GetPrependVerseReference())
			{
				// Prefix order is verse reference, title, opening quote, each followed by its
				// separator; the suffixes come in the reverse order.
				AppendVerseReference();
				_pushTextEvent(mCopyOptions.GetVerseReferenceSeparator());
			}

			if (mCopyOptions.GetPrependTitle())
			{
				AppendTitle();
				_pushTextEvent(mCopyOptions.GetTitleSeparator());
			}

			if (mCopyOptions.GetEncloseWithQuotes())
			{
				_pushTextEvent("\"");
			}

			mFoundTextInTag = false; // don't count the API-added text as found, so it won't cause an extra <br/> right away
		}

		/// <summary>
		/// A block end still pending when parsing finishes is never flushed, so the copy gets no
		/// trailing &lt;br/&gt;.
		/// </summary>
		virtual protected void _postParseHandling()
		{

			/* clean up and additions */

			otMutableString tempString = mStringBuilder.ToOTMutableString();
			// The builder is replaced by a trimmed copy, so the closing quote sits right after the
			// last character of the copied text.
			if (tempString.Length() > 0)
			{

				tempString.TrimWhitespace();
				mStringBuilder.Clear();
				mStringBuilder.Append((string)tempString);

			}

			mFilteringTagStack.Clear(); // in case a query is embedded within a footnote or restricted class

			if (mCopyOptions.GetEncloseWithQuotes())
			{
				_pushTextEvent("\"");
			}

			if (mCopyOptions.GetAppendTitle())
			{
				// The separator is added only when the text does not already end with it.
				if (!mStringBuilder.EndsWith(mCopyOptions.GetTitleSeparator(), false))
				{
					_pushTextEvent(mCopyOptions.GetTitleSeparator());
				}
				AppendTitle();
			}

			if (mCopyOptions.GetAppendVerseReference())
			{
				if (!mStringBuilder.EndsWith(mCopyOptions.GetVerseReferenceSeparator(), false))
				{
					_pushTextEvent(mCopyOptions.GetVerseReferenceSeparator());
				}
				AppendVerseReference();
			}
		}

		virtual protected void AppendTitle()
		{
			// The library document's abbreviated title wins, then the option's fallback; with
			// neither, nothing is written, otherwise the output is "(" + title + ")".
			otString abbreviatedTitle = null;
			otDocument otdoc = otLibrary.Instance().GetDocumentFromProductId(mProductId);
			if (otdoc != null)
			{
				abbreviatedTitle = otdoc.GetAbbreviatedTitle();
			}
			if (abbreviatedTitle == null)
			{
				String fallbackTitle = mCopyOptions.GetFallbackTitle();
				if (fallbackTitle != null)
				{
					abbreviatedTitle = otString.StringWithWChars(fallbackTitle);
				}
			}

			if (abbreviatedTitle != null)
			{
				_pushTextEvent("(");
				_pushTextEvent(abbreviatedTitle.ToPlatformString());
				_pushTextEvent(")");
			}
		}

		virtual protected void AppendVerseReference()
		{

			try
			{
				otVerseLocation start = mStartLocation != null ? mStartLocation.CreateVerseLocation() : null;
				otVerseLocation end = mEndLocation != null ? mEndLocation.CreateVerseLocation() : null;

				otBCV bcvStart = null;
				otBCV bcvEnd = null;

				// Both ends must map to verse locations, otherwise no reference is written.
				if (start == null || end == null)
				{
					return;
				}

				otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(mProductId);

				if(epub == null)
				{
					// Without the book, the option's fallback reference is appended directly to
					// the builder, bypassing the filtering stack like the rest of this method.
					mStringBuilder.Append(mCopyOptions.GetFallbackVerseReference());
					return;
				}

				bcvStart = new otBCV(start);
				bcvEnd = new otBCV(end);

				otEPubBibleInfo bibleInfo = epub.GetVerseData();

				// Verse data from the book, when present, is attached to both ends before the
				// range is formatted.
				if (bibleInfo != null)
				{
					bcvStart.SetBibleInfo(bibleInfo);
					bcvEnd.SetBibleInfo(bibleInfo);

				}

				otVerseRange vr = new otVerseRange(bcvStart, bcvEnd);
				otMutableString mstr = vr.AsString(false);
				// A formatted range equal to the localized copy_verse_error text is not written.
				if (mstr != null && !mstr.Equals(IoC.Get<ILocalization>().Localize("copy_verse_error"), false))
				{
					mStringBuilder.Append((string)mstr);
				}
			}
			catch(otException e)
			{
				otLogger.Instance().LogError(otStringExtensions.PrintF("Error in otCopyFragment::AppendVerseReference: '%1$@'", e != null && e.GetErrorMessage() != null ? e.GetErrorMessage().ToPlatformString() : ""));
			}
		}

		virtual public void HandleStartTag(IContentReader parser, otXmlElement tag)
		{
			_handlePendingEndBlock();

			// img elements are skipped before being pushed onto either stack.
			if (tag.IsTagNamed("img"))
			{
				return;
			}

			mActiveTags.Push(tag);

			// Inside a filtered element every child is pushed too, keeping the stack depth in step
			// with nesting so it empties exactly when the filtering element closes.
			if (mFilteringTagStack.Length() > 0)
			{
				mFilteringTagStack.Push(tag);
			}
			else
			{
				String cssClass = tag.GetAttr("class");
				if (cssClass != null)
				{
					// footnote and drop-cap elements are hidden with all their contents.
					if (otRegex.IsMatch(cssClass, "\\b(?:footnote|drop-cap)\\b"))
					{
						mFilteringTagStack.Push(tag);
						return;
					}
					else if (otRegex.IsMatch(cssClass, "\\bvnum\\b"))
					{
						if (_processVerseNumberTag(tag))
						{
							return;
						}
					}
				}
				// Headings are hidden unless the options include them; a vnum tag whose number is
				// kept also reaches this check.
				if (!mCopyOptions.GetIncludeHeadings() && tag.IsHeader())
				{
					mFilteringTagStack.Push(tag);
				}
			}
		}

		virtual protected bool _processVerseNumberTag(otXmlElement tag)
		{
			if (!mCopyOptions.GetIncludeVerseNumbers())
			{
				mFilteringTagStack.Push(tag); // hide the contents of the vnum tag
				return true; // don't write the vnum in the copy/search
			}
			// Kept verse numbers are wrapped in <sup>; HandleEndTag writes the closing tag when
			// the vnum element closes.
			mStringBuilder.AppendFormat("<sup>");
			// fall through and copy the rest of the tag
			return false;
		}

		virtual protected void _handlePendingEndBlock()
		{
			if (mPendingEndBlock)
			{
				mPendingEndBlock = false;
				// Skips the break if the output already ends in <br/> plus optional whitespace;
				// the flag is cleared first, so if the next event lies in filtered content the
				// break is dropped, not deferred.
				if (!otRegex.IsMatch(mStringBuilder.ToPlatformString(), "<br/>\\s*$"))
				{
					_pushTextEvent("<br/>");
				}
			}

		}

		virtual public void HandleEndTag(IContentReader parser, otXmlElement tag)
		{
			// The element inspected below is the one popped from mActiveTags, not the tag
			// argument.
			otXmlElement topElement = mActiveTags.Pop();

			if (mFilteringTagStack.Length() > 0)
			{
				mFilteringTagStack.Pop();
			}

			if (topElement != null)
			{
				String cssClass = topElement.GetAttr("class");
				// Runs when a vnum element closes outside filtering, including hidden numbers
				// whose filtering entry was just popped: <span class="vnum">3</span>In gives
				// <sup>3</sup> In with numbers included and a space before In without them.
				if (mFilteringTagStack.Length() == 0 && mStringBuilder.Length() > 0 && cssClass != null && otRegex.IsMatch(cssClass, "\\bvnum\\b"))
				{
					if (mCopyOptions.GetIncludeVerseNumbers())
					{
						mStringBuilder.AppendFormat("</sup>");
					}
					mStringBuilder.Append(" "); // append a space after the verse number
				}
			}

			if (tag != null)
			{
                // A closing block element that held text schedules one line break; an excluded
                // heading does not, but it still resets the text flag so the next block starts
                // afresh.
                if (evdaTix.builder.evdaTix.IsBlockElement(tag) && mFoundTextInTag)
                {
                    if (!tag.IsHeader() || mCopyOptions.GetIncludeHeadings())
                        mPendingEndBlock = true;
                    mFoundTextInTag = false;
                }
            }
		}

		virtual protected void _pushTextEvent(String text)
		{
			// The only gate for parsed text: nothing is written while any filtering element is
			// open.
			if (mFilteringTagStack.Length() == 0)
			{
				mStringBuilder.Append(text);
			}
		}

		virtual public void HandleText(IContentReader parser, String text)
		{
			_handlePendingEndBlock();
			_pushTextEvent(text);
			// Set even when the text was filtered out, so a block holding only hidden text can
			// still produce a break.
			mFoundTextInTag = true;
		}

		/// <summary>
		/// Word boundaries are not needed for copying.
		/// </summary>
		virtual public void HandleStartWord(IContentReader parser) { }
		virtual public void HandleEndWord(IContentReader parser) { }

		virtual public void HandleWhitespace(IContentReader parser, String text)
		{
			_handlePendingEndBlock();
			_pushTextEvent(text);
		}

		virtual public void HandlePunctuation(IContentReader parser, String text)
		{
			_handlePendingEndBlock();
			_pushTextEvent(text);
		}


        /// <summary>
        /// Example: &lt;p&gt;a&lt;/p&gt;&lt;br/&gt;&lt;p&gt; b &lt;/p&gt; gives "a\n b " from
        /// GetPlainText, which line trimming turns into "a\nb"; the class [\s-[\n]] subtracts
        /// newline from whitespace, so line breaks from &lt;br/&gt; survive the final collapse.
        /// </summary>
        static public String FragmentAsPlainText(String copiedFragment)
        {
            // using the Xml DOM is SO much easier to parse than the  sax tokenizer structure
            String plainText = Regex.Replace(
                Regex.Replace(
                    Regex.Replace(
                        GetPlainText(otDomParser.CreateDOMFromString(otObjectFactory.CreateFormatString("<div>%1$@</div>", copiedFragment)).GetRootElement()),
                    @"[\u200B\u200C\u200D]", String.Empty), // Remove zero-width unicode characters
                @"^\s+|\s+$", string.Empty, RegexOptions.Multiline), // remove empty lines
                @"[\s-[\n]]+", " ");// collapse multiple whitespace, except newlines, to a single space
            return plainText;
        }

        /**
           * This function returns all of the text contained from the given node and all of its children
           * concatenated together into a single string.
           */
        static protected String GetPlainText(otXmlNode node)
        {
            otMutableString plainTextString = otMutableString.CreateMutableString();
            otXmlElement elmt = node as otXmlElement;
            // A br element contributes a newline before its children, other elements the text of
            // their children in order, text nodes their text, and any other node type nothing.
            if (elmt != null)
            {
                if (elmt.GetName().Equals("br", StringComparison.OrdinalIgnoreCase))
                {
                    plainTextString.Append("\n");
                }
                otArray<otXmlNode> children = elmt.GetChildren();
                int length = children.Length();
                for (int i = 0; i < length; ++i)
                {
                    plainTextString.Append(GetPlainText(children.GetAt(i)));
                }
            }

            otXmlTextNode txtElmt = node as otXmlTextNode;
            if (txtElmt != null)
            {
                plainTextString.Append(txtElmt.GetText());
                
            }

            String str = plainTextString.ToPlatformString();
            plainTextString = null;
            return str;
        }
    }
}
