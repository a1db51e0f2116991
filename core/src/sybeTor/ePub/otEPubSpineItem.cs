using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.sybeTor.ePub
{
	/// <summary>
	/// One itemref of the package spine: the manifest id it points to and the spine (e.g. "main")
	/// it belongs to.
	/// </summary>
	internal class otEPubSpineItem : otObject
	{
		protected otString mSpineId;
		protected otString mIdRef;

		public otEPubSpineItem(otString spineId, otString idRef)
		{
			mSpineId = spineId;
			mIdRef = idRef;
		}

		public virtual otString GetSpineId()
		{
			return mSpineId;
		}

		public virtual otString GetIdRef()
		{
			return mIdRef;
		}
	}
}
