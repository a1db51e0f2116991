/*
 * Wraps one EPUB search hit together with the result set it came from. It exposes the hit, its
 * word location and the library document that contains it through both concrete getters and
 * explicit interface members.
 */
using core.sybeTor.ePub.index;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.prideDexs.windows;
using core.pelteTo.displayable;
namespace core.pelteTo.location
{
	class RCSearchHit : RCContentLocation, IRCSearchHit
	{
		

		public IEPubSearchHit SearchHit 
		{
			get
			{
				return GetSearchHit();
			}
		}
	
		IEPubWordLocation IRCSearchHit.GetHitLocation()
		{
  			return GetHitLocation();
		}
		IDocument IRCSearchHit.GetDocument()
		{
  			return GetDocument();
		}
		IRCSearchHitsInDocumentLink IRCSearchHit.GetResultSet()
		{
  			return GetResultSet();
		}
		private otEPubSearchHit mEPubSearchHit;
		private RCSearchHitsInDocumentLink mResultSet;
		private void convHelper()
		{
		}
		/// <summary>
		/// Both references are stored as given, and neither is checked for null.
		/// </summary>
		public RCSearchHit(otEPubSearchHit hit, RCSearchHitsInDocumentLink resultSet)
		{
			mEPubSearchHit = hit;
			mResultSet = resultSet;
		}
		public virtual otEPubSearchHit GetSearchHit()
		{
			return mEPubSearchHit;
		}
		public virtual otEPubWordLocation GetHitLocation()
		{
			return mEPubSearchHit.GetWordLocationForHit();
		}
		public virtual otDocument GetDocument()
		{
			if (mEPubSearchHit != null)
			{
				// The document is looked up in the library by the product id of the hit's
				// location.
				long productId = (mEPubSearchHit.GetLocationForHit()).GetProductId();
				return otLibrary.Instance().GetDocumentFromProductId(productId);
			}
			return null;
		}
		public virtual RCSearchHitsInDocumentLink GetResultSet()
		{
			return mResultSet;
		}
	}
}
