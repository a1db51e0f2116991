/*
 * Keeps sync rows in insertion order in an array that grows ten slots at a time.
 */
namespace core.otData.syncservice {
	using System;
	using talleVia.prideDexs;
	class otSyncTable : otObject	{
		protected otSyncRow[]		mTuples;
		protected int				mTupleTotal;
		protected int				mCurrentCapacity;

		public otSyncTable() {
			mCurrentCapacity = 10;
			mTuples = new otSyncRow[10];			
			mTupleTotal = 0;
		}

		public virtual int GetTotalTuples() {
			return mTupleTotal;
		}
		public virtual otSyncRow GetTupleAt(int index) {
			if (index < mTupleTotal) {
				return mTuples[index];
			}
			
			return null;
		}

		/// <summary>
		/// When the array is full, capacity rises by 10 and the existing rows are copied over. The
		/// 11th append, for example, moves capacity from 10 to 20.
		/// </summary>
		public virtual void AppendTuple(otSyncRow tuple) {
			if (mCurrentCapacity < (mTupleTotal+1))	{			
				mCurrentCapacity+=10;
				otSyncRow[] tempTuples = new otSyncRow[mCurrentCapacity];
				Array.Copy(mTuples, 0,    tempTuples, 0,     mTupleTotal);

				mTuples = null;
				mTuples = tempTuples;
			}
			
			mTuples[mTupleTotal] = tuple;
			mTupleTotal++;
		}

		/// <summary>
		/// Finds the first slot holding this exact instance, shifts every later row down one and
		/// clears the freed last slot. A row that is not present leaves the table unchanged.
		/// </summary>
		public virtual void RemoveTuple(otSyncRow tuple) {
			int i;

			for (i=0;i<mTupleTotal;++i) {
				if ((object)mTuples[i] == (object)tuple) {
					mTuples[i] = null;
					break;
				}
			}
			if (i < mTupleTotal) {
				while (i < mTupleTotal-1) {
					mTuples[i] = mTuples[i + 1];
					++i;
				}
				mTuples[i] = null;
				--mTupleTotal;
			}
		}

		/// <summary>
		/// Only resets the count. Later appends overwrite the old slots.
		/// </summary>
		public virtual void Clear() {
			mTupleTotal = 0;
		}
	};
}
