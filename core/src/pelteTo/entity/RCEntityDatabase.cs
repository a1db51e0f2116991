using System;
using core.talleVia;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.storage;
using core.otData.sql;
using core.sybeTor.library;
using core.sybeTor.ePub;
using core.sybeTor.bibleInfo;
using core.sybeTor.location;
using core.sybeTor.util;
using core.pelteTo.location;


namespace core.pelteTo.entity
{
	/**
	 * RCEntityDatabase.

		An entity DB is a ot SQLite database opened read only.
	 */
	internal class RCEntityDatabase : otObject {
		//
		// Class Declarations
		//
	
		/**
		 * Database for Bible Entities.
		 */
		protected otSQLDatabase mDatabase;
	
		/**
		 * Fast verse index for the entity database.
		 */
		protected RCFastVerseIndex mVerseIndex;
	
		/**
		 * Is Database open.
		 */
		protected bool mDatabaseOpen;
	
		//
		// Initialization
		//
	
		private void convHelper() {
		}
	
		public RCEntityDatabase() {
			mDatabase = null;
			mVerseIndex = null;
			mDatabaseOpen = false;
		}
	
		//
		// Public API
		//
	
		/**
		 * The databse may or may not be installed.
		 * True if installed.
		 */
		public virtual bool IsEntityDatabaseInstalled() {
			// A database object whose open failed is dropped so that InitializeDatabase tries
			// again.
			if(mDatabase != null && !mDatabaseOpen) {
				//drop the db if it could not be opened.
				mDatabase = null;
			}
			if(mDatabase == null) {
				InitializeDatabase();
			}
			// Without a database there is no index next to it to load.
			if(mVerseIndex == null && mDatabase != null) {
				GetFastVerseIndex();
			}
			//return true if the database is installed.
			return ((mDatabase != null) && mDatabaseOpen && (mVerseIndex != null));
		}
	
		/**
		 * get the database for raw querys.
		 * @return of database
		 */
		public virtual otSQLDatabase GetDatabase() {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			return mDatabase;
		}
	
		/**
		 * close the database if it is open.
		 */
		public virtual void CloseDatabase() {
			if(mDatabase != null) {
				mDatabase.Close();
				mDatabase = null;
			}
			// The index is dropped along with the database, so it is reloaded next to whichever
			// database opens next.
			mVerseIndex = null;
		}
	
		/**
		 * get the verse index.
		 * @return the FastVerseIndex
		 */
		public virtual RCFastVerseIndex GetFastVerseIndex() {
			if(this.mVerseIndex == null) {
				//make sure the database is open
				if(mDatabase == null) {
					InitializeDatabase();
				}
				if(mDatabase == null) {
					return this.mVerseIndex;
				}
				//load the fast index
                        otMutableString path = mDatabase.GetFilePath().ToOTMutableString();
                        // The index file sits next to the database with its extension swapped, so
                        // "dir/otEntityDatabase.sqlite" becomes "dir/otEntityDatabase.fvi".
                        int extIndex = path.LastIndexOf('.');
                        path.SetToSubstring(0,extIndex);
                        path.Append(".fvi");
				IStorageFile temp = (otApplicationData.Instance().GetItemFromPath(path.ToPlatformString()) as IStorageFile);
				// With no index file the field stays null, so the next call looks for the file
				// again.
				if (temp != null) {
					this.mVerseIndex = new RCFastVerseIndex(temp, false);
				}
			}
			return this.mVerseIndex;
		}
	
		/**
		 * Attempt to find the entity database and open it.
		 */
		protected virtual void InitializeDatabase() {
			if(mDatabase == null) {
				int result = -1;
				//open the database file if we can find it.
				const string dbFileName = "otEntityDatabase.sqlite";
				// A copy in the downloads folder takes precedence over the one bundled in the
				// install folder.
				IStorageFile storageFile = otApplicationData.DownloadsFolder().GetFile(dbFileName);
				if (storageFile == null) {
					storageFile = otApplicationData.Instance().GetInstallFolder().GetFolder("resources/Books").GetFile(dbFileName);

				}

				if (storageFile != null) {
					// open in readonly mode
					mDatabase = otSQLDatabase.Create(core.deprecated.dortaRia.common.otEnum.TextEncodingType.Encoding_UTF_8);

                    result = mDatabase.Open(storageFile, 1);
				}
				// If neither location holds the file, result stays -1 and the database is marked
				// not open.
				mDatabaseOpen = (result == 0); //SQLITE_OK
			}
		}
	
