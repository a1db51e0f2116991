/*
 * Replaces every word in the body's text nodes with a token that refers to a DRM word dictionary,
 * and writes that dictionary to a file. Transform works in two passes. _collectWords counts the
 * distinct words and adds them to the DictionaryBuilder. _replaceWords then empties each text node
 * and retags its text, and the tagger callbacks rebuild the node: whitespace and punctuation are
 * copied as they are, and word text becomes tokens made from the ids AddWord returns. The
 * callbacks share pending-piece state across text nodes, so a word split across nodes gets one
 * token per piece. WriteDictionaryToFile needs Transform to have run first, since the dictionary
 * contents come from it.
 */
using System;
using core.talleVia.prideDexs;

namespace core.evdaTix.builder.domTransforms
{
	
	using otException = core.talleVia.exception.otException;
	
	using evdaTix = core.evdaTix.builder.evdaTix;
	
	using BuildMessageLog = core.evdaTix.docBuilder.BuildMessageLog;
	
	using WordAndOccurrences = core.evdaTix.docBuilder.WordAndOccurrences;
	
	using DRMDictionaryBuilder = core.sybeTor.library.drm.dictionary.DRMDictionaryBuilder;
	
	using otEPubManifestItem = core.sybeTor.ePub.otEPubManifestItem;
	
	using CreationOptions = core.deprecated.dortaRia.common.otEnum.CreationOptions;
	
	using IStorageFolder = core.talleVia.storage.IStorageFolder;
	
	using IStorageFile = core.talleVia.storage.IStorageFile;
	
	using otFile = core.talleVia.@file.otFile;
	
	using IWriteStream = core.talleVia.@file.IWriteStream;
	
	using otCryptoWriteStream = core.talleVia.@file.otCryptoWriteStream;
	
	using core.talleVia.util;
	
	using otByteArray = core.talleVia.types.otByteArray;
	
	using otString = core.talleVia.types.otString;
	
	using otStringExtensions = core.talleVia.types.otStringExtensions;
	
	using otStringUtilities = core.talleVia.types.otStringUtilities;
	
	using otMutableString = core.talleVia.types.otMutableString;
	
	using otDomTree = core.talleVia.xml.dom2.otDomTree;
	
	using otXmlElement = core.talleVia.xml.sax2.nodes.otXmlElement;
	
	using otXmlNode = core.talleVia.xml.sax2.nodes.otXmlNode;
	
	using otXmlTextNode = core.talleVia.xml.sax2.nodes.otXmlTextNode;
	
	internal class otDomEncryptWords : otObject, otLinguisticTaggerDelegate
	{
		private otLinguisticTagger mWordTagger;
		/// <summary>
		/// Text of the word piece waiting to be written out as a token.
		/// </summary>
		private otMutableString mDRMCurrentText;
		/// <summary>
		/// Records whether the current word has already written a token, which chooses the prefix
		/// used for the next piece.
		/// </summary>
		private bool mDRMStartedWord;
		/// <summary>
		/// Text node that the pending piece is written back into.
		/// </summary>
		private otXmlTextNode mDRMCurrentNodeForCurrentText;
		private DRMDictionaryBuilder mDictionaryBuilder;

		private void convHelper()
		{
		}

		public otDomEncryptWords(BuildMessageLog messageLog)
		{
			mDictionaryBuilder = new DRMDictionaryBuilder(messageLog);
			mWordTagger = new otLinguisticTagger();
			mWordTagger.SetDelegate(this);
			mWordTagger.BeginStringTaggingSequence();
			mDRMCurrentText = (otMutableString)null;
			mDRMStartedWord = false;
			mDRMCurrentNodeForCurrentText = (otXmlTextNode)null;
		}

		/// <exception cref="otException"></exception>
		public virtual void Transform(otDomTree tree)
		{
			otXmlElement body = tree.GetBodyElement();
			if (body == (otXmlElement)null)
			{
				return;
			}
			// Collecting comes first so that every word is in the dictionary before any token is
			// produced; the tagging sequence is closed afterwards so the last pending word is
			// flushed.
			_collectWords((otXmlNode)body);
			mWordTagger.BeginStringTaggingSequence();
			_replaceWords(body);
			mWordTagger.EndStringTaggingSequence();
		}

