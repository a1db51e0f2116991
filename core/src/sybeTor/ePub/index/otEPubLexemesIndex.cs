/*
 * Looks up glosses and lexicon anchors for lexemes in a SQL database opened read-only at
 * construction, using the lexemes table (lemma, id, gloss, location) and the lexeme_verse_info
 * table (lexeme, verse, subsection). Each query is built as text, only the first row of the cursor
 * is used, and each method returns null when nothing matches. Lemma lookups first undo XML entity
 * escaping and double single quotes; id lookups in the lexemes table run only for strings that
 * parse as a 64-bit integer. GetLexiconAnchorForLexeme resolves a lemma to its id and hands off to
 * GetLexiconAnchorForLexemeId, which layers verse-specific subsections over the general location.
 */
using System;
using System.Globalization;
using core.otData;
using core.otData.sql;
using core.talleVia.exception;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.sybeTor.location;
using core.deprecated.dortaRia.common;

namespace core.sybeTor.ePub.index
{
    internal class otEPubLexemesIndex : otObject
    {
        protected otSQLDatabase mDb;
        protected long mProductId;

        private void convHelper()
        {
        }

        public otEPubLexemesIndex(IStorageFile file, long productId)
        {
            mProductId = productId;
            mDb = otSQLDatabase.Create(deprecated.dortaRia.common.otEnum.TextEncodingType.Encoding_UTF_8);

            // A nonzero result throws, so a constructed instance always has a database whose Open
            // succeeded.
            if (mDb.Open(file, (int)otData.sql.OpenModeEnum.otOpenModeReadOnly) != 0)
            {
                throw new otException("could not open Lexemes database!");
            }
        }

        ~otEPubLexemesIndex()
        {
            mDb.Close();
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling single quotes is how SQL writes a quote inside a '...' literal: O'Neil
            // becomes O''Neil.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string EscapeSqlQuoted(string value)
        {
            // Same idea for double quotes inside "...", used by the lexeme_verse_info queries.
            return value == null ? null : value.Replace("\"", "\"\"");
        }

        private static bool IsNumericId(string value)
        {
            long parsed;
            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -42 "
            // passes; callers then append the original string unchanged.
            return value != null && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed);
        }

        public virtual otMutableString GetGlossForLexeme(IString l)
        {
            otMutableString gloss = null;
            if (mDb != null && l != null)
            {
                // The lemma is matched in its unescaped form, so input containing &amp; matches a
                // stored &.
                otString unescapedLexeme = otStringUtilities.CreateStringByUnescapingEntitiesForXML(l);
                otMutableString statement = otMutableString.CreateMutableString("SELECT gloss FROM lexemes WHERE lemma='");
                statement.Append(EscapeSqlLiteral((string)unescapedLexeme), -1);
                statement.Append("'", -1);

                ISQLCursor cursor = mDb.CreateCursorFromQuery(statement.ToOTString());
                if (cursor != null && cursor.Next())
                {
                    otString glossValue = cursor.GetStringAtCol(0);
                    if (glossValue != null)
                    {
                        gloss = glossValue.ToOTMutableString();
                    }

                }
                statement = null;
                unescapedLexeme = null;
                cursor = null;
            }

            return gloss;
        }

        public virtual otMutableString GetGlossForLexemeId(IString lexemeId)
        {
            otMutableString gloss = null;
            if (mDb != null && lexemeId != null && IsNumericId(lexemeId.ToPlatformString()))
            {
                otMutableString statement = otMutableString.CreateMutableString("SELECT gloss FROM lexemes WHERE id=");
                statement.Append(lexemeId.ToPlatformString(), -1);
                ISQLCursor cursor = mDb.CreateCursorFromQuery(statement.ToOTString());
                if (cursor != null && cursor.Next())
                {
                    otString glossValue = cursor.GetStringAtCol(0);
                    if (glossValue != null)
                    {
                        gloss = glossValue.ToOTMutableString();
                    }
                }
                statement = null;
                cursor = null;
            }

            return gloss;
        }

