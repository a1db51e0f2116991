/*
 * Turns the body of a DOM tree into search index entries. AddWordsFromDom walks the tree and feeds
 * text nodes to a linguistic tagger whose callbacks on this object report finished words. Each
 * word goes, with its current verse, verse start position and any pending parsing data, to the
 * InvertedIndexSearchFileBuilder stored under the spine id in the shared dictionary. Each block's
 * word count is written to block_index when the next data-block_id element starts and at the end
 * of the tree. WriteFiles writes out every builder and belongs after all spines have been added.
 */
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.prideDexs;
using core.otData.sql;
using core.evdaTix.docBuilder;
using core.talleVia.json;
using core.sybeTor.parsingInfo;
using core.sybeTor.location;


namespace core.evdaTix.builder.workers
{
	internal class otPubSearchIndexBuilder : otObject, otLinguisticTaggerDelegate
	{
		private otSQLDatabase mBlocksDb;
		private otLinguisticTagger mWordTagger;
		private bool mBreakUpAtLeftJustifiedPoints;
		/// <summary>
		/// Block whose words are being counted; its data-block_id is read for every indexed word,
		/// and its count is saved when the next block starts.
		/// </summary>
		private otXmlElement mLastSeenBlockElement;
		private long mCurrentWordCount;
		/// <summary>
		/// Block id and word offset where the current verse or segment starts; -1 means the next
		/// indexed word sets them.
		/// </summary>
		private long mBlockIDForCurrentVerse;
		private long mWordCountForCurrentVerse;

		private otVerseLocation mCurrentVerseForSearchIndex;

		/// <summary>
		/// Strings from data-parse attributes, waiting to be attached as bracketed suffixes to the
		/// next indexed word.
		/// </summary>
		private otMutableArray<otMutableString> mCurrentExtraInfoForSearchIndex;
		private bool mShouldBuildEnhancedSearch;
		private bool mCurrentBlockHasSearchWords;
		private string mCurrentSpineId;

		/// <summary>
		/// Maps spine id to InvertedIndexSearchFileBuilder; it needs an entry for every spine
		/// passed to AddWordsFromDom, or indexing a word throws.
		/// </summary>
		private otDictionary mSearchIndexes;

		private evdaTixDelegate mDelegate;

		private void convHelper()
		{
		}

		public otPubSearchIndexBuilder(bool breakUpAtLeftJustifiedPoints, bool buildEnhanced, otSQLDatabase blocksDatabase, otDictionary searchIndexes, evdaTixDelegate builderDelegate)
		{
			mBlocksDb = blocksDatabase;
			mSearchIndexes = searchIndexes;

			mWordTagger = null;
			mBreakUpAtLeftJustifiedPoints = breakUpAtLeftJustifiedPoints;
			mShouldBuildEnhancedSearch = buildEnhanced;
			mCurrentExtraInfoForSearchIndex = null;
			mDelegate = builderDelegate;
			mLastSeenBlockElement = null;
			mCurrentWordCount = 0;
			mBlockIDForCurrentVerse = -1;
			mWordCountForCurrentVerse = -1;
			mCurrentVerseForSearchIndex = null;
			mCurrentBlockHasSearchWords = false;
			mCurrentSpineId = null;
		}

		/// <summary>
		/// A new tagger is made for each call, so no partly built word carries over from the
		/// previous spine. Counters sit at -1 until the first data-block_id element sets the word
		/// count to 0.
		/// </summary>
		public virtual void AddWordsFromDom(otDomTree tree, string withSpineId)
		{
			mCurrentSpineId = withSpineId;
			mWordTagger = null;
			mWordTagger = new otLinguisticTagger();
			mWordTagger.SetDelegate(this);
			mWordTagger.BeginStringTaggingSequence();
			mCurrentVerseForSearchIndex = null;
			mCurrentVerseForSearchIndex = null;
			mCurrentWordCount = - 1;
			mBlockIDForCurrentVerse = - 1;
			mWordCountForCurrentVerse = - 1;
			_addWords(tree.GetBodyElement(), 0);
			// The tagging sequence is ended before the last block's count is saved, so any word
			// completed by ending the sequence is included in that count.
			if(mLastSeenBlockElement != null)
			{
				mWordTagger.EndStringTaggingSequence();
				_saveBlockElement(mLastSeenBlockElement);
				mLastSeenBlockElement = null;
			}
			mCurrentSpineId = null;
		}

