/*
 * Builds an SQLite content index and fills it from a parsed publication tree. CreateBuilder
 * creates the schema and one database_attributes row in a single transaction, then returns a
 * builder that holds the database handle until CloseDatabase. Each AddContentItems call walks one
 * node tree recursively inside its own transaction. Every section element with a data-type
 * attribute produces, for each comma-separated type, a row in book_locations, media_locations or
 * cross_reference_groups, a content_locations row pointing at it, join rows to shared verse_ranges
 * records, and entity rows. Three fields carry the last caption-less cross-reference group from
 * one section to the next, so a following caption-less group with the same range is merged into
 * it; this makes the result depend on document order.
 */
using System;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.otData.sql;
using core.evdaTix.builder.util;
using core.talleVia.exception;
using core.talleVia.types;
using core.sybeTor;
using core.talleVia.xml.sax2.nodes;
using core.sybeTor.util;
using core.sybeTor.location;
using core.evdaTix.builder;
using core.talleVia.util;
using core.talleVia.xml;

namespace core.evdaTix.builder.workers
{
    /// <summary>
    /// Only the static CreateBuilder can construct an instance, because the constructor is private,
    /// so every builder works on a database whose schema has already been created.
    /// </summary>
    class otPubRCContentBuilder : otObject
    {
        /// <summary>
        /// Open database handle. It is set to null by CloseDatabase, so calling any method that
        /// uses it after closing fails.
        /// </summary>
        private otSQLDatabase mDb;

        /// <summary>
        /// Row id in cross_reference_groups of the last group inserted without a data-title, or -1
        /// when no such group is being tracked.
        /// </summary>
        private long mLastCrossRefGroupWithoutCaptionLocationId;
        /// <summary>
        /// content_locations id recorded for the tracked caption-less group. It stays -1 until the
        /// group's own content_locations row is inserted, which happens later in the same token
        /// iteration.
        /// </summary>
        private long mLastCrossRefGroupWithoutCaptionContentLocationsId;
        /// <summary>
        /// Verse range of the tracked caption-less group. While this is null, no later group can be
        /// merged, because the match test requires a non-null value here.
        /// </summary>
        private otVerseRange mLastCrossRefGroupWithoutCaptionVerseRange;