        public virtual otMutableString GetLexiconAnchorForLexemeId(IString lexemeId, otDocumentLocation loc)
        {
            otMutableString anchor = null;
            // first see if we have an enhanced location for it
            if (loc != null && mDb != null && lexemeId != null)
            {
                otVerseLocation verseLoc = loc.GetVerseLocation();
                if (verseLoc != null && verseLoc.GetBook() > 0)
                {

                    // The verse key joins book, chapter and verse with dots: book 40, chapter 5,
                    // verse 3 gives "40.5.3". This first attempt uses the lexeme id itself as the
                    // lexeme key and needs no numeric check.
                    otMutableString statement = otMutableString.MutableStringWithFormat(
                            "SELECT subsection FROM lexeme_verse_info WHERE lexeme=\"%1$@\" AND verse=\"%2$d.%3$d.%4$d\"",
                            EscapeSqlQuoted(lexemeId.ToPlatformString()), verseLoc.GetBook(), verseLoc.GetChapter(), verseLoc.GetVerse());

                    ISQLCursor cursor = mDb.CreateCursorFromQuery(statement.ToOTString());
                    if (cursor != null && cursor.Next())
                    {
                        otString path = cursor.GetStringAtCol(0);
                        if (path != null)
                        {
                            anchor = path.ToOTMutableString();
                        }
                    }
                    cursor = null;
                }
            }

            // Falls back to the general location when the verse lookup found nothing or loc has no
            // verse with a book above 0; this path needs a numeric id.
            if (anchor == null && mDb != null && lexemeId != null && IsNumericId(lexemeId.ToPlatformString()))
            {
                otMutableString statement = otMutableString.CreateMutableString("SELECT location FROM lexemes WHERE id=");
                statement.Append(lexemeId.ToPlatformString(), -1);
                ISQLCursor cursor = mDb.CreateCursorFromQuery(statement.ToOTString());
                if (cursor != null && cursor.Next())
                {
                    otString path = cursor.GetStringAtCol(0);
                    if (path != null)
                    {
                        anchor = path.ToOTMutableString();
                    }
                }
                statement = null;
                cursor = null;
            }

            // last see if we have a subsection
            if (loc != null && mDb != null && anchor != null)
            {
                // Looks up lexeme_verse_info again, now using the anchor found so far as the
                // lexeme key, even when that anchor came from the first step; a non-empty
                // subsection replaces it, an empty one keeps it.
                otVerseLocation verseLoc = loc.GetVerseLocation();
                if (verseLoc != null && verseLoc.GetBook() > 0)
                {
                    otMutableString statement = otMutableString.MutableStringWithFormat(
                        "SELECT subsection FROM lexeme_verse_info WHERE lexeme=\"%1$@\" AND verse=\"%2$d.%3$d.%4$d\"",
                         EscapeSqlQuoted(anchor.ToPlatformString()), verseLoc.GetBook(), verseLoc.GetChapter(), verseLoc.GetVerse());

                    ISQLCursor cursor = mDb.CreateCursorFromQuery(statement.ToOTString());
                    if (cursor != null && cursor.Next())
                    {
                        otString subsection = cursor.GetStringAtCol(0);
                        if (subsection != null && subsection.Length() > 0)
                        {
                            anchor = subsection.ToOTMutableString();
                        }
                    }
                    cursor = null;
                }
            }

            return anchor;
        }

        public virtual otMutableString GetLexiconAnchorForLexeme(IString l, otDocumentLocation loc)
        {
            otMutableString lexemeId = null;
            if (mDb != null && l != null)
            {
                otString unescapedLexeme = otStringUtilities.CreateStringByUnescapingEntitiesForXML(l);
                otMutableString statement = otMutableString.CreateMutableString("SELECT id FROM lexemes WHERE lemma='");
                statement.Append(EscapeSqlLiteral((string)unescapedLexeme), -1);
                statement.Append("'", -1);
                ISQLCursor cursor = mDb.CreateCursorFromQuery(statement.ToOTString());
                if (cursor != null && cursor.Next())
                {
                    otString idStr = cursor.GetStringAtCol(0);
                    if (idStr != null)
                    {
                        lexemeId = idStr.ToOTMutableString();
                    }
                }
                statement = null;
                unescapedLexeme = null;
                cursor = null;
            }

            // When no lemma matches, lexemeId stays null and the call returns null, since its
            // first two steps need an id and the last needs an anchor.
            return GetLexiconAnchorForLexemeId(lexemeId, loc);

        }
    }
}
