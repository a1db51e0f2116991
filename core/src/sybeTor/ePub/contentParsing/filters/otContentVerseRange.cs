/*
 * Writes the content between two verse markers of a publication to a content writer, acting as the
 * reader's filter. Start tags that carry a data-verse attribute drive four states: before the
 * start verse, inside the range, in the last verse, and after. Tags opened before the start verse
 * are kept on a possible-tag stack and replayed to the writer once the start is reached, so the
 * output opens inside its enclosing elements. Tags written from then on are tracked on a fragment
 * stack and closed when the range ends. A file that ends inside a bounded range continues at the
 * next block.
 */
using core.sybeTor.location;
using core.sybeTor.library;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.contentParsing.writers;
using core.talleVia.file;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using static core.deprecated.dortaRia.common.otEnum;

namespace core.sybeTor.ePub.contentParsing.filters
{
	internal class otContentVerseRange : otObject, IContentFilter {
		private void convHelper ()
		{
		}

		#region IContentFilter implementation
		#region Member Variables
		protected otVerseLocation mStartLocation;
		/// <summary>
		/// Stays null when no end is given or the end equals the start, and that limits output to
		/// the start verse.
		/// </summary>
		protected otVerseLocation mEndLocation;
		protected int mParsingState;
		/// <summary>
		/// Holds open non-img tags already written to the writer; each one gets an end tag before
		/// parsing stops.
		/// </summary>
		protected otStack<otXmlElement> mFragmentTagStack;
		/// <summary>
		/// Holds open non-img tags seen before the start verse, which are replayed to the writer
		/// when the range starts.
		/// </summary>
		protected otStack<otXmlElement> mPossibleTagStack;
		protected otPubContentReaderBase mReader;
		protected IContentWriter mWriter;
		/// <summary>
		/// Holds the last data-block_id seen, used only to find where to continue when a file ends
		/// mid-range.
		/// </summary>
		protected long mCurrentBlockId;
		protected bool mIsInBody;
		#endregion