        /// <summary>
        /// The schema, indexes and attributes row are all written between one
        /// BeginTransaction/EndTransaction pair, so the new database gets the whole layout at once.
        /// The category argument is stored as given.
        /// </summary>
        public static otPubRCContentBuilder CreateBuilder(otSQLDatabase database, otString title, long category)
        {
            // Database change events are switched off before the bulk writes, and nothing in this
            // class switches them back on.
            database.SetAllowDatabaseChangeEvents(false);

            database.BeginTransaction();
            // verse_ranges and bible_locations have the same six columns. verse_ranges holds the
            // ranges that content is attached to, while bible_locations holds the targets of
            // cross-reference links. The two are filled by separate lookup-or-insert loops.
            database.ExecuteSchemaChange("CREATE TABLE bible_locations(id INTEGER PRIMARY KEY, start_book INTEGER, start_chapter INTEGER, start_verse INTEGER, end_book INTEGER, end_chapter INTEGER, end_verse INTEGER)");
            database.ExecuteSchemaChange("CREATE TABLE book_locations(id INTEGER PRIMARY KEY, document_ident INTEGER, start_index INTEGER, start_offset INTEGER, end_index INTEGER, end_offset INTEGER, caption TEXT)");
            database.ExecuteSchemaChange("CREATE TABLE content_for_verse_ranges(id INTEGER PRIMARY KEY, content_locations_id INTEGER, verse_ranges_id INTEGER)");
            database.ExecuteSchemaChange("CREATE TABLE content_locations(id INTEGER PRIMARY KEY, content_class_int_identifier INTEGER, specific_location_id INTEGER, specific_location_table INTEGER)");
            database.ExecuteSchemaChange("CREATE TABLE cross_reference_bible_locations(id INTEGER PRIMARY KEY, cross_reference_groups_id INTEGER, bible_locations_id INTEGER)");
            database.ExecuteSchemaChange("CREATE TABLE cross_reference_groups(id INTEGER PRIMARY KEY, caption TEXT)");
            database.ExecuteSchemaChange("CREATE TABLE database_attributes(id INTEGER PRIMARY KEY, database_version INTEGER, time_stamp INTEGER, document_version INTEGER, title TEXT, copywrite TEXT, category INTEGER, notes TEXT)");
            database.ExecuteSchemaChange("CREATE TABLE entity_content_locations(id INTEGER PRIMARY KEY, entity_identifier TEXT, content_locations_id INTEGER)");
            database.ExecuteSchemaChange("CREATE TABLE media_locations(id INTEGER PRIMARY KEY, media_url TEXT, thumbnail_url TEXT, caption TEXT, document_ident INTEGER, book_index INTEGER, book_offset INTEGER)");
            database.ExecuteSchemaChange("CREATE TABLE verse_ranges(id INTEGER PRIMARY KEY, start_book INTEGER, start_chapter INTEGER, start_verse INTEGER, end_book INTEGER, end_chapter INTEGER, end_verse INTEGER)");
            database.ExecuteSchemaChange("CREATE INDEX bible_locations_index ON bible_locations (start_book, start_chapter, start_verse, end_book, end_chapter, end_verse)");
            database.ExecuteSchemaChange("CREATE INDEX content_for_verse_ranges_loc_index ON content_for_verse_ranges (content_locations_id)");
            database.ExecuteSchemaChange("CREATE INDEX content_for_verse_ranges_vr_index ON content_for_verse_ranges (verse_ranges_id)");
            database.ExecuteSchemaChange("CREATE INDEX content_locations_index2 ON content_locations (specific_location_table)");
            database.ExecuteSchemaChange("CREATE INDEX content_locations_index3 ON content_locations (content_class_int_identifier)");
            database.ExecuteSchemaChange("CREATE INDEX cross_reference_bible_locations_index ON cross_reference_bible_locations (cross_reference_groups_id)");
            database.ExecuteSchemaChange("CREATE INDEX cross_reference_groups_index ON cross_reference_groups (caption)");
            database.ExecuteSchemaChange("CREATE INDEX entity_content_locations_index ON entity_content_locations (entity_identifier)");
            database.ExecuteSchemaChange("CREATE INDEX end_book_index ON verse_ranges (end_book)");
            database.ExecuteSchemaChange("CREATE INDEX end_chapter_index ON verse_ranges (end_chapter)");
            database.ExecuteSchemaChange("CREATE INDEX end_verse_index ON verse_ranges (end_verse)");
            database.ExecuteSchemaChange("CREATE INDEX start_book_index ON verse_ranges (start_book)");
            database.ExecuteSchemaChange("CREATE INDEX start_chapter_index ON verse_ranges (start_chapter)");
            database.ExecuteSchemaChange("CREATE INDEX start_verse_index ON verse_ranges (start_verse)");

            // The attributes table receives exactly one row here. database_version and
            // document_version are both 0.
            otSQLContentValues attribs = new otSQLContentValues();
            attribs.AppendInt64Value("database_version", (long)0);
            int seconds;
            // The timestamp is counted in whole seconds from the Unix epoch in UTC. For example, a
            // moment 100.7 seconds after the epoch is truncated to 100 by the int cast and stored
            // as a 64-bit value.
            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            seconds = (int)(DateTime.UtcNow - origin).TotalSeconds;
            attribs.AppendInt64Value("time_stamp", (long)seconds);
            attribs.AppendInt64Value("document_version", (long)0);
            attribs.AppendStringValue("title", title);
            // The notice text is stored exactly as written, including its literal #title marker;
            // nothing in this class replaces that marker with the title argument.
            attribs.AppendStringValue("copywrite", "The BibleReader Content Database\n Copyright © 2010 by Example Publishing, Inc.\n All rights reserved.\n Adapted from #title.\n Example Publishing Inc. reserves all rights for all the derivative content of the BibleReader ® Content Database ©, including but not limited to all print, electronic, and audio rights.\n 'BibleReader' is a registered trademark of Example Publishing, Inc. Use of this trademark requires the permission of Example Publishing, Inc.\n Library of Congress Catalog Card Number XXXXXX\n Published by Example Publishing, Inc.\n Exampletown, EX 00000");
            attribs.AppendInt64Value("category", category);
            attribs.AppendStringValue("notes", "");
            database.Insert("database_attributes", attribs);
            attribs = null;

            // The schema is committed before the builder exists, so later AddContentItems
            // transactions begin from a database with all its tables present.
            database.EndTransaction();

            return new otPubRCContentBuilder(database);
        }

