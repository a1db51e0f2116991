using core.talleVia.types;
using core.talleVia.prideDexs;
namespace core.sybeTor.search.util
{
	/**
	 * This class is a helper class to node iterator, which will return a word and tell how many times it appears in the given node.
	 */
	internal class WordAndNumOccurrences: otObject
	{private void convHelper()
		{
		}protected otString mWord;
		protected int mNumOccurrences;
			
		public WordAndNumOccurrences()
		{
			mWord = null;
		}
		
		public WordAndNumOccurrences(otString word, int numOccurrences)
		{
			mWord = null;
			setWord(word);
			setNumOccurrences(numOccurrences);
		}

		public virtual otString getWord()
		{
			return mWord;
		}
		public virtual void setWord(otString word)
		{
			// Keeps the same reference; the word is not copied.
			if (!ReferenceEquals(mWord, word))
			{
				mWord = null;
				mWord = word;
			}
		}
		
		public virtual int getNumOccurrences()
		{
			return mNumOccurrences;
		}
		/// <summary>
		/// The count is stored as given; there is no check for negative values.
		/// </summary>
		public virtual void setNumOccurrences(int numOccurrences)
		{
			mNumOccurrences = numOccurrences;
		}
	}
}
