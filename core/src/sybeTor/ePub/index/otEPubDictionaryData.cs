/*
 * Serves dictionary lookups from a SQL database opened over a storage file and closed in the
 * finalizer. Word searches convert the term with ConvertStringToIndexForm and match it as a LIKE
 * prefix against the words table or the dictionary_vw view. GetLocationForWord turns a matching
 * row's fileIndex and fileOffset into a physical location in the EPUB resource given at
 * construction, with its anchor taken from the selector column. Overloads without a spine id pass
 * "main".
 */
using core.deprecated.dortaRia.common;
using core.sybeTor.location;
using core.otData.sql;
using core.talleVia.exception;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using System;

namespace core.sybeTor.ePub.index
{
    internal class otEPubDictionaryData : core.talleVia.prideDexs.otObject
    {
        /// <summary>
        /// Supplies the product id for locations built by GetLocationForWord.
        /// </summary>
        protected otEPubResource mEPub;
        protected core.otData.sql.otSQLDatabase mDb;
        private void convHelper()
        {
        }
        private static string EscapeSqlLiteral(string value, char quote)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace(quote.ToString(), new string(quote, 2));
        }
        /// <summary>
        /// Any nonzero result from Open throws, so later methods can rely on an open database.
        /// </summary>
        public otEPubDictionaryData(IStorageFile file, otEPubResource ePub)
        {
            mEPub = ePub;
            mDb = core.otData.sql.otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);
            int openResult = mDb.Open(file, 1);
            if (openResult != 0)
            {
                throw new core.talleVia.exception.otException("could not open DictionaryIndex database!");
            }
        }
        ~otEPubDictionaryData()
        {
            mDb.Close();
        }
        /// <summary>
        /// True when dictionary_index yields at least one row, read through ExecuteQueryArray.
        /// </summary>
        public virtual bool HasDictionaryData()
        {
            otString query = otString.CreateString("SELECT word FROM dictionary_index LIMIT 0,1");
            bool result = this.ExecuteQueryArray(query).Length() > 0;
            query = null;
            return result;
        }
        public virtual otSQLResultsArray Lookup(string searchTerm)
        {
            otString term = otString.CreateString(searchTerm);
            return this.Lookup(term);
        }
        public virtual otSQLResultsArray Lookup(otString searchTerm)
        {
            otString mainSpine = otString.CreateString("main");
            return this.Lookup(searchTerm, mainSpine);
        }
        /// <summary>
        /// An empty index form leaves off the WHERE clause and returns every row of words.
        /// Otherwise %% in the format becomes a literal %, so an index form abc matches words
        /// starting with abc.
        /// </summary>
        public virtual otSQLResultsArray Lookup(otString searchTerm, otString spineId)
        {
            otMutableString indexForm = otStringUtilities.ConvertStringToIndexForm(searchTerm, true);
            otMutableString query = otMutableString.CreateMutableString("SELECT word FROM words");
            if (indexForm.Length() > 0)
            {
                query.AppendFormat(" WHERE word LIKE '%1$@%%'", new object[]
					{
						EscapeSqlLiteral(indexForm.ToPlatformString(), '\'')
					});
            }
            otSQLResultsArray result = this.mDb.CreateResultsArrayFromQuery(query.ToOTString(), (otSQLArgs)null);
            query = null;
            return result;
        }
        public virtual otSQLResultsArray GetAllWords()
        {
            // Returns only rows with is_alternate = 0.
            return this.mDb.CreateResultsArrayFromQuery("SELECT word FROM words WHERE is_alternate = 0", (otSQLArgs)null);
        }
        public virtual otArray<otString> FullLookup(otString searchTerm)
        {
            otString mainSpine = otString.CreateString("main");
            return this.FullLookup(searchTerm, mainSpine);
        }
        /// <summary>
        /// Returns distinct entryWord values for words with the index-form prefix in the given
        /// spine, ordered by fileIndex and fileOffset; no rows give an empty array.
        /// </summary>
        public virtual otArray<otString> FullLookup(otString searchTerm, otString spineId)
        {
            otMutableString indexForm = otStringUtilities.ConvertStringToIndexForm(searchTerm, true);
            otString query = otString.StringWithFormat("SELECT DISTINCT entryWord FROM dictionary_vw WHERE word LIKE '%1$@%%' AND spineId = '%2$@' ORDER BY fileIndex, fileOffset", new object[]
					{
						EscapeSqlLiteral(indexForm.ToPlatformString(), '\''),
						EscapeSqlLiteral(spineId.ToPlatformString(), '\'')
					});
            otArray<core.otData.sql.otSQLRow> rows = this.mDb.CreateRowsArrayFromQueryNonVirtualized(query, (otSQLArgs)null);
            int count = (rows == null) ? 0 : rows.Length();
            otMutableArray<otString> entries = new otMutableArray<otString>();
            for (int i = 0; i < count; i++)
            {
                core.otData.sql.otSQLRow row = rows.GetAt(i);
                entries.Append(row.GetValueAsStringForColumnAtIndex(0));
            }
            rows = null;
            return entries;
        }
        public virtual otDocumentLocation GetLocationForWord(otString word)
        {
            otString mainSpine = otString.CreateString("main");
            return this.GetLocationForWord(word, mainSpine);
        }
        /// <summary>
        /// The word is matched with LIKE and no wildcard, so it must match a whole stored word, and
        /// the scalar subquery takes the first such id. Coalescing to -1 makes an unknown word
        /// match nothing, so null is returned. Only the first cursor row is used.
        /// </summary>
        public virtual otDocumentLocation GetLocationForWord(otString word, otString spineId)
        {
            otDocumentLocation location = null;
            if (this.mDb != null)
            {
                otString query = otString.StringWithFormat("             SELECT fileIndex, fileOffset, selector             FROM dictionary_vw             WHERE wordId = coalesce((SELECT id FROM words WHERE word LIKE '%1$@'), -1)                 AND spineId = '%2$@'             ", new object[]
					{
						EscapeSqlLiteral(word.ToPlatformString(), '\''),
						EscapeSqlLiteral(spineId.ToPlatformString(), '\'')
					});
                core.otData.sql.ISQLCursor cursor = this.mDb.CreateCursorFromQuery(query);
                if (cursor != null && cursor.First())
                {
                    long fileIndex = cursor.GetInt64AtCol(0);
                    long byteOffset = cursor.GetInt64AtCol(1);
                    location = otEPubLocation.CreateFromPhysicalLocation(this.mEPub.GetProductId(), fileIndex, byteOffset);
                    location.SetAnchor(cursor.GetStringAtCol(2));
                }
                cursor = null;
            }
            return location;
        }
        /// <summary>
        /// Reads every row inside a transaction. When the second column is present and differs from
        /// the first (compared with the false flag), the two are joined as "first, second";
        /// otherwise the first value alone is added.
        /// </summary>
        protected virtual otArray<otString> ExecuteQueryArray(otString stmt)
        {
            otMutableArray<otString> results = new otMutableArray<otString>();
            this.mDb.BeginTransaction();
            core.otData.sql.ISQLCursor cursor = this.mDb.CreateCursorFromQuery(stmt);
            while (cursor != null && cursor.Next())
            {
                otString firstValue = cursor.GetStringAtCol(0);
                otString secondValue = cursor.GetStringAtCol(1);
                if (firstValue != null && secondValue != null && !firstValue.Equals((string)secondValue, false))
                {
                    otString combined = otString.StringWithFormat("%1$@, %2$@", new object[]
							{
								firstValue.ToPlatformString(),
								secondValue.ToPlatformString()
							});
                    results.Append(combined);
                }
                else
                {
                    results.Append(firstValue);
                }
            }
            this.mDb.EndTransaction();
            cursor = null;
            return results;
        }
        /// <summary>
        /// Returns the first column of the first row, or -1 when there is none; the query also runs
        /// inside a transaction.
        /// </summary>
        protected virtual long ExecuteQueryInt(otString stmt)
        {
            long result = -1L;
            this.mDb.BeginTransaction();
            core.otData.sql.ISQLCursor cursor = this.mDb.CreateCursorFromQuery(stmt);
            if (cursor != null && cursor.Next())
            {
                result = cursor.GetInt64AtCol(0);
            }
            this.mDb.EndTransaction();
            cursor = null;
            return result;
        }
    }
}
