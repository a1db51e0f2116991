using core.talleVia.types;
using core.talleVia.prideDexs;

using core.talleVia;

namespace core.sybeTor.search.util
{
	/// <summary>
	/// Orders word ids by their dictionary words, compared char by char after rotation, with
	/// shorter prefixes sorting first.
	/// </summary>
	internal class MorphologyThenLexemeFromWordIDComparator : otObject, IComparer<int>
	{
		/// <summary>
		///The deck of words we are comparing
		/// </summary>
		private Lexicon lexicon;

		/// <summary>
		///A string of characters containing letters from another language which are proceeded by the apostrophe. </summary>
		private string languageIndicators;

        private void convHelper()
        {
        }

		public MorphologyThenLexemeFromWordIDComparator(Lexicon lexicon, string languageIndicators)
		{
			this.lexicon = lexicon;
			this.languageIndicators = languageIndicators;
		}

		/// <summary>
		///Compares the lexemes of two Hebrew words.
		/// </summary>
		public virtual int Compare(int wordID1, int wordID2)
		{
			int returnVal = 0;

			string temp1 = lexicon.getDictionaryWord(wordID1);
			temp1 = this.TryRotateWord(temp1);
			int length1 = temp1.Length;

			string temp2 = lexicon.getDictionaryWord(wordID2);
			temp2 = this.TryRotateWord(temp2);
			int length2 = temp2.Length;

			int counter = 0;

			bool doStop = false;

			while (!doStop)
			{
				doStop = true;

				// current lowest char is the end of the first word, so move first.
				if (length1 == counter && length2 == counter)
				{
					returnVal = 0;
				}
				else if (length1 == counter)
				{
					returnVal = -1;
				}
				else if (length2 == counter)
				{
					returnVal = 1;
				}
				else
				{
					char first = temp1[counter];
					char second = temp2[counter];

                    // less than first
                    if (first < second)
					{
						returnVal = -1;
					}
					else if (first == second)
					{
						counter++;
						doStop = false;
					}
					else
					{
						returnVal = 1;
					}
				}
			}

			return returnVal;
		}

		private string TryRotateWord(string text)
		{
			int startIndex = 0;

			int textLength = text.Length;
			bool didRotate = false;
			int languageIndicatorLength = languageIndicators.Length;

			for (int currentIndex = 0; !didRotate && currentIndex < textLength; currentIndex++)
			{
				//can just walk the array
				for (int languageIndex = 0; languageIndex < languageIndicatorLength; languageIndex++)
				{
					if (text[currentIndex] == languageIndicators[languageIndex])
					{
						startIndex = currentIndex;
						didRotate = true;

						break;
					}
				}
			}

			if (!didRotate)
			{
				return text;
			}

			int counter = 0;
			char[] tempArray = new char[textLength];

			for (int count1 = startIndex; count1 < textLength; count1++)
			{
				tempArray[counter++] = text[count1];
			}

			for (int executeOffsetWords = 0; executeOffsetWords < startIndex; executeOffsetWords++)
			{
				tempArray[counter++] = text[executeOffsetWords];
			}

			return core.talleVia.types.otString.CreateString(tempArray, textLength, true).ToPlatformString();
		}
	}
}
