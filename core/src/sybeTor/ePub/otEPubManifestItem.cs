/*
 * Represents one entry of an ePub manifest: its id, href, media type and owning product id. An
 * entry is built either from the attribute dictionary of an <item> tag or from explicit values.
 * The locating form of the href and the file's text are computed on first request under a shared
 * mutex and then reused. Block and offset queries are passed on to the product's main ePub, which
 * is found through the library singleton. Properties are read from the stored attributes, so
 * entries built from explicit values report none.
 */
namespace core.sybeTor.ePub
{
	using core.talleVia.types;
	using core.talleVia.prideDexs;
	using core.talleVia.util;
	using core.talleVia.thread;
	using core.talleVia.file;
	using core.sybeTor.library;
    using core.talleVia.logging;
	
	// MARK: otEPubManifestItem Class
	class otEPubManifestItem : otObject
	{
        protected otString mId;
        protected otString mHref;
        protected otString mMediaType;
        protected otString mHrefForLocating;
        protected bool mWrapImage;
        protected long mProductId;
        protected otString mFileContent;
        /// <summary>
        /// Guards the two lazily filled fields, mHrefForLocating and mFileContent, so that
        /// concurrent first calls compute each field only once.
        /// </summary>
        protected otThreadMutex mLock;
        /// <summary>
        /// Only the attribute-dictionary constructor sets this; the other constructors leave it
        /// null, so GetProperties returns null for those items.
        /// </summary>
        protected otDictionary mAttributes;
        internal static string TAG_NAME = "item";
        internal static string ATTRIBUTE_ID = "id";
        internal static string ATTRIBUTE_HREF = "href";
        internal static string ATTRIBUTE_MEDIA_TYPE = "media-type";
        internal static string ATTRIBUTE_FALLBACK = "fallback";
        internal static string ATTRIBUTE_PROPERTIES = "properties";
        internal static string ATTRIBUTE_MEDIA_OVERLAY = "media-overlay";
        internal static string PROPERTY_COVER_IMAGE = "cover-image";
        internal static string PROPERTY_MATHML = "mathml";
        internal static string PROPERTY_NAV = "nav";
        internal static string PROPERTY_REMOTE_RESOURCES = "remote-resources";
        internal static string PROPERTY_SCRIPTED = "scripted";
        internal static string PROPERTY_SVG = "svg";
        internal static string PROPERTY_SWITCH = "switch";
        private void convHelper()
		{
		}


		//This should be passed an attributes dictionary created by the
		//xml parser.   That dictionary shouldn't change.
		public otEPubManifestItem(otDictionary attributes, long productId)
		{
		    var id = attributes.GetValueForKey(ATTRIBUTE_ID) as otString;
		    var item_href = attributes.GetValueForKey(ATTRIBUTE_HREF) as otString;
		    var item_media_type = attributes.GetValueForKey(ATTRIBUTE_MEDIA_TYPE) as otString;
			
			var item_link = attributes.GetValueForKey(otString.StringWithWChars("link")) as otString;
			// Images are wrapped unless a link attribute is present and compares equal to "no"; a
			// missing attribute gives true.
			mWrapImage = item_link == null || !item_link.Equals("no", false);
		    // XML entities are decoded first and URL escapes second, so a percent sequence that
		    // was written as an XML entity is still URL-decoded.
		    var unescapethref = otStringUtilities.CreateStringByUnescapingEntitiesForURL(otStringUtilities.CreateStringByUnescapingEntitiesForXML(item_href));
			
			// The media type is not required, but a missing id or href stops parsing with an
			// exception.
			if (id == null || unescapethref == null)
				{
				throw new otEPubParsingException("Invalid <item> tag, missing id or href attributes");
				}
			mId = otString.CreateString(id);
			mHref = otString.CreateString(unescapethref);
			mMediaType = otString.CreateString(item_media_type);
			mLock = new otThreadMutex();
            unescapethref = null;
			mAttributes = attributes;
			
			mProductId = productId;
			mFileContent = null;
			mHrefForLocating = null;
		}
		
        
		public otEPubManifestItem(otString	identifier, otString href, otString	mediaType, long productId)
		{
			mId = otString.CreateString(identifier);
			mHref = otString.CreateString(href);
			mMediaType = otString.CreateString(mediaType);
			mHrefForLocating = null;
			mProductId = productId;
			mFileContent = null;
			mAttributes = null;
			mWrapImage = true;
			mLock = new otThreadMutex();
		}


