/*
 * Defines the common shape of displayable items and a base implementation that later subclasses
 * override to supply their text lazily. The string properties wrap the otString getters for
 * platform callers: Title, Subtitle and GroupTitle turn null into an empty string, while Caption
 * passes the getter's value through as it is. Tab data is written as "Key:value" pairs joined by
 * "|", and it is read back from a dictionary keyed by the same names.
 */
using System.Linq;
using core.talleVia.prideDexs.windows;
using IObject = core.talleVia.prideDexs.windows.IObject;
using core.talleVia.types;
using core.talleVia.image;

using core.talleVia.prideDexs;
using core.talleVia.util;

namespace core.pelteTo.displayable
{
    public interface IRCDisplayable : IObject
    {
        string Title { get; }
        string Subtitle { get; }
        string Caption { get; }
        string GroupTitle { get; }
        IRCDisplayableGroup ParentGroup { get; }

        IRCDisplayableGroup GetParentGroup();
        void SetParentGroup(IRCDisplayableGroup group);
    }

	/// <summary>
	/// Base class for items shown in zaldazo. It holds title, subtitle, caption, note and
	/// icon, and serializes them to and from tab data.
	/// </summary>
	class RCDisplayable : otObject, IRCDisplayable
	{
        /// <summary>
        /// Title is virtual and goes through GetTitle, so subclasses that fill their title lazily
        /// take part here as well.
        /// </summary>
        public virtual string Title { get { return GetTitle() ?? string.Empty; } }
		public string Subtitle { get { return GetSubtitle() ?? string.Empty; } }
		public string Caption { get { return GetCaption(); } }
		public string GroupTitle
		{
			get
			{
				if (mParentGroup == null)
					return string.Empty;

				otMutableString title = mParentGroup.GetTitle();
				if (title == null)
					return string.Empty;

				return title.ToPlatformString() ?? string.Empty;
			}
		}

        public IRCDisplayableGroup ParentGroup { get { return GetParentGroup(); } }
        /// <summary>
        /// The interface setter casts to RCDisplayableGroup, so any other implementation of
        /// IRCDisplayableGroup throws InvalidCastException.
        /// </summary>
        public void SetParentGroup(IRCDisplayableGroup group) { SetParentGroup((RCDisplayableGroup)group); }


	
		protected otString			mTitle;
		protected otString			mSubtitle;
		protected otString			mNote;
		protected otString			mCaption;
		protected otImage			mIcon;
		protected RCDisplayableGroup	mParentGroup;
		protected bool				mIsIconACoverImg;

		IRCDisplayableGroup IRCDisplayable.GetParentGroup()
		{
			return GetParentGroup();
		}

		public RCDisplayable()
		{
			mTitle = null;
			mNote = null;
			mCaption = null;
			mIcon = null;
			mIsIconACoverImg = false;
	
			mSubtitle = null;
			mParentGroup = null;
		}
	
		public virtual otString GetTitle()
		{
			return mTitle;
		}
	
		public virtual void SetTitle(string title)
		{
			mTitle = null;
			mTitle = otString.CreateString(title);
		}
		
		public virtual otString GetSubtitle()
		{
			return mSubtitle;
		}

		public virtual void SetSubtitle(string subTitle)
		{
			mSubtitle = null;
			mSubtitle = otString.CreateString(subTitle);
		}

		public virtual otString GetCaption()
		{
			return mCaption;
		}
		
		public virtual otString GetNote()
		{
			return mNote;
		}
		
		public virtual void SetIcon(otImage icon, bool isCoverImg)
		{
			// The cover flag is only updated when the icon reference changes. Passing the same
			// icon again with a different flag keeps the old flag.
			if (mIcon != icon)
			{
				mIcon = null;
				mIcon = icon;
				mIsIconACoverImg = isCoverImg;
			}
		}
		
		public virtual bool IsIconACoverImg()
		{
			return mIsIconACoverImg;
		}
		
		public virtual otImage GetIcon()
		{
			return mIcon;
		}
		
		public virtual RCDisplayableGroup GetParentGroup()
		{
			return mParentGroup;
		}
		
		public virtual void SetParentGroup(RCDisplayableGroup group)
		{
			mParentGroup = group;
		}
		
		public virtual otMutableString GetDataStringForContentTab()
		{
			// The title key is always written first. Subtitle, caption and note are appended only
			// when they are not null, so a missing key on reading means the value was null.
			otMutableString		strData = otMutableString.CreateMutableString("RCDisplayableTitle:");
		
			strData.Append((string)mTitle);
		
			if (mSubtitle != null)
			{
				strData.Append("|RCDisplayableSubtitle:");
				strData.Append((string)mSubtitle);
			}
		
			if (mCaption != null)
			{
				strData.Append("|RCDisplayableCaption:");
				strData.Append((string)mCaption);
			}
		
			if (mNote != null)
			{
				strData.Append("|RCDisplayableNote:");
				strData.Append((string)mNote);
			}
		
			return strData;
		}
	
		public virtual void InitFromDataDictionary(otDictionary dataDict)
		{
			IString		title = dataDict.GetValueForKey("RCDisplayableTitle") as IString;
			IString		subTitle = dataDict.GetValueForKey("RCDisplayableSubtitle") as IString;
			IString		caption = dataDict.GetValueForKey("RCDisplayableCaption") as IString;
			IString		note = dataDict.GetValueForKey("RCDisplayableNote") as IString;
		
			// Title and subtitle are overwritten only when present, so absent keys keep the
			// current values.
			if (title != null)
			{
				SetTitle(title.ToPlatformString());
			}
		
			if (subTitle != null)
			{
				SetSubtitle(subTitle.ToPlatformString());
			}

			// Note and caption are cleared first, so an absent key leaves them null and does not
			// keep an earlier value.
			mNote = null;
			if (note != null)
			{
				mNote = note.ToOTString();
			}
	
			mCaption = null;
			if (caption != null)
			{
				mCaption = caption.ToOTString();
			}
		}
	}
}
