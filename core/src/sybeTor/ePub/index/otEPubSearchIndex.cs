/*
 * Runs searches over one product's inverted index, which is opened from a storage file at
 * construction. Every PerformSearch overload ends in the four-argument form. Plain text is wrapped
 * in an otSearchParam, and a parameter with a filter has its book list turned into an int array of
 * book numbers. The core overload copies the text and database type into a new parameter, decides
 * on Bible mode, formats the term for the document and calls doSearch. Search suggestions and word
 * occurrence counts use the same index.
 */
using core.sybeTor.search;
using core.sybeTor.search.util;
using core.sybeTor.util;
using core.sybeTor.library;

using core.deprecated.dortaRia.common;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.exception;
using core.talleVia.thread;
using core.talleVia.util;
namespace core.sybeTor.ePub.index
{
	internal class otEPubSearchIndex : otObject
	{
		protected otThreadMutex mLock;
		protected SearchInvertedIndex mSearchInverted;
		protected long mProductId;
		private void convHelper() {
		}
		public otEPubSearchIndex(IStorageFile searchIndexFile, long productId, otByteArray encryptionKey)
		{
			mLock = new otThreadMutex();
			mSearchInverted = null;
			mProductId = productId;
			mSearchInverted = new SearchInvertedIndex(mProductId, searchIndexFile);
		}

		// if a search text limit is set, limits the search to trim the results according to that setting
		public virtual otSearchResultSet PerformSearch(otMutableString searchTerm)
		{
			return PerformSearch(searchTerm, null);
		}

		public virtual otSearchResultSet PerformSearch(otMutableString searchTerm, IArray<int> searchLimitsBookNumbers)
		{
			otSearchParam sp = new otSearchParam();
			sp.SetSearchText(searchTerm.ToPlatformString());
			otSearchResultSet retVal = this.PerformSearch(sp, searchLimitsBookNumbers);
			sp = null;
			return retVal;
		}

		// if a search filter is set in the search parameter, limits the search to go trim the results to match
		public virtual otSearchResultSet PerformSearch(otSearchParam searchParam)
		{
			if (searchParam == null) throw new otArgumentNullException("searchParam");
			IArray<int> bookNumbers = null;
			int numItems = 0;
			if (searchParam.GetSearchFilter() != null)
			{
				core.talleVia.util.otArray<otInt32> booksArray = searchParam.GetSearchFilter().GetFilterAsArrayOfBooks();
				if (booksArray != null)
				{
					numItems = booksArray.Length();
					// The array has the filter's length; null entries leave their slot at the
					// default 0.
					bookNumbers = otObjectFactory.CreateArray<int>(numItems);
					for (int i = 0; i < numItems; i++)
					{
						otInt32 curItem = booksArray.GetAt(i);
						if (curItem != null)
						{
							bookNumbers.SetAt(i, curItem.GetValue());
						}
					}
				}
			}
			// An absent or empty filter passes null instead of an empty array as the book limits.
			otSearchResultSet retVal = numItems > 0 ? PerformSearch(searchParam, bookNumbers) : this.PerformSearch(searchParam, null);
			bookNumbers = null;
			return retVal;
		}

		// if a search text limit is set in the search parameter object, limits the search to trim the results to match
		public virtual otSearchResultSet PerformSearch(otSearchParam searchParam, IArray<int> searchLimitsBookNumbers)
		{
			otMutableString searchStr = searchParam.GetSearchText();

			otEPubResource epubRes = otLibrary.Instance().GetMainEPubFromProductId(mProductId);

			// The database type is set on the shared index object before the search and stays in
			// effect for later calls.
			mSearchInverted.setSearchDatabaseType(searchParam.GetSearchDatabaseType());
			bool isBible = epubRes.IsBible();

			// Only the text and database type are carried over; the sort and find method come from
			// a new otSearchParam rather than from the caller's parameter.
			otSearchParam realSearchParam = new otSearchParam();
			realSearchParam.SetSearchText(searchStr.ToPlatformString());
			realSearchParam.SetSearchDatabaseType(searchParam.GetSearchDatabaseType());

			// Bible mode is forced when the find method is SearchQuery and the text has no '(':
			// "love" forces it even for a non-Bible resource, while "(a OR b)" keeps the
			// resource's IsBible value.
			if ((realSearchParam.GetFindMethod() == otEnum.tSearchFindMethod.SearchQuery) && (realSearchParam.GetSearchText() != null) && (realSearchParam.GetSearchText().IndexOf(0, '(') < 0))
			{
				isBible = true;
			}

			int sort = realSearchParam.GetSortBy();

			otDocument realDoc = otLibrary.Instance().GetDocumentFromProductId(mProductId);
			// The search text is reformatted for the inverted index, with the product's document
			// passed in.
			otMutableString term = realSearchParam.GetInvertedIndexFormattedSearchText(realDoc);
			otSearchResultSet otsearchresultset = mSearchInverted.doSearch(term.ToOTString(), isBible, sort, searchLimitsBookNumbers);
			realSearchParam = null;
			return otsearchresultset;
		}

		public virtual otArray<WordAndNumOccurrences> GetSearchSuggestions(otString searchString)
		{
			otMutableArray<WordAndNumOccurrences> termsAndNum = new otMutableArray<WordAndNumOccurrences>();
			if (mSearchInverted != null)
			{
				// termsAndNum is filled in place and is returned empty when there is no index.
				mSearchInverted.getAutoCompleteInfo(searchString, termsAndNum);
			}
			return termsAndNum;
		}

		public virtual int GetSearchOccuranceCountForWord(otString word)
		{
			otSearchParam sp = new otSearchParam();
			// Counts hits across the complete-Bible database type with no book filter, through the
			// single-parameter overload.
			sp.SetSearchDatabaseType(otEnum.tSearchDatabaseType.SearchCompleteBible);
			sp.SetSearchText(word.ToPlatformString());
			otSearchResultSet srs = PerformSearch(sp);
			sp = null;
			return srs.GetNumHits();
		}
internal enum WordHitType
		{
			None = 0,
			FirstWordInHit = 1,
			LastWordInHit = 2
		}
	}
}