        /// <summary>
        /// The tracking fields start in the "no caption-less group" state, which is a null range
        /// and -1 ids. AddContentItems resets them to the same state again.
        /// </summary>
        private otPubRCContentBuilder(otSQLDatabase database)
        {
            mDb = database;
            mLastCrossRefGroupWithoutCaptionVerseRange = null;
            mLastCrossRefGroupWithoutCaptionLocationId = -1;
            mLastCrossRefGroupWithoutCaptionContentLocationsId = -1;
        }

        public virtual otSQLDatabase GetDatabase()
        {
            return mDb;
        }

        /// <summary>
        /// Calling this twice is harmless, because the second call finds mDb null and does nothing.
        /// </summary>
        public virtual void CloseDatabase()
        {
            if (mDb != null)
            {
                // In SQLite, DELETE journal mode removes the rollback journal at the end of each
                // transaction. Switching to it before closing leaves the database without a
                // write-ahead log or persistent journal file beside it.
                mDb.Execute("PRAGMA journal_mode=DELETE");
                mDb.Close();
                // Clearing the field is what makes later calls to CloseDatabase do nothing.
                mDb = null;
            }
        }

        /// <summary>
        /// Returns whether the root node itself was a section with a data-type attribute. Results
        /// from descendant sections are not combined into this value. All rows written during the
        /// walk share this one transaction.
        /// </summary>
        public virtual bool AddContentItems(otPubDomNode node, string spineId)
        {
            mDb.BeginTransaction();

            // Resetting the tracking here means caption-less cross-reference groups are only
            // merged within a single call. A group from an earlier call is never reused.
            mLastCrossRefGroupWithoutCaptionVerseRange = null;
            mLastCrossRefGroupWithoutCaptionLocationId = -1;
            mLastCrossRefGroupWithoutCaptionContentLocationsId = -1;

            bool ret = _addContentItems(node, spineId);

            mDb.EndTransaction();

            return ret;
        }

