/*
 * Relocates stored annotations inside a document by searching the document's "main" search index
 * for text taken from each annotation, then reports the resulting start and end locations to a
 * delegate. UpdateAnnotationsInDocument first checks that the document's verse index can be relied
 * on. For each annotation it then runs start searches and, once a start is matched, end searches,
 * all feeding one otAnnotationUpdaterLocation that gathers the weighted results. Each phrase goes
 * through a cascade of three search strategies of decreasing weight, and a snap to stored book,
 * chapter and verse serves as a further fallback. Two static queries return the ids of annotations
 * whose stored locations are outdated and need this treatment.
 */
using System;
using core.otData;
using core.otData.managedData;
using core.otData.sql;
using core.sybeTor.util;
using core.sybeTor.library;
using core.sybeTor.bibleInfo;
using core.sybeTor.location;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.contentParsing.writers;
using core.sybeTor.ePub;
using core.talleVia.exception;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.thread;

namespace core.sybeTor.annotations.annotationUpdate
{
	/// <summary>
	/// Holds only the delegate; all search state is local to each call, so one instance can process
	/// several documents in turn.
	/// </summary>
	internal class otAnnotationUpdater : otObject
	{
		/// <summary>
		/// Receives exactly one AnnotationUpdated call for each annotation that
		/// _updateAnnotationInDocument processes: either the accepted range or an empty word
		/// location.
		/// </summary>
		private IAnnotationUpdatedDelegate mDelegate;

		/// <summary>
		/// Caps the annotation content used as a search phrase at its first 15 words, and sets the
		/// fragment size used when testing the verse index.
		/// </summary>
		internal const int MAX_WORDS = 15;
		private void convHelper () {
		}
		/// <summary>
		/// Passed to every otAnnotationUpdaterSearchResult that searchInDocument builds, as its hit
		/// limit.
		/// </summary>
		internal const int MAX_HITS_TO_PROCESS = 1000;

		//##################### Constructors ##########################

		public otAnnotationUpdater (IAnnotationUpdatedDelegate updatedDelegate) {
			mDelegate = updatedDelegate;
		}

		//##################### Public functions ######################

		private void _updateAnnotationInDocument (otAnnotation annotation, otDocument document, otCancelationToken cancelationToken) {
			// Order matters here. Start searches run first, and end searches only begin after
			// StartSearchForEnd on a location that already has a start. The delegate is called
			// once at the end; this flag decides whether that call carries the found range or the
			// empty fallback.
			bool annotationWasUpdated = false;
			otAnnotationUpdaterLocation annotationLocation = new otAnnotationUpdaterLocation (annotation, document.GetProductId ());
			otArray<otAnnotationUpdaterSearchParameter> searchParameters = getSearchParameters (annotation, true);
			// Each start parameter is tried in the order getSearchParameters built it, and all of
			// them feed the same location object; a cancel request ends the loop early.
			for (int idx = 0; !cancelationToken.CancelRequested () && idx < searchParameters.Length (); idx++) {
				updateLocationBasedUponPhrase (searchParameters.GetAt (idx), annotationLocation, document, true, cancelationToken);
			}

			// Fallback when no text search matched the start: only annotations with a deprecated
			// book number and type id 256 or 4096 are snapped to their stored book, chapter and
			// verse.
			if (!annotationLocation.HasStartingMatch () && annotation.Get_DeprecatedBookBegin () > 0) {
				if (annotation.GetAnnotationTypeId () == 256 || annotation.GetAnnotationTypeId () == 4096) {
					otVerseLocation loc = new otVerseLocation (document.Get_DeprecatedDocId (), (int)annotation.Get_DeprecatedBookBegin (), (int)annotation.Get_DeprecatedChapterBegin (), (int)annotation.Get_DeprecatedVerseBegin (), annotation.Get_DeprecatedVersification ());
					annotationLocation.SnapToBCV (loc, true);
					loc = null;
				}
			}
			if (annotationLocation.HasStartingMatch ()) {
				annotationLocation.StartSearchForEnd ();
				// The title, or the text NULL, only labels the log messages below.
				string annotationContent = (annotation.GetTitle () == null) ? "NULL" : annotation.GetTitle ().ToPlatformString ();
				// A stored begin and end on the same record and offset marks a one-word
				// annotation, so the end-phrase searches are skipped and only the end fallback
				// below can set the end.
				if (!DeprecatedLocationIsValidSingleWordLocation (annotation)) {
					otArray<otAnnotationUpdaterSearchParameter> searchParametersForEnd = getSearchParameters (annotation, false);
					for (int idx = 0; !cancelationToken.CancelRequested () && idx < searchParametersForEnd.Length (); idx++) {
						updateLocationBasedUponPhrase (searchParametersForEnd.GetAt (idx), annotationLocation, document, false, cancelationToken);
					}
				}
				// End fallback: uses the deprecated end verse when an end book is stored,
				// otherwise the begin verse, and also admits type id 1 besides 256 and 4096.
				if (!annotationLocation.HasEndingMatch ()) {
					if (annotation.Get_DeprecatedBookBegin () > 0 || annotation.Get_DeprecatedBookEnd () > 0) {
						if (annotation.GetAnnotationTypeId () == 256 || annotation.GetAnnotationTypeId () == 1 || annotation.GetAnnotationTypeId () == 4096) {
							otVerseLocation loc = null;
							if (annotation.Get_DeprecatedBookEnd () > 0) {
								loc = new otVerseLocation (document.Get_DeprecatedDocId (), (int)annotation.Get_DeprecatedBookEnd (), (int)annotation.Get_DeprecatedChapterEnd (), (int)annotation.Get_DeprecatedVerseEnd (), annotation.Get_DeprecatedVersification ());
							} else {
								loc = new otVerseLocation (document.Get_DeprecatedDocId (), (int)annotation.Get_DeprecatedBookBegin (), (int)annotation.Get_DeprecatedChapterBegin (), (int)annotation.Get_DeprecatedVerseBegin (), annotation.Get_DeprecatedVersification ());
							}
							annotationLocation.SnapToBCV (loc, false);
							loc = null;
						}
					}
				}
				otLocationRange locRange = annotationLocation.GetLocationRange ();
				if (!cancelationToken.CancelRequested () && locRange != null && locRange.GetStartLocation () != null && locRange.GetEndLocation () != null) {
					otEPubWordLocation wordLocStart = locRange.GetStartLocation ().GetWordLocation ();
					otEPubWordLocation wordLocEnd = locRange.GetEndLocation ().GetWordLocation ();
					// Accepts the range only when both word locations exist, the end block is not
					// before the start block, the two blocks are fewer than 10 apart and both
					// in-block word counts are non-negative. For example, start block 12 with end
					// block 21 passes, while end block 22 fails.
					if (wordLocStart != null && wordLocEnd != null
					    && wordLocStart.GetBlockId () <= wordLocEnd.GetBlockId () && (wordLocEnd.GetBlockId () - wordLocStart.GetBlockId () < 10) && wordLocEnd.GetWordCountInBlock () >= 0 && wordLocStart.GetWordCountInBlock () >= 0) {
						annotationWasUpdated = true;
						mDelegate.AnnotationUpdated (annotation, locRange.GetStartLocation (), locRange.GetEndLocation ());
					} else {
						otLogger.Instance ().LogError (otString.StringWithFormat ("Annotation (%lld:%@) was unable to be updated due to invalid location info.", annotation.GetObjectId (), annotationContent).ToPlatformString ());
					}
				} else if (!cancelationToken.CancelRequested ()) {
					if (locRange == null || locRange.GetStartLocation () == null || locRange.GetEndLocation () == null) {
						otLogger.Instance ().LogError (otString.StringWithFormat ("Annotation (%lld:%@) was unable to be updated due to missing location info.", annotation.GetObjectId (), annotationContent).ToPlatformString ());
					}
				}
			}
			// Any annotation not accepted above is reported with an empty word location for the
			// document's product at both ends. This includes an annotation whose searches were cut
			// short by cancellation.
			if (!annotationWasUpdated) {
				otEPubWordLocation wordLoc = new otEPubWordLocation (document.GetProductId ());
				mDelegate.AnnotationUpdated (annotation, wordLoc, wordLoc);
				wordLoc = null;
			}
			annotationLocation = null;
		}

