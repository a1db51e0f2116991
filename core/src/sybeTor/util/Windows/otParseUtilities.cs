/*
 * Adapts verse-reference callbacks to a listener, and looks up lemma forms in SQL mapping
 * databases found in the app's install folder. VerseReferenceParserDelegate forwards each found
 * reference, unchanged, to the listener it was built with. otLemmaLookup is a lazily created
 * singleton whose constructor opens each install-folder file whose name starts with ot_Mapper. Its
 * query methods run the same SQL against each opened database in turn and merge the results,
 * returning null rather than an empty array when nothing is found.
 */
using System;
using JetBrains.Annotations;
using core.talleVia.util;

namespace core.sybeTor.util.Windows
{
    /// <summary>
    /// A thin adapter that keeps no state beyond the listener.
    /// </summary>
    internal sealed class VerseReferenceParserDelegate : core.sybeTor.util.otVerseReferenceParserDelegate
    {
        private readonly IVerseReferenceParserDelegate _listener;
        
        /// <summary>
        /// A null listener is rejected up front, so forwarding never needs to check.
        /// </summary>
        public VerseReferenceParserDelegate([NotNull] IVerseReferenceParserDelegate listener)
        {
            if (listener == null) {
                throw new ArgumentNullException("listener");
            }
            _listener = listener;
        }
        
        /// <summary>
        /// All eight values pass through in the same order, with no conversion.
        /// </summary>
        public void DidFindVerseReference(int startBook, int startChapter, int startVerse, int endBook, int endChapter, int endVerse, int startOffsetInString, int endOffsetInString)
        {
            _listener.DidFindVerseReference(startBook, startChapter, startVerse, endBook, endChapter, endVerse, startOffsetInString, endOffsetInString);
        }
    }
}

namespace core.sybeTor.parsingInfo
{
    internal class otLemmaLookup : talleVia.prideDexs.otObject, ILemmaLookup
    {
        private void convHelper()
        {
        }

        /// <summary>
        /// Each matching file is opened as a UTF-8 SQL database in the order GetFiles returns them,
        /// and that order decides the order in which queries visit them.
        /// </summary>
        public otLemmaLookup()
        {
            mLookupDatabases = new talleVia.util.otMutableArray<talleVia.prideDexs.otObject>();
            talleVia.util.otArray<talleVia.storage.IStorageFile> files = talleVia.storage.otApplicationData.Instance().GetInstallFolder().GetFiles();
            for (int lcv = 0, len = files.Length(); lcv < len; lcv++) {
                core.talleVia.storage.IStorageFile storageFile = files.GetAt(lcv);
                if (core.talleVia.types.otStringExtensions.StartsWith(core.talleVia.types.otString.StringWithWChars(storageFile.GetName()), "ot_Mapper", false)) {
                    core.otData.sql.otSQLDatabase sqlDatabase = (core.otData.sql.otSQLDatabase)core.otData.sql.otSQLDatabase.Create(core.deprecated.dortaRia.common.otEnum.TextEncodingType.Encoding_UTF_8);
                    sqlDatabase.Open(storageFile, 1);
                    mLookupDatabases.Append((talleVia.prideDexs.otObject)sqlDatabase);
                    sqlDatabase = null;
                }
            }
        }

        private static otLemmaLookup mInstance;

        /// <summary>
        /// Created on the first call, so the install folder is scanned once; mapper files added
        /// afterwards are not seen by the cached instance.
        /// </summary>
        public static otLemmaLookup Instance()
        {
            if ((object)mInstance == null) {
                mInstance = new otLemmaLookup();
            }
            return mInstance;
        }

        /// <summary>
        /// Converts the result to platform strings; a null from the lookup passes through as null,
        /// not as an empty list.
        /// </summary>
        System.Collections.Generic.IList<string> ILemmaLookup.GetLemmasForWord(string word)
        {
            talleVia.util.otArray<talleVia.types.otString> lemmas = GetLemmasForWord((talleVia.types.otString)word);
            if (lemmas != null) {
                return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<talleVia.types.otString>(lemmas), l => (string)l));
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// The word is first converted to lookup-index form. In each database an exact lemma_form
        /// match is tried first, and the inflected_form query runs only while nothing has been
        /// found in any database so far. Example: if the first database maps the word by
        /// inflection, later databases are still checked for an exact lemma match but not for
        /// inflections. Duplicates are dropped; a null word or no match returns null.
        /// </summary>
        virtual public talleVia.util.otArray<talleVia.types.otString> GetLemmasForWord(talleVia.types.otString word)
        {
            talleVia.util.otMutableArray<talleVia.types.otString> lemmas = null;
            if (word != null) {
                talleVia.types.otMutableString mutableWord = talleVia.types.otMutableString.CreateMutableString(word);
                mutableWord.ConvertStringToLookupIndexForm();
                word = mutableWord.ToOTString();
                core.otData.sql.otSQLArgs bindArgs = new core.otData.sql.otSQLArgs();
                bindArgs.AddString(word);

                for (int lcv = 0, len = mLookupDatabases.Length(); lcv < len; lcv++) {
                    core.otData.sql.otSQLDatabase sqlDatabase = (mLookupDatabases.GetAt((long)lcv)) as core.otData.sql.otSQLDatabase;
                    if (sqlDatabase != null) {
                        // first check the lemma_form column
                        talleVia.types.otString sql = talleVia.types.otString.CreateString("select lemma_form from mappings where lemma_form = ?");
                        core.otData.sql.ISQLCursor cursor = sqlDatabase.CreateCursorFromQueryWithBindArgs(sql, bindArgs);
                        // Only one row is read, since the query matches only rows whose lemma_form
                        // equals the normalized word.
                        if (cursor != null && cursor.First()) 
                        {
                            talleVia.types.otString lemmaForm = cursor.GetStringAtCol(0);
                            if (lemmaForm != null) {
                                if (lemmas == null) {
                                    lemmas = new talleVia.util.otMutableArray<talleVia.types.otString>();
                                }
                                lemmas.AddUniqueObject(lemmaForm);
                            }
                        }
                        sql = null;
                        cursor = null;

                        // second check the inflected_form column
                        if (lemmas == null || lemmas.Length() == 0) {
                            sql = talleVia.types.otString.CreateString("select lemma_form from mappings where inflected_form = ?");
                            cursor = sqlDatabase.CreateCursorFromQueryWithBindArgs(sql, bindArgs);
                            if (cursor != null) {
                                // Every matching row is collected, unlike the single-row check
                                // above.
                                while (cursor.Next()) {
                                    talleVia.types.otString lemmaForm = cursor.GetStringAtCol(0);
                                    if (lemmaForm != null) {
                                        if (lemmas == null) {
                                            lemmas = new talleVia.util.otMutableArray<talleVia.types.otString>();
                                        }
                                        lemmas.AddUniqueObject(lemmaForm);
                                    }
                                }
                            }
                            sql = null;
                            cursor = null;
                        }
                    }
                }
            }

            return (talleVia.util.otArray<talleVia.types.otString>)lemmas;
        }
    