        /// <summary>
        /// Recursive worker. Only element nodes are processed, and only element nodes have their
        /// children visited, so the walk stops below any non-element node. Any element may contain
        /// sections, not only sections themselves. The order in which rows are inserted follows
        /// document order, and the cross-reference merge depends on that order.
        /// </summary>
        private bool _addContentItems(otPubDomNode node, string spineId)
        {
            // This becomes true as soon as a data-type token is processed, even when that token is
            // unknown and the method then throws.
            bool returnVal = false;

            otXmlNode xmlNode = node.GetNode();

            if (xmlNode is otXmlElement)
            {
                otXmlElement element = xmlNode as otXmlElement;

                // Only section elements carrying data-type are indexed. Other elements are passed
                // through so that their children are still visited.
                if (element.IsTagNamed("section"))
                {
                    if (element.GetAttr("data-type") != null)
                    {
                        otString dataTypeString = otString.StringWithWChars(element.GetAttr("data-type"));
                        // The location is computed once per section, and every token in the
                        // data-type list uses it. A section typed "note, commentary" therefore
                        // gets two location rows at the same position and two content_locations
                        // rows.
                        otEPubLocation loc = node.GetLocation().GetPhysicalLocationAsEPubLocation();
                        otArray<otString> dataTypeTokens = dataTypeString.Explode((char)',');
                        for (int i = 0; i < dataTypeTokens.Length(); i++)
                        {
                            // Each token is trimmed before it is compared, so spaces after the
                            // commas in data-type do not affect matching.
                            otMutableString tokenMutString = otMutableString.CreateMutableString(dataTypeTokens.GetAt(i));
                            returnVal = true;
                            tokenMutString.TrimWhitespace();

                            // contentClassIntIdentifier is the integer written to
                            // content_locations. specificLocTable chooses the location table: 1
                            // means book_locations, 2 means media_locations and 3 means
                            // cross_reference_groups. Table 1 is the default for every type that
                            // does not override it.
                            long contentClassIntIdentifier = 0;
                            int specificLocTable = 1;
                            // Both ids stay -1 unless a branch below assigns them, and -1 is what
                            // gets written when no row was created.
                            long specificLocLocId = -1;
                            long contentLocationsId = -1;
                            string srcString = null;
                            string srcPreview = null;

                            // Set to false only when a cross-reference group is merged into the
                            // tracked one. In that case no content_locations row and no
                            // content_for_verse_ranges rows are written for this token.
                            bool normalIndex = true;
                            if (tokenMutString.Equals("note", true))
                            {
                                contentClassIntIdentifier = 1;
                            }
                            else if (tokenMutString.Equals("commentary", true))
                            {
                                contentClassIntIdentifier = 2;
                            }
                            else if (tokenMutString.Equals("cross_ref_group", true))
                            {
                                contentClassIntIdentifier = 10;
                                specificLocTable = 3; //Cross-reference locations are stored in a separate table
                            }
                            else if (tokenMutString.Equals("outline", true))
                            {
                                contentClassIntIdentifier = 3;
                            }
                            else if (tokenMutString.Equals("outline-item", true))
                            {
                                contentClassIntIdentifier = 4;
                            }
                            else if (tokenMutString.Equals("article", true))
                            {
                                contentClassIntIdentifier = 8;
                            }
                            else if (tokenMutString.Equals("map", true))
                            {
                                contentClassIntIdentifier = 7;
                                // Map, chart and image sections use media_locations only when an
                                // image source is found. Without one they fall back to a plain
                                // book_locations row at the section's position.
                                srcString = evdaTix.FindImageSource(element);
                                srcPreview = srcString;
                                specificLocTable = (srcString == null ? 1 : 2); //these are ImageLocations
                            }
                            else if (tokenMutString.Equals("chart", true))
                            {
                                contentClassIntIdentifier = 6;
                                srcString = evdaTix.FindImageSource(element);
                                srcPreview = srcString;
                                specificLocTable = (srcString == null ? 1 : 2); //these are ImageLocations
                            }
                            else if (tokenMutString.Equals("image", true))
                            {
                                contentClassIntIdentifier = 5;
                                srcString = evdaTix.FindImageSource(element);
                                srcPreview = srcString;
                                specificLocTable = (srcString == null ? 1 : 2); //these are ImageLocations
                            }
                            else if (tokenMutString.Equals("sermon", true))
                            {
                                contentClassIntIdentifier = 16;
                            }
                            else if (tokenMutString.Equals("intro", true))
                            {
                                contentClassIntIdentifier = 108;
                            }
                            else if (tokenMutString.Equals("video", true))
                            {
                                contentClassIntIdentifier = 13;
                                srcString = evdaTix.FindVideoSource(element);
                                // For video, the thumbnail comes from a separate preview lookup
                                // rather than being a copy of the media URL as it is for images.
                                // Whether media_locations or book_locations is used depends only
                                // on the video source.
                                srcPreview = evdaTix.FindVideoPreviewImageSource(element);
                                specificLocTable = (srcString == null ? 1 : 2); //these are ImageLocations (yes, this is correct, as there's no locations table for video)
                            }
                            else
                            {
                                // An unrecognised token ends the whole walk. The throw is outside
                                // the try block below, so it leaves _addContentItems and
                                // AddContentItems before EndTransaction is reached.
                                otMutableString err = otMutableString.CreateMutableString("Unknown data-type: ");
                                err.Append((string)tokenMutString);
                                err.Append(", ");
                                err.Append("section");
                                err.Append(" tag");
                                throw new otException(err);
                            }

                            //Add the specific location
                            if ((specificLocTable == 1) || (specificLocTable == 1))
                            {
                                // A book location stores only a start position. end_index and
                                // end_offset are always written as -1.
                                otSQLContentValues values = new otSQLContentValues();
                                values.AppendInt64Value("document_ident", loc.GetProductId());
                                values.AppendInt64Value("start_index", loc.GetFileIndexInSpine());
                                values.AppendInt64Value("start_offset", loc.GetFileOffset());
                                values.AppendInt64Value("end_index", -1);
                                values.AppendInt64Value("end_offset", -1);
                                // The caption column is filled only when the converted data-title
                                // is non-null. Otherwise the column is left unset.
                                otString title = otString.StringWithWChars(element.GetAttr("data-title"));
                                if (title != null)
                                    values.AppendStringValue("caption", title.ToPlatformString());

                                long rgLocId = -1;
                                // When data-rgloc is present, its value is parsed as a 64-bit
                                // integer and inserted as the explicit row id. That parsed value,
                                // not the value returned by Insert, then becomes the id stored in
                                // content_locations.
                                otString rgLocAttr = otString.StringWithWChars(element.GetAttr("data-rgloc"));
                                if (rgLocAttr != null)
                                {
                                    rgLocId = rgLocAttr.ToINT64();
                                    values.AppendInt64Value("id", rgLocId);
                                }
                                specificLocLocId = mDb.Insert("book_locations", values);
                                if (rgLocAttr != null)
                                {
                                    specificLocLocId = rgLocId;
                                }
                            }
                            else if (specificLocTable == 2)
                            {
                                // Unlike book_locations, a media row always gets a caption, and an
                                // empty string is used when data-title is missing. thumbnail_url
                                // is written only when a preview was found.
                                otSQLContentValues values = new otSQLContentValues();
                                values.AppendStringValue("media_url", srcString);
                                if (srcPreview != null)
                                {
                                    values.AppendStringValue("thumbnail_url", srcPreview);
                                }
                                string value = element.GetAttr("data-title");
                                if (value == null)
                                {
                                    values.AppendStringValue("caption", "");
                                }
                                else
                                {
                                    values.AppendStringValue("caption", value);
                                }
                                values.AppendInt64Value("document_ident", loc.GetProductId());
                                values.AppendInt64Value("book_index", loc.GetFileIndexInSpine());
                                values.AppendInt64Value("book_offset", loc.GetFileOffset());
                                specificLocLocId = mDb.Insert("media_locations", values);
                                values = null;
                            }
                            else if (specificLocTable == 3)
                            {
                                //Add the cross-reference group to the database

                                otVerseRange xrefVerseRange = null;
                                // data-vrange takes precedence and data-verse is used only when it
                                // is absent. The group's own range is parsed only when the
                                // attribute holds exactly one comma-separated token; for a list
                                // such as "a,b" it stays null, and the group can then never be
                                // merged.
                                string vrangeString = element.GetAttr("data-vrange");
                                if (vrangeString == null)
                                {
                                    vrangeString = element.GetAttr("data-verse");
                                }
                                if (vrangeString != null)
                                {
                                    otArray<otString> tokenizedvREF = otString.StringWithWChars(vrangeString).Explode((char)',');
                                    if (tokenizedvREF.Length() == 1)
                                    {
                                        xrefVerseRange = otVerseRange.ParseBCVFromDotNotation(tokenizedvREF.GetAt(0));
                                    }
                                }


                                // A merge happens only when all three conditions hold: this group
                                // has no data-title, a caption-less group is being tracked, and
                                // their ranges match by first and last verse. In that case no new
                                // group row is written, and the tracked group and content ids are
                                // reused.
                                string title = element.GetAttr("data-title");
                                if ((title == null) && (mLastCrossRefGroupWithoutCaptionVerseRange != null) && (mLastCrossRefGroupWithoutCaptionVerseRange.IsEqualToFirstAndLastInRange(xrefVerseRange)))
                                {
                                    specificLocLocId = mLastCrossRefGroupWithoutCaptionLocationId;
                                    contentLocationsId = mLastCrossRefGroupWithoutCaptionContentLocationsId;
                                    normalIndex = false;
                                }
                                else
                                {
                                    // A new group row is written whenever the merge test fails,
                                    // including every group that has a data-title. A missing title
                                    // is stored as an empty caption.
                                    otSQLContentValues values = new otSQLContentValues();
                                    if (title == null)
                                        values.AppendStringValue("caption", "");
                                    else
                                        values.AppendStringValue("caption", title);
                                    specificLocLocId = mDb.Insert("cross_reference_groups", values);
                                    values = null;

                                    //if there's no caption, we'll track this, because if the next xref that comes along has the same verse range,
                                    // then we'll just skip adding it, because it's a duplicate.
                                    if (title == null)
                                    {
                                        // This group becomes the one that later caption-less
                                        // groups are compared against. Its content id is filled in
                                        // by the content_locations step further down in this
                                        // iteration. Its range may be null, and a null range
                                        // disables matching.
                                        mLastCrossRefGroupWithoutCaptionLocationId = specificLocLocId;
                                        mLastCrossRefGroupWithoutCaptionContentLocationsId = -1;
                                        mLastCrossRefGroupWithoutCaptionVerseRange = null;
                                        mLastCrossRefGroupWithoutCaptionVerseRange = xrefVerseRange;
                                    }
                                    else
                                    {
                                        // A captioned group clears the tracking. For example, in
                                        // the order caption-less A, captioned B, caption-less A',
                                        // the group A' is never merged into A even if their ranges
                                        // are equal.
                                        mLastCrossRefGroupWithoutCaptionLocationId = -1;
                                        mLastCrossRefGroupWithoutCaptionContentLocationsId = -1;
                                        mLastCrossRefGroupWithoutCaptionVerseRange = null;
                                    }
                                }

                                //Add the cross-reference group's bible locations to the database

                                foreach(otVerseRange v in evdaTix.FindLinksVerseRanges(element))
                                {
                                    // Link targets are attached even to a merged group. Two
                                    // consecutive caption-less groups with the same range
                                    // therefore end up as one group row that holds the link rows
                                    // of both sections.
                                    long bibleLocationsId;

                                    otSQLArgs args = new otSQLArgs();
                                    args.AddInt64(v.First.GetBook());
                                    args.AddInt64(v.First.GetChapter());
                                    args.AddInt64(v.First.GetVerse());
                                    args.AddInt64(v.Last.GetBook());
                                    args.AddInt64(v.Last.GetChapter());
                                    args.AddInt64(v.Last.GetVerse());
                                    // This lookup-or-insert keeps one bible_locations row for each
                                    // distinct six-value range. A target repeated across groups
                                    // reuses the existing id instead of creating a second row.
                                    ISQLCursor cursor = mDb.CreateCursorFromQueryWithBindArgs("SELECT id FROM bible_locations WHERE start_book = ? AND start_chapter = ? AND start_verse = ? AND end_book = ? AND end_chapter = ? AND end_verse = ?", args);
                                    args = null;

                                    if ((cursor != null) && cursor.Next())
                                    {
                                        bibleLocationsId = cursor.GetInt64AtCol(0);
                                    }
                                    else
                                    {
                                        otSQLContentValues values = new otSQLContentValues();
                                        values.AppendInt64Value("start_book", v.First.GetBook());
                                        values.AppendInt64Value("start_chapter", v.First.GetChapter());
                                        values.AppendInt64Value("start_verse", v.First.GetVerse());
                                        values.AppendInt64Value("end_book", v.Last.GetBook());
                                        values.AppendInt64Value("end_chapter", v.Last.GetChapter());
                                        values.AppendInt64Value("end_verse", v.Last.GetVerse());
                                        bibleLocationsId = mDb.Insert("bible_locations", values);
                                        values = null;
                                    }

                                    // One join row is written for each link, even if the same
                                    // target already appears in this group. Repeated links produce
                                    // repeated join rows.
                                    otSQLContentValues contentValues = new otSQLContentValues();
                                    contentValues.AppendInt64Value("cross_reference_groups_id", specificLocLocId);
                                    contentValues.AppendInt64Value("bible_locations_id", bibleLocationsId);
                                    mDb.Insert("cross_reference_bible_locations", contentValues);
                                    contentValues = null;

                                    cursor = null;
                                }
                            }

                            if (normalIndex)
                            {
                                //Build a record of the content and its specific location in the ContentLocations table

                                otSQLContentValues values = new otSQLContentValues();
                                // The content row ties the type code to whichever location table
                                // and id were chosen above. Its id is then used for verse-range
                                // and entity links.
                                values.AppendInt64Value("content_class_int_identifier", contentClassIntIdentifier);
                                values.AppendInt64Value("specific_location_id", specificLocLocId);
                                values.AppendInt64Value("specific_location_table", specificLocTable);
                                contentLocationsId = mDb.Insert("content_locations", values);
                                values = null;

                                // This fires only when a range is tracked and has no content id
                                // yet. In practice that is the caption-less group inserted just
                                // before in this same iteration, and once the id is set, later
                                // sections do not overwrite it.
                                if ((mLastCrossRefGroupWithoutCaptionVerseRange != null) && (mLastCrossRefGroupWithoutCaptionContentLocationsId < 0))
                                    mLastCrossRefGroupWithoutCaptionContentLocationsId = contentLocationsId;
                            }

                            try
                            {
                                // The section's attached ranges are re-read here. Unlike the merge
                                // test above, every comma-separated token is parsed, so lists of
                                // ranges are handled.
                                string vrangeString = element.GetAttr("data-vrange");
                                if (vrangeString == null)
                                {
                                    vrangeString = element.GetAttr("data-verse");
                                }
                                if (vrangeString != null)
                                {
                                    foreach (otString t in otString.StringWithWChars(vrangeString).Explode((char)','))
                                    {
                                        // A token that cannot be parsed stops the processing of
                                        // the remaining tokens in this attribute. The error
                                        // message quotes the whole attribute value, not only the
                                        // token that failed.
                                        otVerseRange v = otVerseRange.ParseBCVFromDotNotation(t);
                                        if (v == null)
                                        {
                                            otMutableString err = otMutableString.CreateMutableString("Invalid ");
                                            err.Append("data-vrange");
                                            err.Append(": \"");
                                            err.Append(vrangeString);
                                            err.Append("\"");
                                            throw new evdaTixException(err);
                                        }
                                        // verse_ranges rows are shared by all content through this
                                        // lookup-or-insert. A merged cross-reference group still
                                        // reaches this step but writes no join row.
                                        long verseRangesId = -1;

                                        otSQLArgs args = new otSQLArgs();
                                        args.AddInt64(v.First.GetBook());
                                        args.AddInt64(v.First.GetChapter());
                                        args.AddInt64(v.First.GetVerse());
                                        args.AddInt64(v.Last.GetBook());
                                        args.AddInt64(v.Last.GetChapter());
                                        args.AddInt64(v.Last.GetVerse());
                                        ISQLCursor cursor = mDb.CreateCursorFromQueryWithBindArgs("SELECT id FROM verse_ranges WHERE start_book = ? AND start_chapter = ? AND start_verse = ? AND end_book = ? AND end_chapter = ? AND end_verse = ?", args);
                                        args = null;

                                        if ((cursor != null) && cursor.Next())
                                        {
                                            verseRangesId = (long)cursor.GetInt64AtCol(0);
                                        }
                                        else
                                        {
                                            otSQLContentValues values = new otSQLContentValues();
                                            values.AppendInt64Value("start_book", v.First.GetBook());
                                            values.AppendInt64Value("start_chapter", v.First.GetChapter());
                                            values.AppendInt64Value("start_verse", v.First.GetVerse());
                                            values.AppendInt64Value("end_book", v.Last.GetBook());
                                            values.AppendInt64Value("end_chapter", v.Last.GetChapter());
                                            values.AppendInt64Value("end_verse", v.Last.GetVerse());
                                            verseRangesId = mDb.Insert("verse_ranges", values);
                                            values = null;
                                        }

                                        // Join rows are written only for content that got its own
                                        // content_locations row. Without this check, a merged
                                        // group would add a second set of range links to the
                                        // reused content id.
                                        if (normalIndex)
                                        {
                                            otSQLContentValues contentValues = new otSQLContentValues();
                                            contentValues.AppendInt64Value("content_locations_id", contentLocationsId);
                                            contentValues.AppendInt64Value("verse_ranges_id", verseRangesId);
                                            mDb.Insert("content_for_verse_ranges", contentValues);
                                            contentValues = null;
                                        }

                                        cursor = null;
                                    }
                                }
                            }
                            catch (otException ex)
                            {
                                // Only otException is caught and logged here, and processing then
                                // continues with the data-entity step for the same token. Rows
                                // already written before the failure stay in the transaction.
                                otLogger.Instance().LogException("Error building related content.", ex);
                            }

                            //Add the related entities

                            string dataEntityString = element.GetAttr("data-entity");
                            // Each trimmed entity token becomes one row pointing at
                            // contentLocationsId. For a merged cross-reference group, this is the
                            // content id of the tracked group.
                            if (dataEntityString != null)
                            {
                                foreach (otString token in otString.StringWithWChars(dataEntityString).Explode((char)','))
                                {
                                    otMutableString mstr = token.ToOTMutableString();
                                    mstr.TrimWhitespace();
                                    otSQLContentValues values = new otSQLContentValues();
                                    values.AppendStringValue("entity_identifier", mstr.ToPlatformString());
                                    values.AppendInt64Value("content_locations_id", contentLocationsId);
                                    mDb.Insert("entity_content_locations", values);
                                    values = null;
                                }
                            }
                        }
                    }
                }

                // Children are visited after the section's own rows are written, so a section's
                // rows always come before those of its descendants. A null child list is treated
                // as having no children.
                otArray<otPubDomNode> children = node.GetChildren();
                int numChildren = (children == null ? 0 : children.Length());
                for (int i = 0; i < numChildren; i++)
                {
                    // The child's return value is discarded, which is why the top-level result
                    // reflects only the root node.
                    _addContentItems(children.GetAt(i), spineId);
                }
            }
            return returnVal;
        }
    }
}
