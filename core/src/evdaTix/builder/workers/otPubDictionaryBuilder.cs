/*
 * Builds a dictionary lookup database from content documents. CreateBuilder sets up the words,
 * locations and entries tables plus two query views, then AddDictionaryDataFromDom is called for
 * each document's DOM, whose nodes must already carry their written file locations. For each
 * section or a element with a data-dict attribute, each listed term and its lookup-index form is
 * stored once in words, one locations row records where the element starts, and entries link that
 * location to each term for the given spine id.
 */
using System;
using core.sybeTor.ePub.util;
using core.sybeTor.location;
using core.evdaTix.builder.util;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.types;
using core.otData.sql;
using core.talleVia.xml.sax2.nodes;

namespace core.evdaTix.builder.workers
{
	class otPubDictionaryBuilder : otObject
	{
		private otSQLDatabase mDb;

		public static otPubDictionaryBuilder CreateBuilder(otSQLDatabase database)
		{
			database.SetAllowDatabaseChangeEvents(false);
			database.BeginTransaction();
			// Word rows are shared by all locations; entries is the many-to-many link, and
			// is_alternate is 1 for terms from data-dict_alt and for derived lookup forms.
			database.ExecuteSchemaChange("CREATE TABLE words(id INTEGER PRIMARY KEY, word VARCHAR, is_alternate INTEGER)");
			database.ExecuteSchemaChange("CREATE INDEX words_index ON words(word COLLATE NOCASE)");
			database.ExecuteSchemaChange("CREATE TABLE locations(id INTEGER PRIMARY KEY, fileIndex INTEGER, fileOffset INTEGER)");
			database.ExecuteSchemaChange("CREATE TABLE entries(id INTEGER PRIMARY KEY, locId INTEGER, wordId INTEGER, spineId VARCHAR, FOREIGN KEY(locId) REFERENCES locations(id), FOREIGN KEY(wordId) REFERENCES words(id))");
			database.ExecuteSchemaChange("CREATE INDEX entry_locId_index ON entries(locId)");
			database.ExecuteSchemaChange("CREATE INDEX entry_wordId_index ON entries(wordId)");
			// The selector column joins every non-alternate word linked to the same location with
			// commas, so a location whose words are cat and dog gives a selector such as
			// [data-dict="cat,dog"], while alternates never appear in it.
			database.ExecuteSchemaChange("CREATE VIEW dictionary_vw AS                                 SELECT words.word as word, words.word as entryWord, spineId, fileIndex, fileOffset,                                     (SELECT '[data-dict=\"' || group_concat(w2.word) || '\"]' FROM entries e2 JOIN words w2 ON w2.id = e2.wordId WHERE e2.locId = entries.locId AND w2.is_alternate = 0 GROUP BY e2.locId) as selector,                                 words.id as wordId                                 FROM entries                                 JOIN words ON entries.wordId = words.id                                 JOIN locations ON entries.locId = locations.id                             ");
			// Packs the two location parts into one integer with the file index in the high 32
			// bits: file index 2 and offset 100 give 2 × 4294967296 + 100 = 8589934692.
			database.ExecuteSchemaChange("CREATE VIEW dictionary_index AS                              SELECT (fileIndex << 32) + fileOffset as velnovik_location, word, spineId as spine_id                              FROM entries                              JOIN words ON wordId = words.id                              JOIN locations ON locations.id = locId;                              ");
			database.EndTransaction();
			return new otPubDictionaryBuilder(database);
		}

		private otPubDictionaryBuilder(otSQLDatabase database)
		{
			mDb = database;
		}

		public virtual otSQLDatabase GetDatabase()
		{
			return mDb;
		}

		public virtual void CloseDatabase()
		{
			if (mDb != null) {
				mDb.Execute("PRAGMA journal_mode=DELETE");
				mDb.Close();
				mDb = null;
			}
		}

		public virtual void AddDictionaryDataFromDom(otPubDomNode node, string spineId)
		{
			// One transaction covers the whole body walk, so all rows for a document are written
			// together.
			mDb.BeginTransaction();
			this._addDictionaryData(otPubDomNode.GetFirstChildWithName(node, "body"), spineId);
			mDb.EndTransaction();
		}

