/*
 * Keeps per-window navigation history as managed-data rows: events form chains through their
 * parent ids, and each window has a pointer row that marks its current event. Pushing a location
 * or content adds an event whose parent is the current event, cuts off the old forward branch, and
 * moves the pointer. Going back or forward only moves the pointer along the previous and next
 * links. Instance() lazily creates a shared instance under a lock, and library-change
 * notifications remove deleted or hidden documents from history. Pointer moves and clears post
 * "HistoryEventsChanged", while several bulk edits run on background tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.otData.managedData;
using core.otData.sql;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.history
{
	internal class otHistoryManager : otManagedDataManager, IHistoryManager
	{
		/// <summary>
		/// Shared instance, created and initialised by Instance() while mLock is held.
		/// </summary>
		private static otHistoryManager mInstance = null;
		/// <summary>
		/// Cached schema built by DataModel(). The constructor sets it back to null, so the next
		/// DataModel() call builds it again.
		/// </summary>
		private static otDataModel mDataModel = null;
		private static otThreadMutex mLock = new otThreadMutex();

		/// <summary>
		/// Returned by GetExpectedVersion(). performUpgradePreDataManager drops the old history
		/// tables when the stored version is below 3.
		/// </summary>
		private static readonly int CURRENT_VERSION = 3;
		private static readonly string MANAGED_DATA_SET_NAME_WCHAR = "managed_history_events";
		private static readonly string MANAGED_DATA_SET_NAME_FOR_UI_WCHAR = "History";

		/// <summary>
		/// Rows waiting to be re-inserted by performUpgradePostDataManager. Column 0 holds the row
		/// id and the other columns hold name/value pairs. The field is set to null once the rows
		/// are consumed.
		/// </summary>
		protected otArray<otSQLRow> mDatabaseUpgradeResults = null;


		#region IHistoryManager implementation


		/// <summary>
		/// Runs ClearAll on the thread pool. An id of -1 clears every window.
		/// </summary>
		Task IHistoryManager.ClearAllAsync(long forEngineId)
		{
			return Task.Run(() =>
			{
				ClearAll(forEngineId);
			});
		}

		/// <summary>
		/// Runs synchronously and returns null when the window has no pointer or its pointer has no
		/// current event.
		/// </summary>
		sybeTor.location.IDocumentLocation IHistoryManager.LastLocationForWindow(long windowId)
		{
			otHistoryEvent evt = GetCurrentEvent(windowId);  
			if (evt == null) return null;
			else return evt.GetLocation();
		}

		public Task<IHistoryEvent> GetCurrentEventAsync(long windowId)
		{
			return Task.Run<IHistoryEvent>(() =>
			{
				return GetCurrentEvent(windowId);
			});
		}


		/// <summary>
		/// Returns the window's events whose UTC calendar day is one of the daysCount most recent
		/// days that have events, newest first. For example, events dated the 10th, 11th and 14th
		/// with daysCount 2 give the days 14 and 11, so every event from those two days is
		/// returned. Returns null, not an empty list, when nothing matches.
		/// </summary>
		public Task<IList<IHistoryEvent>> GetRecentHistoryEventsAsync(int windowId, int daysCount)
		{
			return Task.Run<IList<IHistoryEvent>>(() =>
			{
				// Get the last X days
				string daysDateFormula = "date(" + otHistoryEvent.HISTORY_EVENT_TIMESTAMP_COL_WCHAR + ", 'unixepoch')";
				// The subquery groups this window's events by date(timestamp, 'unixepoch'), which
				// is the UTC day. It then keeps the latest daysCount distinct days.
				string sql =
					daysDateFormula + " IN " +
					"(SELECT " + daysDateFormula + " as Date" +
					" FROM " + otHistoryEvent.TableName() +
					" WHERE " + otHistoryEvent.HISTORY_EVENT_SOURCE_COL_WCHAR + " = " + windowId +
					" GROUP BY Date" +
					" ORDER BY Date DESC" +
					" LIMIT " + daysCount + ")";
				otFetchRequest fe = new otFetchRequest(otHistoryEvent.TableName());
				// The outer filter repeats the window condition, because the IN clause only
				// restricts dates and does not restrict the source window.
				string query = string.Format(
					otHistoryEvent.HISTORY_EVENT_SOURCE_COL_WCHAR + " = " + windowId +
					" AND " + sql);
				fe.SetPredicate(query, null);
				string name= string.Format("{0} DESC",otHistoryEvent.HISTORY_EVENT_TIMESTAMP_COL_WCHAR);
				// Sorts by timestamp, newest first.
				fe.SetSortDescriptors(new[]{(otString)name}.ToOTArray());
				otArray<otInt64> data = PerformFetchRequest(fe);
				if (data == null || data.Length() == 0) return null;

				// Each id is wrapped through CreateExistingManagedHistoryEventHavingId. That
				// method yields null for an id whose row no longer exists, so the list can contain
				// nulls.
				return data.Select(i => CreateExistingManagedHistoryEventHavingId(i.GetValue())).ToList<IHistoryEvent>();
			});
		}

		#endregion

		/// <summary>
		/// The base class receives the storage set name and the display name. The data context
		/// stays null here; Instance() calls InitContextManager right after construction. The
		/// registration means HandleNotification receives library changes.
		/// </summary>
		public otHistoryManager() :
			base(MANAGED_DATA_SET_NAME_WCHAR, MANAGED_DATA_SET_NAME_FOR_UI_WCHAR)
		{
			mManagedDataContext = null;
			mDataModel = null;

			// Register for notifications
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
		}

		void convHelper()
		{
		}

		#region otManagedDataManager

		/// <summary>
		/// The persistent store is prepared before the base class reacts to the new database
		/// handle.
		/// </summary>
		public override void SyncClientDatabaseHandleChanged()
		{
			PrepareDatabaseForFirstUse();
			base.SyncClientDatabaseHandleChanged();
		}

		public override void SyncClientDatabaseHandleWillChange()
		{
			base.SyncClientDatabaseHandleWillChange();
		}

		/// <summary>
		/// Only history_events and history_pointers are dropped, and only their entries in the
		/// dirty-items table are deleted. Newer databases pass through untouched, and the method
		/// returns true in both cases.
		/// </summary>
		protected override bool performUpgradePreDataManager()
		{
			int databaseVersion = GetCurrentDatabaseVersion();

			// If it's earlier than version 3, drop the history database tables, and do a delete log to clear any history edits
			// that might exist (an edit will be logged for an INSERT).
			if (databaseVersion < 3)
			{
				mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS history_events");
				mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS history_pointers");

				mManagedDataContext.GetAccessor().ExecuteSQLStatement(otString.StringWithFormat(
					"DELETE FROM %1$@ WHERE %2$@ = '%3$@'",
					"__1_dirty_items__",
					"referring_table",
					"history_events"
					));

				mManagedDataContext.GetAccessor().ExecuteSQLStatement(otString.StringWithFormat(
					"DELETE FROM %1$@ WHERE %2$@ = '%3$@'",
					"__1_dirty_items__",
					"referring_table",
					"history_pointers"
					));
			}

			return true;
		}


		/// <summary>
		/// Re-creates each saved upgrade row with its original id in one SQL transaction. Column 0
		/// is the id and every other column is copied as a string. A row (42, docid = 7) becomes
		/// event 42 with its product id column set to GetProductIdFrom_DeprecatedDocId(7). failure
		/// is never changed here, so the method returns true.
		/// </summary>
		protected override bool performUpgradePostDataManager()
		{
			bool failure = false;

			// If we have results saved for an upgrade, we now have the core code necessary to load the new history items
			// that have been tagged with a product ID into the managed data database.
			if (mDatabaseUpgradeResults != null)
			{
				int count = mDatabaseUpgradeResults.Length();

				mManagedDataContext.GetAccessor().BeginSQLTransaction();

				for (int i = 0; i < count; i++)
				{
					otSQLRow thisRow = mDatabaseUpgradeResults.GetAt(i);
					otSQLContentValues cv = null;
					long iuid = -1L;

					if (thisRow != null)
					{
						iuid = thisRow.GetValueAsIntegerForColumnAtIndex(0);
						cv = new otSQLContentValues();

						int numCols = thisRow.GetColumnCount();
						// The loop starts at 1 because column 0 holds the id and is not a value.
						for (int col = 1; col < numCols; col++)
						{
							otString colName = thisRow.GetColumnName(col);
							otString value = thisRow.GetValueAsStringForColumnAtIndex(col);

							if (colName.Equals("docid", true))
							{
								// Older history rows carry a doc id, so move it to the product id column
								// and substitute the product id that belongs to it.
								colName = otString.StringWithWChars(otHistoryEvent.HISTORY_EVENT_PRODUCT_ID_COL_WCHAR);

								long productId = otLibrary.GetProductIdFrom_DeprecatedDocId(thisRow.GetValueAsIntegerForColumnAtIndex(col));

								value = otString.StringWithFormat("%1$lli", productId);
							}

							// Columns with a null or empty name, or with a null value, are left
							// out of the insert.
							if (colName != null && colName.Length() > 0 && value != null)
								cv.AppendStringValue(colName, value);
						}

						// A missing or non-positive id skips the insert, but the row's values have
						// still been read.
						if (iuid > 0)
						{
							mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(
								iuid, otHistoryEvent.TableName(), cv);
						}

						cv = null;
					}
				}

				mManagedDataContext.GetAccessor().EndSQLTransaction();

				// Cleared so that a later post-upgrade pass does not insert the same rows again.
				mDatabaseUpgradeResults = null;
			}

			return !failure;
		}

		/// <summary>
		/// Called before the base class handles a new database handle. It returns whatever
		/// InitPersistentStore reports.
		/// </summary>
		protected override bool PrepareDatabaseForFirstUse()
		{
			// Make sure the initial sql statements get run before we continue.
			mManagedDataContext.BeginContextTransaction();
			bool initResult = mManagedDataContext.InitPersistentStore();
			mManagedDataContext.EndContextTransaction();

			return initResult;
		}

		/// <summary>
		/// Builds the schema once from the event, pointer and content table models. Later calls
		/// reuse it until the constructor resets the cache.
		/// </summary>
		public static otDataModel DataModel()
		{
			if (mDataModel == null)
			{
				mDataModel = new otDataModel();

				otTableModel eventModel = otHistoryEvent.TableModel();
				otTableModel pointerModel = otHistoryPointer.TableModel();
				otTableModel contentModel = otHistoryContent.TableModel();

				mDataModel.AddTable(eventModel);
				mDataModel.AddTable(pointerModel);
				mDataModel.AddTable(contentModel);
			}

			return mDataModel;
		}


		public override otDataModel GetDataModel()
		{
			return DataModel();
		}

		// Singleton
		public static otHistoryManager Instance()
		{
			// The lock guarantees one construction. InitContextManager also runs inside the lock,
			// so other callers never get the instance before its context is set up.
			lock (mLock)
			{
				if (mInstance == null)
				{
					mInstance = new otHistoryManager();
					mInstance.InitContextManager(false, false);
				}
			}

			return mInstance;
		}

		public override int GetExpectedVersion()
		{
			return CURRENT_VERSION;
		}

		/// <summary>
		/// Returns a wrapper only when a row with this id exists in the event table. Otherwise, or
		/// when there is no context yet, it returns null.
		/// </summary>
		public virtual otHistoryEvent CreateExistingManagedHistoryEventHavingId(long iuid)
		{
			otHistoryEvent result = null;

			if (mManagedDataContext != null && mManagedDataContext.ObjectExistsWithIdInTable(iuid, otHistoryEvent.TableName()))
			{
				result = new otHistoryEvent(iuid, this);
			}

			return result;
		}

		/// <summary>
		/// Finds an event whose parent column equals iuid, which is a child (next event) of event
		/// iuid. No sort order is set, so with several children the first fetched id wins.
		/// </summary>
		public virtual otHistoryEvent CreateExistingManagedHistoryEventHavingParentId(long iuid)
		{
			otHistoryEvent result = null;

			if (mManagedDataContext != null)
			{
				otFetchRequest fetchRequest = new otFetchRequest();
				fetchRequest.SetTableName(otHistoryEvent.TableName());

				otMutableString where = otMutableString.CreateMutableString();
				where.Append(otHistoryEvent.HISTORY_EVENT_PARENT_COL_WCHAR);
				where.Append(" = ?");

				// The id is bound as a parameter to the "parent = ?" clause instead of being
				// formatted into the SQL.
				otSQLArgs args = new otSQLArgs();
				args.AddInt64(iuid);

				otFetchPredicate predicate = new otFetchPredicate(where, args);
				fetchRequest.SetPredicate(predicate);

				args = null;
				predicate = null;

				otArray<otInt64> iuids = mManagedDataContext.PerformFetchRequest(fetchRequest);
				if (iuids != null && iuids.Length() > 0)
				{
					otInt64 thisId = iuids.GetAt(0);
					result = CreateExistingManagedHistoryEventHavingId(thisId.GetValue());
				}

				fetchRequest = null;
			}

			return result;
		}

		public virtual otHistoryPointer CreateExistingManagedHistoryPointerHavingId(long iuid)
		{
			otHistoryPointer result = null;

			if (mManagedDataContext != null && mManagedDataContext.ObjectExistsWithIdInTable(iuid, otHistoryPointer.TableName()))
			{
				result = new otHistoryPointer(iuid, this);
			}

			return result;
		}

		/// <summary>
		/// Finds the pointer whose target event is iuid, using the first match. Returns null when
		/// there is none or when the id no longer resolves.
		/// </summary>
		public virtual otHistoryPointer CreateExistingManagedHistoryPointerHavingTargetEventId(long iuid)
		{
			otHistoryPointer result = null;

			if (mManagedDataContext != null)
			{
				otFetchRequest fetchRequest = new otFetchRequest();
				fetchRequest.SetTableName(otHistoryPointer.TableName());

				otMutableString where = otMutableString.CreateMutableString();
				where.Append(otHistoryPointer.HISTORY_POINTER_TARGET_EVENT_COL_WCHAR);
				where.Append(" = ?");

				otSQLArgs args = new otSQLArgs();
				args.AddInt64(iuid);

				otFetchPredicate predicate = new otFetchPredicate(where, args);
				fetchRequest.SetPredicate(predicate);

				predicate = null;
				args = null;

				otArray<otInt64> iuids = mManagedDataContext.PerformFetchRequest(fetchRequest);
				if (iuids != null && iuids.Length() > 0)
				{
					otInt64 thisId = iuids.GetAt(0);
					result = CreateExistingManagedHistoryPointerHavingId(thisId.GetValue());
				}

				fetchRequest = null;
			}

			return result;
		}

		#endregion


		#region otNotificationListener

		/// <summary>
		/// Only document removal and hiding trigger cleanup, through the notification's data id.
		/// Other update types and other notifications are ignored.
		/// </summary>
		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
		{
			// If the library has been updated, we also need to make sure this document
			// isn't still in our history as a current item for one of the windows.
			if (notificationName == "Core_LibraryChangedEvent")
			{
				otLibraryChangedEventArgs libraryEvents = notificationData as otLibraryChangedEventArgs;
				string updateType = libraryEvents.GetUpdateType();

				if (updateType == "LibraryChangeDocumentRemoved" ||
					updateType == "LibraryChangeDocumentHidden")
				{
					RemoveProduct(libraryEvents.GetDataId());
				}
			}
		}


		#endregion

		/// <summary>
		/// Skips adding an event when the current event already shows this spot. The product must
		/// match, then book, chapter and verse when the location has a verse form. After that, the
		/// record and offset must match the word location, or the record must match the enclosing
		/// ePub block. If any check fails, a new event chained after the current one becomes
		/// current.
		/// </summary>
		public virtual void PushLocationForWindow(sybeTor.location.otDocumentLocation location, long engineId)
		{
			if (location == null)
				throw new otArgumentNullException("location");

			// Passing true creates the window's pointer on first use, so later steps can move it.
			otHistoryPointer pointer = GetPointerForWindow(engineId, true);
			otHistoryEvent curEvent = pointer == null ? null : pointer.GetCurrentEvent();
			
			sybeTor.location.otVerseLocation verseLoc = null;
			long curBook = 0;
			long curChapter = 0;
			long curVerse = 0;
			long curEPubRecord = 0;
			long curEPubOffset = 0;
			bool eventMatched = false;

            if (curEvent != null)
            {
				eventMatched = curEvent.GetProductId() == location.GetProductId();

				if (eventMatched)
				{
					curBook = curEvent.GetBook();
					curChapter = curEvent.GetChapter();
					curVerse = curEvent.GetVerse();
					verseLoc = location.CreateVerseLocation();
                
					// A location with no verse form does not fail this step; matching then depends
					// on the ePub checks.
					eventMatched = verseLoc == null || 
								curBook == verseLoc.GetBook() && 
								curChapter == verseLoc.GetChapter() && 
								curVerse == verseLoc.GetVerse();
				}

				if (eventMatched) 
				{
					curEPubRecord = curEvent.GetRecord();
					curEPubOffset = curEvent.GetOffset();
					sybeTor.location.otEPubWordLocation wordLoc = location.CreateWordLocation();

					// Without a word location, only the block id is compared. If the main ePub or
					// its block index is missing, the earlier result stands.
					if (wordLoc == null)
					{
						sybeTor.ePub.otEPubResource ePub = otLibrary.Instance().GetMainEPubFromProductId(location.GetProductId());
						sybeTor.ePub.index.otEPubBlockIndex blockIndex = ePub != null ? ePub.GetBlockIndex() : null;
						if (ePub != null && blockIndex != null)
						{
							sybeTor.ePub.otEPubBlockElement block = blockIndex.GetEnclosingBlockForEPubLocation(location.GetPhysicalLocationAsEPubLocation());
							eventMatched = block != null && curEPubRecord == block.GetBlockId();
						}
					}
					else
					{
						// Both the block id and the word count within the block must equal the
						// stored record and offset.
						eventMatched = curEPubRecord == wordLoc.GetBlockId() &&
									curEPubOffset == wordLoc.GetWordCountInBlock();
					}
				}
                
				if (eventMatched) { return; }
			}
            
			// CreateEventForWindow also detaches whatever followed the current event, so the
			// forward history is dropped.
			otHistoryEvent newEvent = CreateEventForWindow(engineId, curEvent);
			newEvent.SetLocation(location);
			newEvent.Save();

			// The pointer is moved and saved only after the event is saved, so it never targets an
			// unsaved row.
			pointer.SetTargetEventId(newEvent.GetObjectId());
			pointer.Save();

			otNotificationCenter.Instance().PostNotification(this, "HistoryEventsChanged");
		}


		/// <summary>
		/// Overwrites the current event in place and posts no notification. It falls back to a push
		/// when the window has no current event yet.
		/// </summary>
		public virtual void UpdateLocationForWindow(sybeTor.location.otDocumentLocation location, long engineId)
		{
			otHistoryEvent curEvent = GetCurrentEvent(engineId);

			if (curEvent == null)
			{
				PushLocationForWindow(location, engineId);
				return;
			}

			curEvent.SetLocation(location);
			curEvent.Save();
		}

		/// <summary>
		/// A new event is added unless the current event has content whose stored string equals the
		/// JSON of data. Equality is tested with Equals(..., true). If the current event has no
		/// content, a new event is always created.
		/// </summary>
		public virtual void PushHistoryContentForWindow(IHistoryData data, long engineId)
		{
			if (data == null)
				throw new otArgumentNullException("data");

			otHistoryPointer pointer = GetPointerForWindow(engineId, true);
			otHistoryEvent curEvent = pointer.GetCurrentEvent();

			if (curEvent != null)
			{
				otHistoryContent oldContent = curEvent.GetAuxiliaryContent();
				if (oldContent != null)
				{
					otString newContentString = data.ToJsonObject().Stringify();
					if (oldContent.GetContentData().Equals(newContentString, true))
					{
						// Don't save if the content is exactly the same as this window's current event.
						return;
					}
				}
			}

			otHistoryEvent newEvent = CreateEventForWindow(engineId, curEvent);
			newEvent.SetProductId(data.GetProductId());

			// The content row points at the new event through its target event id. If no id can be
			// generated, the event is still saved without content.
			long iuid = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(otHistoryContent.TableName());
			if (iuid > 0)
			{
				otHistoryContent auxContent = new otHistoryContent(iuid, this);
				auxContent.SetTargetEventId(newEvent.GetObjectId());
				auxContent.SetFromHistoryData(data);
				auxContent.Save();
			}

			newEvent.Save();

			// The pointer is moved to the new event before the change notification is posted.
			pointer.SetTargetEventId(newEvent.GetObjectId());
			pointer.Save();

			otNotificationCenter.Instance().PostNotification(this, "HistoryEventsChanged");
		}

		/// <summary>
		/// True only when the window has a current event and that event has a previous link.
		/// </summary>
		public virtual bool CanGoBack(long engineId)
		{
			otHistoryEvent curEvent = GetCurrentEvent(engineId);
			return curEvent != null && curEvent.GetPrevious() != null;
		}

		/// <summary>
		/// Never creates a pointer. The pointer moves and the notification is posted only when a
		/// previous event exists; otherwise null is returned.
		/// </summary>
		public virtual otHistoryEvent GoBack(long engineId)
		{
			otHistoryPointer pointer = GetPointerForWindow(engineId, false);
			if (pointer == null) return null;

			otHistoryEvent curEvent = pointer.GetCurrentEvent();
			if (curEvent == null) return null;

			otHistoryEvent prevEvent = curEvent.GetPrevious();
			if (prevEvent != null)
			{
				pointer.SetTargetEventId(prevEvent.GetObjectId());
				pointer.Save();

				otNotificationCenter.Instance().PostNotification(this, "HistoryEventsChanged");
			}

			return prevEvent;
		}

		/// <summary>
		/// True only when the window has a current event and that event has a next link.
		/// </summary>
		public virtual bool CanGoForward(long engineId)
		{
			otHistoryEvent curEvent = GetCurrentEvent(engineId);
			return curEvent != null && curEvent.GetNext() != null;
		}

		/// <summary>
		/// Mirrors GoBack, but follows the next link instead of the previous one.
		/// </summary>
		public virtual otHistoryEvent GoForward(long engineId)
		{
			otHistoryPointer pointer = GetPointerForWindow(engineId, false);
			if (pointer == null) return null;

			otHistoryEvent curEvent = pointer.GetCurrentEvent();
			if (curEvent == null) return null;

			otHistoryEvent nextEvent = curEvent.GetNext();
			if (nextEvent != null)
			{
				pointer.SetTargetEventId(nextEvent.GetObjectId());
				pointer.Save();

				otNotificationCenter.Instance().PostNotification(this, "HistoryEventsChanged");
			}

			return nextEvent;
		}

		/// <summary>
		/// Looks up without creating, so windows with no history return null.
		/// </summary>
		public virtual otHistoryEvent GetCurrentEvent(long sourceEngineId)
		{
			otHistoryPointer pointer = GetPointerForWindow(sourceEngineId, false);
			if (pointer == null) return null;

			return pointer.GetCurrentEvent();
		}

		/// <summary>
		/// Goes through products ordered by their latest event time and stops at the first product
		/// that the library reports as a Bible. Within it, events are checked newest first. The
		/// first one whose verse location is not a special book or chapter mapping is returned. If
		/// a Bible product has no such event, result is back to null and the next product is tried.
		/// </summary>
		public virtual otHistoryEvent GetMostRecentBibleEvent()
		{
			otHistoryEvent result = null;

			otString query = otString.CreateStringWithFormat(
					"SELECT %1$@ FROM %2$@ GROUP BY %3$@ ORDER BY max(%4$@) DESC",
					otHistoryEvent.HISTORY_EVENT_PRODUCT_ID_COL_WCHAR,
					otHistoryEvent.TableName().ToPlatformString(),
					otHistoryEvent.HISTORY_EVENT_PRODUCT_ID_COL_WCHAR,
					otHistoryEvent.HISTORY_EVENT_TIMESTAMP_COL_WCHAR
				);

			ISQLCursor productCursor = GetManagedDataContext().GetAccessor().CreateCursorFromQuery(query);
			query = null;

			if (productCursor != null)
			{
				while (productCursor.Next() && result == null) // the second condition is used to prevent checking subsequent products once a result has been found
				{
					long productId = productCursor.GetInt64AtCol(0);

					otDocument document = otLibrary.Instance().GetDocumentFromProductId(productId);

					if (document != null && document.IsBible())
					{
						query = otString.CreateStringWithFormat(
                        		"SELECT id FROM %1$@ WHERE %2$@ = %3$lli ORDER BY %4$@ DESC",
                        		otHistoryEvent.TableName().ToPlatformString(),
                        		otHistoryEvent.HISTORY_EVENT_PRODUCT_ID_COL_WCHAR,
                        		productId,
                        		otHistoryEvent.HISTORY_EVENT_TIMESTAMP_COL_WCHAR
                        	);

						ISQLCursor histCursor = GetManagedDataContext().GetAccessor().CreateCursorFromQuery(query);
						query = null;

						while (histCursor != null && histCursor.Next())
						{
							long eventId = histCursor.GetInt64AtCol(0);
							result = CreateExistingManagedHistoryEventHavingId(eventId);
							sybeTor.location.otDocumentLocation docLoc = result == null ? null : result.GetLocation();
							sybeTor.location.otVerseLocation verseLoc = docLoc == null ? null : docLoc.GetVerseLocation();
							// A usable result ends the inner loop; any other event clears result
							// and moves on.
							if (verseLoc != null && !verseLoc.IsSpecialChapterMapping() && !verseLoc.IsSpecialBookMapping())
								break;
                            result = null;
						}

						histCursor = null;
					}
				}

				productCursor = null;
			}

			return result;
		}

		#region Utility

		/// <summary>
		/// A window is identified through the source column of the pointer's target event. A
		/// pointer whose event row is gone therefore cannot be found. The first matching row is
		/// used.
		/// </summary>
		private otHistoryPointer GetPointerForWindow(long sourceEngineId, bool createIfMissing)
		{
			string eventTableName = otHistoryEvent.TableName().ToPlatformString();
			string pointerTableName = otHistoryPointer.TableName().ToPlatformString();

			otString sql = otString.StringWithFormat(
				"         SELECT %1$@.id" +
				"         FROM %2$@" +
				"         JOIN %3$@ ON %4$@.id = %5$@.%6$@" +
				"         WHERE %7$@ = %8$lli",
				pointerTableName,
				eventTableName,
				pointerTableName,
				eventTableName,
				pointerTableName,
				otHistoryPointer.HISTORY_POINTER_TARGET_EVENT_COL_WCHAR,
				otHistoryEvent.HISTORY_EVENT_SOURCE_COL_WCHAR,
				sourceEngineId);

			otHistoryPointer pointer = null;
			otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();
			// The lookup is read inside its own SQL transaction, which ends before any new pointer
			// row is inserted.
			accessor.BeginSQLTransaction();
			ISQLCursor cursor = accessor.CreateCursorFromQuery(sql);

			if (cursor != null && cursor.First())
			{
				long iuid = cursor.GetInt64AtCol(0);
				pointer = CreateExistingManagedHistoryPointerHavingId(iuid);
			}

			cursor = null;
			accessor.EndSQLTransaction();

			// A new pointer gets the current-in-chain type but no target here. Callers set the
			// target and save it.
			if (pointer == null && createIfMissing)
			{
				// The queries have turned up empty. Create a new pointer to point to our
				// new event.
				long newIuid = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(otHistoryPointer.TableName());
				if (newIuid > 0)
				{
					pointer = CreateExistingManagedHistoryPointerHavingId(newIuid);
					pointer.SetPointerType(otHistoryPointer.HISTORY_POINTER_TYPE_CURRENT_EVENT_IN_CHAIN);
				}

				if (pointer == null)
				{
					otLogger.Instance().LogError(
						otString.StringWithFormat(
							"Something has gone wrong. Inserted history pointer is null (window ID %1$lli, generated ID %2$lli).",
							sourceEngineId, newIuid));
				}
			}

			return pointer;
		}

		/// <summary>
		/// Creates and saves an event for the window and returns null if no id can be generated.
		/// The timestamp is in seconds: 1,700,000,000,000 ms gives 1,700,000,000.0. The day is
		/// local seconds divided by 86400, so a local time of 1,700,000,000 gives day 19675.
		/// </summary>
		private otHistoryEvent CreateEventForWindow(long engineId, otHistoryEvent parent)
		{
			otHistoryEvent result = null;

			// Get a new event
			long iuid = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(otHistoryEvent.TableName());

			if (iuid > 0)
			{
				// Create the event with the ID 
				result = CreateExistingManagedHistoryEventHavingId(iuid);

				// Set the window
				result.SetSourceEngine(engineId);

                // Dividing by 1000.0 keeps fractional seconds in the stored timestamp.
                double utcTimestamp = otDevice.Instance().GetUTCTimeInMilliseconds() / 1000.0;
				result.SetTimestamp(utcTimestamp);
                
                // Set the Days Since Epoch in local time using the server time to determine what day it is.
                long toLocalTime = otApplication.Instance().ConvertUTCTimeToLocalTime((long)utcTimestamp);
                // Integer division rounds down to whole days since the epoch.
                long daysSinceEpoch = toLocalTime / 86400;
                result.SetDaysSinceEpoch(daysSinceEpoch);
                
				// A parent means a push from the middle of a chain. The parent's current next
				// event is cut loose before the new event takes the parent id.
				if (parent != null)
				{
					// ### new chain started, current branch becomes orphaned
					otHistoryEvent branch = parent.GetNext();
					OrphanEvent(branch);

					result.SetParentId(parent.GetObjectId());
				}

				result.Save();
			}

			return result;
		}


		/// <summary>
		/// The given event is detached synchronously by setting its parent to 0. Its descendants
		/// are then detached on a background task, which reloads the event by id. A null event does
		/// nothing.
		/// </summary>
		private void OrphanEvent(otHistoryEvent evt)
		{
			if (evt == null) return;

			evt.SetParentId(0L);
			evt.Save();

			long orphanId = evt.GetObjectId();

			Task.Run(() =>
			{
				otHistoryEvent orphaned = CreateExistingManagedHistoryEventHavingId(orphanId);
				while (orphaned != null)
				{
					// The next event is found through its parent link, so it must be read before
					// that link is cleared.
					otHistoryEvent next = orphaned.GetNext();

					if (next != null)
					{
						next.SetParentId(0L);
						next.Save();
					}

					// Moving to the just-detached event continues the walk, because its own
					// children still point to it.
					orphaned = null; orphaned = next;
				}
			});
		}

		// Break the chain at the currently active event
		public virtual void BreakChainForWindow(long engineId)
		{
			// Without a pointer there is nothing to break. Otherwise a background task walks back
			// to the first event of the chain and orphans it, which detaches every event after it.
			// The pointer row is removed at once, without waiting, so the next push starts a new
			// chain with no parent.
			otHistoryPointer pointer = GetPointerForWindow(engineId, false);
			if (pointer == null) return;

			otHistoryEvent curEvent = pointer.GetCurrentEvent();
			if (curEvent != null)
			{
				// Move backwards to the first event in this chain and orphan the chain from there.

				long curId = curEvent.GetObjectId();

				Task.Run(() =>
				{
					otHistoryEvent current = CreateExistingManagedHistoryEventHavingId(curId);
					while (current != null)
					{
						otHistoryEvent prev = current.GetPrevious();
						if (prev == null)
						{
							// ### old branch becomes orphaned
							OrphanEvent(current);
							break;
						}

						current = null; current = prev;
					}
				});


				// No need to save anything, as we're only changing the row in the history_pointer table,
				// and we're don't set a current event to null, we're simply removing it being the current event.
			}

			// With the pointer gone, the window has no current event until the next push creates a
			// new pointer.
			mManagedDataContext.RemoveExistingManagedData(pointer);
		}

		/// <summary>
		/// -1 removes every pointer and then every event. Any other id removes that window's
		/// pointers and events. Each event's content row is deleted before the event, and one
		/// notification is posted at the end.
		/// </summary>
		public virtual void ClearAll(long forEngineId)
		{
			if (forEngineId == -1L)
			{
				otFetchRequest fetchRequest = new otFetchRequest();
				fetchRequest.SetTableName(otHistoryPointer.TableName());

				otArray<otInt64> iuids = mManagedDataContext.PerformFetchRequest(fetchRequest);
				fetchRequest = null;

				if (iuids != null && iuids.Length() > 0)
				{
					int count = iuids.Length();
					for (int i = 0; i < count; i++)
					{
						otInt64 thisId = iuids.GetAt(i);
						otHistoryPointer thisPointer = CreateExistingManagedHistoryPointerHavingId(thisId.GetValue());
						if (thisPointer != null)
						{
							mManagedDataContext.RemoveExistingManagedData(thisPointer);
						}
						thisPointer = null;
					}
				}
			}
			else
			{
				otHistoryPointer pointer = null;
				// GetPointerForWindow returns one pointer per call, so the loop repeats until no
				// pointer joins to this window's events.
				while ((pointer = GetPointerForWindow(forEngineId, false)) != null)
				{
					mManagedDataContext.RemoveExistingManagedData(pointer);
				}
			}

			otFetchRequest request = new otFetchRequest();
			request.SetTableName(otHistoryEvent.TableName());

			// With -1 no predicate is set, so the fetch covers the whole event table.
			if (forEngineId != -1L)
			{
				otMutableString where = otMutableString.CreateMutableString(otHistoryEvent.HISTORY_EVENT_SOURCE_COL_WCHAR);

				where.Append(" = ?");

				otSQLArgs args = new otSQLArgs();
				args.AddInt64(forEngineId);

				otFetchPredicate predicate = new otFetchPredicate(where, args);
				request.SetPredicate(predicate);

				predicate = null;
				args = null;
			}

			otArray<otInt64> events = mManagedDataContext.PerformFetchRequest(request);
			request = null;

			if (events != null && events.Length() > 0)
			{
				int count = events.Length();
				for (int i = 0; i < count; i++)
				{
					otInt64 thisEventId = events.GetAt(i);
					otHistoryEvent thisEvent = CreateExistingManagedHistoryEventHavingId(thisEventId.GetValue());
					if (thisEvent != null)
					{
						// The content row is removed first so that no content is left pointing at
						// a deleted event.
						otHistoryContent auxiliary = thisEvent.GetAuxiliaryContent();
						if (auxiliary != null)
						{
							mManagedDataContext.RemoveExistingManagedData(auxiliary);
						}

						mManagedDataContext.RemoveExistingManagedData(thisEvent);
					}
					thisEvent = null;
				}
			}


			otNotificationCenter.Instance().PostNotification(this, "HistoryEventsChanged");
		}


		/// <summary>
		/// First, each pointer removes the product from its chain synchronously. Then a background
		/// task deletes every event with that product id inside one context transaction.
		/// </summary>
		public virtual void RemoveProduct(long productId)
		{
			otFetchRequest fetchRequest1 = new otFetchRequest();
			fetchRequest1.SetTableName(otHistoryPointer.TableName());

			otArray<otInt64> pointers = mManagedDataContext.PerformFetchRequest(fetchRequest1);
			fetchRequest1 = null;

			// A null pointer fetch returns early, which also skips the event deletion below.
			if (pointers == null)
				return;

			var query1 = pointers.OfType<otInt64>();
			foreach (otInt64 pointerIuid in query1)
			{
				otHistoryPointer pointer = CreateExistingManagedHistoryPointerHavingId(pointerIuid.GetValue());
				if (pointer != null)
					pointer.RemoveProductFromChain(productId);
				pointer = null;
			}


			// Remove the product from the DB. Use fetch and delete because we want to do
			// this on the background.
			long bsProductId = productId;
			// The product id is copied into a local before the task captures it, and the task
			// deletes the events by fetching their ids and removing them one by one.
			Task.Run(() =>
			{
				otFetchRequest fetchRequest = new otFetchRequest();
				fetchRequest.SetTableName(otHistoryEvent.TableName());
				string query = string.Format("{0} = {1}", otHistoryEvent.HISTORY_EVENT_PRODUCT_ID_COL_WCHAR, bsProductId);
				fetchRequest.SetPredicate(query, null);

				mManagedDataContext.BeginContextTransaction();

				otArray<otInt64> deleteIuids = mManagedDataContext.PerformFetchRequest(fetchRequest);
				fetchRequest = null;

				if (deleteIuids != null)
				{
					var query2 = deleteIuids.OfType<otInt64>();
					foreach (otInt64 iuid in query2)
					{
						otHistoryEvent evt = CreateExistingManagedHistoryEventHavingId(iuid.GetValue());
						if (evt != null)
							mManagedDataContext.RemoveExistingManagedData(evt);
						evt = null;
					}
				}

				mManagedDataContext.EndContextTransaction();
			});
		}


		#endregion
	}
}