		/// <summary>
		/// Throws on a null array or document. The verse index check runs once per document; when
		/// it fails, no annotation gets a delegate call, and a cancel request leaves the remaining
		/// annotations unreported.
		/// </summary>
		public virtual void UpdateAnnotationsInDocument (otArray<otAnnotation> annotations, otDocument document, otCancelationToken cancelationToken) {
			if (annotations == null) {
				throw new otArgumentNullException ("annotations");
			}

			if (document == null) {
				throw new otArgumentNullException ("document");
			}

			if (testDocumentForLocationValidity (document)) {
				for (int idx = 0; !cancelationToken.CancelRequested () && idx < annotations.Length (); idx++) {
					otAnnotation annotation = annotations.GetAt (idx);
					_updateAnnotationInDocument (annotation, document, cancelationToken);
				}
			}
		}

		/// <summary>
		/// Returns ids of annotations that have a deprecated book number but either no doc id or no
		/// positive record_begin, and that no annotation location row references yet. The linking
		/// column name is read from the data model mapping rather than written into the query.
		/// </summary>
		public static otArray<otInt64> GetOutdatedBCVAnnotationsToUpdate () {
			otManagedDataContext dataContext = otAnnotationManager.Instance ().GetManagedDataContext ();
			otString annTable = otAnnotation.TableName ();
			otString annLocTable = otAnnotationLocation.TableName ();

			otManagedDataMappingTableStrings mapping = new otManagedDataMappingTableStrings (annTable, annLocTable, otAnnotationManager.DataModel ());
			otString mappingColName = mapping.GetMappingColNameBasedOnTableName (annTable);
			// Placeholders 2 to 8 take literal column names in order. The first clause therefore
			// reads docid == 0 OR docid IS NULL with book_begin > 0, and the second reads docid >
			// 0 and book_begin > 0 with record_begin <= 0 or NULL.
			otString query = otString.CreateStringWithFormat ("SELECT id FROM %1$@ WHERE " +
				"(((%2$@ == 0 OR %3$@ IS NULL) AND %4$@ > 0) " +
				"OR (%5$@ > 0 AND %6$@ > 0 AND (%7$@ <= 0 OR %8$@ IS NULL))) " +
				"AND id NOT IN (SELECT DISTINCT %9$@ FROM %10$@ WHERE annotation_id IS NOT NULL)", annTable.ToPlatformString (), 
				"docid", "docid", "book_begin", 
				"docid", "book_begin", "record_begin", 
				"record_begin", mappingColName.ToPlatformString (), annLocTable.ToPlatformString ());

			otFetchRequest req = new otFetchRequest (annTable);
			req.SetSelectStatement (query, null);
			otArray<otInt64> matches = dataContext.PerformFetchRequest (req);
			
			req = null;
			query = null;
			
			return matches;
		}