		private void _addDictionaryData(otPubDomNode node, string spineId)
		{
			otXmlNode element = node.GetNode();
			if (((element is otXmlElement))) {
				otXmlElement elem = (otXmlElement)(element);
				string dict = elem.GetAttr("data-dict");
				if (dict != null) {
					// Only section and a elements are read; data-dict on any other tag is ignored,
					// though its children are still walked.
					if ((elem.IsTagNamed("section") || elem.IsTagNamed("a"))) {
						otMutableArray<otString> terms = otString.StringWithWChars(dict).Explode(',').CopyToMutableArray<otString>();
						string alt_dict = elem.GetAttr("data-dict_alt");
						otArray<otString> alt_terms = null;
						if (alt_dict != null) {
							alt_terms = otString.StringWithWChars(alt_dict).Explode(',');
							// An alternate term already in the data-dict list is not added a
							// second time; it keeps its single place and is then flagged alternate
							// below.
							terms.AddUniqueObjectsFromArray(alt_terms);
						}
						otMutableArray<otMutableString> extraTerms = new otMutableArray<otMutableString>();
						otSQLArgs args = new otSQLArgs();
						string query = "SELECT id FROM words WHERE word = ?";
						otSQLArgs insertArgs = new otSQLArgs();
						string insertQuery = "INSERT OR IGNORE INTO words (word, is_alternate) VALUES(?, ?)";
						for (int i = 0; i < terms.Length(); i++) {
							otMutableString term = terms.GetAt(i).ToOTMutableString();
							term.TrimWhitespace();
							if (term.Length() > 0) {
								bool is_alt = alt_terms != null && alt_terms.ContainsObject(terms.GetAt(i));
								args.Clear();
								args.AddString(term.ToPlatformString());
								ISQLCursor cursor = mDb.CreateCursorFromQueryWithBindArgs(query, args);
								// A word is inserted only when no row holds it yet, so a word
								// keeps the is_alternate value of its first insertion.
								if (cursor == null || !cursor.Next()) {
									insertArgs.Clear();
									insertArgs.AddString(term.ToPlatformString());
									insertArgs.AddInt64(is_alt ? 1 : 0);
									mDb.ExecuteWithBindArgs(insertQuery, insertArgs);
								}
								cursor = null;

								otMutableString extraTerm = otMutableString.CreateMutableString(term);
								// A second, lookup-index form of the term, with Hebrew shin
								// normalized too, is stored as an alternate word when it differs
								// from the term as written.
								extraTerm.ConvertStringToLookupIndexForm();
								if (extraTerm.ContainsHebrew())
									extraTerm.ConvertePointedPresentationFormShinToUnpointedShin();
								if (!extraTerm.Equals((string)term, false)) {
									args.Clear();
									args.AddString(extraTerm.ToPlatformString());
									cursor = mDb.CreateCursorFromQueryWithBindArgs(query, args);
									if (cursor == null || !(cursor).Next()) {
										insertArgs.Clear();
										insertArgs.AddString(extraTerm.ToPlatformString());
										insertArgs.AddInt64(1);
										mDb.ExecuteWithBindArgs(insertQuery, insertArgs);
										// Only forms newly inserted here are queued for entries; a
										// form already present in words is not linked to this
										// location.
										extraTerms.Append(extraTerm);
									}
								}
								extraTerm = null;

								cursor = null;
							}
						}
						insertArgs = null;

						otEPubLocation location = node.GetLocation().GetPhysicalLocationAsEPubLocation();
						otSQLContentValues contentValues = new otSQLContentValues();
						contentValues.AppendInt64Value("fileIndex", location.GetFileIndexInSpine());
						contentValues.AppendInt64Value("fileOffset", location.GetFileOffset());
						// One locations row per element, with the position recorded on the node
						// when it was written; its generated id ties the entries below to it.
						long locId = mDb.Insert("locations", contentValues);
						contentValues = null;

						contentValues = new otSQLContentValues();
						// The terms are looked up again by text to get their ids; a term with no
						// matching row gets no entry.
						for (int i = 0; i < terms.Length(); i++) {
							long wordId = -1;
							otMutableString term = terms.GetAt(i).ToOTMutableString();
							term.TrimWhitespace();
							if (term.Length() > 0) {
								args.Clear();
								args.AddString(term.ToPlatformString());
								ISQLCursor cursor = mDb.CreateCursorFromQueryWithBindArgs(query, args);
								if (cursor != null && cursor.Next()) {
									wordId = cursor.GetInt64AtCol(0);
									contentValues.Clear();
									contentValues.AppendInt64Value("locId", locId);
									contentValues.AppendInt64Value("wordId", wordId);
									contentValues.AppendStringValue("spineId", spineId);
									mDb.Insert("entries", contentValues);
								}
								cursor = null;
							}
						}
						// Derived lookup forms get entries for the same location, so a row for
						// either form points at this element.
						for (int i = 0; i < extraTerms.Length(); i++) {
							long wordId = -1;
							otMutableString term = extraTerms.GetAt(i);
							term.TrimWhitespace();
							if (term.Length() > 0) {
								args.Clear();
								args.AddString(term.ToPlatformString());
								ISQLCursor cursor = mDb.CreateCursorFromQueryWithBindArgs(query, args);
								if (cursor != null && cursor.Next()) {
									wordId = cursor.GetInt64AtCol(0);
									contentValues.Clear();
									contentValues.AppendInt64Value("locId", locId);
									contentValues.AppendInt64Value("wordId", wordId);
									contentValues.AppendStringValue("spineId", spineId);
									mDb.Insert("entries", contentValues);
								}
								cursor = null;
							}
						}
						contentValues = null;
						extraTerms = null;
						args = null;
						terms = null;
					}
				}
				// Children are walked for every element, so nested data-dict elements each get
				// their own location; non-element nodes end the walk.
				otArray<otPubDomNode> children = node.GetChildren();
				int count = children != null ? children.Length() : 0;
				for (int i = 0; i < count; i++)
					this._addDictionaryData(children.GetAt(i), spineId);
			}
		}

	}
}