		/// <summary>
		/// ignoreCount counts enclosing footnote, vnum or chapter-num elements. It is passed by
		/// value, so an increment reaches only this element's descendants.
		/// </summary>
		void _addWords(otXmlNode node, int ignoreCount)
		{
			if(node is otXmlTextNode)
			{
				otString text = otString.CreateString(node.GetText());
				// The empty dictionary is only a marker: DidFindTextInWordAtOffsetInString accepts
				// text only when userInfo is null.
				otDictionary userInfo = ignoreCount != 0 ? new otDictionary() : null;
				mWordTagger.TagString(text, userInfo);
				userInfo = null;
				text = null;
			}
			else
				if(node is otXmlElement)
			{
				otXmlElement elem = node as otXmlElement;
				// Word break elements end the current word, so text on either side is never joined
				// into one word.
				if(evdaTix.IsWordBreakElement(elem))
				{
					mWordTagger.EndStringTaggingSequence();
					mWordTagger.BeginStringTaggingSequence();
				}
				if(mBreakUpAtLeftJustifiedPoints)
				{
					// A left-justified point, or a verse start that is still unset, clears both
					// verse start fields, so the next word starts a new recorded position.
					if(mBlockIDForCurrentVerse < 0 || evdaTix.IsLeftJustifiedPoint(elem))
					{
						mBlockIDForCurrentVerse = - 1;
						mWordCountForCurrentVerse = - 1;
					}
				}
				// A data-verse attribute switches the verse given to later words and clears the
				// verse start, so the next indexed word records where this verse begins.
				if(elem.GetAttr("data-verse") != null)
				{
					string verseAttr = elem.GetAttr("data-verse");

					mCurrentVerseForSearchIndex = null;
					mCurrentVerseForSearchIndex = otVerseLocation.CreateFromInternalVerseReference(otString.StringWithWChars(verseAttr));

					mBlockIDForCurrentVerse = - 1;
					mWordCountForCurrentVerse = - 1;
				}
				// Each parsing entry adds its strongs value, then every lemma, then every parse.
				// Lemma and parse may each be a single string or an array, and a single string is
				// wrapped in a one-item array. Example: strongs "S1", lemma "x" and parse
				// ["p1","p2"] queue S1, x, p1, p2.
				if(elem.GetAttr("data-parse") != null)
				{
					otArray<otDictionary> parsingArrayOfDicts = otParsingHistoryData.ParsingDataForParsingTag(otJsonUtility.Parse(elem.GetAttr("data-parse")).ToOtObject());

					for(int i = 0; i < parsingArrayOfDicts.Length(); i++)
					{
						otDictionary currParsingData = parsingArrayOfDicts.GetAt(i);

						IString parsingStrongs = currParsingData.GetValueForKey("strongs") as IString;
						IString parsingGK = currParsingData.GetValueForKey("gk") as IString;
						otObject result3 = currParsingData.GetValueForKey("lemma");
						otMutableArray<otObject> parsingLemmas = result3 as otMutableArray<otObject>;
						if(parsingLemmas == null && result3 is IString)
						{
							parsingLemmas = new otMutableArray<otObject>();
							parsingLemmas.Append(result3);
						}
						otObject result = currParsingData.GetValueForKey("parse");
						otMutableArray<otObject> parsingParses = result as otMutableArray<otObject>;
						if(parsingParses == null && result is IString)
						{
							parsingParses = new otMutableArray<otObject>();
							parsingParses.Append(result);
						}

						if(mCurrentExtraInfoForSearchIndex == null)
						{
							mCurrentExtraInfoForSearchIndex = new otMutableArray<otMutableString>();
						}
						if(parsingStrongs != null)
						{
							mCurrentExtraInfoForSearchIndex.Append(parsingStrongs.ToOTMutableString());
						}
						if(parsingLemmas != null)
						{
							for(int j = 0; j < parsingLemmas.Length(); j++)
							{
								IString lemmasItem = parsingLemmas.GetAt(j) as IString;
								mCurrentExtraInfoForSearchIndex.Append(lemmasItem.ToOTMutableString());
							}
						}
						if(parsingParses != null)
						{
							for(int k = 0; k < parsingParses.Length(); k++)
							{
								IString parsesItem = parsingParses.GetAt(k) as IString;
								mCurrentExtraInfoForSearchIndex.Append(parsesItem.ToOTMutableString());
							}
						}
					}
				}
				// The previous block's count is saved before counting restarts at 0, so each block
				// gets only its own words.
				if(elem.GetAttr("data-block_id") != null)
				{
					if(mLastSeenBlockElement != null) _saveBlockElement(mLastSeenBlockElement);
					mCurrentWordCount = 0;
					mLastSeenBlockElement = elem;
				}
				otString attr_class = otString.StringWithWChars(elem.GetAttr("class"));
				if(attr_class != null)
				{
					// Substring matches, so a class such as "footnote-ref" also counts.
					if(otStringExtensions.IndexOfSubstring(attr_class, 0, "footnote", true) >= 0 || otStringExtensions.IndexOfSubstring(attr_class, 0, "vnum", true) >= 0 || otStringExtensions.IndexOfSubstring(attr_class, 0, "chapter-num", true) >= 0)
					{
						ignoreCount += 1;
					}
				}
				otArray<otXmlNode> children = elem.GetChildren();
				int num_children = children != null ? children.Length() : 0;
				for(int i = 0; i < num_children; i++)
				{
					_addWords(children.GetAt(i), ignoreCount);
				}
			}
		}