		/// <summary>
		/// Returns null when the product has no document or access to it is blocked. Otherwise it
		/// returns ids of annotations for the document's deprecated doc id that have record and
		/// offset positions but no live location valid for this product and timestamp.
		/// </summary>
		public static otArray<otInt64> GetOutdatedWordBasedAnnotationsForProduct (long productId) {
			otDocument doc = otLibrary.Instance ().GetDocumentFromProductId (productId);
			otArray<otInt64> matches = null;

			if (doc != null && !doc.ShouldBlockAccess ()) {
				otManagedDataContext dataContext = otAnnotationManager.Instance ().GetManagedDataContext ();
				// Collects the ids of deleted annotation-location sync items as a comma-separated
				// list for the NOT IN clause below.
				otMutableString deletedAnnotationLocationIds = otMutableString.CreateMutableString ();

				otFetchRequest req = new otFetchRequest ();
				otString syncItemsFetchQuery = otString.CreateStringWithFormat ("SELECT id FROM __0_syncable_items__ WHERE deleted = 1 and referring_table = \"%1$@\"", otAnnotationLocation.TableName ().ToPlatformString ());
				req.SetSelectStatement (syncItemsFetchQuery, null);
				otArray<otInt64> annLocIdArr = dataContext.PerformFetchRequest (req, true);
				for (int idx = 0; idx < annLocIdArr.Length (); idx++) {
					otInt64 annLocId = annLocIdArr.GetAt (idx);
					if (annLocId != null) {
						// Each id gets a leading space unless it is first and a trailing comma
						// unless it is last, so ids 7, 9 and 12 give "7, 9, 12".
						deletedAnnotationLocationIds.AppendFormat ("%1$@%2$lld%3$@", (idx == 0 ? "" : " "), annLocId.GetValue (), (idx == annLocIdArr.Length () - 1 ? "" : ","));
					}
				}

				req = null;
				syncItemsFetchQuery = null;

				otString ann_tableName = otAnnotation.TableName ();
				otString ann_loc_tableName = otAnnotationLocation.TableName ();
				otString ann_loc_vi_tableName = otAnnotationLocationVersionInfo.TableName ();

				otManagedDataMappingTableStrings ann_ann_loc_mapping = new otManagedDataMappingTableStrings (ann_tableName, ann_loc_tableName, otAnnotationManager.DataModel ());
				otString ann_docIdColName = ann_ann_loc_mapping.GetMappingColNameBasedOnTableName (ann_tableName);
				otManagedDataMappingTableStrings ann_ann_loc_vi_mapping = new otManagedDataMappingTableStrings (ann_loc_tableName, ann_loc_vi_tableName, otAnnotationManager.DataModel ());
				otString ann_loc_annotationIdColName = ann_ann_loc_vi_mapping.GetMappingColNameBasedOnTableName (ann_loc_tableName);

				req = new otFetchRequest (ann_tableName);
				otSQLArgs sqlArgs = new otSQLArgs ();

				// The subquery picks annotations that already have a location for this product
				// whose version info carries this document's timestamp and whose sync item is
				// absent or not in the deleted list. Excluding those leaves the annotations still
				// to update.
				otString query = otString.CreateStringWithFormat ("SELECT id FROM %1$@ WHERE %2$@ == ? AND " +
					"%3$@ != -1 AND %4$@ != -1 AND id NOT IN " +
					"(SELECT %5$@.%6$@ FROM %7$@,%8$@ WHERE " +
					"%9$@.id == %10$@.%11$@ AND " +
					"%12$@.%13$@ == ? AND " +
					"%14$@.%15$@ == ? AND " +
					"%16$@.%17$@ NOT NULL AND " +
					"(%18$@.syncable_item_id IS NULL OR %19$@.syncable_item_id NOT IN (%20$@)) " +
					")", ann_tableName.ToPlatformString (), "docid", 
					"record_begin", "offset_begin", 
					ann_loc_tableName.ToPlatformString (), ann_docIdColName.ToPlatformString (), //5, 6
					ann_loc_tableName.ToPlatformString (), ann_loc_vi_tableName.ToPlatformString (), //7, 8
					ann_loc_tableName.ToPlatformString (), ann_loc_vi_tableName.ToPlatformString (), //9, 10
					ann_loc_annotationIdColName.ToPlatformString (), //11
					ann_loc_tableName.ToPlatformString (), otAnnotationLocation.PRODUCT_ID_COL, //12, 13
					ann_loc_vi_tableName.ToPlatformString (), otAnnotationLocationVersionInfo.VALID_PRODUCT_TIMESTAMP_COL_WCHAR, //14, 15
					ann_loc_tableName.ToPlatformString (), ann_docIdColName.ToPlatformString (), //16, 17
					ann_loc_tableName.ToPlatformString (), ann_loc_tableName.ToPlatformString (), //18, 19
					deletedAnnotationLocationIds.ToPlatformString ());

				// Bound in the order of the three ? placeholders: deprecated doc id, product id,
				// then timestamp.
				sqlArgs.AddInt64 (doc.Get_DeprecatedDocId ());
				sqlArgs.AddInt64 (doc.GetProductId ());
				sqlArgs.AddInt64 (doc.GetTimeStamp ());
				req.SetSelectStatement (query, sqlArgs);

				matches = dataContext.PerformFetchRequest (req);

				req = null;
				query = null;
				sqlArgs = null;

				deletedAnnotationLocationIds = null;
			}
			doc = null;

			return matches;
		}

		//####################### Private functions #########################

		public static bool DeprecatedLocationIsValidSingleWordLocation (otAnnotation annotation) {
			// True when begin and end share both record and offset. The one combination of doc id
			// version 0 with all four values equal to 10 is reported as not a single-word
			// location.
			long recordBegin = annotation.Get_DeprecatedRecordBegin ();
			long recordEnd = annotation.Get_DeprecatedRecordEnd ();
			long offsetBegin = annotation.Get_DeprecatedOffsetBegin ();
			long offsetEnd = annotation.Get_DeprecatedOffsetEnd ();
			if (annotation.Get_DeprecatedDocIdVersion () == 0 && recordBegin == 10 && recordEnd == 10 && offsetBegin == 10 && offsetEnd == 10) {
				return false;
			}
			return (recordBegin == recordEnd && (offsetBegin == offsetEnd));
		}

