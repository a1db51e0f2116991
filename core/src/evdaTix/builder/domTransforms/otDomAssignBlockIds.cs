/*
 * Splits a spine document's body into blocks and records each block as a row in a SQL table named
 * block_index. CreateBuilder makes the table and its indexes, then Transform walks the body with
 * _identifyBlocks, which feeds every text node to a linguistic tagger whose
 * DidEndWordAtOffsetInString callback counts words, and chooses which elements open blocks. When a
 * block closes, _setBlockData stamps temporary attributes on it: a placeholder id, a SHA-256 hash
 * of its text, its word count and the spine id. _assignBlockIds then inserts one row per block and
 * swaps the placeholder for the row id. SaveBlocksLocations must run later, because it reads those
 * row ids to fill in each block's DOM path and file location, and CloseDatabase ends the session.
 */
using System;
using core.talleVia.prideDexs;

namespace core.evdaTix.builder.domTransforms
{
	using otException = core.talleVia.exception.otException;
	
	using evdaTix = core.evdaTix.builder.evdaTix;
	
	using otPubDomNode = core.evdaTix.builder.util.otPubDomNode;
	
	using otEPubLocation = core.sybeTor.location.otEPubLocation;
	
	using otSQLArgs = core.otData.sql.otSQLArgs;
	
	using otSQLContentValues = core.otData.sql.otSQLContentValues;
	
	using otSQLDatabase = core.otData.sql.otSQLDatabase;
	
	using ISQLCursor = core.otData.sql.ISQLCursor;
	
	using otDictionary = core.talleVia.util.otDictionary;
	
	using core.talleVia.util;
	
	using otString = core.talleVia.types.otString;
	
	using otStringExtensions = core.talleVia.types.otStringExtensions;
	
	using otMutableString = core.talleVia.types.otMutableString;
	
	using otLinguisticTagger = core.talleVia.util.otLinguisticTagger;
	
	using otLinguisticTaggerDelegate = core.talleVia.util.otLinguisticTaggerDelegate;
	
	using otDomTree = core.talleVia.xml.dom2.otDomTree;
	
	using otXmlElement = core.talleVia.xml.sax2.nodes.otXmlElement;
	
	using otXmlNode = core.talleVia.xml.sax2.nodes.otXmlNode;
	
	using otXmlTextNode = core.talleVia.xml.sax2.nodes.otXmlTextNode;
	
	/// <summary>
	/// The class is the tagger's delegate, so the tagger's word callbacks drive the word count; of
	/// those callbacks, only DidEndWordAtOffsetInString has an effect.
	/// </summary>
	internal class otDomAssignBlockIds : otObject, otLinguisticTaggerDelegate
	{
		/// <summary>
		/// Holds each word the tagger has finished since the current block opened; its length
		/// becomes the block's word count and is compared with BLOCK_WORD_THRESHHOLD.
		/// </summary>
		private otMutableArray<otString> mWordCollectorForHashing;
		/// <summary>
		/// Collects the non-whitespace text seen while a block is open; _setBlockData hashes it
		/// into the block's key.
		/// </summary>
		private otMutableString mTextContentInBlockCollector;
		private otLinguisticTagger mWordTagger;
		/// <summary>
		/// Element that receives the block attributes when the next block boundary is reached or
		/// when Transform finishes.
		/// </summary>
		private otXmlElement mCurrentBlockTag;
		/// <summary>
		/// While true, the next candidate element opens a new block whatever the word count is;
		/// Transform sets it so each spine starts with a block of its own.
		/// </summary>
		private bool mForceBlockIdForNextBlockTag;
		private otSQLDatabase mDb;

		private void convHelper()
		{
		}

