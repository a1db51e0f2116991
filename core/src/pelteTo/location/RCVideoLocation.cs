using core.sybeTor.annotations;
using core.sybeTor.location;
using core.talleVia.image;
using core.talleVia.prideDexs.windows;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.pelteTo.displayable;
using core.sybeTor.library;
namespace core.pelteTo.location
{
	/// <summary>
	/// RC video location obj ref
	/// </summary>
	class RCVideoLocation : RCContentLocation, IRCVideoLocation
	{
IDocumentLocation IRCVideoLocation.GetSourceLocation()
		{
  			return GetSourceLocation();
		}
		protected IStorageFile mVideoFile;
		protected otString mVideoUrl;
		protected IStorageFile mPreviewImageFile;
		protected otString mPreviewUrl;
		protected otImage mSmallIcon;
		protected otDocumentLocation mSourceLocation;
		private void convHelper()
		{
		}
		public RCVideoLocation() : base()
		{
			mVideoFile = null;
			mSmallIcon = null;
			mPreviewImageFile = null;
			mSourceLocation = null;
		}
		
		/// <summary>
		/// Sets the video file.
		/// </summary>
		/// <param name="file">File.</param>
		public virtual void SetVideoFile(IStorageFile file)
		{
			if (file != mVideoFile)
			{
				mVideoFile = null;
				mVideoFile = file;
			}
		}
		
		/// <summary>
		/// Sets the video URL.
		/// </summary>
		/// <param name="remoteUrl">Remote URL.</param>
		public virtual void SetVideoUrl(otString remoteUrl)
		{
			if (mVideoUrl != remoteUrl)
			{
				mVideoUrl = null;
				mVideoUrl = remoteUrl;
			}
		}
		
		/// <summary>
		/// Sets the thumbnail file.
		/// </summary>
		/// <param name="file">File.</param>
		public virtual void SetThumbnailFile(IStorageFile file)
		{
			if (file != mPreviewImageFile)
			{
				mPreviewImageFile = null;
				mPreviewImageFile = file;
			}
		}
		
		/// <summary>
		/// Sets the thumbnail URL.
		/// </summary>
		/// <param name="remoteUrl">Remote URL.</param>
		public virtual void SetThumbnailUrl(otString remoteUrl)
		{
			if (mPreviewUrl != remoteUrl)
			{
				mPreviewUrl = null;
				mPreviewUrl = remoteUrl;
			}
		}
		
		/// <summary>
		/// Gets the preview image.
		/// </summary>
		/// <returns>The preview image.</returns>
		public virtual otImage GetPreviewImage()
		{
			// The preview image is loaded from file on every call and never cached here.
			if (mPreviewImageFile != null)
			{
				otDocument bookForResource = mSourceLocation != null ? otLibrary.Instance().GetDocumentFromProductId(mSourceLocation.GetProductId()) : null;
				otImage img = otImage.ImageFromFile(mPreviewImageFile, bookForResource);
				return img;
			}
			return null;
		}
		
		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <returns>The icon.</returns>
		public override otImage GetIcon()
		{
			// Unlike the image location, the scaled icon is always cached here. Changing the
			// thumbnail file afterwards does not refresh it.
			if (mSmallIcon == null)
			{
				otImage ic = GetPreviewImage();
				if (ic != null)
				{
					// Fits the icon within 120x120 while keeping its proportions; for example,
					// 300x150 becomes 120x60.
					otSize newSize = new otSize(((double)(ic.GetWidth())), ((double)(ic.GetHeight())));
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
					mSmallIcon = ic.ScaleImageToSize(newSize);
				}
			}
			return mSmallIcon;
		}
		
		/// <summary>
		/// Gets the video path.
		/// </summary>
		/// <returns>The video path.</returns>
		public virtual otString GetVideoPath()
		{
			if (mVideoFile == null)
			{
				return null;
			}
			// Returns null when no local file is set; a remote URL is reached through
			// GetRemoteVideoUrl instead.
			return otString.StringWithWChars(mVideoFile.GetPath());
		}
		
		/// <summary>
		/// Gets the remote video URL.
		/// </summary>
		/// <returns>The remote video URL.</returns>
		public virtual otString GetRemoteVideoUrl()
		{
			return mVideoUrl;
		}
		
		/// <summary>
		/// Sets the source location.
		/// </summary>
		/// <param name="location">Location.</param>
		public virtual void SetSourceLocation(otDocumentLocation location)
		{
			if (location != mSourceLocation)
			{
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
	}
}
