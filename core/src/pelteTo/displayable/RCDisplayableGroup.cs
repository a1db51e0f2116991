/*
 * Holds an ordered list of displayable entries under a title and decides how many of them to show
 * when a more link is set. A limit of -1 means no limit. When a non-negative limit is set and
 * show-more is on, only limit+1 positions are visible, and the last of them is replaced by the
 * more link. The enumerator (through GetVisibleNumberInGroup and GetItemAtIndex) and
 * GroupedChildren both follow this rule. Items added through AddItem or PrependItem get this group
 * as their parent, and so does an attached more link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using core.talleVia.prideDexs.windows;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.pelteTo.displayable;
using JetBrains.Annotations;

namespace core.pelteTo.displayable
{
	internal class RCDisplayableGroup : otObject, IRCDisplayableGroup
    {
		protected otMutableArray<RCDisplayable>			mItems;
		protected otMutableString						mTitle;
		protected otString								mShortTitle;
		/// <summary>
		/// Starts at -1; the group only stores and returns this value and never derives it from the
		/// items.
		/// </summary>
		protected int									mSectionCount;
		protected RCMoreLink							mMoreLink;
		/// <summary>
		/// -1 means no limit, and a limit only hides items while mShowMoreIfApplicable is also
		/// true.
		/// </summary>
		protected int									mMaxItemsToShowBeforeShowingMore;
		protected bool									mShowMoreIfApplicable;

        #region Interface implementation

        /// <summary>
        /// Title of the content group
        /// </summary>
        public string Title
        {
            get { return (string)GetTitle();}
            set { SetTitle(value);}
        }

        /// <summary>
        /// All the items in this group
        /// </summary>
        public IList<IRCDisplayable> Children
        {
            // Builds a new list on each read, so adding to or removing from the returned list
            // leaves the group unchanged.
            get { return mItems.OfType<IRCDisplayable>().ToList(); }
            // Every element must be an RCDisplayable or the cast throws InvalidCastException
            // during ToArray; the whole array is replaced.
            set { mItems = new otMutableArray<RCDisplayable>(value.Cast<RCDisplayable>().ToArray(), value.Count);}
        }


        /// <summary>
        /// Show more indication through the ORManager
        /// </summary>
        /// <param name="showMore"></param>
        public void SetShowMore(bool showMore)
        {
            SetShowMoreIfApplicable(showMore);
        }


        public void SetMaxNumberOfItemsToShowBeforeShowingMore(int max, IRCMoreLink moreLink)
        {
            // The interface value must be an RCMoreLink or null, otherwise this cast throws.
            SetMaxNumberOfItemsToShowBeforeShowingMore(max, (RCMoreLink) moreLink);
        }

        /// <summary>
        /// Return children that have grouping taken into account
        /// </summary>
        public IEnumerable<IRCDisplayable> GroupedChildren
        {
            get
            {
                var numberInGroup = GetVisibleNumberInGroup();

                // We are grouping the children
                if(numberInGroup < Children.Count)
                {
                    // Example: limit 3, show-more on and 10 items gives a visible count of 4, so
                    // this returns items 0 to 2 followed by the more link, the same sequence the
                    // enumerator yields.
                    return Children.Take(numberInGroup - 1).Concat(new[] {GetMoreLink()});
                }
		
                // When nothing is hidden, the more link is asked to query this group; the flag
                // stops a nested read of this property from starting a second query while the
                // first one runs.
                if (!_isQueryingMore)
                {
                    _isQueryingMore = true;
                    var moreLink = GetMoreLink();
                    if (moreLink != null && moreLink.CanQueryForMoreContent())
                    {
                        moreLink.QueryForMoreContentInGroup(this);
                    }
                    _isQueryingMore = false;
                }

                // Children is read after the query, so it reflects any items the query removed.
                return Children;
            }
        }

        public int SectionCount {
			get { return GetSectionCount();}
		}
		
		/// <summary>
		/// Widens the int index to the long overload.
		/// </summary>
		IRCDisplayable IRCDisplayableGroup.GetItemAtIndex(int index) { return GetItemAtIndex(index);}

	    #endregion

        #region IEnumerable<IRCDisplayable>

        private bool _isQueryingMore;
        
        /// <summary>
        /// Get enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IRCDisplayable> GetEnumerator()
        {
            // The enumerator reads the group on every step instead of taking a snapshot, so it
            // sees items removed during enumeration and any change in the visible count.
            return new RCDisplayableGroupEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Enumerator implementation for RCDisplayableGroup
        /// </summary>
        private class RCDisplayableGroupEnumerator : IEnumerator<IRCDisplayable>
        {
            private RCDisplayableGroup _displayableGroup;

            #region Constructor

            public RCDisplayableGroupEnumerator(RCDisplayableGroup group)
            {
                if (group == null)
                {
                    throw new ArgumentNullException("group");
                }

                _displayableGroup = group;
            }
            #endregion

            #region IEnumerator implementation

            private int _index = -1;

            /// <summary>
            /// Clear pointer to instance
            /// </summary>
            public void Dispose()
            {
                // After this, every member throws InvalidOperationException through CheckAccess.
                _displayableGroup = null;
            }

            /// <summary>
            /// Move to the next element in the enumerable
            /// </summary>
            /// <returns></returns>
            public bool MoveNext()
            {
                CheckAccess();
                // Stops at the visible count, not the full count, so hidden items are never
                // reached, and the last visible index yields the more link when one is set.
                return ++_index < _displayableGroup.GetVisibleNumberInGroup();
            }

            /// <summary>
            /// Reset the enumerator
            /// </summary>
            public void Reset()
            {
                CheckAccess();
                // Back to -1, so the next MoveNext lands on index 0.
                _index = -1;
            }
            
            /// <summary>
            /// Return current item
            /// </summary>
            public IRCDisplayable Current
            {
                get
                {
                    CheckAccess();
                    return _displayableGroup.GetItemAtIndex(_index);
                }
            }

            object IEnumerator.Current { get { return Current; } }
            #endregion

            /// <summary>
            /// Check to ensure we are pointing to a valid instance
            /// </summary>
            private void CheckAccess()
            {
                if (_displayableGroup == null) throw new InvalidOperationException("Cannot access a disposed enumerable");
            }
        }

        #endregion

        #region Class extensions

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Managed elsewhere")]
		public override String ToString()
		{
            // Returns the title text, which is empty when the group was built with a null title.
            return Title;
		}
        #endregion

        #region Constructor

		public RCDisplayableGroup(String title) : base() {
			mTitle = otMutableString.CreateMutableString();
			mItems = new otMutableArray<RCDisplayable>();
			mMoreLink = null;
			
			mShortTitle = null;
			
			mSectionCount = -1;
			// With -1, nothing is hidden until SetMaxNumberOfItemsToShowBeforeShowingMore is
			// called with a non-negative value.
			mMaxItemsToShowBeforeShowingMore = -1;
			mShowMoreIfApplicable = false;
			// Runs after mTitle is created, because SetTitle writes into that existing string.
			SetTitle(title);
		}
		#endregion

		#region Private Functions

		private void convHelper() {
		}
		#endregion

		#region public virtual Functions

		public virtual otMutableString GetTitle() {
			return mTitle;
		}

		public virtual void SetTitle(String title) {
			// Clears first, so a null title leaves the title empty rather than keeping the old
			// text.
			mTitle.Clear();

		    if (title != null)
		    {
		        mTitle.Strcpy(title);
		    }
		}
		
		public virtual otString GetShortTitle() {
			return mShortTitle;
		}
		
		public virtual void SetShortTitle(String title) {
			mShortTitle = null;
			mShortTitle = otString.CreateString(title);
		}
		
		public virtual int GetVisibleNumberInGroup() {
			// Example with limit 3 and show-more on: 10 items give 4, and 5 items give 4, but 4
			// items give all 4, so a single extra item is shown instead of being replaced by the
			// link.
			if (mShowMoreIfApplicable && mMaxItemsToShowBeforeShowingMore >= 0 && mItems.Length() > mMaxItemsToShowBeforeShowingMore + 1)
				return mMaxItemsToShowBeforeShowingMore + 1;
			return mItems.Length();
		}

		public virtual int GetNumberInGroup() {
			return mItems.Length();
		}
		
		public virtual RCDisplayable GetItemAtIndex(long index) {
			// Uses the same condition as GetVisibleNumberInGroup and also needs a more link. Any
			// index at or past the limit returns the link, so with limit 3, index 3 is the link.
			// With no link set, the real item at that index is returned.
			if (mMoreLink != null && mShowMoreIfApplicable && mMaxItemsToShowBeforeShowingMore >= 0 && mItems.Length() > mMaxItemsToShowBeforeShowingMore + 1 && index >= mMaxItemsToShowBeforeShowingMore)
				return mMoreLink; // Show the more link instead
			return mItems.GetAt(index);
		}
		
		/// <summary>
		/// Add an item to the end of the RC Displayable group.
		/// </summary>
		/// <param name="item"></param>
		public virtual void AddItem(RCDisplayable item)
		{
            if (item == null)
            {
                return;
            }
			// Null items were skipped above; each item added here gets this group as its parent
			// before it is appended.
			item.SetParentGroup(this);
			mItems.Append(item);
		}
		
		public virtual void RemoveItemAtIndex(int index) {
			// Out-of-range indexes are ignored instead of throwing; the index counts positions in
			// the full list, not the visible one.
			if (mItems != null && index >= 0 && index < mItems.Length())
				mItems.RemoveAt(index);
		}
		
		public void AddItems<U>(otArray<U> items)
            where U : RCDisplayable
        {
			if (items == null)
				return;
			
			int len = items.Length();
			for (int i=0; i<len; i++) {
				// U derives from RCDisplayable, so this cast cannot fail, and null elements are
				// dropped by AddItem.
				RCDisplayable item = (RCDisplayable) items.GetAt(i);
				AddItem(item);
			}
		}
		
		public virtual void PrependItem(RCDisplayable item) {
            if (item == null)
            {
                return;
            }
			item.SetParentGroup(this);
			// Inserts at the front and shifts the existing items; like AddItem, it ignores null
			// and sets the parent.
			mItems.Prepend(item);
		}

		public virtual int GetIndexOfItem(RCDisplayable item)
		{
			return mItems.GetIndexOfInstance(item);
		}
		
		public virtual int GetSectionCount() {
			return mSectionCount;
		}

		public virtual void SetSectionCount(int count) {
			mSectionCount = count;
		}
		
		public virtual void SetMaxNumberOfItemsToShowBeforeShowingMore(int max, RCMoreLink moreLink) {
			// The limit is stored even when the link is unchanged; an identical link returns
			// early, so its parent is not set again.
			mMaxItemsToShowBeforeShowingMore = max;
			if (mMoreLink == moreLink)
				return;
			if (mMoreLink != null) {
				mMoreLink = null;
			}
			mMoreLink = moreLink;
			// A null link removes the more link, after which GetItemAtIndex returns real items at
			// every index.
			if (mMoreLink != null)
				mMoreLink.SetParentGroup(this);
		}
		
		public virtual RCMoreLink GetMoreLink() {
			return mMoreLink;
		}
		
		public virtual void SetShowMoreIfApplicable(bool showMore) {
			// Turning this off makes GetVisibleNumberInGroup return the full count, so all items
			// show.
			mShowMoreIfApplicable = showMore;
		}

		public virtual bool ShowMoreIfApplicable() {
			return mShowMoreIfApplicable;
		}
		
		public virtual bool QueryRequiredToShowMore() {
			// True when no limit is set or the group holds fewer items than the limit; for
			// example, limit 3 with 2 items gives true, and with 3 items gives false.
			if (mMaxItemsToShowBeforeShowingMore >= 0 && mItems.Length() >= mMaxItemsToShowBeforeShowingMore)
				return false;
			return true;
		}
		
		public virtual int MaxItemsBeforeMoreLink() {
			return mMaxItemsToShowBeforeShowingMore;
		}
		#endregion
	}
}