		/// <summary>
		/// Writes the current word count into the block_index row named by the element's
		/// data-block_id. It must run before mCurrentWordCount is reset for the next block.
		/// </summary>
		void _saveBlockElement(otXmlElement element)
		{
			long blockId = otStringExtensions.ToINT64(otString.CreateString(element.GetAttr("data-block_id")));

			mBlocksDb.Execute(otString.StringWithFormat("        UPDATE block_index         SET num_search_words_in_block=%1$lli         WHERE id=%2$lli", mCurrentWordCount, blockId));
		}

		/// <summary>
		/// Null or empty words are not indexed, though DidEndWordAtOffsetInString still advances
		/// the count for them. This relies on a data-block_id element having been seen, because
		/// that id is read for every word.
		/// </summary>
		void AddStringToSearchIndex(string word)
		{
			if(word != null && word.Length > 0)
			{
				mCurrentBlockHasSearchWords = true;
				long blockId = otStringExtensions.ToINT64(otString.StringWithWChars(mLastSeenBlockElement.GetAttr("data-block_id")));
				AddWordAtLocationToSearchIndex(word, blockId, mCurrentWordCount);
			}
		}

		void AddWordAtLocationToSearchIndex(string w, long blockId, long wordCount)
		{
			// Book, chapter and verse stay 0 while no data-verse has been seen.
			int book = 0;
			int chapter = 0;
			int verse = 0;
			if(mCurrentVerseForSearchIndex != null)
			{
				book = mCurrentVerseForSearchIndex.GetBook();
				chapter = mCurrentVerseForSearchIndex.GetChapter();
				verse = mCurrentVerseForSearchIndex.GetVerse();
			}
			// The verse start is taken from the first word after it was cleared. Every word of
			// that verse is then stored with the block and offset of the verse's first word, not
			// its own position.
			if(mBlockIDForCurrentVerse < 0 || mWordCountForCurrentVerse < 0)
			{
				mBlockIDForCurrentVerse = blockId;
				mWordCountForCurrentVerse = wordCount;
			}
			otMutableString display_w = otMutableString.CreateMutableString(w);
			display_w.TrimPunctuation();


			bool hasDisplayData = false;
			// Queued parsing pieces attach only to this word and are then cleared. For example,
			// "word" with pieces S1 and x becomes "word[S1][x]".
			if(mCurrentExtraInfoForSearchIndex != null && mCurrentExtraInfoForSearchIndex.Length() > 0)
			{
				otMutableString new_display_w = otMutableString.CreateMutableString(display_w);
				hasDisplayData = true;

				for(int i = 0; i < mCurrentExtraInfoForSearchIndex.Length(); i++)
				{
					otMutableString piece = mCurrentExtraInfoForSearchIndex.GetAt(i);

					new_display_w.Append('[');
					new_display_w.Append((string)piece, - 1);
					new_display_w.Append(']');
				}
				mCurrentExtraInfoForSearchIndex.Clear();
				display_w = new_display_w;
			}
			else if(mShouldBuildEnhancedSearch)
			{
				// In enhanced mode, a word without parsing data still gets a trailing "[" and is
				// flagged as having display data.
				hasDisplayData = true;
				display_w = otMutableString.MutableStringWithFormat("%1$@[", display_w.ToPlatformString());
			}
			// word_form is the same object as display_w, so the conversion changes it in place
			// before it is handed on.
			otMutableString word_form = display_w;
			word_form.ConvertStringToSearchIndexForm();
			InvertedIndexSearchFileBuilder fileBuilder = mSearchIndexes.GetValueForKey(mCurrentSpineId) as InvertedIndexSearchFileBuilder;
			if(fileBuilder == null)
			{
				throw new evdaTixException("InvertedIndexSearchFileBuilder for spine wasn't found in the dictionary. It should have been created by this point.");
			}
			fileBuilder.setNextSearchWord(word_form, hasDisplayData, book, chapter, verse, (int)mBlockIDForCurrentVerse, (int)mWordCountForCurrentVerse, false);
			if(mDelegate != null)
			{
				mDelegate.DidAddWordToSearchIndex(word_form);
			}
		}