		/// <summary>
		/// Runs the table and index creation in one transaction with change events turned off, then
		/// returns a builder bound to the same database.
		/// </summary>
		public static otDomAssignBlockIds CreateBuilder(otSQLDatabase database)
		{
			database.SetAllowDatabaseChangeEvents(false);
			database.BeginTransaction();
			// Only key, num_words_in_block, num_words_before_block and spine_id are filled by
			// _assignBlockIds, and dom and file_io_location by SaveBlocksLocations; column_break
			// and num_search_words_in_block are not written in this class.
			database.ExecuteSchemaChange("CREATE TABLE block_index(id INTEGER PRIMARY KEY, key VARCHAR, dom VARCHAR, column_break INTEGER, " + "file_io_location INTEGER, num_words_in_block INTEGER, num_words_before_block INTEGER, spine_id VARCHAR, num_search_words_in_block INTEGER)");
			// The indexes serve lookups by file location, by hash key, by spine, and by spine plus
			// word offset.
			database.ExecuteSchemaChange("CREATE INDEX location_index ON block_index (file_io_location)");
			database.ExecuteSchemaChange("CREATE INDEX key_index ON block_index (key)");
			database.ExecuteSchemaChange("CREATE INDEX spine_index ON block_index (spine_id)");
			database.ExecuteSchemaChange("CREATE INDEX spine_words_before_index ON block_index (spine_id, num_words_before_block)");
			database.EndTransaction();
			return new otDomAssignBlockIds(database);
		}

		public otDomAssignBlockIds(otSQLDatabase database)
		{
			mDb = database;
			mWordCollectorForHashing = new otMutableArray<otString>();
			mTextContentInBlockCollector = otMutableString.CreateMutableString();
			mWordTagger = new otLinguisticTagger();
			mWordTagger.SetDelegate(this);
			// A tagging sequence is opened here so the first TagString call in _identifyBlocks has
			// one to add to.
			mWordTagger.BeginStringTaggingSequence();
		}

		public virtual otSQLDatabase GetDatabase()
		{
			return mDb;
		}

		public virtual void CloseDatabase()
		{
			if (mDb != (otSQLDatabase)null)
			{
				// Sets SQLite's journal back to DELETE mode before closing; clearing mDb
				// afterwards makes a second call do nothing.
				mDb.Execute("PRAGMA journal_mode=DELETE");
				mDb.Close();
				mDb = null;
			}
		}

		/// <summary>
		/// The order matters: blocks are marked first, the tagger is flushed so the last word is
		/// counted, the still-open block is finished, and only then are rows inserted, because ids
		/// are handed out in a separate walk over the marked tree.
		/// </summary>
		public virtual void Transform(otDomTree tree, string spineId)
		{
			otXmlElement body = tree.GetBodyElement();
			if (body == (otXmlElement)null)
			{
				return;
			}
			mCurrentBlockTag = null;
			// Forcing is reset so the first candidate in this spine always starts a fresh block,
			// rather than joining a block left open by an earlier spine.
			mForceBlockIdForNextBlockTag = true;
			_identifyBlocks(body, (otXmlElement)null, tree.GetRootElement(), spineId);
			// Ending the sequence sends the final pending word through DidEndWordAtOffsetInString,
			// so it is counted in the last block.
			mWordTagger.EndStringTaggingSequence();
			if (mCurrentBlockTag != (otXmlElement)null)
			{
				_setBlockData(mCurrentBlockTag, spineId);
				mCurrentBlockTag = null;
			}
			// Runs only after every block carries its placeholder id and hash, since it inserts
			// rows based on those attributes.
			_assignBlockIds(body);
		}