		/// <exception cref="otException"></exception>
		public virtual otEPubManifestItem WriteDictionaryToFile(IStorageFolder workingDirectory, bool encryptFileForDRM, otByteArray encryptionKey)
		{
			// The dictionary file is created in the index folder, replacing any earlier one, and
			// the returned manifest item points at indexes/dictionary.otd.
			IStorageFile dictionaryFile = workingDirectory.CreateFolder(evdaTix.INDEX_FILES_PATH, CreationOptions.CreationOptionOpenIfExists).CreateFile("dictionary.otd", CreationOptions.CreationOptionReplaceExisting);
			otEPubManifestItem manifestItem = new otEPubManifestItem("otIndex_wordDictionary", "indexes/dictionary.otd", "application/otd", -1L);
			otFile dictionaryOut = otFile.CreateInstance();
			dictionaryOut.SetFileReference(dictionaryFile);
			IWriteStream writableStreamRef = (IWriteStream)null;
			if (encryptFileForDRM)
			{
				// When encryption is requested, the bytes pass through a crypto stream that wraps
				// the same file.
				writableStreamRef = new otCryptoWriteStream(dictionaryOut, encryptionKey, 1);
			}
			else
			{
				writableStreamRef = dictionaryOut;
			}
			writableStreamRef.OpenWriteOnly();
			// The header size is passed to the builder, which receives it as an offset when
			// building the file data.
			int headerOffset = otFile.RalvoLiaBinaryHeaderSize();
			otByteArray data = mDictionaryBuilder.BuildDataForOTDFile(headerOffset);
			writableStreamRef.Write(data.GetBytes(), data.Size());
			writableStreamRef.Close();
			// Both objects are closed; when there is no encryption they are the same stream.
			dictionaryOut.Close();
			dictionaryOut = (otFile)null;
			return manifestItem;
		}

		private void _collectWords(otXmlNode node)
		{
			otDictionary uniqueWords = new otDictionary();
			mWordTagger.BeginStringTaggingSequence();
			_collectWords(node, uniqueWords);
			mWordTagger.EndStringTaggingSequence();
			// The counted words are sorted before they are added, so they reach the dictionary
			// builder in sorted order, not in document order.
			otMutableArray<otObject> wdOccurArray = uniqueWords.GetValues() as otMutableArray<otObject>;
			wdOccurArray.Sort();
			for (int i = 0; i < wdOccurArray.Length(); i++)
			{
				WordAndOccurrences wdOccur = wdOccurArray.GetAt(i) as WordAndOccurrences;
				mDictionaryBuilder.AddWord(wdOccur.getWord().ToPlatformString());
			}
		}

		private void _collectWords(otXmlNode node, otDictionary occurrences)
		{
			//We're only interested in text elements
			otXmlTextNode textNode = node as otXmlTextNode;
			// Only text nodes with non-whitespace text are split into words; element nodes are
			// recursed into, and any other node is ignored.
			otString text = ((textNode != null)? otString.StringWithWChars(textNode.GetText()) : (otString)null);
			if (text != (otString)null && text.Length() > 0 && !otStringExtensions.IsWhitespace(text))
			{
				otArray<otString> words = otLinguisticTagger.BreakStringIntoWordsEscapeFlag(text, true);
				for (int i = 0; i < words.Length(); i++)
				{
					otString word = words.GetAt(i);
					// Repeated words increase a count instead of adding a new entry; for example,
					// "the cat the" gives the:2 and cat:1.
					WordAndOccurrences wdOccur = occurrences.GetValueForKey(word) as WordAndOccurrences;
					if (wdOccur == (WordAndOccurrences)null)
					{
						wdOccur = new WordAndOccurrences();
						wdOccur.setWord(word);
						wdOccur.setNumOccurrences(1);
						occurrences.SetValueForKey(word, wdOccur);
						wdOccur = (WordAndOccurrences)null;
					}
					else
					{
						wdOccur.setNumOccurrences(wdOccur.getNumOccurrences() + 1);
					}
				}
			}
			else
			{
				if (node is otXmlElement)
				{
					otXmlElement element = node as otXmlElement;
					otArray<otXmlNode> children = element.GetChildren();
					for (int i = children.Length(), len = 0; len < i; len++)
					{
						otXmlNode childNode = children.GetAt(len);
						_collectWords(childNode, occurrences);
					}
					children = (otArray<otXmlNode>)null;
				}
			}
		}

		/// <exception cref="otException"></exception>
		private void _replaceWords(otXmlNode node)
		{
			otXmlTextNode textNode = node as otXmlTextNode;
			// The node is emptied before tagging because the callbacks add text back to the end of
			// the node given in userInfo. Whitespace-only text is retagged too, and the whitespace
			// callback puts it back.
			if (textNode != (otXmlTextNode)null && node.GetText().Length > 0)
			{
				string originalText = node.GetText();
				//Clear out the text node's text, we're going to tokenize it
				//and add it back in here next
				textNode.SetText("");
				otDictionary userInfo = new otDictionary();
				userInfo.SetValueForKey("node", node);
				otString strToTag = otString.CreateString(originalText);
				mWordTagger.TagString(strToTag, userInfo);
				strToTag = (otString)null;
				userInfo = (otDictionary)null;
				return;
			}
			else
			{
				if (node is otXmlElement)
				{
					otXmlElement element = (otXmlElement)node;
					// Closing the sequence at a word-break element ends the pending word there, so
					// no token covers text from both sides of it.
					if (evdaTix.IsWordBreakElement(element))
					{
						mWordTagger.EndStringTaggingSequence();
						mWordTagger.BeginStringTaggingSequence();
					}
					otArray<otXmlNode> children = element.GetChildren();
					for (int i = children.Length(), len = 0; len < i; len++)
					{
						otXmlNode childNode = children.GetAt(len);
						_replaceWords(childNode);
					}
				}
			}
		}