		/// <summary>
		/// Non-Bible documents pass without checks. For a Bible, this builds 20 normalized phrases
		/// from consecutive verses, searches each one, and passes only when at least 6 hits land
		/// back in the verse their phrase came from. A missing resource, index, verse data or
		/// usable book leaves the result false, and an error is logged.
		/// </summary>
		private static bool testDocumentForLocationValidity (otDocument document) {
			bool retVal = true;
			if (document.IsBible ()) {
				retVal = false;
				otEPubResource resource = document.GetMainEPubResource ();
				if (resource != null) {
					otEPubSearchIndex index = resource.CreateSearchIndex (otString.StringWithWChars ("main"));
					if (index != null) {
						int bookToTest = -1;
						int chapToTest = 1;
						int wordsToExtract = 20;
						int minVerseLen = 2;
						int minWordHitMatches = 6;

						otEPubBibleInfo verseData = resource.GetVerseData ();
						if (verseData != null) {
							IArray<long> bookList = verseData.GetAllBookNumbers ();
							// Picks the first book number between 1 and 96 whose chapter 1 passes
							// IsValid with the value 2; the walk below starts at that location.
							for (int idx = 0; idx < bookList.Length (); idx++) {
								int tmpBook = (int)bookList.GetAt (idx);
								if (tmpBook > 0 && tmpBook <= 96 && verseData.IsValid (tmpBook, chapToTest, minVerseLen)) {
									bookToTest = tmpBook;
									break;
								}
							}

							if (bookToTest > 0) {
								otMutableArray<otString> searchPhrases = new otMutableArray<otString> ();
								otMutableArray<otVerseLocation> baseVerseLocArr = new otMutableArray<otVerseLocation> ();
								otString lastSearchPhrase = null;

								otVerseLocation verseLoc = new otVerseLocation (bookToTest, chapToTest, minVerseLen);
								verseLoc.SetProductId (document.GetProductId ());

								// Walks verse by verse until 20 phrases are collected or NextVerse
								// reports no further verse. A fresh verse object is created after
								// each NextVerse call advances the current one.
								while (searchPhrases.Length () < wordsToExtract) {
									otEPubWordLocation wordLoc = verseLoc.CreateWordLocation ();
									if (wordLoc != null) {
										otVerseLocation loc = wordLoc.GetVerseLocation ();
										// Skips word locations that resolve to a different verse,
										// so each phrase matches the verse stored at the same
										// index in baseVerseLocArr.
										if (loc != null && loc.GetBook () == verseLoc.GetBook () && loc.GetChapter () == verseLoc.GetChapter () && loc.GetVerse () == verseLoc.GetVerse ()) {
											otAnnotationContentFragment fragment = otAnnotationContentFragment.Create (document.GetProductId (), wordLoc, MAX_WORDS);
											otString wordFragment = fragment.GetTextFragment ();
											if (wordFragment != null && wordFragment.Length () > 0) {
												otMutableString presumedWordFragment = wordFragment.ToOTMutableString ();
												presumedWordFragment.ConvertStringToIndexForm (false);
												presumedWordFragment.RemoveAllPunctuation (true);
												presumedWordFragment.RemoveAllNumbers ();
												otString verseSearchPhrase = null;
												// The proximity limit is 18 plus the count of
												// numbers the fragment held, since those numbers
												// were stripped from the phrase text.
												int searchPhraseWordCount = 18 + fragment.GetNumberOfNumbers ();
												if (presumedWordFragment != null)
													verseSearchPhrase = otString.CreateStringWithFormat ("(%1$@ %2$iwo)", presumedWordFragment.ToPlatformString (), searchPhraseWordCount);
												if (verseSearchPhrase != null && verseSearchPhrase.Length () > 10) {
													// Only consecutive duplicates are dropped, and the
													// formatted phrase must exceed 10 characters
													// including its wrapping syntax.
													if (lastSearchPhrase == null || !lastSearchPhrase.IsEqual (verseSearchPhrase)) {
														searchPhrases.Append (verseSearchPhrase);
														baseVerseLocArr.Append (loc);
														lastSearchPhrase = verseSearchPhrase;
													}
												}
												verseSearchPhrase = null;
											}
											fragment = null;
										}
									}
									wordLoc = null;

									if (!verseData.NextVerse (verseLoc, otString.StringWithWChars ("main"))) {
										break; // end of verses...
									}

									verseLoc = new otVerseLocation (verseLoc.GetBook (), verseLoc.GetChapter (), verseLoc.GetVerse ());
									verseLoc.SetProductId (document.GetProductId ());
								}
								verseLoc = null;

								// Fewer than 20 phrases, for example when the verses run out,
								// leaves the check failed.
								if (searchPhrases.Length () == wordsToExtract) {
									int wordHits = 0;
									// Stops as soon as 6 matching hits are counted, both across
									// phrases and within one phrase's hits.
									for (int idx = 0; wordHits < minWordHitMatches && idx < searchPhrases.Length (); idx++) {
										otString searchPhrase = searchPhrases.GetAt (idx);
										otVerseLocation searchPhraseLoc = baseVerseLocArr.GetAt (idx);
										
										otSearchParam searchParam = new otSearchParam ();
										searchParam.SetSearchText (searchPhrase.ToPlatformString ());
										searchParam.SetSearchDatabaseType (0);
										otArray<otEPubSearchResultLocation> searchHits = index.PerformSearch (searchParam).CreateWordHitsArrayForAnnotationUpdate (true);
										if (searchHits != null) {
											for (int searchHitIdx = 0; wordHits < minWordHitMatches && searchHitIdx < searchHits.Length (); searchHitIdx++) {
												otEPubSearchResultLocation hit = searchHits.GetAt (searchHitIdx);
												if (hit != null) {
													otVerseLocation hitLoc = hit.GetVerseLocation ();
													if (hitLoc != null && hitLoc.GetBook () == searchPhraseLoc.GetBook () && hitLoc.GetChapter () == searchPhraseLoc.GetChapter () && hitLoc.GetVerse () == searchPhraseLoc.GetVerse ()) {
														wordHits++;
													}

												}
											}
											searchHits = null;
										}
										searchParam = null;
									}

									if (wordHits >= minWordHitMatches) { // Index's BCVW validity possibly confirmed if we made it here...
										retVal = true;
									}
								}
								searchPhrases = null;
								baseVerseLocArr = null;
							}
						}
					}

					index = null;
				}
			}

			// The failure is logged with the product id and the title, or Unknown Title when the
			// title is null or empty.
			if (!retVal) {
				otString name = document.GetTitle ();
				if (name == null || name.Length () == 0) {
					name = otString.StringWithWChars ("Unknown Title");
				}
				otString errorString = otString.CreateStringWithFormat ("Cannot update annotations for document:%1$lld - '%2$@' because the verse index is bad!", document.GetProductId (), name.ToPlatformString ());
				otLogger.Instance ().LogError (errorString.ToPlatformString ());
				errorString = null;
			}
			return retVal;
		}



