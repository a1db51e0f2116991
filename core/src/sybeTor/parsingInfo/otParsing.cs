/*
 * Serves a fixed, hard-coded table of parse descriptors through a lazily created shared instance.
 * GetPartsOfSpeech yields part-of-speech entries, GetCategories maps one of those to its category
 * entries, and GetCategoryValues maps a part-of-speech-plus-category entry to its value entries,
 * so a caller drills down one level at a time. Each call builds a new list from otParseEntry
 * factory calls via three small append helpers, and entries keep the order the codes are written
 * in. A code with no branch in the table yields an empty list rather than an error.
 */
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.sybeTor.parsingInfo
{
	class otParsing : otObject
	{
		static private otParsing mInstance;
		protected otArray<otObject> mAllParsingValues;

		private void convHelper() { }
 
		/// <summary>
		/// The instance is created on the first call, and later calls return that same object. The
		/// constructor is public, so callers can still make separate instances that this method
		/// does not track.
		/// </summary>
		public static otParsing Instance()
		{
			if (mInstance == null)
			{
				mInstance = new otParsing();
			}
			return (mInstance);
		}
 
		public otParsing() { }
 
		public virtual otArray<otObject> ParseCodedString(otMutableString str)
		{
			return (null);
		}
 
		public virtual otMutableString CodedStringFromEntries(otArray<otObject> entries)
		{
			return (null);
		}
 
		public virtual otArray<otObject> GetPartsOfSpeech()
		{
			otMutableArray<otObject> partsOfSpeechDescriptions = new otMutableArray<otObject>();
 
			// Codes run from 1 to 11 inclusive, so the list always holds 11 entries. Code 9 is
			// included even though GetCategories has no branch for it and returns an empty list
			// for it.
			for (int partOfSpeech = 1; partOfSpeech <= 11; partOfSpeech++)
			{
				partsOfSpeechDescriptions.Append(otParseEntry.PartOfSpeech(partOfSpeech));
			}
 
			return (partsOfSpeechDescriptions);
		}
 
		/// <summary>
		/// Appends one category entry per code, in argument order. An empty params array appends
		/// nothing.
		/// </summary>
		private static void AppendCategories(otMutableArray<otObject> list, int partOfSpeech, params int[] categories)
		{
			foreach (int category in categories)
			{
				list.Append(otParseEntry.PartOfSpeechCategory(partOfSpeech, category));
			}
		}
 
		/// <summary>
		/// Appends value entries in exactly the order given, which lets callers keep a non-numeric
		/// or sparse sequence.
		/// </summary>
		private static void AppendValues(otMutableArray<otObject> list, int pos, int cat, params int[] values)
		{
			foreach (int value in values)
			{
				list.Append(otParseEntry.PartOfSpeechCategoryValue(pos, cat, value));
			}
		}
 
		/// <summary>
		/// Both bounds are inclusive, so first 4 and last 13 append ten entries. If first is
		/// greater than last, the loop body never runs and nothing is appended.
		/// </summary>
		private static void AppendValueRange(otMutableArray<otObject> list, int pos, int cat, int first, int last)
		{
			for (int value = first; value <= last; value++)
			{
				list.Append(otParseEntry.PartOfSpeechCategoryValue(pos, cat, value));
			}
		}
 
		public virtual otArray<otObject> GetCategories(otParseEntry pos)
		{
			otMutableArray<otObject> categoryDescriptions = new otMutableArray<otObject>();
			// Only the part-of-speech code of the argument is read, and the chain below picks the
			// category list by that code.
			int partOfSpeech = pos.PartOfSpeech();
			if (partOfSpeech == 1) {
				AppendCategories(categoryDescriptions, partOfSpeech, 1, 2, 3, 4, 6, 7);
			}
			else if (partOfSpeech == 2) {
				// Categories are listed in a fixed display order, not numeric order: 8, 9 and 10
				// come before 1.
				AppendCategories(categoryDescriptions, partOfSpeech, 8, 9, 10, 1, 11, 2, 3, 12, 13);
			}
			else if (partOfSpeech == 3) {
				AppendCategories(categoryDescriptions, partOfSpeech, 1, 2, 11, 3, 4, 14, 6, 7);
			}
			else if (partOfSpeech == 4) {
				AppendCategories(categoryDescriptions, partOfSpeech, 1, 2, 11, 3, 4, 5);
			}
			else if (partOfSpeech == 5) {
				AppendCategories(categoryDescriptions, partOfSpeech, 4, 5);
			}
			else if (partOfSpeech == 6) {
				AppendCategories(categoryDescriptions, partOfSpeech, 4, 5);
			}
			else if (partOfSpeech == 7) {
				AppendCategories(categoryDescriptions, partOfSpeech, 15, 4);
			}
			else if (partOfSpeech == 8) {
				AppendCategories(categoryDescriptions, partOfSpeech, 4);
			}
			else if (partOfSpeech == 10) {
				AppendCategories(categoryDescriptions, partOfSpeech, 4);
			}
			else if (partOfSpeech == 11) {
				AppendCategories(categoryDescriptions, partOfSpeech, 1, 2, 3);
			}
 
			// Code 9, and any code outside 1 to 11, falls through every branch and returns an
			// empty list.
			return (categoryDescriptions);
		}
 
		public virtual otArray<otObject> GetCategoryValues(otParseEntry posCategory)
		{
			otMutableArray<otObject> parsingDescriptions = new otMutableArray<otObject>();
 
			int pos = posCategory.PartOfSpeech();
			int cat = posCategory.Category();
 
			// Every category that GetCategories returns for a part of speech has a matching branch
			// here. Any other category code leaves the list empty.
			if (pos == 1) {
				if (cat == 1) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 5);
				}
				if (cat == 2) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 3) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 4) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 6) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 4);
				}
				if (cat == 7) {
					// Mixes a sparse list and a range: 2, 6, 7, 8 and 9, then 11 through 25, for
					// 20 entries in that order.
					AppendValues(parsingDescriptions, pos, cat, 2, 6, 7, 8, 9);
					AppendValueRange(parsingDescriptions, pos, cat, 11, 25);
				}
			}
			else if (pos == 2) {
				if (cat == 8) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 7);
				}
				if (cat == 9) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 8);
				}
				if (cat == 10) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 13);
				}
				if (cat == 1) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 5);
				}
				if (cat == 11) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 2) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 3) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 12) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 27);
				}
				if (cat == 13) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 6);
				}
			}
			else if (pos == 3) {
				if (cat == 1) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 5);
				}
				if (cat == 2) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 11) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 3) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 4) {
					// The range is appended before the single value, so the result is 4 through 13
					// followed by 2, eleven entries with 2 last.
					AppendValueRange(parsingDescriptions, pos, cat, 4, 13);
					AppendValues(parsingDescriptions, pos, cat, 2);
				}
				if (cat == 14) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 4);
				}
				if (cat == 6) {
					AppendValues(parsingDescriptions, pos, cat, 1, 2, 4);
				}
				if (cat == 7) {
					AppendValues(parsingDescriptions, pos, cat, 1, 2, 3, 4, 5, 7, 10, 12, 14, 18, 23);
				}
			}
			else if (pos == 4) {
				if (cat == 1) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 6);
				}
				if (cat == 2) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 4);
				}
				if (cat == 11) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 3) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 4) {
					// The explicit list keeps a non-numeric order, starting 14, 12, 5. Reordering
					// these arguments changes the order callers receive.
					AppendValues(parsingDescriptions, pos, cat, 14, 12, 5, 6, 7, 8, 15, 16, 9, 17, 10, 18);
				}
				if (cat == 5) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 4);
				}
			}
			else if (pos == 5) {
				if (cat == 4) {
					AppendValues(parsingDescriptions, pos, cat, 19, 12, 7, 10, 17, 18, 6, 20);
				}
				if (cat == 5) {
					AppendValueRange(parsingDescriptions, pos, cat, 5, 12);
				}
			}
			else if (pos == 6) {
				if (cat == 4) {
					AppendValues(parsingDescriptions, pos, cat, 21, 22, 23);
				}
				if (cat == 5) {
					// Twenty values in a fixed order. Here 2, 6 and 21 sit among the higher codes
					// rather than in sequence.
					AppendValues(parsingDescriptions, pos, cat, 13, 2, 14, 15, 16, 17, 18, 19, 20, 22, 23, 24, 25, 26, 27, 28, 6, 29, 30, 21);
				}
			}
			else if (pos == 7) {
				if (cat == 15) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 5);
				}
				if (cat == 4) {
					AppendValues(parsingDescriptions, pos, cat, 24);
				}
			}
			else if (pos == 8) {
				if (cat == 4) {
					// Eleven values whose order is kept exactly as listed, beginning 19, 25, 6.
					AppendValues(parsingDescriptions, pos, cat, 19, 25, 6, 13, 7, 26, 27, 28, 17, 29, 30);
				}
			}
			else if (pos == 10) {
				if (cat == 4) {
					AppendValues(parsingDescriptions, pos, cat, 31, 32);
				}
			}
			else if (pos == 11) {
				if (cat == 1) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 5);
				}
				if (cat == 2) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
				if (cat == 3) {
					AppendValueRange(parsingDescriptions, pos, cat, 1, 3);
				}
			}
			return parsingDescriptions;
		}
 
		protected virtual void InitializeAllParsingValues() { }
 
		public virtual void PrintPOSTable() { }
	}
}
