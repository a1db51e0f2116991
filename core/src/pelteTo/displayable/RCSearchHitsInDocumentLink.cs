/*
 * A list entry for one document's search hits: the document, the search parameters and a hit count
 * where -1 means unknown. The constructors fill the title, cover icon and subtitle from the
 * document. The entry can be written to a pipe-separated data string for a content tab and rebuilt
 * from a data dictionary whose keys match that string's field names.
 */
using System;
using System.Linq;
using core.talleVia.prideDexs.windows;
using core.sybeTor.library;
using core.sybeTor.util;
using core.talleVia.types;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.pelteTo.displayable
{
	internal class RCSearchHitsInDocumentLink : RCDisplayable, IRCSearchHitsInDocumentLink
	{
		private otDocument							mDoc;
		private otSearchParam						mParam;
		private int								    mCount;

	    public int HitCount { get { return GetHitCount(); } }
	    public IDocument Document { get { return GetDocument(); } }

	    private void convHelper() {
		}
		
		public RCSearchHitsInDocumentLink() : base() {
			mParam = null;
			mDoc = null;
			mCount = -1;
		}
		
		public RCSearchHitsInDocumentLink(otDocument doc, int count, otSearchParam param) {
			mParam = param;
			mDoc = doc;
			mCount = count;
			
			// Runs after mDoc is set, because it reads the document through GetDocument.
			SetTitleAndIcon();
		}
		
		public RCSearchHitsInDocumentLink(otSearchParam param, otDocument doc) {
			mParam = param;
			mDoc = doc;
			
			mCount = -1; // unknown
			
			SetTitleAndIcon();
		}

		/// <summary>
		/// Set title, icon and subtitle from the document
		/// </summary>
		private void SetTitleAndIcon()
		{
			otDocument doc = GetDocument();
			
			if (doc != null) {
				otString title = doc.GetTitle();
				SetTitle(title.ToPlatformString());
				
				SetIcon(doc.GetCoverImage(), true);
				// Bibles get their abbreviated title as subtitle, other documents their author
				// string; a null value leaves the subtitle unset.
				if (doc.IsBible()) {
					otString shortTitle = doc.GetAbbreviatedTitle();
					if (shortTitle != null) {
						SetSubtitle(shortTitle.ToPlatformString());
					}
				}
				else {
					otString author = doc.GetAuthorString(true);
					if (author != null) {
						SetSubtitle(author.ToPlatformString());
					}
				}
			}
		}
		
		public virtual otSearchParam GetSearchParam() {
			return mParam;
		}
		
		public virtual otDocument GetDocument() {
			return mDoc;
		}
		
		public virtual int GetHitCount() {
			if (mCount >= 0)
				return mCount;

		    return mCount;
		}
		
		public override otMutableString GetDataStringForContentTab() {
			// mDoc must be set here. Example shape:
			// RCSearchHitsInDocumentLinkProductId:<id>|RCSearchHitsInDocumentLinkCount:-1, then a
			// pipe and the base data, then a pipe and the parameter data when parameters exist.
			otMutableString dataBracket = otMutableString.CreateMutableStringWithFormat("RCSearchHitsInDocumentLinkProductId:%1$lld|RCSearchHitsInDocumentLinkCount:%2$d", mDoc.GetProductId(), mCount);
			dataBracket.Append("|", -1);
			dataBracket.Append((String)base.GetDataStringForContentTab(), -1);
			if (mParam != null) {
				dataBracket.Append("|", -1);
				dataBracket.Append((String)mParam.GetDataStringForContentTab(), -1);
			}
			return dataBracket;
		}
		
		public override void InitFromDataDictionary(otDictionary dataDict) {
			base.InitFromDataDictionary(dataDict);
			
			otInt64 prodId = dataDict.GetValueForKey("RCSearchHitsInDocumentLinkProductId") as otInt64;
			otInt64 count = dataDict.GetValueForKey("RCSearchHitsInDocumentLinkCount") as otInt64;
			mDoc = null;
			// The product id is narrowed to int; when no document matches, mDoc stays null and no
			// icon is set.
			mDoc = otLibrary.Instance().GetDocumentFromProductId((int)prodId.GetValue());
			if (mDoc != null) {
				SetIcon(mDoc.GetCoverImage(), true);
			}
			// Both keys must be present, because GetValue is called on the looked-up values
			// without a null check.
			mCount = (int)count.GetValue();
			
			// A new search parameter is rebuilt from the same dictionary that the base class and
			// this class read.
			mParam = new otSearchParam();
			mParam.InitFromDataDictionary(dataDict);
		}
	}
}