        /// <summary>
        /// Results are distinct within each database only; the same lemma found in two databases is
        /// appended twice.
        /// </summary>
        virtual public talleVia.util.otArray<talleVia.types.otString> GetListOfLemmas()
        {
            talleVia.util.otMutableArray<talleVia.types.otString> lemmas = null;
            for (int lcv = 0; lcv < mLookupDatabases.Length(); lcv++) {
                core.otData.sql.otSQLDatabase sqlDatabase = (mLookupDatabases.GetAt((long)lcv)) as core.otData.sql.otSQLDatabase;
                if (sqlDatabase != null) {
                    talleVia.types.otString sql = talleVia.types.otString.CreateString("select distinct lemma_form from mappings");
                    core.otData.sql.ISQLCursor cursor = sqlDatabase.CreateCursorFromQuery(sql);
                    if (cursor != null) {
                        while (cursor.Next()) {
                            talleVia.types.otString word = cursor.GetStringAtCol(0);
                            if (word != null) {
                                if (lemmas == null) {
                                    lemmas = new talleVia.util.otMutableArray<talleVia.types.otString>();
                                }
                                lemmas.Append(word);
                            }
                        }
                    }
                    sql = null;
                    cursor = null;
                }
            }
            return (talleVia.util.otArray<talleVia.types.otString>)lemmas;
        }

        virtual public talleVia.util.otArray<talleVia.types.otString> GetListOfForms()
        {
            return GetListOfFormsWithPrefix(null);
        }

        /// <summary>
        /// Lists the union of lemma and inflected forms in each database. A non-empty prefix
        /// filters both columns with LIKE, for example prefix ab becomes the pattern ab%, while a
        /// null or empty prefix lists everything. As in GetListOfLemmas, duplicates across
        /// databases are kept.
        /// </summary>
        virtual public talleVia.util.otArray<talleVia.types.otString> GetListOfFormsWithPrefix(talleVia.types.otString prefix)
        {
            talleVia.util.otMutableArray<talleVia.types.otString> forms = null;
            for (int lcv = 0; lcv < mLookupDatabases.Length(); lcv++) {
                core.otData.sql.otSQLDatabase sqlDatabase = (mLookupDatabases.GetAt((long)lcv)) as core.otData.sql.otSQLDatabase;
                if (sqlDatabase != null) {
                    talleVia.types.otMutableString sql = talleVia.types.otMutableString.CreateMutableString("select distinct * from (select lemma_form from mappings union select inflected_form from mappings)");
                    core.otData.sql.otSQLArgs bindArgs = null;
                    if ((object)prefix != null && prefix.Length() > 0) {
                        sql.Clear();
                        sql.Append("select distinct * from (select lemma_form from mappings where lemma_form like ? union select inflected_form from mappings where inflected_form like ?)", -1);
                        talleVia.types.otMutableString pattern = talleVia.types.otMutableString.CreateMutableString(prefix);
                        pattern.Append("%", -1);
                        bindArgs = new core.otData.sql.otSQLArgs();
                        bindArgs.AddString(pattern.ToOTString());
                        bindArgs.AddString(pattern.ToOTString());
                    }
                    // The query without bind arguments is used when there is no prefix to bind.
                    core.otData.sql.ISQLCursor cursor = (bindArgs != null) ? sqlDatabase.CreateCursorFromQueryWithBindArgs(sql.ToOTString(), bindArgs) : sqlDatabase.CreateCursorFromQuery(sql.ToOTString());
                    if (cursor != null) {
                        while (cursor.Next()) {
                            talleVia.types.otString word = cursor.GetStringAtCol(0);
                            if (word != null) {
                                if (forms == null) {
                                    forms = new talleVia.util.otMutableArray<talleVia.types.otString>();
                                }
                                forms.Append(word);
                            }
                        }
                    }
                    sql = null;
                    cursor = null;
                }
            }
            return (talleVia.util.otArray<talleVia.types.otString>)forms;
        }

        static otLemmaLookup()
        {
        }

        /// <summary>
        /// Filled once by the constructor; every query loop skips entries that aren't SQL
        /// databases.
        /// </summary>
        protected talleVia.util.otMutableArray<talleVia.prideDexs.otObject> mLookupDatabases;
    }
}