		/// <summary>
		/// Pre-order recursion. parentBlock is the nearest enclosing block and is passed down by
		/// value, so changing it here only affects this node's subtree. startNewBlock marks this
		/// node as a block candidate, and forcedBlockEnd says the current block must close even if
		/// it is under the word threshold.
		/// </summary>
		private void _identifyBlocks(otXmlNode node, otXmlElement parentBlock, otXmlElement root, string spineId)
		{
			bool startNewBlock = false;
			bool forcedBlockEnd = false;
			otXmlElement element = node as otXmlElement;
			if (element != (otXmlElement)null)
			{
				// Ending and restarting the sequence stops the tagger from merging text on both
				// sides of a word-break element into one word.
				if (evdaTix.IsWordBreakElement(element))
				{
					mWordTagger.EndStringTaggingSequence();
					mWordTagger.BeginStringTaggingSequence();
				}
				// An element with data-verse becomes a candidate only while forcing is pending or
				// when it is itself a block element; otherwise it does not change parentBlock.
				if (((string)element.GetAttr("data-verse")) != null)
				{
					if (mForceBlockIdForNextBlockTag || evdaTix.IsBlockElement(element))
					{
						parentBlock = element;
						startNewBlock = true;
						if (mForceBlockIdForNextBlockTag)
						{
							mForceBlockIdForNextBlockTag = false;
							forcedBlockEnd = true;
						}
					}
				}
				else
				{
					//Every block tag found should be a node in the DOM tree,
					//otherwise there would be no way to differentiate two
					//textually identical block tags. Necessary to keep book
					//state when the user switches devices, for instance. So we
					//set parentBlock to element in this case. The exception is
					//if this element contains another block tag, since then
					//element cannot be considered a block tag in the context of
					//its ancestor.
					if (evdaTix.IsBlockElement(element))
					{
						if (!mForceBlockIdForNextBlockTag && _containsBlockTag(element))
						{
							// The inner block tags take over; clearing parentBlock means this
							// element's own direct text is only collected if a block is already
							// open.
							parentBlock = null;
						}
						else
						{
							parentBlock = element;
							startNewBlock = true;
							// data-force-block="true", compared case-insensitively, closes the
							// current block even when it is below the word threshold.
							bool blockElement = ((string)element.GetAttr("data-force-block")) != null && ((string)element.GetAttr("data-force-block")).Equals("true", StringComparison.OrdinalIgnoreCase);
							if (mForceBlockIdForNextBlockTag | blockElement)
							{
								mForceBlockIdForNextBlockTag = false;
								forcedBlockEnd = true;
							}
						}
					}
					else
					{
						// When forcing is pending, an element with no children, such as an empty
						// element before any text, can open the forced block.
						if (mForceBlockIdForNextBlockTag)
						{
							if (element.GetChildren().Length() == 0)
							{
								startNewBlock = true;
								forcedBlockEnd = true;
								if (mForceBlockIdForNextBlockTag)
								{
									mForceBlockIdForNextBlockTag = false;
									forcedBlockEnd = true;
								}
							}
						}
					}
				}
			}
			else if (node is otXmlTextNode)
			{
				otString str = otString.CreateString((string)((otXmlTextNode)node).GetText());
				// Every text node, whitespace included, goes to the tagger so word boundaries are
				// found across adjacent nodes.
				mWordTagger.TagString(str);
				// Whitespace-only text is neither collected nor treated as text outside a block.
				if (!otStringExtensions.IsWhitespace(str))
				{
					if (parentBlock != (otXmlElement)null || mCurrentBlockTag != (otXmlElement)null)
					{
						mTextContentInBlockCollector.Append((string)str, -1);
					}
					else
					{
						//Bad text, force a block
						otXmlElement parent = node.GetParent();
						// Text outside any block. If it is the only child of a span, that span is
						// used as the block instead of adding a new element.
						if (parent != (otXmlElement)null && parent.GetName().Equals("span", StringComparison.OrdinalIgnoreCase) && parent.GetChildren().Length() == 1)
						{
							//Slide the caret up to the parent span
							parentBlock = parent;
							mTextContentInBlockCollector.Append((string)((otXmlTextNode)node).GetText(), -1);
							startNewBlock = true;
						}
						else
						{
							//We have bad text in a normal element that we can't
							//slide the caret up to, so do our best and put a
							//block tag around it, then slide the caret up to that
							if (parent != (otXmlElement)null)
							{
								// Otherwise the text is wrapped in a new span. Setting element to
								// the span makes it the block tag below, and it also makes the
								// child loop visit the span's contents with the span as
								// parentBlock.
								otXmlElement newBlock = new otXmlElement("span", null);
								parent.InsertBefore(newBlock, node);
								newBlock.AppendChild(node);
								parentBlock = newBlock;
								element = newBlock;
								startNewBlock = true;
								if (mForceBlockIdForNextBlockTag)
								{
									mForceBlockIdForNextBlockTag = false;
									forcedBlockEnd = true;
								}
							}
						}
					}
				}
				str = null;
			}
			if (startNewBlock)
			{
				// The tagging sequence is restarted at every candidate so that no word spans a
				// block boundary.
				mWordTagger.EndStringTaggingSequence();
				mWordTagger.BeginStringTaggingSequence();
				// A candidate closes the current block only if the close is forced, forcing is
				// pending, or the collected words have reached the threshold. For example, if the
				// open block has fewer words than BLOCK_WORD_THRESHHOLD, an unforced new paragraph
				// joins it and gets no id of its own.
				if (forcedBlockEnd || mForceBlockIdForNextBlockTag || mWordCollectorForHashing.Length() >= evdaTix.BLOCK_WORD_THRESHHOLD)
				{
					mForceBlockIdForNextBlockTag = false;
					if (mCurrentBlockTag != (otXmlElement)null)
					{
						_setBlockData(mCurrentBlockTag, spineId);
					}
					// The new block tag is the element itself (or the wrapping span); when the
					// node is text that slid up to its parent span, it is parentBlock.
					mCurrentBlockTag = (element != (otXmlElement)null) ? element : parentBlock;
					mWordCollectorForHashing.Clear();
					mTextContentInBlockCollector.Clear();
				}
			}
			if (element != (otXmlElement)null)
			{
				otArray<otXmlNode> children = element.GetChildren();
				for (int i = children.Length(), len = 0; len < i; len++)
				{
					otXmlNode childNode = children.GetAt(len);
					_identifyBlocks(childNode, parentBlock, root, spineId);
				}
			}
		}