        public otEPubManifestItem(string identifier, string href, string mediaType, long productId)
		{
			mId = otString.CreateString(identifier);
			mHref = otString.CreateString(href);
			mMediaType = otString.CreateString(mediaType);
			mHrefForLocating = null;
			mProductId = productId;
			mFileContent = null;
			mAttributes = null;
			mWrapImage = true;
			mLock = new otThreadMutex();
        }


		/// <summary>
		/// Two items are equal only when id, href, media type and product id all match; null or a
		/// different type gives false.
		/// </summary>
		public override bool IsEqual(otObject obj)
        {
			otEPubManifestItem item = obj as otEPubManifestItem;
			
            if (obj == null || !(obj is otEPubManifestItem))
            {
                return false;
            }
            
            return mId.IsEqual(item.GetID()) && mHref.IsEqual(item.GetHref()) && mMediaType.IsEqual(item.GetMediaType()) && mProductId == item.GetProductId();
        }


        /// <summary>
        /// Falls back to 0 when no main ePub is registered for the product.
        /// </summary>
        public virtual long GetFileOffsetForFirstBlockInItem()
		{
			otEPubResource ePub = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
			if (ePub != null)
			{
				return ePub.GetFileOffsetForFirstBlockInItem(this);
			}
			return 0;
        }
        
        
        public virtual otEPubBlockElement GetFirstBlockInItem()
		{
			otEPubResource ePub = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
			if (ePub != null)
			{
				return ePub.GetFirstBlockInItem(this);
			}
			return null;
        }


		public virtual otString GetID()
		{
        	return mId;
		}
		
		
		public virtual otString GetHref()
		{
    		return mHref;
		}


        public virtual bool ShouldWrapImage()
        {
            return mWrapImage;
        }


		/// <summary>
		/// The URL-unescaped href is built once under mLock and then returned from the cache.
		/// </summary>
		public virtual otString GetHrefWithFormatForLocating()
		{
			lock (mLock)
				{
				if (mHrefForLocating == null)
					{
					otMutableString unescapedHref = otStringUtilities.CreateStringByUnescapingEntitiesForURL(mHref.ToOTMutableString());
					mHrefForLocating = unescapedHref.ToOTString();
					unescapedHref = null;
					}
				}
			return mHrefForLocating;
		}
		
		
		public virtual otString GetMediaType()
		{
       		return mMediaType;
		}


		public virtual long GetProductId()
		{
            return mProductId;
		}


        /// <summary>
        /// Reads the file as UTF-8 once and keeps it. If no main ePub is found, the field stays
        /// null and the next call tries again.
        /// </summary>
        public virtual otString GetFileContents()
		{
			lock (mLock)
				{
				if (mFileContent == null)
					{
					otEPubResource ePub = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
					if (ePub != null)
						{
						otFile fileIO = ePub.GetFileForManifestItem(this);
                        mFileContent = fileIO.FileContentsAsUTF8().ToOTString();
						}
					}
				}
			return mFileContent;
		}


		/// <summary>
		/// Returns null when there are no stored attributes or no properties attribute. Otherwise
		/// it returns one entry per space-separated token, so "nav scripted" gives two entries.
		/// </summary>
		public virtual otArray<otString> GetProperties()
		{
			otMutableArray<otString> properties = null;
			if (mAttributes != null)
				{
                otString attrProps = mAttributes.GetValueForKey(ATTRIBUTE_PROPERTIES) as otString;
                otArray<otString> explodedProps = attrProps != null ? attrProps.Explode(' ') : null;
				if (explodedProps != null)
					{
					properties = new otMutableArray<otString>(explodedProps.Length(), 5);
					for (int i = 0; i < explodedProps.Length(); i++)
						{
						otString prop = explodedProps.GetAt(i);
						properties.Append(prop);
						}
					}				
				}
			return properties;
		}


		/// <summary>
		/// True only when one of the property tokens is "nav".
		/// </summary>
		public virtual bool IsNavigationItem()
		{
			otArray<otString> properties = GetProperties();
			return properties != null && properties.ContainsObject(otString.StringWithWChars(PROPERTY_NAV));
		}
	}
}
