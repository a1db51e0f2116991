/*
 * Models an image content item (an image file, an optional thumbnail file, a caption and a source
 * document location) and a data-contract surrogate that carries it as plain strings. The
 * surrogate's constructor flattens a live object into file paths and a JSON string of the source
 * location, and its Value property rebuilds a new RCImageLocation by resolving those paths through
 * the application data service. RCImageLocation reads images from storage lazily, passing the
 * library document found from the source location's product id. It keeps loaded images only when
 * SetCacheEnable(true) has been called. GetIcon derives a scaled icon from the thumbnail, or from
 * the full image when there is no thumbnail.
 */
using core.sybeTor.library;
using core.talleVia.image;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.pelteTo.displayable;
using System.Runtime.Serialization;
using core.sybeTor.location;
using core.talleVia.json;
using core.pelmeTia;
namespace core.pelteTo.location
{
	[DataContract]
	public class RCImageLocationSurrogate
	{
		[DataMember]
		private readonly string _caption;

		[DataMember]
		private readonly string _mediaFile;

		[DataMember]
		private readonly string _thumbnailFile;

		[DataMember]
		private readonly string _location;

		/// <summary>
		/// The explicit cast needs the concrete RCImageLocation, so any other IRCImageLocation
		/// implementation throws InvalidCastException here; a missing file or location is stored as
		/// a null string.
		/// </summary>
		public RCImageLocationSurrogate(IRCImageLocation image) {
			RCImageLocation theImage = (RCImageLocation) image;
			_caption = (string)theImage.GetCaption();
			_mediaFile = theImage.ImageFile != null ? theImage.ImageFile.GetPath() : null;
			_thumbnailFile = theImage.ThumbFile != null ? theImage.ThumbFile.GetPath() : null;
			_location = (string)(theImage.GetSourceLocation() != null ? theImage.GetSourceLocation().ToJsonValue().Stringify() : null);
		}
 
		public IRCImageLocation Value {
			// Each read builds a new object, and any field that is null or whitespace keeps the
			// constructor default (empty caption, no files, no location).
			get {
				var service = IoC.Get<IApplicationData>();
				var value = new RCImageLocation();
				if (_caption != null) {
					value.SetCaption(_caption);
				}
				if (_mediaFile != null && !_mediaFile.IsNullOrWhiteSpace()) {
					// The lookup result goes through `as IStorageFile`, so a path that resolves to
					// something other than a file sets a null file.
					value.SetImageFile(service.GetItemFromPath(_mediaFile) as IStorageFile);
				}
				if (_thumbnailFile != null && !_thumbnailFile.IsNullOrWhiteSpace())
				{
					value.SetThumbnailFile(service.GetItemFromPath(_thumbnailFile) as IStorageFile);
				}
				if (_location != null && !_location.IsNullOrWhiteSpace()) {
					// The stored string is the stringified JSON of the source location, so it is
					// parsed back as an object and handed to TryCreateFromJson.
					var json = otJsonUtility.Parse(_location) as IJsonObject;
					value.SetSourceLocation(otDocumentLocation.TryCreateFromJson(json));
				}
				return value;
			}
		}
	}

	/// <summary>
	/// RC image loc obj ref
	/// </summary>
	class RCImageLocation : RCContentLocation, IRCImageLocation
	{
IDocumentLocation IRCImageLocation.GetSourceLocation()
		{
  			return GetSourceLocation();
		}
		public IImage Image
		{
			get
			{
				return GetImage();
			}
		}
		public IStorageFile ImageFile
		{
			get
			{
				return mImgFile;
			}
		}
		public IStorageFile ThumbFile
		{
			get
			{
				return mThumbFile;
			}
		}
		protected IStorageFile mImgFile;
		protected IStorageFile mThumbFile;
		protected otImage mSmallIcon;
		protected otImage mImage;
		private otImage mThumbImage;
		protected otDocumentLocation mSourceLocation;
		protected bool mCacheEnabled;
		public int CompareToObject(otObject obj)
		{
			RCImageLocation rhsLocation = (obj as RCImageLocation);
			if (rhsLocation != null)
			{
				// An image without a source location sorts before one that has it.
				if (mSourceLocation == null)
				{
					return rhsLocation.mSourceLocation == null ? 0 : -1;
				}
				// Only this object's location is null-checked; the other's location goes to
				// Compare unchanged, even when it is null.
				return mSourceLocation.Compare(rhsLocation.mSourceLocation);
			}
			return -1;
		}
		private void convHelper()
		{
		}
		public RCImageLocation() : base()
		{
			mCaption = otString.CreateString("");
			mSmallIcon = null;
			mImage = null;
			mSourceLocation = null;
			mImgFile = null;
			mThumbFile = null;
			mCacheEnabled = false;
		}
		public override otImage GetIcon()
		{
			if (mSmallIcon == null)
			{
				otImage ic = GetThumbnail();
				if (ic == null)
				{
					ic = GetImage();
				}
				if (ic != null)
				{
					otSize newSize = new otSize(((double)(ic.GetWidth())), ((double)(ic.GetHeight())));
					otImage retImg;
					// Each side is capped at 120 keeping the aspect ratio, with truncation to
					// whole pixels: 600x300 becomes 240x120 after the height step, then 120x60
					// after the width step.
					if (newSize.height > 120)
					{
						float ratio = ((float)(((double)(((double)(120)) / ((float)(newSize.height))))));
						newSize.height = ((double)(120));
						newSize.width = ((int)(newSize.width * ratio));
					}
					if (newSize.width > 120)
					{
						float ratio = ((float)(((double)(((double)(120)) / ((float)(newSize.width))))));
						newSize.width = ((double)(120));
						newSize.height = ((int)(newSize.height * ratio));
					}
					retImg = ic.ScaleImageToSize(newSize);
					if (mCacheEnabled)
					{
						mSmallIcon = null;
						mSmallIcon = retImg;
					}
					// If scaling yields null, the unscaled source image is returned; with caching
					// off, mSmallIcon stays null and the icon is rebuilt on every call.
					return retImg ?? ic;
				}
			}
			// When caching is on, the previously scaled icon is returned here.
			return mSmallIcon;
		}
		