		/// <summary>
		/// Reduces the phrase to a word set with index hits and requires at least 8 such words. It
		/// then tries three searches with decreasing weights passed to ProcessSearchResult: the
		/// whole phrase, then a growing window, then trimmed variants. It stops after the first
		/// result the location reports as having hits, or on cancellation.
		/// </summary>
		private static void updateLocationBasedUponPhrase (otAnnotationUpdaterSearchParameter searchParameter, otAnnotationUpdaterLocation annotationLocation, otDocument document, bool startLocation, otCancelationToken cancelationToken) {
			otAutoReleasePool pool = new otAutoReleasePool ();

			string phrase = searchParameter.GetSearchString ();
			if (phrase == null) {
				return;
			}

			// The reference location only narrows the first, full-phrase search by book.
			otVerseLocation referenceLocation = getSearchReferenceLocation (annotationLocation, startLocation);
			otArray<otMutableString> wordSet = getWordSetForSearchStringInDocument (phrase, document);

			if (wordSet == null || wordSet.Length () < 8) { // some 'small' minimum length to make searching meaningful and significant...
				return;
			}

			otString joinedPhrase = wordSet.Implode (' ');
			if (joinedPhrase == null || joinedPhrase.Length () == 0) {
				return;
			}

			// From here the phrase is the filtered words rejoined, so skipped words and wildcard
			// stems carry into the full-phrase search.
			phrase = joinedPhrase.ToPlatformString ();

			otAnnotationUpdaterSearchResult result = searchOnFullPhrase (phrase, document, referenceLocation, cancelationToken);
			bool foundHits = annotationLocation.ProcessSearchResult (result, searchParameter, 4); //4 is arbitrarily high number to show this is a good match...
			if (cancelationToken.CancelRequested () || foundHits) {
				return;
			}

			// UseLocationAtEnd selects the reverse direction, which grows the window from the last
			// word backward.
			result = systematicSearchFromWordSet (wordSet, document, searchParameter.UseLocationAtEnd (), cancelationToken);
			foundHits = annotationLocation.ProcessSearchResult (result, searchParameter, 3);
			if (cancelationToken.CancelRequested () || foundHits) {
				return;
			}

			result = advancedSearchFromWordSet (wordSet, document, cancelationToken);
			annotationLocation.ProcessSearchResult (result, searchParameter, 2);
		}

		/// <summary>
		/// End searches prefer the original ending verse and fall back to the starting one. When
		/// neither is known, the verse of the reference starting word location is used, and null is
		/// returned if that is missing too.
		/// </summary>
		private static otVerseLocation getSearchReferenceLocation (otAnnotationUpdaterLocation annotationLocation, bool startLocation) {
			otVerseLocation referenceLocation = null;

			if (startLocation) {
				referenceLocation = annotationLocation.GetOriginalStartingBCV ();
			} else {
				referenceLocation = annotationLocation.GetOriginalEndingBCV ();
				if (referenceLocation == null) {
					referenceLocation = annotationLocation.GetOriginalStartingBCV ();
				}
			}

			if (referenceLocation == null) {
				otEPubWordLocation wordLocation = annotationLocation.GetReferenceStartingLocation ();
				if (wordLocation != null) {
					referenceLocation = wordLocation.CreateVerseLocation ();
				}
			}

			return referenceLocation;
		}

		/// <summary>
		/// The proximity count is the number of spaces, which is one less than the word count;
		/// eight words give a count of 7.
		/// </summary>
		private static otAnnotationUpdaterSearchResult searchOnFullPhrase (string phrase, otDocument document, otVerseLocation referenceLocation, otCancelationToken cancelationToken) {
			int wordCount = otMutableString.CreateMutableString (phrase).CountOccurancesOf (' ');

			otMutableString searchString = otMutableString.CreateMutableStringWithFormat ("(%1$@ %2$dwo)", phrase, wordCount);
			IArray<int> limitingBookNumbers = null;
			// With a reference verse, the search first covers its book alone. If that finds no
			// hits, it covers the books one below, equal to and one above it (book 5 gives 4, 5
			// and 6), and then the whole document. Without a reference verse, one unrestricted
			// search runs.
			if (referenceLocation != null) {
				limitingBookNumbers = otObjectFactory.CreateArray<int> (1);
				limitingBookNumbers.SetAt (0, referenceLocation.GetBook ());
			}
			otAnnotationUpdaterSearchResult result = null;
			result = searchInDocument (searchString, document, limitingBookNumbers, cancelationToken);

			if (result.GetCount () == 0 && referenceLocation != null && !cancelationToken.CancelRequested ()) {
				limitingBookNumbers = null;
				limitingBookNumbers = otObjectFactory.CreateArray<int> (3);
				limitingBookNumbers.SetAt (0, referenceLocation.GetBook () - 1);
				limitingBookNumbers.SetAt (1, referenceLocation.GetBook ());
				limitingBookNumbers.SetAt (2, referenceLocation.GetBook () + 1);
				result = null;
				result = searchInDocument (searchString, document, limitingBookNumbers, cancelationToken);

				if (result.GetCount () == 0) {
					result = searchInDocument (searchString, document, null, cancelationToken);
				}
			}

			limitingBookNumbers = null;

			// A result without reasonable hits is replaced by an empty one, so ProcessSearchResult
			// sees no hits rather than a weak set.
			if (!result.HasReasonableSearchHits ()) {
				result = null;
				result = otAnnotationUpdaterSearchResult.CreateEmpty ();
			}

			searchString = null;
			return result;
		}

