using System;
using core.sybeTor.location;
using core.talleVia.json;
using core.talleVia.types;
using core.talleVia.exception;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.sybeTor.library;
using core.sybeTor.bibleInfo;

namespace core.sybeTor.util {
	/// <summary> The otLocationRange class is the implementation of the ILocationRange interface.
	/// </summary>
	/// <seealso cref="ILocationRange">
	/// </seealso>
	internal class otLocationRange : otObject, ILocationRange, IJsonSerializable {
		#region ILocationRange implementation
		/// <summary>
		/// The interface members forward to the virtual getters, so a subclass that overrides them
		/// also changes what the interface returns.
		/// </summary>
		IDocumentLocation ILocationRange.GetStartLocation() {
			return GetStartLocation();
		}
		IDocumentLocation ILocationRange.GetEndLocation() {
			return GetEndLocation();
		}
		string ILocationRange.GetTitleFromRange() {
			// The title is the verse text, then one space, then the document title. The space is
			// added only when both parts exist. If either location is null, the result is an empty
			// string.
			otDocumentLocation vStart = GetStartLocation();
			otDocumentLocation vEnd = GetEndLocation();
			System.Text.StringBuilder vRet = new System.Text.StringBuilder();

			if ((vStart != null) && (vEnd != null)) {
				otVerseLocation start = vStart.CreateVerseLocation();
				otVerseLocation end = vEnd.CreateVerseLocation();

				if ((start != null) && (end != null)) {
					vRet.Append(otVerseRange.GetStringForRange(start, end, true));
				} else if ((start != null) || (end != null)) {
					vRet.Append((start != null) ? start.GetFormattedString() : end.GetFormattedString());
				}

				// The document is looked up by the start location's product id only. Bibles show
				// the abbreviated title; other documents show the full title.
				otDocument document = otLibrary.Instance().GetDocumentFromProductId(vStart.GetProductId());
				if (document != null) {
					if (vRet.Length > 0) {
						vRet.Append(" ");
					}
					vRet.Append(document.IsBible() ? document.GetAbbreviatedTitle() : document.GetTitle());
				}
			}
			return vRet.ToString();
		}

		#endregion
		private void convHelper() {
		}

		/// <summary> Construct an otLocationRange that starts at an empty document location and has no end.
		/// </summary>
		public otLocationRange() {
			// The start is a zero location and there is no end, so IsInRange accepts every
			// location that compares at or after that start.
			mStart = new otEPubLocation(0L, 0L, 0L);
			mEnd = null;
		}
		/// <summary> Construct an otLocationRange with copies of the given start and end locations.
		/// </summary>
		public otLocationRange(otDocumentLocation start, otDocumentLocation end) {
			mStart = otDocumentLocation.CreateFromCopy(start);
			mEnd = otDocumentLocation.CreateFromCopy(end);
		}
		/// <summary> Construct an otLocationRange using bible references for the start and the end.
		/// </summary>
		/// <param name="startBook">number of the book where the range starts</param>
		/// <param name="startChapter">number of the chapter where the range starts</param>
		/// <param name="startVerse">number of the verse where the range starts</param>
		/// <param name="endBook">number of the book where the range ends</param>
		/// <param name="endChapter">number of the chapter where the range ends</param>
		/// <param name="endVerse">number of the verse where the range ends</param>
		public otLocationRange(int startBook, int startChapter, int startVerse, int endBook, int endChapter, int endVerse) {
			mStart = new otVerseLocation(startBook, startChapter, startVerse);
			mEnd = new otVerseLocation(endBook, endChapter, endVerse);
		}
		/// <summary> Construct an otLocationRange using a single bible reference.
		/// There is no end reference, so the range holds a single location.
		/// </summary>
		/// <param name="book">number of the book</param>
		/// <param name="chapter">number of the chapter</param>
		/// <param name="verse">number of the verse</param>
		public otLocationRange(int book, int chapter, int verse) {
			mStart = new otVerseLocation(book, chapter, verse);
			mEnd = null;
		}
		/// <returns> the start location </returns>
		public virtual otDocumentLocation GetStartLocation() {
			return mStart;
		}
		/// <returns> the end location </returns>
		public virtual otDocumentLocation GetEndLocation() {
			return mEnd;
		}
		public virtual void Copy(otLocationRange range) {
			//we're just going to let the objects go here, hopefully the GC will pick them up
			mStart = null;
			mEnd = null;

			// The end stays null when the source has none, so a copied single-location range stays
			// open-ended.
			mStart = otDocumentLocation.CreateFromCopy(range.GetStartLocation());
			if (range.GetEndLocation() != null) {
				mEnd = otDocumentLocation.CreateFromCopy(range.GetEndLocation());
			}
		}