		public otContentVerseRange(otVerseLocation start,otVerseLocation end) {
			this.mStartLocation = start;
			this.mEndLocation = null;
			if ((end != null) && !end.IsEqual((otObject)start)) {
				this.mEndLocation = end;
			}
			this.mFragmentTagStack = new otStack<otXmlElement>();
			this.mPossibleTagStack = new otStack<otXmlElement>();
			this.mParsingState = PARSING_BEFORE_CONTENT;
			this.mIsInBody = false;
			this.mReader = null;
			this.mWriter = null;
			this.mCurrentBlockId = -1;
		}
		protected virtual int CheckLocation(IContentReader parser,otVerseLocation location) {
			switch (this.mParsingState) {
				case PARSING_BEFORE_CONTENT:
					// A null start begins at the first verse marker; otherwise the first marker at
					// or after the start verse begins the range. With no end, the state goes
					// straight to last verse.
					if ((this.mStartLocation == null) || (this.mStartLocation.CompareToObject(location) <= 0)) {
						this.mParsingState = (this.mEndLocation != null) ? PARSING_INSIDE_CONTENT : PARSING_LAST_VERSE;
						// dump the accumulated tags to fragment tag stack
						otArray<otXmlElement> possibleTags = this.mPossibleTagStack.ToArray();
						// The replayed tags pass through _processStartTag in the new state, so
						// each is written and pushed on the fragment stack; the tag holding the
						// marker is added afterwards by DidStartTag.
						if (possibleTags != null) {
							for (int i = 0; i < possibleTags.Length();++i) {
								this._processStartTag(parser,possibleTags.GetAt(i));
							}
						}
					}
					break;
				case PARSING_INSIDE_CONTENT:
					// Example: for range 3 to 5, the marker for 5 switches to last verse, and the
					// marker for 6 then ends the range.
					if ((this.mEndLocation != null) && this.mEndLocation.IsEqual((otObject)location)) {
						this.mParsingState = PARSING_LAST_VERSE;
					}
					break;
				case PARSING_LAST_VERSE:
					// rise up, rise up
					otXmlElement tag = null;
					// In this state each _processEndTag call pops the fragment stack, so the loop
					// stops once Peek finds it empty. The state becomes after only later, because
					// in the after state _processEndTag returns without popping.
					while ((tag = this.mFragmentTagStack.Peek()) != null) {
						this._processEndTag(parser,tag);
					}
					parser.CancelParsing();
					this.mParsingState = PARSING_AFTER_CONTENT;
					break;
				default:
					break;
			}
			return this.mParsingState;
		}
		/// <summary>
		/// The state is reset here, while parseFromLocation clears the stacks; reader and writer
		/// are held only while Parse runs.
		/// </summary>
		public virtual void Parse(otPubContentReaderBase reader,IContentWriter writer) {
			this.mParsingState = PARSING_BEFORE_CONTENT;
			this.mReader = reader;
			this.mWriter = writer;

			// A start location with no word location returns without writing anything.
			this.parseFromLocation(this.mStartLocation.GetWordLocation());

			this.mReader = null;
			this.mWriter = null;
		}
		public virtual void parseFromLocation(otEPubWordLocation location) {
			if (location == null) {
				return;
			}

			otEPubResource publication = otLibrary.Instance().GetMainEPubFromProductId(location.GetProductId());
			if (publication == null) {
				return;
			}

			otEPubBlockIndex index = publication.GetBlockIndex();
			if (index == null) {
				return;
			}

			otEPubBlockElement block = index.GetBlockWithBlockId(location.GetBlockId());
			if (block == null) {
				return;
			}

			otEPubLocation epubLocation = block.GetLocation();
			otFile file = publication.GetFileForLocation(epubLocation);
			if (file == null) {
				return;
			}

			otEPubManifestItem item = publication.FileItemAtLocation(epubLocation);
			string fileName = publication.GetPathFromRootForItem(item).ToPlatformString();
			file.Open(0);
			file.Seek((int) epubLocation.GetFileOffset(), SeekDir.Seek_Set);

			// Both stacks are emptied for each file, so tags opened in an earlier file are neither
			// replayed nor closed here.
			this.mPossibleTagStack.Clear();
			this.mFragmentTagStack.Clear();
			otStack<otXmlElement> domStack = otXmlElement.BuildDOMStackFromString(block.GetDomPathAsString().ToPlatformString());
			otContentVerseRange copy = this;
			this.mReader.StartParsing(file,copy,domStack,fileName);

			file.Close();
		}

		public virtual void DidStartDocument(IContentReader parser) { }
		public virtual void DidEndDocument(IContentReader parser) {
			// A bounded range still inside continues from the block after the last block id seen.
			// Any other state closes the tags still open, which matters when the last verse runs
			// to the end of the file.
			if ((this.mParsingState == PARSING_INSIDE_CONTENT) && (this.mEndLocation != null)) {
				otEPubBlockIndex index = otLibrary.Instance().GetMainEPubFromProductId(this.mStartLocation.GetProductId()).GetBlockIndex();
				otEPubBlockElement element = index.GetBlockWithBlockId(this.mCurrentBlockId);
				otEPubBlockElement nextElement = index.GetNextBlock(element);
				if (nextElement != null) {
					otEPubWordLocation newStart = otEPubWordLocation.CreateWithBlockIdAndWordCount(this.mStartLocation.GetProductId(),nextElement.GetBlockId(),0);
					this.parseFromLocation(newStart);
				}
			} else {
				// rise up, rise up
				otXmlElement tag = null;
				while ((tag = this.mFragmentTagStack.Peek()) != null) {
					this._processEndTag(parser,tag);
				}
			}
		}
		public virtual void ParserError(string errorMessage) { }