		/// <summary>
		/// Sets the image file.
		/// </summary>
		/// <param name="file">File.</param>
		public virtual void SetImageFile(IStorageFile file)
		{
			if (file != mImgFile)
			{
				mImgFile = null;
				mImgFile = file;
			}
		}
		
		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <returns>The image.</returns>
		public virtual otImage GetImage()
		{
			otImage anImage = mImage;
			if (anImage == null)
			{
				if (mImgFile != null)
				{
					// The document for the source location's product id is passed along with the
					// file when loading; it is null when no source location is set.
					otDocument bookForResource = mSourceLocation != null ?  (otLibrary.Instance().GetDocumentFromProductId(mSourceLocation.GetProductId())) : null ;
					anImage = otImage.ImageFromFile(mImgFile, bookForResource);
					// Only non-null images are cached, so a failed load is tried again on the next
					// call.
					if (anImage != null && mCacheEnabled)
					{
						mImage = anImage;
					}
				}
			}
			return anImage;
		}
		
		/// <summary>
		/// Sets the thumbnail file.
		/// </summary>
		/// <param name="file">File.</param>
		public virtual void SetThumbnailFile(IStorageFile file)
		{
			if (file != mThumbFile)
			{
				mThumbFile = null;
				mThumbFile = file;
			}
		}
		
		/// <summary>
		/// Gets the thumbnail.
		/// </summary>
		/// <returns>The thumbnail.</returns>
		public virtual otImage GetThumbnail()
		{
			// The thumbnail is cached in its own field, apart from the scaled icon.
			otImage anImage = mThumbImage;
			if (anImage == null)
			{
				if (mThumbFile != null)
				{
					otDocument bookForResource = mSourceLocation != null ? (otLibrary.Instance().GetDocumentFromProductId(mSourceLocation.GetProductId())) : null ;
					otImage img = otImage.ImageFromFile(mThumbFile, bookForResource);
					anImage = img;
					if (anImage != null && mCacheEnabled)
					{
						mThumbImage = anImage;
					}
				}
			}
			return anImage;
		}
		
		/// <summary>
		/// Sets the caption.
		/// </summary>
		/// <param name="caption">Caption.</param>
		public virtual void SetCaption(string caption)
		{
			// A new otString is made from the caption; GetTitle returns this same value.
			mCaption = null;
			mCaption = otString.CreateString(caption);
		}
		
		/// <summary>
		/// Gets the caption.
		/// </summary>
		/// <returns>The caption.</returns>
		public override otString GetCaption()
		{
			return mCaption;
		}
		
		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <returns>The title.</returns>
		public override otString GetTitle()
		{
			return GetCaption();
		}
		
		/// <summary>
		/// Sets the source location.
		/// </summary>
		/// <param name="location">Location.</param>
		public virtual void SetSourceLocation(otDocumentLocation location)
		{
			if (mSourceLocation != location)
			{
				// The reference is stored without copying, and images already cached from the old
				// location are not cleared.
				mSourceLocation = location;
			}
		}
		
		/// <summary>
		/// Gets the source location.
		/// </summary>
		/// <returns>The source location.</returns>
		public virtual otDocumentLocation GetSourceLocation()
		{
			return mSourceLocation;
		}
		
		/// <summary>
		/// Sets the cache enable.
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		public virtual void SetCacheEnable(bool enable)
		{
			// Turning caching off does not drop images that are already cached; GetImage,
			// GetThumbnail and GetIcon keep returning them.
			mCacheEnabled = enable;
		}
		
		/// <summary>
		/// Gets the cache enable.
		/// </summary>
		/// <returns>The cache enable.</returns>
		public virtual bool GetCacheEnable()
		{
			return mCacheEnabled;
		}
	}
}
