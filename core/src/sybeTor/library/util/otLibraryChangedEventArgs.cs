/*
 * Holds an update-type string and a numeric data id for a library change; the constructor sets
 * both, and the class itself only reads them back through its two getters.
 */
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.sybeTor.library.util
{
	// PURPOSE:
	//  - Simple major-notification object
	//
	internal class otLibraryChangedEventArgs : otObject
	{
		private void convHelper()
		{
			// Nothing to do here
		}


		protected string mUpdateType;

		protected long mDataId;

		public otLibraryChangedEventArgs(string updateType, long dataId)
		{
			this.mUpdateType = updateType;
			this.mDataId = dataId;
		}

		public virtual string GetUpdateType()
		{
			return this.mUpdateType;
		}

		public virtual long GetDataId()
		{
			return this.mDataId;
		}
	}
}