		/// <summary>
		/// Both callers pass mCurrentBlockTag, which is the element it writes to. The "1" is only a
		/// marker telling _assignBlockIds that this element is a block.
		/// </summary>
		private void _setBlockData(otXmlElement node, string spineId)
		{
			//Assign a block_id later in _assignBlockIds
			mCurrentBlockTag.SetAttr("data-block_id", "1");
			// The hash covers the collected text rather than the word list, so blocks with
			// identical text get identical keys, which is why block_index keeps its own row id.
			mCurrentBlockTag.SetAttr("data-ot-wordhash", otStringExtensions.GetSHA256Hash(mTextContentInBlockCollector).ToPlatformString());
			mCurrentBlockTag.SetAttr("data-ot-wordcount", otString.StringWithInteger(mWordCollectorForHashing.Length()).ToPlatformString());
			mCurrentBlockTag.SetAttr("data-ot-spine", spineId);
		}

		/// <summary>
		/// Pre-order walk that does not descend into an element once it is found to be a block, so
		/// each block becomes exactly one row.
		/// </summary>
		private void _assignBlockIds(otXmlElement node)
		{
			if (((string)node.GetAttr("data-block_id")) != null)
			{
				//This element is a block, so assign it a block_id and move on
				string key = node.GetAttr("data-ot-wordhash");
				if (key == null)
				{
					// Every placeholder is written together with a hash, so a missing hash means
					// the attribute came from somewhere other than _setBlockData.
					throw new otException("ERROR: Encountered a block without a hash!");
				}
				otSQLContentValues cv = new otSQLContentValues();
				cv.AppendStringValue("key", key);
				cv.AppendInt64Value("num_words_in_block", otStringExtensions.ToINT64(otString.StringWithWChars(node.GetAttr("data-ot-wordcount"))));
				//Get the number of words in the doc before this block
				long numWordsBeforeBlock = 0L;
				// The running total covers every row inserted so far, across all spines handled by
				// this database. For example, if blocks of 12 and 30 words were inserted before,
				// this block gets 42.
				ISQLCursor cursor = mDb.CreateCursorFromQuery("SELECT sum(num_words_in_block) FROM block_index");
				if (cursor != (ISQLCursor)null && (cursor.First()))
				{
					numWordsBeforeBlock = cursor.GetInt64AtCol(0);
				}
				cv.AppendInt64Value("num_words_before_block", numWordsBeforeBlock);
				cursor = null;
				cv.AppendStringValue("spine_id", node.GetAttr("data-ot-spine"));
				// The new row id replaces the placeholder and becomes the key that
				// SaveBlocksLocations uses to update the row.
				long rowID = mDb.Insert("block_index", cv);
				otString rowstr = otString.CreateStringWithFormat("%1$lli", new object[]{rowID});
				node.SetAttr("data-block_id", rowstr.ToPlatformString());
				rowstr = null;
				cv = null;
				//Remove the temporary attributes
				node.RemoveAttr("data-ot-wordhash");
				node.RemoveAttr("data-ot-wordcount");
				node.RemoveAttr("data-ot-spine");
			}
			else
			{
				otArray<otXmlNode> children = node.GetChildren();
				for (int i = children.Length(), len = 0; len < i; len++)
				{
					otXmlElement child = children.GetAt(len) as otXmlElement;
					if (child != (otXmlElement)null)
					{
						_assignBlockIds(child);
					}
				}
			}
		}