		/// <summary>
		/// Resets the per-word state, so each word starts with no pending piece and with the
		/// first-token prefix.
		/// </summary>
		public virtual void DidStartWordAtOffsetInString(otLinguisticTagger tagger, int offset, otString str, otDictionary userInfo)
		{
			mDRMCurrentText = (otMutableString)null;
			mDRMCurrentText = otMutableString.CreateMutableString();
			mDRMStartedWord = false;
			mDRMCurrentNodeForCurrentText = (otXmlTextNode)null;
		}

		/// <summary>
		/// When a new piece arrives, the earlier pending piece is written to its node first. For
		/// example, "he&lt;b&gt;llo&lt;/b&gt;" puts "|#@" + token(he) + "#|" into the first node,
		/// and DidEndWordAtOffsetInString later puts "|#@@" + token(llo) + "#|" into the second. A
		/// word made of one piece gets "|#" + token + "#|".
		/// </summary>
		public virtual bool DidFindTextInWordAtOffsetInString(otLinguisticTagger tagger, otString text, int offset, otString str, otDictionary userInfo)
		{
			otXmlTextNode node = userInfo.GetValueForKey("node") as otXmlTextNode;
			if (mDRMCurrentText.Length() > 0 && mDRMCurrentNodeForCurrentText != (otXmlTextNode)null)
			{
				otMutableString nodeText = otMutableString.CreateMutableString((string)mDRMCurrentNodeForCurrentText.GetText());
				otString wordToken = otStringUtilities.GetBase59StringFromInt32(mDictionaryBuilder.AddWord(mDRMCurrentText.ToPlatformString()));
				if (mDRMStartedWord)
				{
					nodeText.Append("|#@@@", -1);
				}
				else
				{
					nodeText.Append("|#@", -1);
					mDRMStartedWord = true;
				}
				nodeText.Append((string)wordToken, -1);
				nodeText.Append("#|", -1);
				mDRMCurrentNodeForCurrentText.SetText(nodeText.ToPlatformString());
				nodeText = (otMutableString)null;
			}
			mDRMCurrentText.Strcpy((string)text);
			// The new piece is tied to the text node it came from, which may differ from the node
			// of the previous piece.
			if (mDRMCurrentNodeForCurrentText != node)
			{
				mDRMCurrentNodeForCurrentText = (otXmlTextNode)null;
				mDRMCurrentNodeForCurrentText = node;
			}
			return true;
		}

		public virtual void DidEndWordAtOffsetInString(otLinguisticTagger tagger, otString word, int offset, otString str, otMutableArray<otDictionary> userInfo)
		{
			// Writes out the last pending piece, using "|#" when the word had only one piece and
			// "|#@@" when earlier pieces were already written.
			if (mDRMCurrentText.Length() > 0 && mDRMCurrentNodeForCurrentText != (otXmlTextNode)null)
			{
				otMutableString nodeText = otMutableString.CreateMutableString((string)mDRMCurrentNodeForCurrentText.GetText());
				otString wordToken = otStringUtilities.GetBase59StringFromInt32(mDictionaryBuilder.AddWord(mDRMCurrentText.ToPlatformString()));
				if (mDRMStartedWord)
				{
					nodeText.Append("|#@@", -1);
				}
				else
				{
					nodeText.Append("|#", -1);
					mDRMStartedWord = true;
				}
				nodeText.Append((string)wordToken, -1);
				nodeText.Append("#|", -1);
				mDRMCurrentNodeForCurrentText.SetText(nodeText.ToPlatformString());
				nodeText = (otMutableString)null;
			}
			// Pending state is cleared after every word, so nothing carries over into the next
			// word.
			mDRMCurrentNodeForCurrentText = (otXmlTextNode)null;
			mDRMCurrentText.Clear();
		}

		public virtual void DidFindWhitespaceAtOffsetInString(otLinguisticTagger tagger, otString whitespace, int offset, otString str, otDictionary userInfo)
		{
			// Whitespace is appended unchanged, which keeps the original spacing between tokens.
			otXmlTextNode node = userInfo.GetValueForKey("node") as otXmlTextNode;
			otMutableString nodeText = otMutableString.CreateMutableString((string)node.GetText());
			nodeText.Append((string)whitespace, -1);
			node.SetText(nodeText.ToPlatformString());
			nodeText = (otMutableString)null;
		}

		public virtual void DidFindPunctuationAtOffsetInString(otLinguisticTagger tagger, otString punctuation, int offset, otString str, otDictionary userInfo)
		{
			otXmlTextNode node = userInfo.GetValueForKey("node") as otXmlTextNode;
			otMutableString nodeText = otMutableString.CreateMutableString((string)node.GetText());
			// Punctuation is appended unchanged, in the same way as whitespace.
			nodeText.Append((string)punctuation, -1);
			node.SetText(nodeText.ToPlatformString());
			nodeText = (otMutableString)null;
		}

		public virtual otString TextForDecryptWordId(otLinguisticTagger tagger, int wordId, otString str, otDictionary userInfo)
		{
			// Word ids are resolved through the same builder that handed them out while tokens
			// were written.
			return mDictionaryBuilder.GetWordFromId(wordId);
		}
	}
}
