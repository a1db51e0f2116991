using System.Globalization;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.util
{
	/// <summary>
	/// Splits text into words, white space and punctuation and reports them to its delegate. A
	/// word is a run of letters, digits and combining marks. Within one tagging sequence a word
	/// may go on across several TagString calls (text split over several nodes): each call reports
	/// its part with DidFindTextInWord, and the word ends at the next white space or punctuation
	/// or at EndStringTaggingSequence. A DRM word token "|#id#|" ("|#@id#|" first, "|#@@@id#|"
	/// middle, "|#@@id#|" last part of a split word; id in base 59) stands for the text the
	/// delegate's TextForDecryptWordId gives for id.
	/// Offsets are positions in the string being tagged; a word that ends after its last text was
	/// reported in an earlier string gets offset -1.
	/// </summary>
	internal class otLinguisticTagger : otObject
	{
		private otLinguisticTaggerDelegate mDelegate;
		private bool mInWord;
		private bool mWordTextInThisString;
		private otMutableString mWord;
		private otMutableArray<otDictionary> mWordUserInfo;
		private bool mTokensAreWords;

		public virtual void SetDelegate(otLinguisticTaggerDelegate taggerDelegate)
		{
			mDelegate = taggerDelegate;
		}

		/// <summary>
		/// Starts afresh: a word still open from before is dropped without an end event.
		/// </summary>
		public virtual void BeginStringTaggingSequence()
		{
			mInWord = false;
			mWord = null;
			mWordUserInfo = null;
		}

		public virtual void EndStringTaggingSequence()
		{
			if (mInWord)
			{
				_endWord(-1, null);
			}
		}

		public virtual void TagString(otString str)
		{
			TagString(str, null);
		}

		public virtual void TagString(otString str, otDictionary userInfo)
		{
			string s = str.ToPlatformString();
			mWordTextInThisString = false;
			int i = 0;
			while (i < s.Length)
			{
				int tokenEnd = _tagToken(s, i, str, userInfo);
				if (tokenEnd > i)
				{
					i = tokenEnd;
				}
				else if (_isWordChar(s[i]))
				{
					int end = i;
					while (end < s.Length && _isWordChar(s[end]))
					{
						end++;
					}
					if (!mInWord)
					{
						_startWord(i, str, userInfo);
					}
					_wordText(otString.CreateString(s.Substring(i, end - i)), i, str, userInfo);
					i = end;
				}
				else
				{
					if (mInWord)
					{
						_endWord(mWordTextInThisString ? i : -1, str);
					}
					if (char.IsWhiteSpace(s[i]))
					{
						int end = i;
						while (end < s.Length && char.IsWhiteSpace(s[end]))
						{
							end++;
						}
						mDelegate.DidFindWhitespaceAtOffsetInString(this, otString.CreateString(s.Substring(i, end - i)), i, str, userInfo);
						i = end;
					}
					else
					{
						mDelegate.DidFindPunctuationAtOffsetInString(this, otString.CreateString(s.Substring(i, 1)), i, str, userInfo);
						i++;
					}
				}
			}
		}

		/// <summary>
		/// Tags a DRM word token at start; gives the index after it, or start when there is none
		/// there (or the delegate has no text for it).
		/// </summary>
		private int _tagToken(string s, int start, otString str, otDictionary userInfo)
		{
			if (s[start] != '|' || start + 1 >= s.Length || s[start + 1] != '#')
			{
				return start;
			}
			int close = s.IndexOf("#|", start + 2, System.StringComparison.Ordinal);
			if (close < 0)
			{
				return start;
			}
			int idStart = start + 2;
			while (idStart < close && s[idStart] == '@')
			{
				idStart++;
			}
			int marks = idStart - start - 2;
			otString text;
			if (mTokensAreWords)
			{
				text = otString.CreateString(s.Substring(start, close + 2 - start));
			}
			else
			{
				int wordId = otStringUtilities.GetInt32FromBase59String(s.Substring(idStart, close - idStart));
				text = wordId < 0 ? null : mDelegate.TextForDecryptWordId(this, wordId, str, userInfo);
			}
			if (text == null)
			{
				return start;
			}
			// No mark: a whole word; one: the first part; three: a middle part; two: the last part.
			bool startsWord = marks == 0 || marks == 1;
			bool endsWord = marks == 0 || marks == 2;
			if (mInWord && startsWord)
			{
				_endWord(start, str);
			}
			if (!mInWord)
			{
				_startWord(start, str, userInfo);
			}
			_wordText(text, start, str, userInfo);
			if (endsWord)
			{
				_endWord(close + 2, str);
			}
			return close + 2;
		}

		private void _startWord(int offset, otString str, otDictionary userInfo)
		{
			mInWord = true;
			mWord = otMutableString.CreateMutableString();
			mWordUserInfo = new otMutableArray<otDictionary>();
			mDelegate.DidStartWordAtOffsetInString(this, offset, str, userInfo);
		}

		private void _wordText(otString text, int offset, otString str, otDictionary userInfo)
		{
			mWordTextInThisString = true;
			if (userInfo != null)
			{
				mWordUserInfo.Append(userInfo);
			}
			if (mDelegate.DidFindTextInWordAtOffsetInString(this, text, offset, str, userInfo))
			{
				mWord.Append(text.ToPlatformString());
			}
		}

		private void _endWord(int offset, otString str)
		{
			otString word = mWord.ToOTString();
			otMutableArray<otDictionary> userInfo = mWordUserInfo;
			mInWord = false;
			mWord = null;
			mWordUserInfo = null;
			mDelegate.DidEndWordAtOffsetInString(this, word, offset, str, userInfo);
		}

		private static bool _isWordChar(char c)
		{
			switch (CharUnicodeInfo.GetUnicodeCategory(c))
			{
				case UnicodeCategory.UppercaseLetter:
				case UnicodeCategory.LowercaseLetter:
				case UnicodeCategory.TitlecaseLetter:
				case UnicodeCategory.ModifierLetter:
				case UnicodeCategory.OtherLetter:
				case UnicodeCategory.DecimalDigitNumber:
				case UnicodeCategory.LetterNumber:
				case UnicodeCategory.OtherNumber:
				case UnicodeCategory.NonSpacingMark:
				case UnicodeCategory.SpacingCombiningMark:
				case UnicodeCategory.EnclosingMark:
				case UnicodeCategory.Surrogate:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The words of str, split as TagString splits them.
		/// </summary>
		public static otArray<otString> BreakStringIntoWords(otString str)
		{
			return BreakStringIntoWordsEscapeFlag(str, false);
		}

		/// <summary>
		/// With escapeFlag a DRM word token ("|#id#|") in str is one word, the token itself.
		/// </summary>
		public static otArray<otString> BreakStringIntoWordsEscapeFlag(otString str, bool escapeFlag)
		{
			WordCollector collector = new WordCollector();
			otLinguisticTagger tagger = new otLinguisticTagger();
			tagger.mTokensAreWords = escapeFlag;
			tagger.SetDelegate(collector);
			tagger.BeginStringTaggingSequence();
			tagger.TagString(str);
			tagger.EndStringTaggingSequence();
			return collector.Words;
		}

		private class WordCollector : otLinguisticTaggerDelegate
		{
			public readonly otMutableArray<otString> Words = new otMutableArray<otString>();

			public void DidStartWordAtOffsetInString(otLinguisticTagger tagger, int offset, otString str, otDictionary userInfo)
			{
			}

			public bool DidFindTextInWordAtOffsetInString(otLinguisticTagger tagger, otString text, int offset, otString str, otDictionary userInfo)
			{
				return true;
			}

			public void DidEndWordAtOffsetInString(otLinguisticTagger tagger, otString word, int offset, otString str, otMutableArray<otDictionary> userInfo)
			{
				Words.Append(word);
			}

			public void DidFindWhitespaceAtOffsetInString(otLinguisticTagger tagger, otString whitespace, int offset, otString str, otDictionary userInfo)
			{
			}

			public void DidFindPunctuationAtOffsetInString(otLinguisticTagger tagger, otString punctuation, int offset, otString str, otDictionary userInfo)
			{
			}

			public otString TextForDecryptWordId(otLinguisticTagger tagger, int wordId, otString str, otDictionary userInfo)
			{
				return null;
			}
		}
	}
}