		public virtual void DidStartTag(IContentReader parser, otXmlElement tag) {
			if (this.mIsInBody == false) {
				this.mIsInBody = tag.IsTagNamed("body");
				return;
			}

			// The verse check runs before the tag is processed. So the tag that carries the start
			// marker is written, and the tag that carries the first marker after the range is not.
			string verseRef = tag.GetAttr("data-verse");
			if (verseRef != null) {
				// this is a verse
				otVerseLocation location = otVerseLocation.CreateFromInternalVerseReference(otString.StringWithWChars(verseRef));
				this.CheckLocation(parser,location);
			}

			string blockId = tag.GetAttr("data-block_id");
			if (blockId != null) {
				this.mCurrentBlockId = otString.StringWithWChars(blockId).ToINT64();
			}

			this._processStartTag(parser,tag);
		}
		protected virtual void _processStartTag (IContentReader parser, otXmlElement tag)
		{
			// img tags are written but kept off both stacks, and _processEndTag skips them in the
			// same way, so pushes and pops stay paired.
			bool isImgTag = tag.IsTagNamed("img");
			int location = this.mParsingState;
			switch (location) {
			case PARSING_BEFORE_CONTENT:
				// Before the range, tags are only remembered and not written.
				if (isImgTag != true) {
					this.mPossibleTagStack.Push(tag);
				}
				return;
			case PARSING_INSIDE_CONTENT:		break;
			case PARSING_LAST_VERSE:	 break;
			case PARSING_AFTER_CONTENT:		return;
			default:				return;
			}

			if (isImgTag == false) {
				this.mFragmentTagStack.Push(tag);
			}
			this.mWriter.HandleStartTag(parser,tag);

		}
		public virtual void DidEndTag(IContentReader parser, otXmlElement tag) {
			// Drops the body's end tag and any end tag outside the body; later tags wait for
			// another body start tag.
			if ((this.mIsInBody == false) || (tag.IsTagNamed("body"))) {
				this.mIsInBody = false;
				return;
			}

			this._processEndTag(parser,tag);
		}
		protected virtual void _processEndTag(IContentReader parser, otXmlElement tag) {
			bool isImgTag = tag.IsTagNamed("img");
			int location = this.mParsingState;
			switch (location) {
				case PARSING_BEFORE_CONTENT:
					if (isImgTag != true) {
						// Pops the matching possible tag, so that stack holds only the elements
						// that enclose the current position.
						this.mPossibleTagStack.Pop();
					}
					return;
					
				case PARSING_INSIDE_CONTENT:		break;
				case PARSING_LAST_VERSE:	 break;
				case PARSING_AFTER_CONTENT:		return;
				default:				return;
			}

			if (isImgTag == false) {
				this.mFragmentTagStack.Pop();
			}
			this.mWriter.HandleEndTag(parser,tag);

		}
		public virtual void DidFindWhitespace(IContentReader parser, string text) {
			int location = this.mParsingState;
			switch (location) {
				// Text and word events pass through in both the inside state and the last-verse
				// state.
				case PARSING_INSIDE_CONTENT:
				case PARSING_LAST_VERSE: 
					this.mWriter.HandleWhitespace(parser,text);
					break;
				default:	break;
			}
		}
		public virtual void DidFindPunctuation(IContentReader parser, string text) {
			int location = this.mParsingState;
			switch (location) {
				case PARSING_INSIDE_CONTENT:
				case PARSING_LAST_VERSE: 
					this.mWriter.HandlePunctuation(parser,text);
					break;
				default:	break;
			}
		}
		public virtual void DidStartWord(IContentReader parser) {
			int location = this.mParsingState;
			switch (location) {
				case PARSING_INSIDE_CONTENT:
				case PARSING_LAST_VERSE: 
					this.mWriter.HandleStartWord(parser);
					break;
				default:	break;
			}
		}
		public virtual void DidFindTextInWord(IContentReader parser, string text) {
			int location = this.mParsingState;
			switch (location) {
				case PARSING_INSIDE_CONTENT:
				case PARSING_LAST_VERSE: 
					this.mWriter.HandleText(parser,text);
					break;
				default:	break;
			}
		}
		public virtual void DidEndWord(IContentReader parser) {
			int location = this.mParsingState;
			switch (location) {
				case PARSING_INSIDE_CONTENT:
				case PARSING_LAST_VERSE: 
					this.mWriter.HandleEndWord(parser);
					break;
				default:	break;
			}
		}
		#endregion

		#region Constants
		internal const int PARSING_BEFORE_CONTENT = 0;
		internal const int PARSING_INSIDE_CONTENT = 1;
		internal const int PARSING_LAST_VERSE = 2;
		internal const int PARSING_AFTER_CONTENT = 3;
		#endregion
	}
}