		public virtual void DidStartWordAtOffsetInString(otLinguisticTagger tagger, int offset, otString str, otDictionary userInfo)
		{
		}

		/// <summary>
		/// Accepts text only when it carries no marker, meaning it was not inside a footnote, vnum
		/// or chapter-num element.
		/// </summary>
		public virtual bool DidFindTextInWordAtOffsetInString(otLinguisticTagger tagger, otString text, int offset, otString str, otDictionary userInfo)
		{
			return (userInfo == null);
		}

		public virtual void DidEndWordAtOffsetInString(otLinguisticTagger tagger, otString word, int offset, otString str, otMutableArray<otDictionary> userInfo)
		{
			// A word is skipped, and the count left unchanged, only when it is empty and carries a
			// non-empty userInfo array.
			if(userInfo == null || userInfo.Length() == 0 || word.Length() > 0)
			{
			  AddStringToSearchIndex(word.ToPlatformString());
			  mCurrentWordCount+= 1;
			}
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

		/// <summary>
		/// Writes every InvertedIndexSearchFileBuilder in the dictionary and skips values of any
		/// other type. Call it once, after every spine has been added.
		/// </summary>
		public virtual void WriteFiles()
		{
			if(mSearchIndexes.GetNumberOfKeys() != 0)
			{
				otArray<otObject> searchIndexes = mSearchIndexes.GetValues();
				for(int i = 0; i < searchIndexes.Length(); i++)
				{
					InvertedIndexSearchFileBuilder aSearchIndex = searchIndexes.GetAt(i) as InvertedIndexSearchFileBuilder;
					if(aSearchIndex != null)
					{
						aSearchIndex.writeSearchFile(false, null);
					}
				}
			}
		}
	}
}
