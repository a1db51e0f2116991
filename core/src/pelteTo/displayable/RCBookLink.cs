/*
 * Wraps a library document, with an optional list of content location classes, as a displayable
 * link to a book. The title, subtitle and cover icon are read from the document lazily, the first
 * time each is asked for. GetDataStringForContentTab writes the link into a pipe-separated
 * key:value string, ending with the base class's fields. InitFromDataDictionary reads it back from
 * a dictionary holding those keys: it finds the document again by product id and rebuilds the
 * class list from its ids.
 */
using System.Collections.Generic;
using System.Linq;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using IObject = core.talleVia.prideDexs.windows.IObject;
using core.talleVia.types;
using core.talleVia.image;
using core.talleVia.util;

using core.sybeTor.library;
using core.pelmeTia;
using core.pelteTo.location;

namespace core.pelteTo.displayable
{
	class RCBookLink : RCDisplayable, IRCBookLink
    {
        protected otDocument mDoc;
        protected otArray<otObject> mBookClasses;
        protected bool mOpenBookToFirstLocation;
        /// <summary>
        /// Stays -1 until SetContentCount is called, and is saved and restored as it is.
        /// </summary>
        protected int mContentCount;
        protected int mGroupBy;
        protected bool mSubtitleSet;
        protected bool mTitleSet;
		
		public int ContentCount { get { return GetContentCount(); } }
        public IDocument Document { get { return GetDocument(); } }

        IList<IObject> IRCBookLink.GetBookClasses()
        {
            return GetBookClasses().SafeToList<otObject, IObject>(false);
        }
	
		public RCBookLink()
		{
			mDoc = null;
			mBookClasses = null;
			mGroupBy = 0;
	
			mOpenBookToFirstLocation = false;
			mContentCount = -1;
		}
	
		public RCBookLink(otDocument doc, otArray<otObject> bookClasses)
		{
			mDoc = doc;
			mBookClasses = bookClasses;
	
			mGroupBy = 0;
			mOpenBookToFirstLocation = false;
			mContentCount = -1;
	
			if (mDoc != null)
			{
				otString title = mDoc.GetTitle();
				SetTitle(title.ToPlatformString());
			}
	
			mIcon = null;
            mTitleSet = false;
            mSubtitleSet = false;
		}
	
		public override otString GetSubtitle()
		{
			// The subtitle is filled at most once, guarded by mSubtitleSet, and only when none has
			// been set yet, so a subtitle restored from tab data is kept. A Bible shows its
			// abbreviated title, and any other document shows its author.
			if (mSubtitle == null && !mSubtitleSet && mDoc != null)
			{
                mSubtitleSet = true;

				if (mDoc.IsBible())
				{
					otString		abbreviation = mDoc.GetAbbreviatedTitle();
					if (abbreviation != null)
					{
						SetSubtitle(abbreviation.ToPlatformString());
					}
				}
				else
				{
					otString author = mDoc.GetAuthorString(true);
					if (author != null)
					{
	                    SetSubtitle(author.ToPlatformString());
					}
				}
			}

           return base.GetSubtitle();
        }

        public override otString GetTitle()
        {
            // On its first call this sets the title again from the document, replacing any title
            // set before, such as one restored by InitFromDataDictionary.
            if (!mTitleSet && mDoc != null)
            {
                mTitleSet = true;
                SetTitle(mDoc.GetTitle().ToPlatformString());
            }

            return base.GetTitle();
        }

        public override otImage GetIcon()
		{
			// The cover image is loaded on demand and marked as a cover image.
			if (mIcon == null && mDoc != null)
			{
				SetIcon(mDoc.GetCoverImage(), true);
			}
	
			return mIcon;
		}
	
		public override bool IsIconACoverImg()
		{
			// Any link that has a document counts as showing a cover, whatever the stored flag
			// holds.
			if (mDoc != null)
			{
				return true;
			}
	
			return base.IsIconACoverImg();
		}
		