		/// <summary>
		/// Depth-first search over descendant elements that stops at the first block element it
		/// finds.
		/// </summary>
		private static bool _containsBlockTag(otXmlElement element)
		{
			bool contains = false;
			otArray<otXmlNode> children = element.GetChildren();
			for (int i = children.Length(), len = 0; !(contains) && len < i; len++)
			{
				otXmlElement child = children.GetAt(len) as otXmlElement;
				if (child != (otXmlElement)null)
				{
					contains = evdaTix.IsBlockElement(child) || _containsBlockTag(child);
				}
			}
			return contains;
		}

		/// <summary>
		/// Walks the otPubDomNode tree and, for each element with a block id, stores its DOM path
		/// and packed file location in that id's row. Recursion only continues below element nodes.
		/// </summary>
		public virtual void SaveBlocksLocations(otPubDomNode node)
		{
			otXmlNode n = node.GetNode();
			if (n is otXmlElement)
			{
				otXmlElement element = n as otXmlElement;
				if (((string)element.GetAttr("data-block_id")) != null)
				{
					long rowId = otStringExtensions.ToINT64(otString.StringWithWChars(element.GetAttr("data-block_id")));
					otEPubLocation loc = node.GetLocation().GetPhysicalLocationAsEPubLocation();
					otSQLContentValues cv = new otSQLContentValues();
					cv.AppendStringValue("dom", element.GetDOMPathToThisElement(true, true));
					cv.AppendInt64Value("file_io_location", loc.GetPackedFileIndexOffsetLocation());
					otSQLArgs args = new otSQLArgs();
					args.AddInt64(rowId);
					mDb.Update("block_index", cv, "WHERE id = ?", args);
					args = null;
					cv = null;
				}
				otArray<otPubDomNode> children = node.GetChildren();
				// A null child list is treated as having no children.
				int i = ((children != null)? children.Length() : 0);
				for (int len = 0; len < i; len++)
				{
					SaveBlocksLocations(children.GetAt(len));
				}
			}
		}

		public virtual void DidStartWordAtOffsetInString(otLinguisticTagger tagger, int offset, otString str, otDictionary userInfo)
		{
		}

		public virtual bool DidFindTextInWordAtOffsetInString(otLinguisticTagger tagger, otString text, int offset, otString str, otDictionary userInfo)
		{
			return true;
		}

		public virtual void DidEndWordAtOffsetInString(otLinguisticTagger tagger, otString word, int offset, otString str, otMutableArray<otDictionary> userInfo)
		{
			// Each finished word is copied into the collector, so the collector's length is the
			// block's word count.
			mWordCollectorForHashing.Append(otString.StringWithString(word));
		}

		public virtual void DidFindWhitespaceAtOffsetInString(otLinguisticTagger tagger, otString whitespace, int offset, otString str, otDictionary userInfo)
		{
		}

		public virtual void DidFindPunctuationAtOffsetInString(otLinguisticTagger tagger, otString punctuation, int offset, otString str, otDictionary userInfo)
		{
		}

		public virtual otString TextForDecryptWordId(otLinguisticTagger tagger, int wordId, otString str, otDictionary userInfo)
		{
			return null;
		}
	}
}