		/**
		 * Escape a text value placed inside a double quoted SQL string.
		 */
		private static string EscapeSqlText(string value) {
			// Null passes through unchanged.
			if(value == null) {
				return value;
			}
			// Inside a double quoted SQL literal, SQLite reads a doubled quote as one quote, so
			// a"b becomes a""b.
			return value.Replace("\"", "\"\"");
		}
	
		/**
		 * convert the entity id to an entity database unique cross reference id
		 * @param entityIdentifier identifier to map
		 * @return cross reference unique id number
		 */
		public virtual int GetCUIDFromEntityIdentifier(string entityIdentifier) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableString query = otMutableString.CreateMutableString();
			query.Append("SELECT id FROM entities WHERE identifier=\"");
			query.Append(EscapeSqlText(entityIdentifier));
			query.Append("\"");
			ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			int result = -1;
			// -1 is returned when no entity has this identifier.
			if(cursor != null && cursor.First()) {
				result = (int)cursor.GetInt64AtCol(0);
			}
			cursor = null;
			return result;
		}
	
		/**
		 * return an entity from is database cross reference unique ID
		 *
		 * @param otint cuid database cross reference unique ID
		 * @return The entity for given cuid
		 */
		public virtual RCEntity GetEntityFromCUID(int cuid) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableString query = otMutableString.CreateMutableString();
			query.Append("SELECT * FROM ");
			query.Append("entities WHERE id=\"");
			query.AppendInt32(cuid);
			query.Append("\"");
			mDatabase.BeginTransaction();
			ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			RCEntity outEntity = new RCEntity();
			bool success = false;
			if(cursor != null && cursor.First()) {
				success=true;
				outEntity.SetDatabaseCUID(cuid);
				otString title = cursor.GetStringAtCol(cursor.GetColumnIndex("title"));
				outEntity.SetTitle(title.ToPlatformString());
				otString identifier = cursor.GetStringAtCol(cursor.GetColumnIndex("identifier"));
				outEntity.SetIdentifier(identifier.ToPlatformString());
				otString subtitle = cursor.GetStringAtCol(cursor.GetColumnIndex("caption"));
				outEntity.SetSubtitle(subtitle.ToPlatformString());
				int entity_type_id = (int)cursor.GetInt64AtCol(cursor.GetColumnIndex("entity_type_id"));
				query = otMutableString.CreateMutableString();
				query.Append("SELECT int_identifier FROM entity_types WHERE id=\"");
				query.AppendInt32(entity_type_id);
				query.Append("\"");
				ISQLCursor entity_type_cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
				query = null;
				if(entity_type_cursor != null && entity_type_cursor.First()) {
					int iOut = (int)entity_type_cursor.GetInt64AtCol(0);
					outEntity.SetType(iOut);
					success=true;
					outEntity.SetDatabaseCUID(cuid);
					title = cursor.GetStringAtCol(cursor.GetColumnIndex("title"));
					outEntity.SetTitle(title.ToPlatformString());
					identifier = cursor.GetStringAtCol(cursor.GetColumnIndex("identifier"));
					outEntity.SetIdentifier(identifier.ToPlatformString());
					subtitle = cursor.GetStringAtCol(cursor.GetColumnIndex("caption"));
					outEntity.SetSubtitle(subtitle.ToPlatformString());
					entity_type_id = (int)cursor.GetInt64AtCol(cursor.GetColumnIndex("entity_type_id"));
					query = otMutableString.CreateMutableString();
					query.Append("SELECT int_identifier FROM entity_types WHERE id=\"");
					query.AppendInt32(entity_type_id);
					query.Append("\"");
					ISQLCursor entity_type_cursor2 = mDatabase.CreateCursorFromQuery(query.ToOTString());
					query = null;
					if(entity_type_cursor2 != null && entity_type_cursor2.First()) {
						iOut = (int)entity_type_cursor2.GetInt64AtCol(0);
						outEntity.SetType(iOut);
					}
					entity_type_cursor2 = null;
				}
				entity_type_cursor = null;
			}
			// A placeholder entity is returned instead of null when the lookup fails, so callers
			// always get an object back.
			if(!success) {
				outEntity.SetTitle("Could not find data!");
				outEntity.SetIdentifier("unknown");
			}
			mDatabase.EndTransaction();
			cursor = null;
			return outEntity;
		}
	
		/**
		 * return an entity from is database cross reference identifier
		 *
		 * @param identifier cross reference identifier
		 * @return The entity
		 */
		public virtual RCEntity GetEntityFromIdentifier(string identifier) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableString query = otMutableString.CreateMutableString();
			query.Append("SELECT * FROM ");
			query.Append("entities WHERE identifier=\"");
			query.Append(EscapeSqlText(identifier));
			query.Append("\"");
			mDatabase.BeginTransaction();
			ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			RCEntity entity = new RCEntity();
			entity.SetIdentifier(identifier);
			bool success = false;
			if(cursor != null && cursor.First()) {
				success = true;
				int cuid = (int)cursor.GetInt64AtCol(cursor.GetColumnIndex("id"));
				entity.SetDatabaseCUID(cuid);
				otString title = cursor.GetStringAtCol(cursor.GetColumnIndex("title"));
				entity.SetTitle(title.ToPlatformString());
				otString subtitle = cursor.GetStringAtCol(cursor.GetColumnIndex("caption"));
				entity.SetSubtitle(subtitle.ToPlatformString());
				int entity_type_id = (int)cursor.GetInt64AtCol(cursor.GetColumnIndex("entity_type_id"));
				query = otMutableString.CreateMutableString();
				query.Append("SELECT int_identifier FROM entity_types WHERE id=\"");
				query.AppendInt32(entity_type_id);
				query.Append("\"");
				ISQLCursor entity_type_cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
				query = null;
				if(entity_type_cursor != null && entity_type_cursor.First()) {
					int iOut = (int)entity_type_cursor.GetInt64AtCol(0);
					entity.SetType(iOut);
					success = true;
					cuid = (int)cursor.GetInt64AtCol(cursor.GetColumnIndex("id"));
					entity.SetDatabaseCUID(cuid);
					title = cursor.GetStringAtCol(cursor.GetColumnIndex("title"));
					entity.SetTitle(title.ToPlatformString());
					subtitle = cursor.GetStringAtCol(cursor.GetColumnIndex("caption"));
					entity.SetSubtitle(subtitle.ToPlatformString());
					entity_type_id = (int)cursor.GetInt64AtCol(cursor.GetColumnIndex("entity_type_id"));
					query = otMutableString.CreateMutableString();
					query.Append("SELECT int_identifier FROM entity_types WHERE id=\"");
					query.AppendInt32(entity_type_id);
					query.Append("\"");
					ISQLCursor entity_type_cursor2 = mDatabase.CreateCursorFromQuery(query.ToOTString());
					query = null;
					if(entity_type_cursor2 != null && entity_type_cursor2.First()) {
						iOut = (int)entity_type_cursor2.GetInt64AtCol(0);
						entity.SetType(iOut);
					}
					entity_type_cursor2 = null;
				}
				entity_type_cursor = null;
			}
			cursor = null;
			mDatabase.EndTransaction();
			// Like GetEntityFromCUID, a miss yields a placeholder entity rather than null, and the
			// identifier passed in is overwritten with "unknown".
			if(!success) {
				entity.SetTitle("Could not find data!");
				entity.SetIdentifier("unknown");
			}
			return entity;
		}
	
		/**
		 * get all entities
		 *
		 * @return otMutableArray<RCEntity>
		 */
		public virtual otArray<RCEntity> GetAllEntities() {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableArray<RCEntity> ret = new otMutableArray<RCEntity>();
			otMutableString query = otMutableString.CreateMutableString("SELECT id FROM entities");
			mDatabase.BeginTransaction();
			ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			// Each row triggers a further entity lookup, so the cost grows with the size of the
			// table.
			while(cursor != null && cursor.Next()) {
				int cuid = (int)cursor.GetInt64AtCol(0);
				RCEntity current = GetEntityFromCUID(cuid);
				ret.Append(current);
			}
			mDatabase.EndTransaction();
			cursor = null;
			return ret;
		}
	
		/**
		 * get entities using a dumb first do exact then do words that start with
		 *
		 * @param word The given word.
		 * @return The entities
		 */
		public virtual otArray<RCEntity> GetEntitiesForWord(otString word) {
			//When a * is added to the end of a word only match words that start with the things in word.
			bool startsWith = false;
			otMutableString wordTemp = otMutableString.CreateMutableString(word);
			wordTemp.TrimWhitespace();
			otMutableString endChar = otMutableString.CreateMutableString();
			endChar.Append('*');
			// A trailing * switches to prefix matching only, so "Abra*" skips the exact title
			// query.
			if(wordTemp.EndsWith((string)endChar, false)) {
				startsWith = true;
				wordTemp.RemoveCharAt(wordTemp.Length()-1);
			}
			endChar = null;
			otMutableArray<RCEntity> shortListReturn = new otMutableArray<RCEntity>();
			otArray<RCEntity> ret = shortListReturn;
			if(mDatabase == null) {
				InitializeDatabase();
			}
			mDatabase.BeginTransaction();
			if(!startsWith) {
				otMutableString query = otMutableString.CreateMutableString("SELECT id FROM entities WHERE lower(title)=lower(\"");
				query.Append(EscapeSqlText((string)wordTemp));
				query.Append("\")");
				ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
				query = null;
				while(cursor != null && cursor.Next()) {
					int cuid = (int)cursor.GetInt64AtCol(0);
					RCEntity current = GetEntityFromCUID(cuid);
					shortListReturn.Append(current);
				}
				cursor = null;
			}
			// The prefix LIKE query runs when the exact match found nothing or when * was given.
			if(shortListReturn.Length() <= 0) {
				otMutableString query = otMutableString.CreateMutableString("SELECT id FROM entities WHERE lower(title) LIKE lower(\"");
				query.Append(EscapeSqlText((string)wordTemp));
				query.Append("%\")");
				ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
				query = null;
				while(cursor != null && cursor.Next()) {
					int cuid = (int)cursor.GetInt64AtCol(0);
					RCEntity current = GetEntityFromCUID(cuid);
					shortListReturn.Append(current);
				}
				cursor = null;
			}
			// As a last resort one trailing s is stripped and the search is repeated, so "Kings"
			// is retried as "King"; the recursive call opens its own transaction inside this one.
			if((shortListReturn.Length() <= 0) && wordTemp.EndsWith("s", false)) {
				otMutableString query = otMutableString.CreateMutableString(wordTemp);
				query.SetToSubstring(0,wordTemp.Length()-1);
				ret = GetEntitiesForWord(query.ToOTString());
				query = null;
			}
			mDatabase.EndTransaction();
			wordTemp = null;
			return ret;
		}
	
		/**
		 * get entities using a smart search
		 *
		 * @param _string The String
		 * @return The entities
		 */
		public virtual otArray<RCEntity> GetEntitiesUsingCommonNamesFromString(otString _string) {
			// This method always returns null.
			return null;
		}
	
		/**
		 * get entities for range of verses
		 *
		 * @return A Vector of entities
		 * @param start verse location, end verse location
		 */
		public virtual otArray<RCEntity> GetEntitiesFromVerseRange(otVerseLocation start, otVerseLocation end) {
			return this.GetEntitiesFromVerseRange(start, end, -1);
		}
	
		/**
		 * get entities for range of verses
		 *
		 * @return A Vector of entities
		 * @param start verse location, end verse location, maxHitsPerType for limited results -1 for all
		 */
		public virtual otArray<RCEntity> GetEntitiesFromVerseRange(otVerseLocation start, otVerseLocation end, int maxHitsPerType) {
			otBibleInfo bi = null;
			// Verse ordering comes from the product's own ePub when one exists; otherwise the KJV
			// verse data is used.
			otEPubResource res = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
			if (res != null) {
				bi = res.GetVerseData();
			}

			if (bi == null) {
				bi = otKJVBibleInfo.GetInstance();
			}

			if (bi != null) {
				otArray<otVerseLocation> array = bi.GetOrderedLocationsInRange(start, end);
				return this.GetEntitiesFromVerses(array, maxHitsPerType);
			}
			return new otArray<RCEntity>();
		}
	
		/**
		 * get entities for range of verses
		 *
		 * @return The entities
		 * @param locations The Vector otVerseLocations.
		 */
		public virtual otArray<RCEntity> GetEntitiesFromVerses(otArray<otVerseLocation> locations) {
			return this.GetEntitiesFromVerses(locations, -1);
		}
	
		/**
		 * get entities for range of verses
		 *
		 * @return The entities
		 * @param locations The Vector otVerseLocations.
		 * @param maxHitsPerType the max hits of each type to find default is all i.e. -1.
		 */
		public virtual otArray<RCEntity> GetEntitiesFromVerses(otArray<otVerseLocation> locations, int maxHitsPerType) {
			RCFastVerseIndex vi = this.GetFastVerseIndex();
			// Without a valid fast index the SQL path is used, and that path ignores
			// maxHitsPerType.
			if(vi == null || !vi.IsValid()) {
				return this.GetEntitiesFromVerses_WithQuery(locations);
			}
			return this.GetEntitiesFromVerses_WithFastVerseIndex(locations, maxHitsPerType);
		}
	
		/**
		 * get entities for range of verses
		 *
		 * @return The entities
		 * @param verses The Vector otVerseLocations.
		 * @param maxHitsPerType the max hits of each type to find default is all i.e. -1.
		 */
		protected virtual otArray<RCEntity> GetEntitiesFromVerses_WithFastVerseIndex(otArray<otVerseLocation> verses, int maxHitsPerType) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableArray<RCEntity> ret = new otMutableArray<RCEntity>();
			RCFastVerseIndex vi = this.GetFastVerseIndex();
			if(vi == null || !vi.IsValid()) {
				return ret;
			}
			// The fast index turns the verse list into packed cuids, which are decoded below.
			int[] cuids = vi.CreateCUIDsForLocations(verses);
			int prophet = 0;
			int person = 0;
			int geogName = 0;
			if(cuids != null) {
				// The index array is read up to its first zero entry and never past 177 entries.
				for(int i = 0; i < 177; ++i) {
					int cuid = ((int)cuids[i]);
					if(cuid == 0) {
						break;
					}
					// The low 24 bits hold the entity's database id and the high 8 bits its type;
					// for example 0x02000010 gives type 2 and id 16.
					long database_id = ((cuid & 16777215));
					long type = ((cuid & 0xff000000)>>24);
					bool breakoutOfWhileLoop = false;
					bool addSingle = true;
					// A maxHitsPerType of zero or less means no per-type limit and no early stop.
					if(maxHitsPerType > 0) {
						// we want to limit the answers to x of each type.
						if(type == 1) {
							++prophet;
							addSingle = (prophet <= maxHitsPerType);
						} else if(type == 2) {
							++person;
							addSingle = (person <= maxHitsPerType);
						} else if(type == 5) {
							++geogName;
							addSingle = (geogName <= maxHitsPerType);
						}
						// Once prophets, persons and geogNames have all reached the cap, the scan
						// stops early, even if other entries remain.
						if(maxHitsPerType <= geogName && maxHitsPerType <= prophet && maxHitsPerType <= person) {
							breakoutOfWhileLoop = true;
						}
					}
					// Types other than 1, 2 and 5 are never counted, so they are always added,
					// even when a limit is set.
					if(addSingle) {
						RCEntity entity = RCEntity.EntityForDatabaseCUID((int)database_id);
						ret.Append(entity);
					}
					if(breakoutOfWhileLoop) {
						break;
					}
				}
				cuids = null;
			}

			return ret;
		}
	
		/**
		 * get entities for range of verses
		 *
		 * @return The entities
		 * @param start verse location, end verse location, maxHitsPerType the max hits of each type to find default is all i.e. -1.
		 */
		protected virtual otArray<RCEntity> GetEntitiesFromVerseRange_WithFastVerseIndex(otVerseLocation start, otVerseLocation end, int maxHitsPerType) {
			// Unlike the public range method, this one does not check whether the document or its
			// ePub is null.
			otBibleInfo bi = otLibrary.Instance().GetDocumentFromProductId(start.GetProductId()).GetMainEPubResource().GetVerseData();
			if(bi == null) {
				bi = otKJVBibleInfo.GetInstance();
			}
			otArray<otVerseLocation> array = bi.GetOrderedLocationsInRange(start, end);
			return GetEntitiesFromVerses_WithFastVerseIndex(array, maxHitsPerType);
		}
	
		/**
		 * get entities for range of verses
		 *
		 * @return The entities
		 * @param verses The Vector otVerseLocations.
		 */
		protected virtual otArray<RCEntity> GetEntitiesFromVerses_WithQuery(otArray<otVerseLocation> verses) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableArray<RCEntity> ret = new otMutableArray<RCEntity>();
			if(mDatabase == null) {
				return ret;
			}
			// The verses are merged into contiguous ranges so that one query runs per range, not
			// per verse.
			otArray<otLocationRange> ranges = otBibleInfo.GetContiguousVerseRangesInVerses(verses);
			for(int i = 0; i < ranges.Length();++i) {
				otLocationRange range = ranges.GetAt(i);
				otVerseLocation start = range.GetStartLocation().GetVerseLocation();
				otVerseLocation end = range.GetEndLocation().GetVerseLocation();
				// A stored range matches if the start falls inside it, if the end falls inside it,
				// or if it lies wholly within start..end.
				otString query = otString.CreateString(@"
											SELECT 
											id 
											FROM verse_ranges 
										 
											WHERE 
											(? >= start_book AND ? <= end_book AND 
											? >= start_chapter AND ? <= end_chapter AND 
											? >= start_verse AND ? <= end_verse) 
											OR 
											(? >= start_book AND ? <= end_book AND 
											? >= start_chapter AND ? <= end_chapter AND 
											? >= start_verse AND ? <= end_verse)
										 
											OR 
											(start_book >= ? AND end_book <= ? AND 
											start_chapter >= ? AND end_chapter <= ? AND 
											start_verse >= ? AND end_verse <= ?)");
				// These arguments are bound positionally, and their order must follow the eighteen
				// ? marks in the query.
				otSQLArgs args = new otSQLArgs();
				args.AddInt64(start.GetBook());
				args.AddInt64(start.GetBook());
				args.AddInt64(start.GetChapter());
				args.AddInt64(start.GetChapter());
				args.AddInt64(start.GetVerse());
				args.AddInt64(start.GetVerse());
				args.AddInt64(end.GetBook());
				args.AddInt64(end.GetBook());
				args.AddInt64(end.GetChapter());
				args.AddInt64(end.GetChapter());
				args.AddInt64(end.GetVerse());
				args.AddInt64(end.GetVerse());
				args.AddInt64(start.GetBook());
				args.AddInt64(end.GetBook());
				args.AddInt64(start.GetChapter());
				args.AddInt64(end.GetChapter());
				args.AddInt64(start.GetVerse());
				args.AddInt64(end.GetVerse());
				ISQLCursor cursor = mDatabase.CreateCursorFromQueryWithBindArgs(query, args);
				query = null;
				args = null;
				if(cursor != null) {
					while(cursor.Next()) {
						int cuid = (int)cursor.GetInt64AtCol(0);
						otMutableString query2 = otMutableString.CreateMutableString(@"
																		   SELECT entity_id 
																		   FROM verses_for_entities 
																		   WHERE verse_range_id = ?");
						otSQLArgs args2 = new otSQLArgs();
						args2.AddInt64(cuid);
						ISQLCursor cursor2 = mDatabase.CreateCursorFromQueryWithBindArgs(query2.ToOTString(), args2);
						query2 = null;
						args2 = null;
						if(cursor2 != null) {
							while(cursor2.Next()) {
								// The same entity can be appended more than once if several
								// matching ranges point to it.
								RCEntity entity = RCEntity.EntityForDatabaseCUID((int)cursor2.GetInt64AtCol(0));
								ret.Append(entity);
							}
						}
						cursor2 = null;
					}
				}
				cursor = null;
			}
			return ret;
		}
	
		/**
		 * get entities for range of verses
		 *
		 * @return A Vector of entities
		 * @param start verse location, end verse location
		 */
		protected virtual otArray<RCEntity> GetEntitiesFromVerseRange_WithQuery(otVerseLocation start, otVerseLocation end) {
			otBibleInfo bi = null;
			otEPubResource res = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
			if (res != null) {
				bi = res.GetVerseData();
			}

			if (bi == null) {
				bi = otKJVBibleInfo.GetInstance();
			}

			if (bi != null) {
				otArray<otVerseLocation> array = bi.GetOrderedLocationsInRange(start, end);
				return this.GetEntitiesFromVerses_WithQuery(array);
			}
			return new otArray<RCEntity>();
		}
	
		/**
		 * Get all cross references grouped from an entity.
		 *
		 * @return Vector of RCCrossReferencesGroup Objects.
		 * @param entity Entity to group by.
		 */
		public virtual otArray<RCCrossReferencesGroup> GetVersesFromEntityGrouped(RCEntity entity) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableString query = otMutableString.CreateMutableString(@"
		SELECT id, title, subtitle, sort_index 
		FROM cross_reference_groups 
		WHERE entity_id = ");
			query.AppendInt32(entity.GetDatabaseCUID());
			// Groups are returned in sort_index order.
			query.Append(" ORDER BY sort_index");
			mDatabase.BeginTransaction();
			ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			otMutableArray<RCCrossReferencesGroup> ret = new otMutableArray<RCCrossReferencesGroup>();
			while(cursor != null && cursor.Next()) {
				// A pool is made for each row so that per-row temporaries are released during long
				// result sets.
				otAutoReleasePool pool = new otAutoReleasePool();
				int cross_reference_group_id = (int)cursor.GetInt64AtCol(0);
				otString title = cursor.GetStringAtCol(1);
				otString subtitle = cursor.GetStringAtCol(2);
				RCCrossReferencesGroup current = new RCCrossReferencesGroup();
				current.SetParentEntity(entity);
				current.SetTitle(title.ToPlatformString());
				current.SetSubtitle(subtitle.ToPlatformString());
				ret.Append(current);
				otMutableString query2 = otMutableString.CreateMutableString(@"
			SELECT verse_range_id 
			FROM verse_ranges_in_cross_reference_groups 
			WHERE cross_reference_group_id = ");
				query2.AppendInt32(cross_reference_group_id);
				ISQLCursor cursor2 =  mDatabase.CreateCursorFromQuery(query2.ToOTString());
				query2 = null;
				while(cursor2 != null && cursor2.Next()) {
					otAutoReleasePool pool2 = new otAutoReleasePool();
					int cuid = (int)cursor2.GetInt64AtCol(0);
					RCBibleLocation brl = GetVerseRangeFromCUID(cuid);
					// Range ids with no verse_ranges row are skipped.
					if(brl != null) {
						current.AddCrossReference(brl);
					}
				}
				cursor2 = null;
			}
			mDatabase.EndTransaction();
			cursor = null;
			return ret;
		}
	
		/**
		 * Get verses for an entity.
		 *
		 * @param entity The entity.
		 * @return A vector of RCBibleLocation
		 */
		public virtual otArray<RCBibleLocation> GetVersesFromEntity(RCEntity entity) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableString query = otMutableString.CreateMutableString(@"
		SELECT verse_range_id 
		FROM verses_for_entities 
		WHERE entity_id = ");
			query.AppendInt32(entity.GetDatabaseCUID());
			ISQLCursor cursor =  mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			otMutableArray<RCBibleLocation> ret = new otMutableArray<RCBibleLocation>();
			while(cursor != null && cursor.Next()) {
				otAutoReleasePool pool = new otAutoReleasePool();
				int cuid = (int)cursor.GetInt64AtCol(0);
				RCBibleLocation brl = GetVerseRangeFromCUID(cuid);
				if(brl != null) {
					ret.Append(brl);
				}
			}
			cursor = null;
			return ret;
		}
	
		/**
		 * Get a verse range from a database ID.
		 *
		 * @return RCBibleLocation
		 */
		protected virtual RCBibleLocation GetVerseRangeFromCUID(int cuid) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableString query = otMutableString.CreateMutableString();
			query.Append("SELECT * FROM ");
			query.Append("verse_ranges WHERE id = ");
			query.AppendInt32(cuid);
			ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			RCBibleLocation ret = null;
			// Returns null when no range has this id; callers skip those.
			if(cursor != null && cursor.First()) {
				// Columns are read by position: 1 to 3 hold the start book, chapter and verse, and
				// 4 to 6 hold the end.
				int start_book = (int)cursor.GetInt64AtCol(1);
				int start_chapter = (int)cursor.GetInt64AtCol(2);
				int start_verse = (int)cursor.GetInt64AtCol(3);
				int end_book = (int)cursor.GetInt64AtCol(4);
				int end_chapter = (int)cursor.GetInt64AtCol(5);
				int end_verse = (int)cursor.GetInt64AtCol(6);
				otLocationRange ol = new otLocationRange(start_book,start_chapter,start_verse,end_book,end_chapter,end_verse);
				ret = new RCBibleLocation();
				ret.SetLocation(ol);
				ol = null;
			}
			cursor = null;
			return ret;
		}
	
		 public virtual otArray<RCEntity> GetRelatedEntities(RCEntity entity) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableString query = otMutableString.CreateMutableString(@"
		SELECT destination_entity_id, relationship_type 
		FROM related_entities 
		WHERE source_entity_id = ");
			query.AppendInt32(entity.GetDatabaseCUID());
			mDatabase.BeginTransaction();
			ISQLCursor cursor = mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			otMutableArray<RCEntity> ret = new otMutableArray<RCEntity>();
			while(cursor != null && cursor.Next()) {
				otAutoReleasePool pool = new otAutoReleasePool();
				int cuid = (int)cursor.GetInt64AtCol(0);
				RCEntity current = GetEntityFromCUID(cuid);
				// GetEntityFromCUID never returns null, so missing entities show up as
				// placeholders here.
				if(current != null) {
					ret.Append(current);
				}
			}
			mDatabase.EndTransaction();
			cursor = null;
			return ret;
		 }
	
		 /**
		 * count entities with startsWith being the starting of the entity title.
		 *
		 * @return The number of matching entities
		 * @param startsWith The start of the title, all entities are counted if empty.
		 */
		 public virtual int GetNumberOfEntitiesThatStartWith(otString startsWith) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableString query = otMutableString.CreateMutableString(@"
		SELECT COUNT(id)
		FROM entities ");
			// A null or empty prefix counts every entity.
			if(startsWith != null && startsWith.Length() > 0) {
				query.Append("WHERE lower(title) LIKE lower(\"");
				query.Append(EscapeSqlText((string)startsWith));
				query.Append("%\")");
			}
			ISQLCursor cursor =  mDatabase.CreateCursorFromQuery(query.ToOTString());
			query = null;
			long count = 0;
			if(cursor != null && cursor.First()) {
				count = cursor.GetInt64AtCol(0);
			}
			cursor = null;
			// Only the low 32 bits of the count are kept.
			return (int)(count & 0xffffffff);
		 }
	
		 /**
		 * get entities with startsWith being the starting of the entity title.
		 *
		 * @return RCEntity at index
		 * @param startsWith The start of the title, index The index of the match to return
		 */
		 public virtual RCEntity GetEntityWithStartsWithStringMatchAtIndex(core.talleVia.types.otString startsWith, long index) {
		 	if(mDatabase == null) {
		 		InitializeDatabase();
		 	}
			otMutableString query = otMutableString.CreateMutableString(@"
					SELECT id
					FROM entities ");
		 	if(startsWith != null && startsWith.Length() > 0) {
		 		query.Append("WHERE lower(title) LIKE lower(\"");
		 		query.Append(EscapeSqlText((string)startsWith));
		 		query.Append("%\")");
		 	}
		 	// LIMIT index, 1 returns the zero-based index-th match; with no ORDER BY, the order is
		 	// whatever SQLite yields.
		 	query.Append(" LIMIT ");
		 	query.AppendInt64(index);
		 	query.Append(", 1");
			ISQLCursor cursor =  mDatabase.CreateCursorFromQuery(query.ToOTString());
		 	query = null;
		 	RCEntity ret = null;
		 	if(cursor != null && cursor.First()) {
		 		int database_id = (int)cursor.GetInt64AtCol(0);
		 		ret = GetEntityFromCUID(database_id);
		 	}
		 	cursor = null;
		 	return ret;
		 }
	
		  /**
		 * get entity titles with startsWith being the starting of the entity title.
		 *
		 * @return Vector<otString> of entity titles
		 * @param prefix The prefix is the start of the string to find, maxHits if greater than 0 will select a max of maxHits otherwise all will be returned.
		 */
		  public virtual otArray<otString> GetEntityTitlesThatStartWith(core.talleVia.types.otString prefix, int maxHits) {
			if(mDatabase == null) {
				InitializeDatabase();
			}
			otMutableArray<otString> ret = new otMutableArray<otString>();
			// A null or empty prefix returns an empty list, unlike the count method, which counts
			// all entities.
			if(prefix != null && prefix.Length() > 0) {
				otMutableString query = otMutableString.CreateMutableString(@"
						SELECT DISTINCT lower(title)
						FROM entities ");
				query.Append("WHERE lower(title) LIKE lower(\"");
				query.Append(EscapeSqlText((string)prefix));
				query.Append("%\")");
				// A maxHits of zero or less returns every match.
				if(maxHits > 0) {
					query.Append(" LIMIT 0, ");
					query.AppendInt32(maxHits);
				}
				mDatabase.BeginTransaction();
				ISQLCursor cursor =  mDatabase.CreateCursorFromQuery(query.ToOTString());
				query = null;
				while(cursor != null && cursor.Next()) {
					otString title = cursor.GetStringAtCol(0);
					ret.Append(title);
				}
				mDatabase.EndTransaction();
				cursor = null;
			}
			return ret;
		  }

	}
}