		/// <summary>
		/// Grows a window of consecutive words and searches each widened window. Before the first
		/// hit, a failing window drops its leftmost word (forward) or rightmost word (reverse).
		/// After a hit, a word whose addition removes the hits is flagged as ignored, as is any
		/// word of one character or less. The search gives up once more than a third of the words
		/// are ignored, for example at the fourth ignored word of 9.
		/// </summary>
		private static otAnnotationUpdaterSearchResult systematicSearchFromWordSet (otArray<otMutableString> wordSet, otDocument document, bool reverse, otCancelationToken cancelationToken) {
			int idx = 0;
			int retryMadeIdx = 0;
			bool[] ignoredWords = new bool[wordSet.Length ()];
			for (int i = 0; i < wordSet.Length (); i++) {
				ignoredWords[i] = false;
			}

			int ignoredWordsCount = 0;
			int maxWordRemove = wordSet.Length () / 3;
			bool hasHits = false;
			if (!reverse) {
				idx = retryMadeIdx = 0;
				for (; !cancelationToken.CancelRequested () && retryMadeIdx < wordSet.Length () && ignoredWordsCount <= maxWordRemove; retryMadeIdx++) {
					bool invalidWord = (wordSet.GetAt (retryMadeIdx).Length () <= 1);
					if (!invalidWord) {
						string searchPhrase = buildPhrase (wordSet, ignoredWords, idx, retryMadeIdx);

						otMutableString searchString = formatSearchPhrase (searchPhrase, retryMadeIdx - idx);
						otAnnotationUpdaterSearchResult result = searchInDocument (searchString, document, null, cancelationToken);
						if (result.GetCount () > 0) {
							hasHits = true;
						} else if (!hasHits) {
							idx++;
						} else {
							invalidWord = true;
						}
					}
					if (invalidWord) {
						ignoredWordsCount++;
						ignoredWords[retryMadeIdx] = true;
					}
				}
				// The loop leaves retryMadeIdx one past the last word it looked at, so it is
				// stepped back to the window's right edge.
				retryMadeIdx--;
			} else {
				idx = retryMadeIdx = wordSet.Length () - 1;
				for (; !cancelationToken.CancelRequested () && idx >= 0 && ignoredWordsCount <= maxWordRemove; idx--) {
					bool invalidWord = (wordSet.GetAt (idx).Length () <= 1);
					if (!invalidWord) {
						string searchPhrase = buildPhrase (wordSet, ignoredWords, idx, retryMadeIdx);

						otMutableString searchString = formatSearchPhrase (searchPhrase, retryMadeIdx - idx);
						otAnnotationUpdaterSearchResult result = searchInDocument (searchString, document, null, cancelationToken);
						if (result.GetCount () > 0) {
							hasHits = true;
						} else if (!hasHits) {
							retryMadeIdx--;
						} else {
							invalidWord = true;
						}
					}
					if (invalidWord) {
						ignoredWordsCount++;
						ignoredWords[idx] = true;
					}
				}
				// Likewise, idx ends one below the last word looked at and is stepped back up to
				// the window's left edge.
				idx++;
			}

			otAnnotationUpdaterSearchResult resultFinal = null;
			// The final search leaves ignored words out of the window but keeps the window width
			// as the proximity count. For example, window 2 to 7 with one ignored word searches 5
			// words with a count of 5.
			if (!cancelationToken.CancelRequested () && hasHits && ignoredWordsCount <= maxWordRemove) {
				string searchPhraseFinal = buildPhrase (wordSet, ignoredWords, idx, retryMadeIdx);
				otMutableString searchStringFinal = formatSearchPhrase (searchPhraseFinal, retryMadeIdx - idx);

				// note: we don't modify wordcount here because this search doesn't have to look exact, only close...                
				resultFinal = searchInDocument (searchStringFinal, document, null, cancelationToken);
			}
			ignoredWords = null;
			if (resultFinal == null) {
				resultFinal = otAnnotationUpdaterSearchResult.CreateEmpty ();
			}
			return resultFinal;
		}

		/// <summary>
		/// Trims words in two ways each round and searches both forms until one has reasonable
		/// hits: one phrase loses words from its outer ends, the other loses words spreading out
		/// from the middle. The first round searches all words, then all but the middle one, both
		/// with a proximity count of length plus 3; eight words give 11 both times.
		/// </summary>
		private static otAnnotationUpdaterSearchResult advancedSearchFromWordSet (otArray<otMutableString> wordSet, otDocument document, otCancelationToken cancelationToken) {
			const int delta = 3; // the minimum number of words to reduce the search by...
			int useIdx = 0;
			int eliminatedIdx = wordSet.Length () - 1;
			int middlePlaceholder = wordSet.Length () / 2;
			bool[] eliminatedWords = new bool[wordSet.Length ()];
			int eliminatedWordsCount = 0;

			bool[] reducedWords = new bool[wordSet.Length ()];
			int reducedWordsCount = 0;
			otAnnotationUpdaterSearchResult result;

			for (int i = 0; i < wordSet.Length (); i++) {
				eliminatedWords[i] = false;
				reducedWords[i] = false;
			}
			reducedWords[middlePlaceholder] = true;
			reducedWordsCount++;

			result = null;
			// Runs at most length minus 2 rounds, so 8 words allow rounds 0 to 5.
			for (int i = 0; !cancelationToken.CancelRequested () && i <= wordSet.Length () - delta; i++) {
				otMutableString searchString = null;

				string searchPhrase1 = buildPhrase (wordSet, eliminatedWords, 0, wordSet.Length () - 1);
				searchString = formatSearchPhrase (searchPhrase1, wordSet.Length () - eliminatedWordsCount + delta);
				result = searchInDocument (searchString, document, null, cancelationToken);
				if (result.HasReasonableSearchHits ()) {
					break;
				}

				string searchPhrase2 = buildPhrase (wordSet, reducedWords, 0, wordSet.Length () - 1);
				searchString = formatSearchPhrase (searchPhrase2, wordSet.Length () + delta);
				result = searchInDocument (searchString, document, null, cancelationToken);
				if (result.HasReasonableSearchHits ()) {
					break;
				}

				// Even rounds drop the next word from the front and flag the next word left of the
				// middle block. Odd rounds drop the next word from the back and flag one to the
				// right. With 8 words and middle index 4, rounds flag indexes 3, 5, 2, 6, 1, 7,
				// while the ends lose 0, 7, 1, 6, 2, 5.
				if (i % 2 == 0) {
					eliminatedWords[useIdx] = true;
					eliminatedWordsCount++;
					useIdx++;
					reducedWords[middlePlaceholder - useIdx] = true;
					reducedWordsCount++;
				} else {
					eliminatedWords[eliminatedIdx] = true;
					eliminatedWordsCount++;
					reducedWords[middlePlaceholder + wordSet.Length () - eliminatedIdx] = true;
					reducedWordsCount++;
					eliminatedIdx--;
				}
			}

			eliminatedWords = null;
			reducedWords = null;

			// When no round succeeds, the result of the last search is returned as it stands, even
			// without reasonable hits.
			if (result == null) {
				result = otAnnotationUpdaterSearchResult.CreateEmpty ();
			}

			return result;
		}

