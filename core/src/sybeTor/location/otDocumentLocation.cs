/*
 * Represents a position in a document, identified by a product id, that can be expressed in three
 * forms: a verse, a physical EPUB location (file index plus offset) and a word location (block
 * plus word count). Subclasses supply the abstract Create* and Set* members. The base methods
 * build titles, share links, spine ids, ordering and JSON from whichever forms are available.
 * Title lookups try a verse first and otherwise use the table of contents of the product's main
 * EPUB, resolved through otLibrary. The async methods run the same synchronous work inside
 * Task.Run, and TryCreateFromJson and ToJsonValue read and write the same JSON keys.
 */
using System;
using System.Threading.Tasks;

using core.sybeTor.bibleInfo;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.sybeTor.navigation;
using core.sybeTor.util;
using core.talleVia.exception;
using core.talleVia.json;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.location
{
	/// <summary>
	/// Abstract class for reading and writing documents
	/// </summary>
	internal abstract class otDocumentLocation :
			otObject, IDocumentLocation, IJsonSerializable
	{
        /// <summary>
        /// Formats with full book names, because _getTitle(false) passes true as useFullBookName.
        /// </summary>
        public string Title
        {
            get
            {
                return this._getTitle(false);
            }
        }

        /// <summary>
        /// Formats with abbreviated book names, because GetShortTitle calls _getTitle(true).
        /// </summary>
        public string ShortTitle
        {
            get
            {
                return GetShortTitle();
            }
        }

        /// <summary>
        /// The explicit interface property forwards to the virtual GetProductId and SetProductId,
        /// so any subclass override also applies through the interface.
        /// </summary>
        long IDocumentLocation.ProductID 
        {
            get
            {
                return GetProductId();
            }
            set 
            {
                SetProductId(value);
            }
        }	
        
        /// <summary>
        /// Key used to look up the document and its main EPUB in otLibrary; ToJsonValue writes
        /// productId and the physical and word forms only when this is above zero.
        /// </summary>
        protected long mProductId;
		/// <summary>
		/// Optional anchor; while non-null, IsSelectable returns false, and GetSelector returns the
		/// text after '#'.
		/// </summary>
		protected otString mAnchor;

		public abstract bool IsEmpty ();

		/// <summary>
		/// Each Create* method returns this location in that form, or null; the callers below treat
		/// null as "form not available" and try another form.
		/// </summary>
		public abstract otVerseLocation CreateVerseLocation ();
		public abstract otPhysicalLocation CreatePhysicalLocation ();
		public abstract otEPubWordLocation CreateWordLocation ();

		/// <summary>
		/// The Set* methods attach another form to this location; TryCreateFromJson uses them to
		/// merge the word and verse parts it reads into the object built first.
		/// </summary>
		public abstract void SetWordLocation(otEPubWordLocation wordLocation);
		public abstract void SetVerseLocation(otVerseLocation verseLocation);
		public abstract void SetPhysicalLocation(otPhysicalLocation physicalLocation);

		/// <summary>
		/// These explicit interface versions call Create* directly and bypass the virtual Get*
		/// overrides below.
		/// </summary>
		IVerseLocation IDocumentLocation.GetVerseLocation()
		{
			return this.CreateVerseLocation ();
		}

		IEPubWordLocation IDocumentLocation.GetWordLocation()
		{
			return this.CreateWordLocation ();
		}
				
		/// <summary>
		/// By default each Get* method returns the matching Create* result; subclasses may override
		/// them.
		/// </summary>
		public virtual otVerseLocation GetVerseLocation()
		{
			return this.CreateVerseLocation ();
		}

		public virtual otPhysicalLocation GetPhysicalLocation ()
		{
			return this.CreatePhysicalLocation ();
		}

		public virtual otEPubWordLocation GetWordLocation ()
		{
			return this.CreateWordLocation ();
		}

		/// <summary>
		/// With atWholeVerse set, the word location is widened to its whole verse through the bible
		/// info of the product's main EPUB. Unlike _getTitle, an empty verse location also falls
		/// through to the table-of-contents title.
		/// </summary>
		public Task<string> GetTitleForLocationAsync(bool useFullBookName, bool atWholeVerse)
		{
			return Task.Run (()=>{
				
				otVerseLocation verseLoc = null;
				if (!atWholeVerse)
				{
					verseLoc = this.CreateVerseLocation ();
				}
				else
				{
					otEPubWordLocation wordLocation = this.CreateWordLocation ();
					if (wordLocation!=null)
					{
						otEPubResource epubResource = otLibrary.Instance ().GetMainEPubFromProductId (this.GetProductId ());
						if (epubResource!=null)
						{
							otEPubBibleInfo bibleInfo = epubResource.GetVerseData ();
							if (bibleInfo != null)
							{
								verseLoc = bibleInfo.GetWholeVerseFromWordLocation (wordLocation) ?? this.CreateVerseLocation ();
							}
						}
					}
					// This covers the cases where there is no word location, no EPUB resource, no
					// bible info, or no whole verse was found.
					verseLoc = verseLoc ?? this.CreateVerseLocation ();
				}
				if (verseLoc != null && !verseLoc.IsEmpty())
				{
					return (string)verseLoc.GetFormattedString (useFullBookName);
				}
				return this.GetTitleForNonVerseLocation();
			});
		}

		public Task<string> GetShortTitleAsync()
		{
			return Task.Run (()=>{
				return this.GetShortTitle ();
			});
		}

		/// <summary>
		/// Gets the short title for the location (ex.: Psalm 71, Joshua 1:3)
		/// Short being defined by abbreviated book titles
		/// </summary>
		/// <returns>The short title.</returns>
		public string GetShortTitle()
		{
			return this._getTitle (true);
		}

		/// <summary>
		/// The flag is inverted before it reaches GetFormattedString. Any non-null verse location
		/// is formatted, even an empty one.
		/// </summary>
		private string _getTitle(bool @short = false)
		{
			otVerseLocation verseLoc = this.CreateVerseLocation ();
			if (verseLoc != null)
			{
				return verseLoc.GetFormattedString (!@short);
			}
			return this.GetTitleForNonVerseLocation();
		}

		/// <summary>
		/// Returns an empty string when the document, the table of contents, the word location or
		/// its EPUB location cannot be resolved.
		/// </summary>
		private string GetTitleForNonVerseLocation ()
		{
			otDocument doc = otLibrary.Instance ().GetDocumentFromProductId (this.GetProductId ());
			if (doc == null)
			{
				return string.Empty;
			}
			otEPubResource resource = doc.GetMainEPubResource ();
			IDocumentNavigationNode tOCNavigation = resource.GetTOCNavigation ();
			if (tOCNavigation != null)
			{
				// Need to compare epub locations, not just epub file name
				// Updated to use chapter location from wordlocation

				otEPubWordLocation wordLocation = this.GetWordLocation ();
				if (wordLocation == null)
				{
					return string.Empty;
				}
				// A word in a spine other than "main" gets the resource's own title instead of a
				// table-of-contents entry.
				if ((string)wordLocation.GetEnclosingBlock().GetSpineId ()!="main")
				{
					return resource.GetTitle () ?? (otString)string.Empty;
				}
				otEPubLocation epubLoc = wordLocation.GetPhysicalLocationAsEPubLocation ();
				if (epubLoc==null)
				{
					return string.Empty;
				}
				// The table-of-contents entry is found by EPUB location; if there is no entry, the
				// result is an empty string.
				return tOCNavigation.GetTitleForLocation (epubLoc) ?? (otMutableString)string.Empty;
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds a short URL for the verse. The product id falls back in two steps: first to the
		/// last opened bible, then to the default bible for verse hyperlinks. For example, a verse
		/// with product -1, with a last opened bible of 0, ends up using the default bible's
		/// ProductId.
		/// </summary>
		public Task<string> GetLocationForShareAsync()
		{
			return Task.Run (()=>{
				otVerseLocation verseLoc = this.GetVerseLocation ();
				if (verseLoc != null)
				{
					long prodId = verseLoc.GetProductId ();
					if (prodId <= 0L)
					{
						prodId = otLibrary.Instance ().GetLastOpenedBibleProductId ();	
					}
					// This test is for exactly zero, so a negative id returned by
					// GetLastOpenedBibleProductId is kept.
					if (prodId == 0L)
					{
						prodId = otLibrary.Instance ().GetDefaultBibleForVerseHyperlinks ().ProductId;
					}
					int book = verseLoc.GetBook ();
					int chapter = verseLoc.GetChapter ();
					int verse = verseLoc.GetVerse ();
					ot_DeprecatedBookLocation loc = new ot_DeprecatedBookLocation (book, chapter, verse);
					loc.Set_DeprecatedDocId (prodId);
					return (string)(loc.GetShortURL (true) ?? (otMutableString)string.Empty);
				}
				return string.Empty;
			});
		}

		/// <summary>
		/// Returns the current spine id, used for cross spine persistant locations
		/// ex. main.xhtml, mn1.xhtml, notes.xhtml (for notes library)
		/// </summary>
		/// <returns>The spine identifier.</returns>
		string IDocumentLocation.GetSpineId()
		{
			// Returns an empty string when there is no physical EPUB location or no enclosing
			// block. A block without a spine id is reported as "main".
			otEPubLocation epubLoc = this.GetPhysicalLocationAsEPubLocation ();
			if (epubLoc == null)
			{
				return string.Empty;
			}
			otEPubBlockElement block = epubLoc.GetEnclosingBlock ();
			if (block == null)
			{
				return string.Empty;
			}
			return block.GetSpineId () ?? (otString)"main";
		}

		private void convHelper()
		{}
		

		/// <summary>
		/// Dispatches on the runtime type: the first matching cast among EPUB, verse and word
		/// location wins. Null input, or any other subclass, gives null.
		/// </summary>
		public static otDocumentLocation CreateFromCopy(otDocumentLocation original)
		{
			if (original == null)
			{
				return null;
			}
			otEPubLocation epubLoc = original as otEPubLocation;
			if (epubLoc != null)
			{
				return otEPubLocation.CreateFromCopy (epubLoc);
			}
			otVerseLocation verseLocOrig = original as otVerseLocation;
			if (verseLocOrig != null)
			{
				return otVerseLocation.CreateFromCopy (verseLocOrig);
			}
			otEPubWordLocation wordLocOrig = original as otEPubWordLocation;
			if (wordLocOrig != null)
			{
				return otEPubWordLocation.CreateFromCopy (wordLocOrig);
			}
			return null;
		}

		public otDocumentLocation (long productId)
		{
			this.mProductId = productId;
			this.mAnchor = null;
		}

		public virtual long GetProductId ()
		{
			return this.mProductId;
		}

        public virtual void SetProductId(long productId)
        {
            this.mProductId = productId;
        }

		public virtual otEPubLocation GetPhysicalLocationAsEPubLocation ()
		{
			return this.CreatePhysicalLocation () as otEPubLocation;
		}

		public virtual otString GetAnchor ()
		{
			return this.mAnchor;
		}

		public virtual otString GetSelector ()
		{
			// For example, an anchor of "page.xhtml#note3" yields "note3". An anchor without '#',
			// or one that does not split into two or more parts, is returned unchanged.
			if (this.mAnchor != null && this.mAnchor.IndexOf (0, '#') > -1 )
			{
				otArray<otString> parts = this.mAnchor.Explode ('#');
				if (parts.Length () > 1)
				{
					return parts.GetAt (1);
				}
			}
			return this.mAnchor;
		}

		public virtual void SetAnchor (otString anchor)
		{
			// Reassigns only when a different object is passed; the check compares references, not
			// content.
			if ((object)this.mAnchor != (object)anchor)
			{
				this.mAnchor = null;
				this.mAnchor = anchor;
			}
		}

		public virtual bool IsSelectable ()
		{
			return this.mAnchor == null;
		}

		/// <summary>
		/// Compares this location to another location.
		/// </summary>
		/// <returns>Less than zero, zero or greater than zero as this location comes before, at or after the other.</returns>
		/// <param name="otherLocation">Other location.</param>
		public virtual long CompareToLocation (otDocumentLocation otherLocation)
		{
			otEPubLocation myPhysical = this.GetPhysicalLocationAsEPubLocation ();
			otEPubLocation otherPhysical = otherLocation.GetPhysicalLocationAsEPubLocation ();
			if (myPhysical!=null && otherPhysical!=null)
			{
				return myPhysical.CompareToEPubLocation (otherPhysical);
			}
			otEPubWordLocation myWord = this.GetWordLocation();
			otEPubWordLocation otherWord = otherLocation.GetWordLocation ();
			if (myWord != null && otherWord != null)
			{
				return myWord.CompareToObject (otherWord);
			}
			otVerseLocation myVerse = this.GetVerseLocation ();
			otVerseLocation otherVerse = otherLocation.GetVerseLocation ();
			if (myVerse != null && otherVerse != null)
			{
				return myVerse.CompareToVerseLocation (otherVerse);
			}
			return 0L;
		}

		/// <summary>
		/// PERSISTANT CONSTRUCTOR - Constructor to populate a location from a persistant data
		/// </summary>
		public static otDocumentLocation TryCreateFromJson (IJsonObject jsonObject)
		{
				if (jsonObject == null)
				{
					return null;
				}

				IJsonPrimitive productIdPrim = jsonObject.GetValue ("productId") as IJsonPrimitive;
				IJsonObject jsonPhysical = jsonObject.GetObject ("physicalLocation");
				IJsonObject jsonWord = jsonObject.GetObject ("wordLocation");
				IJsonObject jsonVerse = jsonObject.GetObject ("verseLocation");
				// For example, an object holding only physicalLocation, with no productId and no
				// verseLocation, yields null; an object holding only verseLocation yields a verse
				// location with product 0.
				if (productIdPrim == null && (jsonPhysical != null || jsonWord != null) && jsonVerse == null)
				{
					return null;
				}

				otDocumentLocation ret = null;
				long prodId = 0L;
				if (productIdPrim != null)
				{
					prodId = productIdPrim.GetAsInt64 ();
				}
				if (jsonPhysical != null)
				{
					long fileIndex = jsonPhysical.GetAsInt64 ("fileIndex");
					long fileOffset = jsonPhysical.GetAsInt64 ("fileOffset");
					ret = otEPubLocation.CreateFromPhysicalLocation (prodId, fileIndex, fileOffset);
				}
				if (jsonWord != null)
				{
					int blockId = jsonWord.GetAsInt ("blockId");
					int wordId = jsonWord.GetAsInt ("wordId");
					otEPubWordLocation wordLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount (prodId, blockId, wordId);
				
					if (ret == null)
					{
						ret = wordLoc;
					}
					else
					{
						ret.SetWordLocation (wordLoc);
						wordLoc = null;
					}
				}
				if (jsonVerse != null)
				{
					int book = jsonVerse.GetAsInt ("book");
					int chapter = jsonVerse.GetAsInt ("chapter");
					int verse = jsonVerse.GetAsInt ("verse");
					otVerseLocation verseLoc = new otVerseLocation (prodId, book, chapter, verse, 0L);
					if (ret == null)
					{
						ret = verseLoc;
					}
					else
					{
						ret.SetVerseLocation (verseLoc);
						verseLoc = null;
					}
				}
				// An anchor is dropped when no location part was present to attach it to.
				string anchor = jsonObject.GetAsString ("anchor");
				if (anchor != null && ret != null)
				{
					otString anch = otString.CreateString (anchor);
					ret.SetAnchor (anch);
					anch = null;
				}
				return ret;
		}


		/// <summary>
		/// PERSISTANT CONVERTOR - To Json Object: Convert a location to a persistant data
		/// </summary>
		public virtual IJsonValue ToJsonValue()
		{
			IJsonObject root = otJsonUtility.CreateObject ();
			otString anchor = this.mAnchor;
			otVerseLocation verseLoc = this.CreateVerseLocation ();
			if (verseLoc != null)
			{
				IJsonObject verseJson = otJsonUtility.CreateObject ();
				verseJson.AddNumber ("book", (double)verseLoc.GetBook ());
				verseJson.AddNumber ("chapter", (double)verseLoc.GetChapter ());
				verseJson.AddNumber ("verse", (double)verseLoc.GetVerse ());
				root.AddObject ("verseLocation", verseJson);
				verseJson = null;
				if (anchor == null)
				{
					anchor = verseLoc.GetSelector ();
				}
			}
			verseLoc = null;
			// Search-result locations write a searchLocation object instead; this flag only gates
			// the wordLocation entry, while physicalLocation is still written for any product id
			// above zero.
			bool add_WordAndPhysical = true;
			otEPubSearchResultLocation searchLoc = this as otEPubSearchResultLocation;
			if (searchLoc != null)
			{			
				add_WordAndPhysical = false;
				IJsonObject searchJson = otJsonUtility.CreateObject ();
				searchJson.AddInt ("blockId", (int)searchLoc.GetBlockId ());
				searchJson.AddBoolean ("IsWordCountForVerse", searchLoc.IsWordCountForVerse());
				searchJson.AddInt ("wordCountInVerse", (int)searchLoc.GetSearchResultsWordCountInVerse ());
				searchJson.AddInt ("wordCountInBlock", (int)searchLoc.GetSearchResultsWordCountInBlock ());
				root.AddObject ("searchLocation", searchJson);
				searchJson = null;
			}

			if (this.mProductId > 0L)
			{
				root.AddInt64 ("productId", this.mProductId);
				otEPubLocation epubLoc = this.GetPhysicalLocationAsEPubLocation ();
				if (epubLoc != null)
				{
					IJsonObject jsonEpubLoc = otJsonUtility.CreateObject ();
					jsonEpubLoc.AddInt64 ("fileIndex", epubLoc.GetFileIndexInSpine ());
					jsonEpubLoc.AddInt64 ("fileOffset", epubLoc.GetFileOffset ());
					root.AddObject ("physicalLocation", jsonEpubLoc);
					jsonEpubLoc = null;
				}
			
				if (add_WordAndPhysical)
				{
					otEPubWordLocation wordLoc = this.CreateWordLocation();
					if (wordLoc != null)
					{
						IJsonObject jsonWordLoc = otJsonUtility.CreateObject ();
						jsonWordLoc.AddInt ("blockId", (int)wordLoc.GetBlockId ());
						// The word count is stored under "wordId", which is the key
						// TryCreateFromJson reads back into CreateWithBlockIdAndWordCount.
						jsonWordLoc.AddInt ("wordId", (int)wordLoc.GetWordCountInBlock ());
						root.AddObject ("wordLocation", jsonWordLoc);
						jsonWordLoc = null;
					
						if (anchor == null)
						{
							anchor = wordLoc.GetSelector ();
						}
					}
					wordLoc = null;
				}
			}

			if (anchor != null)
			{
				root.AddString ("anchor", anchor.ToPlatformString());
			}
			return root;
		}
	}
}
