/*
 * Caches the rendered text of EPub blocks in a SQLite file, encrypted with each product's key, and
 * builds HTML fragments for block ranges from that cache or by parsing the EPub. The static
 * constructor opens the shared database, creates its tables, and then either wipes every block
 * when the stored build id differs from the running one or drops blocks not accessed for a month.
 * Writes and access-time updates are not run at once: they collect in static dictionaries and are
 * flushed in batches through two DelayedAction instances. ContentFragmentForBlocks is the main
 * read path, reading the cached range in one query and parsing and queueing only the misses. The
 * instance side runs a background otBlockCacheTask over Bibles, requeues products on
 * library-change notifications, and keeps its own second database file, which _setupDatabase opens
 * and StopGeneratingAndWait closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static core.deprecated.dortaRia.common.otEnum;
using core.sybeTor.ePub;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.contentParsing.writers;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.otData.sql;
using core.otData.sql.util;
using core.talleVia.application;
using core.talleVia.crypto;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.buildIdDiviner;

namespace core.melreTor.util
{
	internal class otBlockCacheManager : otObject
	{
		/// <summary>
		/// Set only when the static constructor's Open succeeds; while it is null, every cache read
		/// returns null or false and every write or delete is skipped.
		/// </summary>
		private static readonly IDatabase Database;

		/// <summary>
		/// Pending writes keyed by (product, block), guarded by locking the dictionary itself; a
		/// second write to the same key before the flush replaces the first, so only the latest
		/// content is stored.
		/// </summary>
		private static readonly Dictionary<Tuple<long, long>, string> SavingContent = new Dictionary<Tuple<long, long>, string>();

		/// <summary>
		/// Schedules the batched flush of SavingContent in SaveBlocks.
		/// </summary>
		private static readonly DelayedAction SavingAction = new DelayedAction();

		/// <summary>
		/// Block ids read per product since the last flush, guarded by locking the dictionary
		/// itself; ids may repeat here and are deduplicated when flushed.
		/// </summary>
		private static readonly Dictionary<long, List<long>> TouchedBlocks = new Dictionary<long, List<long>>();

		private static readonly DelayedAction TouchAction = new DelayedAction();

		protected otBlockCacheTask mCacheTask;

		protected otThreadMutex mCacheTaskLock;

		protected otThreadMutex mDatabaseLock;

		protected bool mEnabled;

		protected bool mCacheCapped;

		/// <summary>
		/// A separate database from the static Database, with a different file and schema
		/// (product_id, block_id, content plus a status table); it is opened by _setupDatabase and
		/// closed by StopGeneratingAndWait.
		/// </summary>
		protected otSQLDatabase mDatabase;

		protected bool mVacuumRequested;

		private static otBlockCacheManager mInstance = null;

		private static otThreadMutex mInstanceLock = new otThreadMutex();

		/// <summary>
		/// Enum values are stored as the integer key column of the metadata table.
		/// </summary>
		private enum BlockCacheMetadata
		{
			AppVersion = 1
		}

		static otBlockCacheManager()
		{
			// Opening with OpenIfExists keeps cached blocks across runs.
			IStorageFile file = IoC.Get<IApplicationData>().GetTemporaryFolder().CreateFile("blocks\\blocks.sqlite", CreationOptions.CreationOptionOpenIfExists);
			IDatabase database = IoC.Get<IDatabase>();
			database.Encoding = TextEncodingType.Encoding_UTF_8;
			// On failure Database stays null and no tables are created.
			if (!database.Open(file, 0))
			{
				return;
			}
			Database = database;
			using (IStatement statement = database.CreateStatement("CREATE TABLE IF NOT EXISTS blocks (product INTEGER, block INTEGER, accessed INTEGER DEFAULT CURRENT_TIMESTAMP, data BLOB, PRIMARY KEY (product, block))"))
			{
				statement.Step();
			}
			using (IStatement statement2 = database.CreateStatement("CREATE TABLE IF NOT EXISTS metadata (key INTEGER PRIMARY KEY, value VARCHAR)"))
			{
				statement2.Step();
			}
			otString fullBuildIdString = new BuildId().GetFullBuildIdString();
			// On the first run there is no metadata row, GetMetadataValue returns null and the
			// comparison counts as a mismatch, so the cache starts empty and the build id is then
			// stored.
			if ((string)fullBuildIdString != GetMetadataValue(BlockCacheMetadata.AppVersion))
			{
				using (IStatement statement3 = database.CreateStatement("DELETE FROM blocks; VACUUM;"))
				{
					statement3.Step();
				}
				SetMetadataValue(BlockCacheMetadata.AppVersion, (string)fullBuildIdString);
				// Returning here skips the one-month pruning, which has nothing left to do after
				// the wipe.
				return;
			}
			using IStatement statement4 = database.CreateStatement("DELETE FROM blocks WHERE accessed < datetime(CURRENT_TIMESTAMP, '-1 months'); VACUUM;");
			// TouchBlock keeps the accessed column current for blocks that are read, so only
			// blocks unused for a month are removed here.
			statement4.Step();
		}

		/// <summary>
		/// Queued by each SetCacheForBlock call; the pending set is swapped out under the lock, so
		/// writes that arrive during encryption go into the next batch, and a failed batch is
		/// logged and lost because it was already cleared.
		/// </summary>
		private static async void SaveBlocks()
		{
			await SavingAction.Touch(() =>
			{
				ICrypto crypto = IoC.Get<ICrypto>();
				List<KeyValuePair<Tuple<long, long>, string>> pending;
				lock (SavingContent)
				{
					pending = SavingContent.ToList();
					SavingContent.Clear();
				}
				try
				{
					// Keys are fetched once per distinct product; this key choice must match
					// GetContentForBlocks so stored data decrypt.
					Dictionary<long, byte[]> productKeys = pending
						.Select(kv => kv.Key.Item1)
						.Distinct()
						.ToDictionary(pid => pid, pid => (otLibrary.Instance().GetMainEPubFromProductId(pid).GetDRMEncryptionKey() ?? new otByteArray("abcdefghijklmnopqrstuvwxyzabcdef")).GetBytes());
					// Rows whose encryption returns null are dropped before the SQL is built, so
					// the placeholder count always matches the rows bound below.
					var rows = (from kv in pending
						let pid = kv.Key.Item1
						let data = crypto.EncryptString(kv.Value, productKeys[pid], true)
						where data != null
						select new { ProductId = pid, BlockId = kv.Key.Item2, Data = data }).ToList();
					IEnumerable<string> values = rows.Select(row => $"({row.ProductId}, {row.BlockId}, CURRENT_TIMESTAMP, ?)");
					// Pending (7,3) and (7,5) give VALUES (7, 3, CURRENT_TIMESTAMP, ?),(7, 5,
					// CURRENT_TIMESTAMP, ?); INSERT OR REPLACE overwrites existing blocks and
					// resets their accessed time.
					string sql = $"\r\n                            INSERT OR REPLACE INTO blocks\r\n                            (product, block, accessed, data)\r\n                            VALUES {string.Join(",", values)};";
					using (IStatement statement = Database.CreateStatement(sql))
					{
						for (int i = 0; i < rows.Count; i++)
						{
							// Parameter indexes start at 1, so row i binds to placeholder i + 1.
							statement.BindBlob(i + 1, rows[i].Data.ToArray());
						}
						statement.Step();
					}
				}
				catch (Exception ex)
				{
					otLogger.Instance().LogError($"Error caching blocks. {ex.Message}");
				}
			}, 2000);
		}

		public void SetCacheForBlock(long productId, long blockId, string content)
		{
			// Content longer than 65536 characters is never cached.
			if (Database != null && content.Length <= 65536 && !otLibrary.Instance().GetMainEPubFromProductId(productId).ShouldDisableBlockCache())
			{
				lock (SavingContent)
				{
					SavingContent[Tuple.Create(productId, blockId)] = content;
				}
				SaveBlocks();
			}
		}

		/// <summary>
		/// Only checks that a row exists; it neither decrypts the data nor updates the accessed
		/// time.
		/// </summary>
		public bool HasCacheForBlockID(long productId, long blockId)
		{
			if (Database == null || !IsEnabled())
			{
				return false;
			}
			if (otLibrary.Instance().GetMainEPubFromProductId(productId).ShouldDisableBlockCache())
			{
				return false;
			}
			using IStatement statement = Database.CreateStatement($"SELECT block \r\n                   FROM blocks \r\n                   WHERE product = {productId} AND block = {blockId}");
			return statement.Step() == StatementStatus.Row;
		}

		/// <summary>
		/// Reads a range of one block; null when the cache is unavailable, the block is not stored
		/// or its data failed to decrypt.
		/// </summary>
		public string GetContentForBlock(long productId, long blockId)
		{
			otObject valueForKey = GetContentForBlocks(productId, blockId, blockId)?.GetValueForKey(blockId);
			otString content;
			if (valueForKey == null)
			{
				content = null;
			}
			else
			{
				content = valueForKey.ToOTString();
			}
			return (string)content;
		}

		/// <summary>
		/// Returns decrypted strings keyed by block id; ids in the range with no stored row, or
		/// whose data fail to decrypt, are simply absent, so callers must handle missing keys.
		/// </summary>
		private otDictionary GetContentForBlocks(long productId, long firstBlock, long lastBlock)
		{
			otEPubResource mainEPubFromProductId = otLibrary.Instance().GetMainEPubFromProductId(productId);
			if (Database == null || mainEPubFromProductId.ShouldDisableBlockCache())
			{
				return null;
			}
			Dictionary<long, byte[]> dictionary = new Dictionary<long, byte[]>();
			using (IStatement statement = Database.CreateStatement($"SELECT block, data \r\n                   FROM blocks \r\n                   WHERE product = {productId} AND block BETWEEN {firstBlock} AND {lastBlock}"))
			{
				while (statement.Step() == StatementStatus.Row)
				{
					dictionary[statement.ColumnValue(0).GetValueAsInteger()] = statement.ColumnAsBlob(1);
				}
			}
			// The capacity is the number of blocks in the range, both ends included, so it is never 0.
			otDictionary blocks = new otDictionary((int)(lastBlock - firstBlock + 1));
			// When the EPub has no DRM key, a built-in 32-character key is used instead, as in
			// SaveBlocks.
			byte[] bytes = (mainEPubFromProductId.GetDRMEncryptionKey() ?? new otByteArray("abcdefghijklmnopqrstuvwxyzabcdef")).GetBytes();
			ICrypto crypto = IoC.Get<ICrypto>();
			foreach (KeyValuePair<long, byte[]> item in dictionary)
			{
				long key = item.Key;
				byte[] value = item.Value;
				try
				{
					string initializer = crypto.DecryptAsString(value, bytes, isCompressed: true);
					blocks.SetValueForKey(key, (otObject)otString.CreateString(initializer));
				}
				catch
				{
					otLogger.Instance().LogError($"Error in loading cached block: {key} in product: {productId}");
				}
			}
			// Every row read is marked as accessed, including rows whose decryption failed.
			TouchBlock(productId, dictionary.Keys);
			return blocks;
		}

		/// <summary>
		/// Also called when the library reports a change to the product, so stale blocks are not
		/// served afterwards.
		/// </summary>
		public void RemoveCacheForProduct(long productId)
		{
			if (Database != null)
			{
				using IStatement statement = Database.CreateStatement($"DELETE FROM blocks WHERE product = {productId}; VACUUM;");
				statement.Step();
			}
		}

		private static void SetMetadataValue(BlockCacheMetadata key, string value)
		{
			if (Database != null)
			{
				using IStatement statement = Database.CreateStatement($"INSERT OR REPLACE INTO metadata (key, value) \r\n                   VALUES({(int)key}, ?)");
				// The value is bound as a parameter rather than placed in the SQL text.
				statement.BindValue(1, value);
				statement.Step();
			}
		}

		private static string GetMetadataValue(BlockCacheMetadata key)
		{
			if (Database == null)
			{
				return null;
			}
			using (IStatement statement = Database.CreateStatement($"SELECT value FROM metadata WHERE key = {(int)key}"))
			{
				if (statement.Step() == StatementStatus.Row)
				{
					return (string)statement.ColumnValue(0).GetValueAsString();
				}
			}
			return null;
		}

		public string _getStatusForProduct(long product)
		{
			return null;
		}

		public void _updateStatusForProduct(long product, string status)
		{
		}

		public otArray<otInt64> _getInProgressProducts()
		{
			return null;
		}

		/// <summary>
		/// Ids from each read are merged under the lock, and the flush then runs after a 10000
		/// delay; reads of [3,5] then [5,6] for product 7 become one UPDATE with IN (3,5,6).
		/// </summary>
		private static async void TouchBlock(long productId, IEnumerable<long> blockIds)
		{
			if (Database == null)
			{
				return;
			}
			lock (TouchedBlocks)
			{
				if (!TouchedBlocks.TryGetValue(productId, out List<long> productBlocks))
				{
					TouchedBlocks[productId] = productBlocks = new List<long>();
				}
				productBlocks.AddRange(blockIds);
			}
			await TouchAction.Touch(() =>
			{
				List<KeyValuePair<long, List<long>>> touched;
				lock (TouchedBlocks)
				{
					touched = TouchedBlocks.ToList();
					// Swapping the list out under the lock lets reads continue to add ids while
					// the updates run.
					TouchedBlocks.Clear();
				}
				foreach (KeyValuePair<long, List<long>> entry in touched)
				{
					List<long> ids = entry.Value;
					ids.Sort();
					// UPDATE OR IGNORE leaves rows that were deleted since they were read
					// untouched.
					string sql = $"UPDATE OR IGNORE blocks \r\n                           SET accessed = CURRENT_TIMESTAMP \r\n                           WHERE product = {entry.Key} AND block IN ({string.Join(",", ids.Distinct())})";
					using (IStatement statement = Database.CreateStatement(sql))
					{
						statement.Step();
					}
				}
			}, 10000);
		}

		private void convHelper()
		{
		}

		/// <summary>
		/// The manager listens for library changes for its whole lifetime, even before any database
		/// is opened.
		/// </summary>
		public otBlockCacheManager()
		{
			mDatabaseLock = new otThreadMutex();
			mCacheTaskLock = new otThreadMutex();
			mEnabled = true;
			mDatabase = null;
			mCacheTask = null;
			mVacuumRequested = false;
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
		}

		/// <summary>
		/// Returns true only when a new database opened and both tables were created, or one was
		/// already open while enabled; a failed open sets mEnabled to false, which stays until
		/// _enable.
		/// </summary>
		protected virtual bool _setupDatabase()
		{
			bool flag = false;
			lock (mDatabaseLock)
			{
				if (mDatabase == null && IsEnabled())
				{
					IStorageFile storageFile = otApplicationData.Instance().GetTemporaryFolder().CreateFile("block_cache/block_cache.sqlite", CreationOptions.CreationOptionOpenIfExists);
					mDatabase = otSQLDatabase.Create(TextEncodingType.Encoding_UTF_8);
					// This Open returns zero on success, unlike the boolean Open in the static
					// constructor.
					if (mDatabase.Open(storageFile, 0) != 0)
					{
						mDatabase = null;
						mEnabled = false;
					}
					else
					{
						flag = true;
					}
					if (mEnabled)
					{
						flag = flag && mDatabase.ExecuteSchemaChange("CREATE TABLE IF NOT EXISTS blocks (product_id INTEGER NOT NULL, block_id INTEGER NOT NULL, content BLOB, PRIMARY KEY (product_id, block_id))");
						flag = flag && mDatabase.ExecuteSchemaChange("CREATE TABLE IF NOT EXISTS status (product_id INTEGER NOT NULL PRIMARY KEY, status VARCHAR)");
					}
					otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
				}
				else if (mDatabase != null && IsEnabled())
				{
					flag = true;
				}
			}
			return flag;
		}

		/// <summary>
		/// For the listed update types and a positive data id, the product's cached blocks are
		/// always dropped, and it is queued for regeneration only when a task exists and the
		/// document is a Bible that allows caching.
		/// </summary>
		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
		{
			if (!(notificationName == "Core_LibraryChangedEvent"))
			{
				return;
			}
			otLibraryChangedEventArgs args = notificationData as otLibraryChangedEventArgs;
			if (args == null)
			{
				return;
			}
			long dataId = args.GetDataId();
			if (dataId > 0)
			{
				string updateType = args.GetUpdateType();
				if (updateType == "LibraryChangeDocumentAdded" || updateType == "LibraryChangeFileAdded" || updateType == "LibraryChangeDocumentAddFile" || updateType == "LibraryChangeDocumentRemoved" || updateType == "LibraryChangeDocumentFilesDeleted" || updateType == "LibraryChangeDocumentInstalled")
				{
					RemoveCacheForProduct(dataId);
					otDocument documentFromProductId = otLibrary.Instance().GetDocumentFromProductId(dataId);
					lock (mCacheTaskLock)
					{
						if (mCacheTask != null && documentFromProductId != null && documentFromProductId.IsBible() && !documentFromProductId.ShouldDisableBlockCache())
						{
							mCacheTask.QueueProduct(dataId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Created lazily under mInstanceLock, so concurrent first calls share one instance.
		/// </summary>
		public static otBlockCacheManager Instance()
		{
			lock (mInstanceLock)
			{
				if (mInstance == null)
				{
					mInstance = new otBlockCacheManager();
				}
			}
			return mInstance;
		}

		/// <summary>
		/// Does nothing while a task is running; otherwise it opens the database, queues every
		/// downloaded Bible whose cache and access are allowed, and starts the service loop.
		/// </summary>
		public virtual void StartGenerating()
		{
			lock (mCacheTaskLock)
			{
				if (mCacheTask != null && mCacheTask.IsRunning())
				{
					return;
				}
				if (IsEnabled())
				{
					_setupDatabase();
					mCacheTask = new otBlockCacheTask();
					otArray<otDocument> allBibles = otLibrary.Instance().GetAllBibles(true);
					if (allBibles != null)
					{
						for (int i = 0; i < allBibles.Length(); i++)
						{
							otDocument document = allBibles.GetAt(i);
							if (document.IsDownloaded() && !document.ShouldDisableBlockCache() && !document.ShouldBlockAccess())
							{
								mCacheTask.QueueProduct(document.GetProductId());
							}
						}
					}
					mCacheTask.StartServiceLoop();
				}
			}
		}

		/// <summary>
		/// The task is cancelled and waited for before the database is closed, and both fields are
		/// cleared so StartGenerating can begin again.
		/// </summary>
		public virtual void StopGeneratingAndWait()
		{
			lock (mCacheTaskLock)
			{
				if (mCacheTask != null)
				{
					mCacheTask.RequestCancelAndWait(0);
					mCacheTask = null;
				}
			}
			lock (mDatabaseLock)
			{
				if (mDatabase != null)
				{
					mDatabase.Close();
					mDatabase = null;
				}
			}
		}

		public virtual void PauseGeneratingAndWait()
		{
			lock (mCacheTaskLock)
			{
				if (mCacheTask != null)
				{
					mCacheTask.RequestPauseAndWait();
				}
			}
		}

		public virtual void ResumeGenerating()
		{
			lock (mCacheTaskLock)
			{
				if (mCacheTask != null)
				{
					mCacheTask.Resume();
				}
			}
		}

		/// <summary>
		/// Only clears the flag; a running task is not stopped here.
		/// </summary>
		public virtual void Disable()
		{
			mEnabled = false;
		}

		/// <summary>
		/// The begin condition is pulsed only on a change from disabled to enabled, and only while
		/// a task exists; Monitor.PulseAll requires holding the lock on that same object.
		/// </summary>
		protected virtual void _enable()
		{
			bool wasEnabled = IsEnabled();
			mEnabled = true;
			lock (mCacheTaskLock)
			{
				if (IsEnabled() && mCacheTask != null && !wasEnabled)
				{
					lock (mCacheTask.GetServiceLoopBeginCondition())
					{
						Monitor.PulseAll(mCacheTask.GetServiceLoopBeginCondition());
					}
				}
			}
		}

		public virtual bool IsEnabled()
		{
			return mEnabled;
		}

		public virtual bool ShouldCacheProduct(long productID)
		{
			if (!IsEnabled())
			{
				return false;
			}
			otDocument documentFromProductId = otLibrary.Instance().GetDocumentFromProductId(productID);
			return documentFromProductId != null && !documentFromProductId.ShouldDisableBlockCache();
		}

		/// <summary>
		/// Returns null on cancellation and throws when the product has no EPub or block index;
		/// blocks 10 to 12 all in spine file 2 get that file's enclosing start tags once, before
		/// block 10.
		/// </summary>
		public virtual string ContentFragmentForBlocks(long productId, long startBlock, long lastBlock, otCancelationToken token)
		{
			bool shouldCache = ShouldCacheProduct(productId);
			otEPubResource mainEPubFromProductId = otLibrary.Instance().GetMainEPubFromProductId(productId);
			if (mainEPubFromProductId == null)
			{
				throw new otException("No otPub found!");
			}
			otEPubBlockIndex blockIndex = mainEPubFromProductId.GetBlockIndex();
			if (blockIndex == null)
			{
				throw new otException("otPub doesn't have a block index?");
			}
			// A value of -1 never equals a spine index, so the first block always emits its start
			// tags.
			long lastSpineIndex = -1L;
			if (token.CancelRequested())
			{
				return null;
			}
			otArray<otEPubBlockElement> blocksBetween = blockIndex.GetBlocksBetween(startBlock, lastBlock);
			otDictionary cachedBlocks = (shouldCache ? GetContentForBlocks(productId, startBlock, lastBlock) : null);
			otMutableString fragment = otMutableString.CreateMutableString();
			int blockCount = blocksBetween.Length();
			for (int i = 0; i < blockCount; i++)
			{
				if (token.CancelRequested())
				{
					return null;
				}
				otEPubBlockElement block = blocksBetween.GetAt(i);
				long fileIndexInSpine = block.GetLocation().GetFileIndexInSpine();
				if (fileIndexInSpine != lastSpineIndex)
				{
					lastSpineIndex = fileIndexInSpine;
					otStack<otXmlElement> domStack = otXmlElement.BuildDOMStackFromString(block.GetDomPathAsString().ToPlatformString());
					if (domStack != null)
					{
						otArray<otXmlElement> elements = domStack.ToArray();
						int elementCount = ((elements != null) ? elements.Length() : 0);
						for (int j = 0; j < elementCount; j++)
						{
							otXmlElement element = elements.GetAt(j);
							// html and body are left out so the fragment can be placed inside an
							// existing document body.
							if (!element.IsTagNamed("html") && !element.IsTagNamed("body"))
							{
								element.AppendStartTagString(fragment);
							}
						}
					}
				}
				long blockId = block.GetBlockId();
				otString cachedContent = null;
				if (shouldCache && cachedBlocks != null)
				{
					otObject cachedValue = cachedBlocks.GetValueForKey(blockId);
					if (cachedValue != null && cachedValue is IString)
					{
						cachedContent = cachedValue.ToOTString();
					}
				}
				if (cachedContent != null)
				{
					otLogger.Instance().LogInfo(otStringExtensions.PrintF("Cache hit for product %1$lli block %2$lli", productId, blockId), "BLOCK CACHE");
					fragment.Append((string)cachedContent, -1);
					continue;
				}
				if (shouldCache)
				{
					otLogger.Instance().LogInfo(otStringExtensions.PrintF("Cache miss for product %1$lli block %2$lli", productId, blockId), "BLOCK CACHE");
				}
				otPubContentReaderBase reader = otPubContentReaderBase.CreateContentReaderForOTPub(mainEPubFromProductId);
				otContentBlockRange blockRange = new otContentBlockRange(productId, otInt64.Int64WithValue(blockId), null);
				otWebViewFragment writer = new otWebViewFragment();
				blockRange.Parse(reader, writer);
				string textFragment = writer.GetTextFragment();
				writer = null;
				reader = null;
				if (textFragment != null && textFragment.Length > 0)
				{
					fragment.Append(textFragment, -1);
					if (shouldCache)
					{
						otString content = otString.CreateString(textFragment);
						// Copied into locals so the background save uses this block's values;
						// blockId is declared inside the loop, so each iteration's lambda has its
						// own.
						long _productId = productId;
						_ = Task.Run(() =>
						{
							SetCacheForBlock(_productId, blockId, (string)content);
						});
					}
					continue;
				}
				// A block that yields no text clears everything gathered so far and ends the loop,
				// so the method then returns an empty string.
				fragment.Clear();
				break;
			}
			string platformString = fragment.ToPlatformString();
			fragment = null;
			return platformString;
		}
	}
}
