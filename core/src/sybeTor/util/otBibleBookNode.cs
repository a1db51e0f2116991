using core.talleVia.prideDexs;
using core.talleVia.util;

namespace core.sybeTor.util
{
	/// <summary>
	/// otBibleBookNode is used to build a tree for parsing bible references
	/// </summary>
	internal class otBibleBookNode : otObject
	{
		private bool mValid;
		private char mTheChar;
		private bool mCapitalize;
		private int mBook;
		private otMutableArray<otObject> mBibleBookNodes;

		private void convHelper()
		{
		}

		public otBibleBookNode(char ch, bool valid, bool capitalize, int book) :base()
		{
			mTheChar = ch;
			mValid = valid;
			mCapitalize = capitalize;
			mBook = book;

			mBibleBookNodes = new otMutableArray<otObject>();
		}

		public virtual bool IsValid()
		{
			return mValid;
		}

		public virtual char GetTheChar()
		{
			return mTheChar;
		}

		public virtual int GetBook()
		{
			return mBook;
		}

		public virtual void SetValid(bool value)
		{
			mValid = value;
		}

		public virtual void SetBook(int book)
		{
			mBook = book;
		}

		public virtual void AddNode(otBibleBookNode node)
		{
			mBibleBookNodes.Append(node);
			// The child list is re-sorted after each add, which GetNode's binary search relies on.
			mBibleBookNodes.Sort();
		}

		public override bool CanCompare(otSortable toObject, string attributeNameRef)
		{
            return ((toObject is otBibleBookNode) && attributeNameRef == null);
		}

        public override long CompareToObject(otSortable other)
        {
            return CompareToObject(other, null);
        }

        public override long CompareToObject(otSortable other, string attributeNameRef)
		{
			// This assumes the other node is an otBibleBookNode, as CanCompare requires.
			otBibleBookNode bookNode = other as otBibleBookNode;

			if (mTheChar > bookNode.GetTheChar())
			{
				return 1;
			}
			else
			{
				if (mTheChar < bookNode.GetTheChar())
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
		}

        /// <summary>
        /// compare the character passed in with the bibleBookNode
        /// 
        /// Return zero if the two objects are equal, -1 if ch is less then 
        /// BookNode and 1 if the object is greater.
        /// </summary>
        /// <param name="ch"> </param>
        /// <param name="obj"> </param>
        /// <returns> </returns>
        public virtual int compare(char ch, object obj)
		{
			otBibleBookNode bibleBookNode = (otBibleBookNode)obj;

			// Folds only A-Z to lowercase, so lookups match names regardless of case. Non-ASCII
			// letters are not folded.
			if ((ch >= 'A' && ch <= 'Z'))
			{
				ch = (char)(ch + ('a' - 'A'));
			}

			if (ch > bibleBookNode.GetTheChar())
			{
				return 1;
			}
			else
			{
				if (ch < bibleBookNode.GetTheChar())
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
		}

		public virtual otBibleBookNode GetNode(char ch)
		{
			if (mBibleBookNodes.Length() == 0)
			{
				return null;
			}

			int mid;
			// The first and last children are checked up front. The loop below only tests strictly
			// interior indices, so without these checks the ends would never match.
			int currpos = compare(ch, mBibleBookNodes.GetAt(0));

			if (currpos == -1)
			{
				return null;
			}

			if (currpos == 0)
			{
				return (otBibleBookNode)mBibleBookNodes.GetAt(0);
			}

			currpos = compare(ch, mBibleBookNodes.GetAt(mBibleBookNodes.Length() - 1));

			if (currpos == 1)
			{
				return null;
			}

			if (currpos == 0)
			{
				return (otBibleBookNode)mBibleBookNodes.GetAt(mBibleBookNodes.Length() - 1);
			}

			int first_selection = 0;
			int last_selection = mBibleBookNodes.Length() - 1;

			// binary search over the sorted child nodes..
			while ((last_selection - first_selection) > 1)
			{
				mid = (first_selection + last_selection) >> 1;

				currpos = compare(ch, mBibleBookNodes.GetAt(mid));

				if (currpos == 0)
				{
					return (otBibleBookNode)mBibleBookNodes.GetAt(mid);
				}

				// we're past our number, so drop below the midway point.
				if (currpos <= 0)
				{
					last_selection = mid;
				}
				else
				{
					// we're not far enough, so go right of the middle.
					first_selection = mid;
				}
			}

			return null;
		}
	}
}
