/*
 * Writes the content between two word positions to a content writer, acting as the reader's
 * filter; each position is a block id plus a word count within that block. The count restarts at
 * zero at each tag carrying data-block_id and rises at the end of every word. Start tags and word
 * starts compare that position with the range. Tags opened before the start are held on a
 * possible-tag stack and replayed when the range begins. Tags written after that sit on a fragment
 * stack and are closed when the end position is reached or the document ends. A file ending inside
 * a bounded range continues at the next block.
 */
using core.sybeTor.location;
using core.sybeTor.library;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.contentParsing.writers;
using core.talleVia.exception;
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
	internal class otContentWordRange : otObject, IContentFilter {
		private void convHelper ()
		{
		}
		#region Member Variables
		protected long mProductId;
		protected long mStartBlockId;
		protected long mStartWordId;
		protected long mEndBlockId;
		/// <summary>
		/// Both end fields are -1 when no end is given. An end block of zero or less never stops
		/// output in CheckLocation, so parsing runs to the end of the file.
		/// </summary>
		protected long mEndWordId;
		protected int mParsingState;
		protected otStack<otXmlElement> mFragmentTagStack;
		protected otStack<otXmlElement> mPossibleTagStack;
		protected otPubContentReaderBase mReader;
		protected IContentWriter mWriter;
		protected long mCurrentBlockId;
		/// <summary>
		/// Counts words finished since the last data-block_id; it is reset only when a block id is
		/// read.
		/// </summary>
		protected long mCurrentWordCount;
		#endregion
		
		#region Member Variables
		bool mIsInBody;
		#endregion

		#region Constructors
		public otContentWordRange(otEPubWordLocation start, otEPubWordLocation end) {
			if (start == null) {
				throw new otArgumentNullException ("start");
			}
			this.mProductId = start.GetProductId();
			this.mStartBlockId = start.GetBlockId ();
			this.mStartWordId = start.GetWordCountInBlock ();
			this.mEndBlockId = (end == null) ? -1 : end.GetBlockId ();
			this.mEndWordId = (end == null) ? -1 : end.GetWordCountInBlock ();
			this.mParsingState = PARSING_BEFORE_CONTENT;
			this.mCurrentBlockId = -1;
			this.mPossibleTagStack = new otStack<otXmlElement>();
			this.mFragmentTagStack = new otStack<otXmlElement>();
			this.mIsInBody = false;
			this.mReader = null;
			this.mWriter = null;
		}
		#endregion
		
		#region Methods
		

		public virtual void Parse(otPubContentReaderBase reader,IContentWriter writer) {
			this.mParsingState = PARSING_BEFORE_CONTENT;
			this.mReader = reader;
			this.mWriter = writer;

			otEPubWordLocation start = otEPubWordLocation.CreateWithBlockIdAndWordCount (this.mProductId, this.mStartBlockId, this.mStartWordId);
			// parseFromLocation uses only the product and block of this location, so the filter
			// reaches the start word by its own word counting.
			this.parseFromLocation(start);

			this.mReader = null;
			this.mWriter = null;
		}
		protected virtual void parseFromLocation(otEPubWordLocation location) {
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

			// The block id is reset for each file but the word count is not; the first block tag
			// sets the count to zero.
			this.mCurrentBlockId = -1;
			this.mPossibleTagStack.Clear();
			this.mFragmentTagStack.Clear();
			otStack<otXmlElement> domStack = otXmlElement.BuildDOMStackFromString(block.GetDomPathAsString().ToPlatformString());
			this.mReader.StartParsing(file,this,domStack,fileName);

			file.Close();
		}
		protected virtual int CheckLocation(IContentReader parser) {
			// are we here yet?
			switch (this.mParsingState) {
				case PARSING_BEFORE_CONTENT: {
					// An otException thrown during the replay or the close-out is swallowed, and
					// the state keeps the value it had already reached.
					try {
						// Example with start (12, 3): in block 12 the count reaches 3 when the
						// third word ends, so the fourth word's DidStartWord switches to inside
						// and that word is written. Any tag in a later block also starts the
						// range.
						if (((this.mCurrentBlockId == this.mStartBlockId) && (this.mCurrentWordCount >= this.mStartWordId)) || (this.mCurrentBlockId > this.mStartBlockId)) {
							this.mParsingState = PARSING_INSIDE_CONTENT;
							// dump the accumulated tags to fragment tag stack
							otArray<otXmlElement> possibleTags = this.mPossibleTagStack.ToArray();
							// Replayed tags pass through _processStartTag, which calls
							// CheckLocation again, now in the inside state, so an end at or before
							// the current position can stop output during the replay.
							if (possibleTags != null) {
								for (int i = 0; i < possibleTags.Length();++i) {
									this._processStartTag(parser,possibleTags.GetAt(i));
								}
							}
						}
					} catch (otException) {
					}
					break;
				}
				case PARSING_INSIDE_CONTENT: {
					try {
						if (this.mEndBlockId > 0) {
							// The end word is exclusive: end (12, 10) writes the words counted 0
							// to 9 in block 12 and stops as the word counted 10 starts. Any tag in
							// a later block also stops the range.
							if ((this.mEndBlockId < this.mCurrentBlockId) || ((this.mEndBlockId == this.mCurrentBlockId) && (this.mEndWordId <= this.mCurrentWordCount))) {
								// rise up, rise up
								otXmlElement tag = null;
								while ((tag = this.mFragmentTagStack.Peek()) != null) {
									this._processEndTag(parser,tag);
								}
								parser.CancelParsing();
								this.mParsingState = PARSING_AFTER_CONTENT;
							}
						}
					} catch (otException) {
					}
					break;
				}
				default:
					break;
			}
			return this.mParsingState;
		}
		public virtual void DidStartDocument(IContentReader parser) { 
			// reset in case we're at the start of the body;
			this.mIsInBody = false;
		}
		public virtual void DidEndDocument(IContentReader parser) {
			// if in mid-block, and we have an end block, fix things up
			if ((this.mParsingState == PARSING_INSIDE_CONTENT) && (this.mEndBlockId > 0)) {
				otEPubBlockIndex index = otLibrary.Instance().GetMainEPubFromProductId(this.mProductId).GetBlockIndex();
				otEPubBlockElement element = index.GetBlockWithBlockId(this.mCurrentBlockId);
				otEPubBlockElement nextElement = index.GetNextBlock(element);
				if (nextElement != null) {
					otEPubWordLocation newStart = otEPubWordLocation.CreateWithBlockIdAndWordCount(this.mProductId,nextElement.GetBlockId(),0);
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

			string blockID = tag.GetAttr("data-block_id");
			if (blockID != null) {
				this.mCurrentBlockId = otString.StringWithWChars(blockID).ToINT64();
				// Word positions are counted from the most recent tag that carries a block id.
				this.mCurrentWordCount = 0;
			}

			this._processStartTag(parser,tag);
		}
		protected virtual void _processStartTag (IContentReader parser, otXmlElement tag)
		{

			bool isImgTag = tag.IsTagNamed ("img");
			// The check runs before the tag is handled, so a tag that crosses the start is written
			// and a tag that crosses the end is not.
			int location = this.CheckLocation (parser);
			switch (location) {
			case PARSING_BEFORE_CONTENT:
				// img tags stay off both stacks, matching _processEndTag, so pushes and pops stay
				// paired.
				if (isImgTag != true) {
					this.mPossibleTagStack.Push (tag);
				}
				return;
			case PARSING_INSIDE_CONTENT:
				break;
			case PARSING_AFTER_CONTENT:
				return;
			default:
				return;
			}
			
			if (isImgTag == false) {
				this.mFragmentTagStack.Push(tag);
			}
			this.mWriter.HandleStartTag(parser,tag);

		}

		public virtual void DidEndTag(IContentReader parser, otXmlElement tag) {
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
						// Pops the matching possible tag, so that stack keeps only the elements
						// enclosing the current position.
						this.mPossibleTagStack.Pop();
					}
					return;
					
				case PARSING_INSIDE_CONTENT:	break;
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
			if (location == PARSING_INSIDE_CONTENT) {
				this.mWriter.HandleWhitespace(parser,text);
			}
		}
		public virtual void DidFindPunctuation(IContentReader parser, string text) {
			int location = this.mParsingState;
			if (location == PARSING_INSIDE_CONTENT) {
				this.mWriter.HandlePunctuation(parser,text);
			}
		}
		public virtual void DidStartWord(IContentReader parser) {
			// Word starts, like start tags, move the state, and that lets a range start or end
			// partway through a block.
			int location = this.CheckLocation(parser);
			if (location == PARSING_INSIDE_CONTENT) {
				this.mWriter.HandleStartWord(parser);
			}
		}
		public virtual void DidFindTextInWord(IContentReader parser, string text) {
			int location = this.mParsingState;
			if (location == PARSING_INSIDE_CONTENT) {
				this.mWriter.HandleText(parser,text);
			}
		}
		public virtual void DidEndWord(IContentReader parser) {
			// The count rises in every state, including before the range, because reaching the
			// start position depends on it.
			this.mCurrentWordCount++;
			int location = this.mParsingState;
			if (location == PARSING_INSIDE_CONTENT) {
				this.mWriter.HandleEndWord(parser);
			}
		}
		#endregion

		#region Constants
		internal const int PARSING_BEFORE_CONTENT = 0;
		internal const int PARSING_INSIDE_CONTENT = 1;
		internal const int PARSING_AFTER_CONTENT = 2;
		#endregion
	}
}