		/// <summary>
		/// Opens the document's main search index on each call and wraps its hits, limited by
		/// MAX_HITS_TO_PROCESS. A missing resource or index, or a cancel request, yields an empty
		/// result instead of null, so callers read GetCount without checks.
		/// </summary>
		private static otAnnotationUpdaterSearchResult searchInDocument (otMutableString searchString, otDocument document, IArray<int> limitingBookNumbers, otCancelationToken cancelationToken) {
			otAnnotationUpdaterSearchResult retVal = null;
			otEPubResource resource = document.GetMainEPubResource ();
			if (resource != null) {
				otEPubSearchIndex index = resource.CreateSearchIndex (otString.StringWithWChars ("main"));
				if (!cancelationToken.CancelRequested () && index != null) {
					otSearchParam searchParam = new otSearchParam ();
					searchParam.SetSearchText (searchString.ToPlatformString ());
					searchParam.SetSearchDatabaseType (0);
					retVal = new otAnnotationUpdaterSearchResult (index.PerformSearch (searchParam, limitingBookNumbers), otAnnotationUpdater.MAX_HITS_TO_PROCESS);

					searchParam = null;
				}
				index = null;
			}
			if (retVal == null) {
				retVal = otAnnotationUpdaterSearchResult.CreateEmpty ();
			}
			return retVal;
		}

		/// <summary>
		/// Zero when the document has no main resource or index.
		/// </summary>
		private static int getTotalWordOccurancesInDocument (otString word, otDocument document) {
			int retVal = 0;
			otEPubResource resource = document.GetMainEPubResource ();
			if (resource != null) {
				otEPubSearchIndex index = resource.CreateSearchIndex (otString.StringWithWChars ("main"));
				if (index != null) {
					retVal = index.GetSearchOccuranceCountForWord (word);
				}
				index = null;
			}
			return retVal;
		}

		private static bool wordHasHitsInDocument (otString word, otDocument document) {
			return getTotalWordOccurancesInDocument (word, document) > 0;
		}

		/// <summary>
		/// Splits on spaces, drops numeric tokens, and drops any word the index has no occurrences
		/// of, logging each skipped word. Plurals become wildcard stems: a word longer than 3
		/// characters that ends in s but not 's loses the s and gains *, so kings becomes king*.
		/// The hit check runs on the stemmed form.
		/// </summary>
		private static otArray<otMutableString> getWordSetForSearchStringInDocument (string phrase, otDocument document) {
			otArray<otString> allWords = otMutableString.CreateMutableString (phrase).Explode (' ');
			int hitCount = 0;
			otMutableArray<otMutableString> retVal = new otMutableArray<otMutableString> ();
			if (allWords != null) {
				for (int idx = 0; idx < allWords.Length (); idx++) {
					otMutableString word = allWords.GetAt (idx).ToOTMutableString ();
					if (word != null && !word.IsNumber ()) {
						if (word.Length () > 3 && word.EndsWith ("s", false) && !word.EndsWith ("'s", false)) {
							word.RemoveCharAt (word.Length () - 1);
							word.Append ('*');
						}
						if (wordHasHitsInDocument (word.ToOTString (), document)) {
							retVal.Append (word);
							// Only kept words longer than two characters count toward hitCount;
							// when none does, null is returned and updateLocationBasedUponPhrase
							// skips the phrase.
							if (word.Length () > 2) {
								hitCount++;
							}
						} else {
							otLogger.Instance ().LogInfo (otStringExtensions.PrintF ("Skipped word: '%1$@' as it had no hits...", word.ToPlatformString ()));
						}
					}
				}
			}
			if (hitCount == 0) {
				retVal = null; //the word hits don't matter much if there are not a single decent word in the thing...
			}
			return retVal;
		}

		/// <summary>
		/// Joins the words from leftIndex to rightIndex inclusive, leaving out flagged ones: words
		/// a b c d with b flagged and range 0 to 2 give "a c". A range whose left index is beyond
		/// its right gives an empty join.
		/// </summary>
		private static string buildPhrase (otArray<otMutableString> wordSet, bool[] ignoredIndexes, int leftIndex, int rightIndex) {
			otMutableArray<otMutableString> planParams = new otMutableArray<otMutableString> ();
			for (int i = leftIndex; i <= rightIndex; i++) {
				if (!ignoredIndexes[i]) {
					planParams.Append (wordSet.GetAt (i));
				}
			}
			string ret = planParams.Implode (' ').ToPlatformString ();
			planParams = null;
			return ret;
		}

		private static otMutableString formatSearchPhrase (string searchString, int wordCount) {
			// returns searchString within limited proximity...
			return otMutableString.MutableStringWithFormat ("(%1$@ %2$dwo)", searchString, wordCount);
		}

