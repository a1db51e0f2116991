/*
 * QueueProduct and the service loop share the queue under the lock on mServiceLoopBeginCondition.
 * Queuing pulses that condition, and the loop takes one product id at a time. For each id, the
 * loop asks the block cache manager to build content for every block of the product's main EPub
 * that is not cached yet.
 */
using System.Collections.Generic;
using System.Threading;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.library;
using core.talleVia.logging;
using core.talleVia.thread;

namespace core.melreTor.util
{
	/// <summary>
	/// Background service that fills the block cache for the queued products, one block at a time,
	/// skipping blocks already cached. It sleeps while the queue is empty, the cache is disabled or
	/// the service is paused.
	/// </summary>
	internal class otBlockCacheTask : otServiceTask
	{
		protected readonly Queue<long> mQueuedProducts = new Queue<long>();

		public otBlockCacheTask() : base()
		{
		}

		public virtual void QueueProduct(long productId)
		{
			lock (mServiceLoopBeginCondition)
			{
				// An id that is still waiting is not queued twice; once dequeued, it can be queued
				// again.
				if (!mQueuedProducts.Contains(productId))
				{
					mQueuedProducts.Enqueue(productId);
				}
				// The pulse happens even for a duplicate id, so a waiting loop wakes and re-tests
				// its conditions.
				Monitor.PulseAll(mServiceLoopBeginCondition);
			}
		}

		public override string TaskName()
		{
			return "com.ralvolia.biblestudy.blockCacheTask";
		}

		protected override void _doServiceLoop()
		{
			while (!mCancelationToken.CancelRequested())
			{
				long productId;
				lock (mServiceLoopBeginCondition)
				{
					// Wait releases the lock until a pulse arrives, and every condition is
					// re-tested on waking.
					while (!mCancelationToken.CancelRequested() && (mQueuedProducts.Count == 0 || !canContinue() || !otBlockCacheManager.Instance().IsEnabled()))
					{
						Monitor.Wait(mServiceLoopBeginCondition);
					}
					if (mCancelationToken.CancelRequested())
					{
						break;
					}
					// The id is taken inside the lock and cached outside it, so QueueProduct is
					// not blocked while caching runs.
					productId = mQueuedProducts.Dequeue();
				}

				beginServicing();
				try
				{
					_cacheProduct(productId);
				}
				catch (System.Exception e)
				{
					// A failure is logged and the loop goes on to the next product.
					otLogger.Instance().LogError("Block cache for product " + productId + " failed: " + e.Message);
				}
				endServicing();

				// Waiters on the done condition are pulsed after each product, whether it
				// succeeded or failed.
				lock (mServiceLoopDoneCondition)
				{
					Monitor.PulseAll(mServiceLoopDoneCondition);
				}
			}
		}

		protected virtual void _cacheProduct(long productId)
		{
			otBlockCacheManager manager = otBlockCacheManager.Instance();
			otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(productId);
			otEPubBlockIndex blockIndex = (resource == null) ? null : resource.GetBlockIndex();
			if (blockIndex == null || !manager.ShouldCacheProduct(productId))
			{
				return;
			}
			// The walk starts at the first block of file index 0 and follows GetNextBlock until it
			// returns null. A cancel or pause stops it partway, and the product is not queued
			// again.
			for (otEPubBlockElement block = blockIndex.GetFirstBlockInFileIndex(0); block != null; block = blockIndex.GetNextBlock(block))
			{
				if (mCancelationToken.CancelRequested() || !canContinue())
				{
					return;
				}
				long blockId = block.GetBlockId();
				if (!manager.HasCacheForBlockID(productId, blockId))
				{
					// Passing the same id as first and last block builds the fragment for that one
					// block.
					manager.ContentFragmentForBlocks(productId, blockId, blockId, mCancelationToken);
				}
			}
		}
	}
}
