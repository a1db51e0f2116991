using core.talleVia.types;
using core.talleVia.util;

namespace core.talleVia.util
{
	/// <summary>
	/// !!! Remember that actual real values must always be added to the dictionary! Truth in advertising!
	/// 
	/// Hack to avoid C mess with mutability
	/// </summary>
	internal interface otLinguisticTaggerDelegate
	{
		void DidStartWordAtOffsetInString (otLinguisticTagger tagger, int offset, otString str,
		                                   otDictionary userInfo);

		bool DidFindTextInWordAtOffsetInString (otLinguisticTagger tagger, otString text, int offset, otString str,
		                                        otDictionary userInfo);

		void DidEndWordAtOffsetInString (otLinguisticTagger tagger, otString word, int offset, otString str,
		                                 otMutableArray<otDictionary> userInfo);

		void DidFindWhitespaceAtOffsetInString (otLinguisticTagger tagger, otString whitespace, int offset, otString str,
		                                        otDictionary userInfo);

		void DidFindPunctuationAtOffsetInString (otLinguisticTagger tagger, otString punctuation, int offset, otString str,
		                                         otDictionary userInfo);

		/// <summary>
		/// Gives the text for a word id.
		/// </summary>
		otString TextForDecryptWordId (otLinguisticTagger tagger, int wordId, otString str, otDictionary userInfo);
	}
}