		/// <summary>
		/// Builds at most two parameters. The cleaned deprecated start or end phrase comes first
		/// when it is valid. For start searches on annotations whose type id is not 1, the first 15
		/// content words, cleaned, come second; end searches therefore use the end phrase alone.
		/// </summary>
		private static otArray<otAnnotationUpdaterSearchParameter> getSearchParameters (otAnnotation annotation, bool isStart) {
			otMutableArray<otAnnotationUpdaterSearchParameter> searchParameters = new otMutableArray<otAnnotationUpdaterSearchParameter> ();
			otString annotationContent = annotation.GetContent ();

			string searchFromContent = null;
			if (annotationContent != null) {
				searchFromContent = cleanUpSearchPhrase (limitWords (annotationContent.ToPlatformString (), otAnnotationUpdater.MAX_WORDS, false));
			}

			otString annotationPhrase = (isStart ? annotation.Get_DeprecatedStartPhrase () : annotation.Get_DeprecatedEndPhrase ());
			string searchFromPhrase = null;
			if (annotationPhrase != null) {
				searchFromPhrase = cleanUpSearchPhrase (annotationPhrase.ToPlatformString ());
			}

			bool useLocationAtEnd = false;
			// For example, phrase "in the beginning" with content "beginning God created" sets the
			// flag. Phrase "beginning" alone does not, because its first word also matches the
			// content's first word.
			if (isStart && annotation.GetAnnotationTypeId () != 1 && searchFromContent != null && searchFromPhrase != null) {
				string firstWordOfContent = singleWord (searchFromContent, false);
				string lastWordOfPhrase = singleWord (searchFromPhrase, true);
				string firstWordOfPhrase = singleWord (searchFromPhrase, false);
				if ((otStringUtilities.Stricmp (firstWordOfContent, lastWordOfPhrase) == 0) && (otStringUtilities.Stricmp (firstWordOfPhrase, firstWordOfContent) != 0)) {
					// if the first word of the processed content matches the last word of the annotation phrase and we have multple words in the annotation phrase, the the location should be at the end...
					useLocationAtEnd = true;
				}
			}

			if (isValidPhrase (searchFromPhrase)) {
				otAnnotationUpdaterSearchParameter tmpPhrasePlaceHolder = new otAnnotationUpdaterSearchParameter (searchFromPhrase, useLocationAtEnd, 2);
				searchParameters.Append (tmpPhrasePlaceHolder);
				tmpPhrasePlaceHolder = null;
			}
			if (isStart && searchFromContent != null && annotation.GetAnnotationTypeId () != 1) {
				otAnnotationUpdaterSearchParameter tmpPhrasePlaceHolder = new otAnnotationUpdaterSearchParameter (searchFromContent, false, 1);
				searchParameters.Append (tmpPhrasePlaceHolder);
				tmpPhrasePlaceHolder = null;
			}
			return searchParameters;
		}

		/// <summary>
		/// Keeps the first maxWords space-separated words, or the last ones when useEnd is set; "a
		/// b c d" with 2 and useEnd gives "c d". A string with fewer words is returned whole, and
		/// null throws.
		/// </summary>
		private static string limitWords (string str, int maxWords, bool useEnd) {

			if (str == null) {
				throw new otArgumentNullException ("str");
			}

			otArray<otString> allWords = otMutableString.CreateMutableString (str).Explode (' ');

			if (allWords.Length () < maxWords) {
				maxWords = allWords.Length ();
			}
			otMutableString ret = otMutableString.CreateMutableString ();
			for (int i = 0; i < maxWords; i++) {				
				if (i > 0) {
					ret.Append (' ');
				}
				ret.Append ((string) (useEnd ? allWords.GetAt (i + allWords.Length () - maxWords) : allWords.GetAt (i)), -1);
			}

			return ret.ToPlatformString ();
		}

		private static string singleWord (string str, bool useEnd) {
			return limitWords (str, 1, useEnd);
		}

		/// <summary>
		/// Lowercases the phrase before any other step, and throws on null input.
		/// </summary>
		private static string cleanUpSearchPhrase (string phraseIn) {
			const string nullString = "";
			const char punctSpace = ' ';
			string ret = nullString;
			if (phraseIn == null) {
				throw new otArgumentNullException ("phraseIn");
			}
			otMutableString mstr = otMutableString.CreateMutableString (phraseIn);
			mstr.ToLowerCase ();
			if (mstr.StartsWith ("g", false) || mstr.StartsWith ("", false)) {
				int i;
				bool foundDigit = false;
				int digitCount = 0;
				bool replace = false;
				for (i = 1; i < mstr.Length (); i++) {
					char c = mstr.CharAt (i++);
					if (foundDigit) {
						if (c == punctSpace) {
							replace = true;
							break;
						}
						continue;
					}
					if (c >= '0' && c <= '9') {
						digitCount++;
					} else if (c == '@' && digitCount > 0) {
						foundDigit = true;
						continue;
					} else if ((c < '0' || c > '9') && (c != '@')) {
						break;
					}
				}
				if (replace) {
					mstr.SetToSubstring (i, mstr.Length () - i);
				}
			}
			// Words come from the linguistic tagger rather than from space splitting. Numeric
			// words are dropped and the rest are joined by single spaces, and the result stays an
			// empty string when the join returns null.
			otArray<otString> words = otLinguisticTagger.BreakStringIntoWords (mstr.ToOTString ());
			mstr = null;
			otMutableArray<otString> filteredWords = new otMutableArray<otString> ();
			for (int i = 0; i < words.Length (); i++) {
				otString word = words.GetAt (i);
				if (word != null && !word.IsNumber ()) {
					filteredWords.Append (word);
				}
			}
			otString retstr = filteredWords.Implode (punctSpace);
			filteredWords = null;
			if (retstr != null) {
				ret = retstr.ToPlatformString ();
			}
			return ret;
		}

		/// <summary>
		/// Rejects null, empty or whitespace-only text, and text equal to the word null.
		/// </summary>
		private static bool isValidPhrase (string phrase) {
			if (phrase == null) {
				return false;
			}

			otMutableString mPhrase = otMutableString.CreateMutableString (phrase);
			bool retVal = true;
			mPhrase.TrimWhitespace ();
			if (mPhrase.Length () == 0 || mPhrase.Equals ("null", true)) {
				retVal = false;
			}

			mPhrase = null;
			return retVal;
		}

	}
}
