/*
 * Writes one block, or a run of blocks, of a product's main ePub to a content writer, acting as
 * the reader's event filter. Parse looks up the start block in the library's block index, opens
 * the file that holds it and seeks to the block's offset. It then starts the reader with this
 * object as the filter and the block's DOM path as the initial element stack. Start tags inside
 * the body may carry a data-block_id, and that id moves the state from before, to inside, to after
 * the range. Only events seen while inside reach the writer. When a file ends inside a bounded
 * range, DidEndDocument runs the same steps again at the next block, so a range can span files.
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
	internal class otContentBlockRange : otObject, IContentFilter {
		private void convHelper ()
		{
		}
		#region Member Variables
		protected long mProductId;
		protected long mStartBlockId;
		/// <summary>
		/// Holds -1 when no end was given or the end equals the start, and that limits output to
		/// the start block alone.
		/// </summary>
		protected long mEndBlockId;
		/// <summary>
		/// Holds one of the PARSING_ constants below, and the value only moves forward during one
		/// Parse call.
		/// </summary>
		protected int mParsingState;
		/// <summary>
		/// mReader and mWriter are set only while Parse runs, so parseFromLocation and the event
		/// handlers must be reached from inside Parse.
		/// </summary>
		protected otPubContentReaderBase mReader;
		protected IContentWriter mWriter;
		/// <summary>
		/// Holds the last data-block_id seen, or -1 until the first block tag of the current file.
		/// </summary>
		protected long mCurrentBlockId;
		#endregion

		#region Member Variables
		/// <summary>
		/// True between the body start tag and its end tag; events outside the body, and the body
		/// tags themselves, are not forwarded.
		/// </summary>
		bool mIsInBody;
		#endregion

		#region Constructors
		public otContentBlockRange(long productId, otInt64 start, otInt64 end) {
			// A missing start and a start id of zero or less both raise the same exception.
			if ((start == null) || (start.GetValue () <= 0)) {
				throw new otArgumentNullException ("start");
			}

			this.mProductId = productId;
			this.mStartBlockId = start.GetValue ();
			this.mEndBlockId = (end == null) ? -1 : end.GetValue ();

			// Example: start 5 with end 5 becomes end -1, which CheckLocation reads as "stop as
			// soon as any later block begins".
			if (this.mEndBlockId == this.mStartBlockId) {
				this.mEndBlockId = -1;
			}

			this.mParsingState = PARSING_BEFORE_CONTENT;
			this.mCurrentBlockId = -1;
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

			// The range begins at word 0 of the start block; a block range has no word offset.
			otEPubWordLocation start = otEPubWordLocation.CreateWithBlockIdAndWordCount (this.mProductId, this.mStartBlockId, 0);
			this.parseFromLocation(start);

			this.mReader = null;
			this.mWriter = null;
		}
		// we should have a better way to handle this, but this currently works
		protected virtual void parseFromLocation(otEPubWordLocation location) {
			// A failed lookup here, or at any step below, returns before parsing, so an unknown
			// product, block or file writes nothing.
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
			// The reader begins at the block's offset rather than at the start of the file, and
			// the DOM stack built from the block's DOM path supplies the elements that enclose
			// that offset.
			file.Open(0);
			file.Seek((int) epubLocation.GetFileOffset(), SeekDir.Seek_Set);

			// Reset so that the first block id seen in this file decides the state.
			this.mCurrentBlockId = -1;
			otStack<otXmlElement> domStack = otXmlElement.BuildDOMStackFromString(block.GetDomPathAsString().ToPlatformString());
			this.mReader.StartParsing(file,this,domStack,fileName);

			// If DidEndDocument continued into the next file, that nested call has already opened
			// and closed its own file.
			file.Close();
		}
		protected virtual int CheckLocation(IContentReader parser) {
			// are we here yet?
			switch (this.mParsingState) {
				// Example with start 5 and end 7: tags in blocks below 5 are dropped, and the
				// first tag with id 5 or higher switches to inside and is itself written.
				case PARSING_BEFORE_CONTENT:
					if (this.mCurrentBlockId >= this.mStartBlockId) {
						this.mParsingState = PARSING_INSIDE_CONTENT;
					}
					break;
				case PARSING_INSIDE_CONTENT:
					// With an end, the first tag in a later block stops output (end 7 stops at
					// block 8); without one, any block after the start stops it. The stopping tag
					// is not written, because the state is already after when DidStartTag tests
					// it.
					if (((this.mEndBlockId >= 0) && (this.mCurrentBlockId > this.mEndBlockId)) || ((this.mEndBlockId < 0) && (this.mCurrentBlockId > this.mStartBlockId))) {
						parser.CancelParsing();
						this.mParsingState = PARSING_AFTER_CONTENT;
					}
					break;
				default:
					break;
			}
			return this.mParsingState;
		}

		public virtual void DidStartDocument(IContentReader parser) { 
			this.mIsInBody = false;
		}
		public virtual void DidEndDocument(IContentReader parser) {
			// if in mid-block, and we have an end block, fix things up
			if ((this.mParsingState == PARSING_INSIDE_CONTENT) && (this.mEndBlockId > 0) && (this.mEndBlockId > this.mCurrentBlockId)) {
				otEPubBlockIndex index = otLibrary.Instance().GetMainEPubFromProductId(this.mProductId).GetBlockIndex();
				otEPubBlockElement element = index.GetBlockWithBlockId(this.mCurrentBlockId);
				otEPubBlockElement nextElement = index.GetNextBlock(element);
				if (nextElement != null) {
					otEPubWordLocation newStart = otEPubWordLocation.CreateWithBlockIdAndWordCount(this.mProductId,nextElement.GetBlockId(),0);
					this.parseFromLocation(newStart);
				}
			}
		}
		public virtual void ParserError(string errorMessage) { }
	
		public virtual void DidStartTag(IContentReader parser, otXmlElement tag) {
			if (this.mIsInBody == false) {
				// Tags before the body are skipped, and the body tag only sets the flag.
				this.mIsInBody = tag.IsTagNamed("body");
				return;
			}

			string blockID = tag.GetAttr("data-block_id");
			if (blockID != null) {
				// The id is updated before the range check, so the tag that begins a block is
				// judged by its own id.
				this.mCurrentBlockId = otString.StringWithWChars(blockID).ToINT64();
			}

			// Only start tags move the state; end tags and text events read the state that the
			// last start tag left.
			int location = this.CheckLocation(parser);
			if (location == PARSING_INSIDE_CONTENT) {
				this.mWriter.HandleStartTag(parser,tag);
			}
		}
		public virtual void DidEndTag(IContentReader parser, otXmlElement tag) {
			// End tags before the body and the body's own end tag are dropped; after the body
			// closes, start tags wait for another body tag.
			if ((this.mIsInBody == false) || (tag.IsTagNamed("body"))) {
				this.mIsInBody = false;
				return;
			}

			int location = this.mParsingState;
			if (location == PARSING_INSIDE_CONTENT) {
				this.mWriter.HandleEndTag(parser,tag);
			}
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
			int location = this.mParsingState;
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
			int location = this.mParsingState;
			if (location == PARSING_INSIDE_CONTENT) {
				this.mWriter.HandleEndWord(parser);
			}
		}
		#endregion

		#region Constants
		internal const int PARSING_BEFORE_CONTENT = 0;
		internal const int PARSING_INSIDE_CONTENT = 1;
		internal const int PARSING_AFTER_CONTENT = 3;
		#endregion
	}
}