		/// <summary>
		/// Gets the formatted string like this:  "Genesis Chapter 1 - Revelations Chapter 22"
		/// or for abbreviated (shorter)  "Gn 1 - Rv 22"
		/// </summary>
		public virtual otString GetFormattedVerseString(bool longTitles) {
			// This flag is always false, so longTitles only affects the cross-book branch and the
			// single-location branch.
			bool bUseShortForm = false;
			otMutableString s = otMutableString.CreateMutableString();
			otVerseLocation vStart = null;
			otVerseLocation vEnd = null;

			if (mStart != null) {
				vStart = mStart.CreateVerseLocation();
			}
			if (mEnd != null) {
				vEnd = mEnd.CreateVerseLocation();
			}

			// When start and end are equal, this falls through to the single-location branch
			// below.
			if (vStart != null && vEnd != null && !vStart.IsEqual(vEnd)) {
				//we have a range of verses (Start - End) otherwise we'll assume there is just a single verse passed

				int iStartBook = vStart.GetBook();
				int iStartChapter = vStart.GetChapter();
				int iStartVerse = vStart.GetVerse();

				int iEndBook = vEnd.GetBook();
				int iEndChapter = vEnd.GetChapter();
				int iEndVerse = vEnd.GetVerse();

				var bDiffBook = iStartBook != iEndBook;
				var bDiffChapter = iStartChapter != iEndChapter;
				var bSameVerse = iStartVerse == iEndVerse;	// usually "Genesis 1:1-3" but is "Genesis 1" if range is 1-200

				if (bDiffBook) {
					s.Append(vStart.GetFormattedString(longTitles));
					s.Append(" - ");
					s.Append(vEnd.GetFormattedString(longTitles));
				} else if (bDiffChapter) {
					s.Append(otBibleInfo.GetShortBookName(iStartBook, bUseShortForm));
					s.Append(" ");
					s.Append(otBibleInfo.GetFormattedVerseNumber(iStartChapter, bUseShortForm));
					if (iStartChapter < 200) {
						s.Append(":");
						s.Append(otBibleInfo.GetFormattedVerseNumber(iStartVerse, bUseShortForm));
					}
					s.Append(" - ");
					s.Append(otBibleInfo.GetFormattedVerseNumber(iEndChapter, bUseShortForm));
					if (iEndVerse < 200) {
						s.Append(":");
						s.Append(otBibleInfo.GetFormattedVerseNumber(iEndVerse, bUseShortForm));
					}
				} else if (!bSameVerse) {
					s.Append(otBibleInfo.GetShortBookName(iStartBook, bUseShortForm));
					s.Append(" ");
					s.Append(otBibleInfo.GetFormattedVerseNumber(iStartChapter, bUseShortForm));
					if (iEndVerse < 200) {
						s.Append(":");
						s.Append(otBibleInfo.GetFormattedVerseNumber(iStartVerse, bUseShortForm));
						s.Append("-");
						s.Append(otBibleInfo.GetFormattedVerseNumber(iEndVerse, bUseShortForm));	// needed in case of 1-200, only thing we add
					}
				}
			} else if (vStart != null) {
				s.Append(vStart.GetFormattedString(longTitles));
			}

			vStart = null;
			vEnd = null;

			otString ret = s.ToOTString();
			s = null;
			return (ret);
		}

		public virtual otString GetFormattedVerseString() {
			return (GetFormattedVerseString(false));
		}

		/// <summary>
		/// Both ends of the range are inclusive. With no end, the range is open-ended. With no
		/// start, nothing is in range. Each location is cast to otSortable, so a location type that
		/// does not implement it throws InvalidCastException.
		/// </summary>
		public virtual bool IsInRange(otDocumentLocation location) {
			bool ret;
			if (location == null) {
				throw new otArgumentNullException("location"); ;
			}
			if (mStart != null && mEnd != null) {
				var locAsSortable = (otSortable)location;
				var startAsSortable = (otSortable)mStart;
				var endAsSortable = (otSortable)mEnd;

				ret = (((locAsSortable.CompareToObject(startAsSortable)) >= 0) && ((locAsSortable.CompareToObject(endAsSortable)) <= 0));
			} else if (mStart != null) {
				ret = (((otSortable)location).CompareToObject((otSortable)mStart) >= 0);
			} else {
				ret = false;
			}
			return (ret);
		}


		/// <summary>
		/// Returns null when "start" is missing or cannot be parsed. A missing or unparsable "end"
		/// gives a range with a null end. ToJsonValue writes only the keys that are present, so a
		/// null end survives a round trip.
		/// </summary>
		public static otLocationRange TryCreateFromJson(IJsonObject jsonObject) {
			IJsonObject start = jsonObject.GetObject("start");
			IJsonObject end = jsonObject.GetObject("end");

			if (start == null) {
				return null;
			}
			otDocumentLocation startLocation = null;
			otDocumentLocation endLocation = null;
			startLocation = otDocumentLocation.TryCreateFromJson(start);
			if (end != null) {
				endLocation = otDocumentLocation.TryCreateFromJson(end);
			}

			if (startLocation == null) {
				endLocation = null;
				return null;
			}

			otLocationRange ret = new otLocationRange(startLocation, endLocation);
			endLocation = null;
			startLocation = null;

			return ret;
		}

		public virtual IJsonValue ToJsonValue() {
			IJsonObject ret = otJsonUtility.CreateObject();

			if (mStart != null) {
				ret.AddValue("start", mStart.ToJsonValue());
			}
			if (mEnd != null) {
				ret.AddValue("end", mEnd.ToJsonValue());
			}

			return ret;
		}

		protected otDocumentLocation mStart;
		protected otDocumentLocation mEnd;
	}
}