		public virtual void SetContentCount(int count)		{ mContentCount = count; }
		public virtual int GetContentCount()				{ return mContentCount; }
	
		public virtual int GroupBy()						{ return mGroupBy; }
		public virtual void SetGroupBy(int groupBy)			{ mGroupBy = groupBy; }
	
		public virtual otDocument GetDocument()				{ return mDoc; }
		public virtual otArray<otObject> GetBookClasses()	{ return mBookClasses; }

		public virtual bool GetOpenBookToFirstLocation()		{ return mOpenBookToFirstLocation; }
		public virtual void SetOpenBookToFirstLocation(bool openToFirstLocation)	{ mOpenBookToFirstLocation = openToFirstLocation; }
	
		public override otMutableString GetDataStringForContentTab()
		{
			// productId", "RCBookLinkOpenToFirstLocation", and "contentCount", "groupBy" and "classIds"
			otMutableString		strData = otMutableString.CreateMutableStringWithFormat("RCBookLinkProductId:%1$lld|RCBookLinkOpenToFirstLocation:%2$d|RCBookLinkContentCount:%3$d|RCBookLinkGroupBy:%4$d", mDoc.GetProductId(), mOpenBookToFirstLocation ? 1 : 0, mContentCount, mGroupBy);
			otMutableString		strIds = otMutableString.CreateMutableString();
		
			// Each element is cast to RCContentLocationClass. Ids are joined with "-" and get no
			// trailing separator, so an empty or null list writes an empty value.
			for (int i = 0; mBookClasses != null && i < mBookClasses.Length(); i++)
			{
				RCContentLocationClass		cls = (RCContentLocationClass)mBookClasses.GetAt(i);
				strIds.AppendInt32(cls.GetIntIdentifier());
				if (i < mBookClasses.Length() - 1)
				{
					strIds.Append("-");
				}
			}
		
			strData.AppendFormat("|RCBookLinkBookClasses:%1$@", strIds.ToPlatformString());
			strIds = null;
			strData.Append("|");
			strData.Append((string)base.GetDataStringForContentTab());
		
			return strData;
		}
	
		public override void InitFromDataDictionary(otDictionary dataDict)
		{
			// The base fields are restored first. The title is then reset from the document on the
			// next GetTitle call.
			base.InitFromDataDictionary(dataDict);
			otInt64		productId = dataDict.GetValueForKey("RCBookLinkProductId") as otInt64;
			otInt64		openToFirstLoc = dataDict.GetValueForKey("RCBookLinkOpenToFirstLocation") as otInt64;
			otInt64		contentCount = dataDict.GetValueForKey("RCBookLinkContentCount") as otInt64;
			otInt64		groupby = dataDict.GetValueForKey("RCBookLinkGroupBy") as otInt64;
			IString		strIds = dataDict.GetValueForKey("RCBookLinkBookClasses") as IString;
		
			mDoc = null;
			mDoc = otLibrary.Instance().GetDocumentFromProductId((int)productId.GetValue());
			if (mDoc != null)
			{
				SetIcon(mDoc.GetCoverImage(), true);
			}
		
			mOpenBookToFirstLocation = (openToFirstLoc.GetValue() == 1);
			mContentCount = (int)contentCount.GetValue();
			mGroupBy = (int)groupby.GetValue();
		
			mBookClasses = null;
			mBookClasses = new otMutableArray<otObject>();
		
			if (strIds != null)
			{
				// The list is rebuilt from the "-"-separated ids. An id for which
				// ClassFromIdentifier returns null is skipped, so the restored list may be shorter
				// than the saved one.
				otArray<otString>	classes = strIds.ToOTString().Explode('-');
				for (int i = 0; i < classes.Length(); i++)
				{
					RCContentLocationClass		cls = RCContentLocationClass.ClassFromIdentifier((int)classes.GetAt(i).ToINT64());
					if (cls != null)
					{
						((otMutableArray<otObject>)mBookClasses).Append(cls);
					}
				}
			}
		}
	}
}
