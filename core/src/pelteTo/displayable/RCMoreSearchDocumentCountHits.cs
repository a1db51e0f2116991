using System.Linq;
using core.talleVia.prideDexs.windows;
using core.sybeTor.search;
using core.talleVia.types;
using core.talleVia.util;

namespace core.pelteTo.displayable
{
	/// <summary>
	/// More link that drops documents with no search hits from the group instead of revealing them.
	/// </summary>
	internal class RCMoreSearchDocumentCountHits : RCMoreLink, IRCMoreSearchDocumentCountHits
	{
		private void convHelper() {
		}
		
		public RCMoreSearchDocumentCountHits() : base(null) {
		}
		
		
		public override bool CanQueryForMoreContent() {
			return true;
		}
		
		public override void QueryForMoreContentInGroup(RCDisplayableGroup group) {
            if (group == null)
            {
                return;
            }

			// disable my more task
			group.SetShowMoreIfApplicable(false);
			
			// go thru each RCSearchHitsInDocumentLink in the group,
			// and do a search in its document (via the blocking SearchDocument method)
			// to get an accurate count of the the right products:
			// remove the RCSearchHitsInDocumentLink from the group if count is zero
			int numInGroup = group.GetVisibleNumberInGroup();
			
			// Walks backward so that removing an item does not shift the indexes still to be
			// visited.
			for (int index = numInGroup - 1; index >= 0; index--) {
                RCDisplayable item = group.GetItemAtIndex(index);
                
                if (item is RCSearchHitsInDocumentLink)
                {
                    var docLink = (RCSearchHitsInDocumentLink) item;
                    // A count that is already known (>= 0) skips the search; a null search result
                    // is treated as no hits.
                    if (docLink.GetHitCount() < 0 && SearchAllEngine.Instance().DoSearchInDocument(docLink.GetSearchParam(), docLink.GetDocument()) == null)
                    {
                        group.RemoveItemAtIndex(index); // there were no hits in this doc, so go ahead and remove
                    }
                }
			}
		}
	}
}
