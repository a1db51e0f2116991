/*
 * Represents one search hit in an EPUB product. It holds a list of word-level result locations and
 * takes the first one as the hit's location, verse, word location and chapter:verse text.
 * VerseLocationHit is set from outside and drives the Bible-oriented properties, which turn its
 * book number into group flags. The HTML fragment is built from the word hits on first request and
 * then cached. mLock guards both the cache and the hit list. The HTMLFragment property returns
 * whatever is cached and starts a background build, which publishes its result through SetProperty
 * under the name "HTMLFragment".
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.ePub.index
{
	internal class otEPubSearchHit : otObject, IEPubSearchHit
	{
		private string _htmlFragment;
		private string _groupTitle;
		
		public IVerseLocation VerseLocationHit { get; set; }
		public bool IsBibleHit { get { return VerseLocationHit != null; } }
		public bool HasLocation { get { return GetLocationForHit() != null; } }

		public string ChapterVerse
		{
			get
			{
				var wordLocationHit = GetWordLocationForHit();
				if (wordLocationHit == null) return null;
				var verseLoc = wordLocationHit.CreateVerseLocation();
				// Null when there is no word location, or the verse is empty or uses a special
				// book or chapter mapping; otherwise chapter 3, verse 16 gives "3:16".
				if (verseLoc == null || verseLoc.IsEmpty() || verseLoc.IsSpecialBookMapping() || verseLoc.IsSpecialChapterMapping()) return null;
				return verseLoc.GetChapter() + ":" + verseLoc.GetVerse();
			}
		}
		
		public string HTMLFragment
		{
			get
			{
				var frag = _htmlFragment;
				// While the value is blank, the getter returns it at once and starts a task that
				// computes the fragment and stores it with SetProperty; every read made before the
				// task finishes starts another task.
				if (string.IsNullOrWhiteSpace(frag))
				{
					//trigger computation of result text
					Task.Run(() =>
					{
						return this.SetProperty(ref _htmlFragment, (string)GetHTMLFragmentForHit(), "HTMLFragment");
					});
				}
				return frag;
			}
		}

		public BibleCanonicalGroup CanonicalGroup
		{
			get
			{
				// Hits without a verse location fall into Unknown.
				if (VerseLocationHit == null) return BibleCanonicalGroup.Unknown;
				var canonicalGroup = BibleCanonicalGroup.Unknown;
				int whichBook = VerseLocationHit.GetBook();
				// The otBibleInfo checks set at most one of OldTestament, NewTestament or
				// Deuterocanonical, and the range tests below then add flags: book 19 gains
				// EntireBible, Wisdom and Psalms; book 45 gains EntireBible, AllEpistles and
				// PaulineEpistles; books 67 to 199 gain only EntireBible.
				if (bibleInfo.otBibleInfo.IsSybeTor(whichBook)) { canonicalGroup = BibleCanonicalGroup.OldTestament; }
				else if (bibleInfo.otBibleInfo.IsNTBook(whichBook)) { canonicalGroup = BibleCanonicalGroup.NewTestament; }
				else if (bibleInfo.otBibleInfo.IsApocryphaBook(whichBook)) { canonicalGroup = BibleCanonicalGroup.Deuterocanonical; }

				if (1 <= whichBook && whichBook <= 199) canonicalGroup |= BibleCanonicalGroup.EntireBible;

				if (1 <= whichBook && whichBook <= 5) canonicalGroup |= BibleCanonicalGroup.Law;
				if (6 <= whichBook && whichBook <= 17) canonicalGroup |= BibleCanonicalGroup.History;
				if (18 <= whichBook && whichBook <= 22) canonicalGroup |= BibleCanonicalGroup.Wisdom;
				if (19 == whichBook) canonicalGroup |= BibleCanonicalGroup.Psalms;
				if (23 <= whichBook && whichBook <= 39) canonicalGroup |= BibleCanonicalGroup.Prophets;
				if (40 <= whichBook && whichBook <= 43) canonicalGroup |= BibleCanonicalGroup.Gospels;
				if (44 == whichBook) canonicalGroup |= BibleCanonicalGroup.Acts;
				if (45 <= whichBook && whichBook <= 57) canonicalGroup |= BibleCanonicalGroup.AllEpistles | BibleCanonicalGroup.PaulineEpistles;
				if (58 <= whichBook && whichBook <= 65) canonicalGroup |= BibleCanonicalGroup.AllEpistles;
				if (66 == whichBook) canonicalGroup |= BibleCanonicalGroup.Revelation;

				return canonicalGroup;
			}
		}

		public string GroupTitle
		{
			// Returns "&nbsp;" when no title is set, so the result is never null.
			get { return _groupTitle ?? "&nbsp;"; }
			set { _groupTitle = value; }
		}

		public int BookNumber
		{
			get
			{
				// Non-Bible hits report int.MaxValue, so ordering by book number puts them after
				// every real book.
				if (VerseLocationHit == null)  return int.MaxValue;
				return VerseLocationHit.GetBook();
			}
		}



		/// <summary>
		/// The cache filled by GetHTMLFragmentForHit under mLock; it is separate from
		/// _htmlFragment, which backs the HTMLFragment property.
		/// </summary>
		protected string mHTMLFragmentForHit;
		protected long mProductId;

		protected otMutableArray<otEPubSearchResultLocation> mSearchWordHits;

		protected otThreadMutex mLock;
		#region IEPubSearchHit implementation
		public IEnumerable<otEPubSearchResultLocation> GetWordLocations()
		{
			lock (mLock)
			{
				// Returns the stored list itself, or a new empty array when no hits have been set;
				// the lock covers only the read of the field, not the caller's enumeration.
				return mSearchWordHits ?? new otArray<otEPubSearchResultLocation>();
			}
		}
		#endregion

		private void convHelper() {
		}
		public otEPubSearchHit(long productId)
		{
			mProductId = productId;
			mHTMLFragmentForHit = null;
			mLock = new otThreadMutex();
			mSearchWordHits = null;
		}

		public virtual otEPubSearchResultLocation GetLocationForHit()
		{
			otEPubSearchResultLocation retVal = null;
			lock (mLock)
			{
				var searchWordHits = mSearchWordHits;
				if (searchWordHits != null && searchWordHits.Length() > 0)
				{
					// The hit's location is the first element in the list's current order, and a
					// sorting GetWordHitsInHit call can change which element that is.
					retVal = searchWordHits.GetAt(0);
				}
			}
			return retVal;
		}

		public virtual otVerseLocation GetVerseLocationForHit()
		{
			otEPubSearchResultLocation locationHit = GetLocationForHit();
			if (locationHit != null) return locationHit.CreateVerseLocation();
			return null;
		}

		public virtual otEPubWordLocation GetWordLocationForHit()
		{
			otEPubSearchResultLocation locationHit = GetLocationForHit();
			if (locationHit != null) return locationHit.CreateWordLocation();
			return null;
		}

		public virtual otMutableString GetFormattedVerseLocationString()
		{
			otMutableString outString = otMutableString.CreateMutableString();
			otVerseLocation verseLocation = GetVerseLocationForHit();
			if (verseLocation != null)
			{
				outString.Strcpy(verseLocation.GetFormattedString());
			}

			return outString;
		}

		public virtual void SetWordHitsInHit(otArray<otEPubSearchResultLocation> hits)
		{
			lock (mLock)
			{
				mSearchWordHits = null;
				// Replaces any previous list with a mutable array built from hits;
				// AppendWordHitsInHit later adds to this array, so this method must be called
				// first.
				mSearchWordHits = hits.CopyToMutableArray<otEPubSearchResultLocation>();
			}
		}

		public virtual void AppendWordHitsInHit(otArray<otEPubSearchResultLocation> hits)
		{
			lock (mLock)
			{
				// Only objects not already in the list are added.
				mSearchWordHits.AddUniqueObjectsFromArray(hits);
			}
		}


		public virtual otArray<otEPubSearchResultLocation> GetWordHitsInHit()
		{
			return GetWordHitsInHit(true);
		}

		public virtual otArray<otEPubSearchResultLocation> GetWordHitsInHit(bool sorted)
		{
			otArray<otEPubSearchResultLocation> retVal = null;
			lock (mLock)
			{
				// The stored list is sorted in place under the lock, and that same list is
				// returned; the parameterless overload always asks for sorting.
				if (sorted) mSearchWordHits.SortMostlySortedArray();
				retVal = mSearchWordHits;
			}
			return retVal;
		}

		public virtual bool HasCachedHTMLFragmentForHit()
		{
			bool retVal = false;
			lock (mLock)
			{
				// A cached empty string counts as cached here, while GetHTMLFragmentForHit treats
				// it as missing and rebuilds it.
				retVal = (mHTMLFragmentForHit != null);
			}
			return retVal;
		}

		public virtual string GetHTMLFragmentForHit()
		{
			// Fast path without the lock; otherwise the value is checked again under mLock, so
			// concurrent callers build the fragment once.
			if (mHTMLFragmentForHit != null && mHTMLFragmentForHit.Length > 0) return mHTMLFragmentForHit;

			lock (mLock)
			{
				if (mHTMLFragmentForHit == null || mHTMLFragmentForHit.Length == 0)
				{
					mHTMLFragmentForHit = ePub.contentParsing.writers.otSearchHitFragment.Create(mSearchWordHits);
				}
			}
			return mHTMLFragmentForHit;
		}

		public virtual long GetProductId()
		{
			return mProductId;
		}
	};
}
