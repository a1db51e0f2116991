/*
 * Produces cover images for library items. A cover is either a downloaded image found by product
 * id or a bundled generic image chosen by category name, and it can be dimmed to show the item is
 * not downloaded. The two "best cover" factories try the downloaded image first, unless reader
 * setting 1237 is true, and fall back to the generic one. Generic covers are looked up in a static
 * dictionary keyed by resource path and shared by all callers. Each returned generic cover is a
 * new object wrapping the found image with the caller's product id.
 */
namespace core.sybeTor.library.util
{
    using core.deprecated.dortaRia.common;
    using core.melreTor.readerSettings;
    using core.talleVia.graphics;
    using core.talleVia.image;
    using core.talleVia.prideDexs;
    using core.talleVia.types;
    using core.talleVia.util;

    internal class otCoverImage : otObject
    {
        private void convHelper()
        {
        }

        /// <summary>
        /// Builds the resource path from the category name with spaces turned into underscores. For
        /// example, "Bible Study" gives
        /// "Resources/Images/bookCovers/generic_Bible_Study_cover.png", and a null name gives
        /// "generic_ebook_cover.png".
        /// </summary>
        public static otCoverImage CreateGenericCoverWithPrimaryCategory(long productId, otString catName)
        {
            otCoverImage cover = null;
            otMutableString path = otMutableString.CreateMutableString();
            path.Append("Resources/Images/bookCovers/generic_", -1);
            otMutableString category = null;
            if (catName == null)
            {
                category = otMutableString.CreateMutableString("ebook");
            }
            else
            {
                category = otMutableString.CreateMutableString(catName);
                category.Replace(' ', '_');
            }
            path.Append(category, -1);
            path.Append("_cover", -1);
            path.Append(".png", -1);
            // Cached covers only hold the image; each caller gets its own cover with its own
            // product id, so MarkAsNotDownloaded never changes the cached one.
            cover = (genericCoverCache.GetValueForKey(path) as otCoverImage);
            if (cover == null)
            {
                otImage namedImage = otImage.GetNamedImage(path);
                if (namedImage != null)
                {
                    cover = new otCoverImage(productId, namedImage, true);
                }
                // Stores the result under the path whether or not the image was found.
                genericCoverCache.SetValueForKey(path, cover);
            }
            if (cover != null)
            {
                cover = new otCoverImage(productId, cover.GetImage(), true);
            }
            category = null;
            path = null;
            return cover;
        }

        public static otCoverImage CreateDownloadedCoverForProductId(long productId)
        {
            otCoverImage result = null;
            // Tries "<productId>.jpg" first, such as "123.jpg". It then tries a name built from
            // the id returned by LibraryIdentifierConverter. If neither image is found, it returns
            // null.
            otImage namedImage = otImage.GetNamedImage(otString.StringWithFormat("%1$lld.jpg", productId).ToOTMutableString());
            if (namedImage == null)
            {
                namedImage = otImage.GetNamedImage(otString.StringWithFormat("%1$lli.jpg", LibraryIdentifierConverter.Get_DeprecatedDocIdFromProductId(productId)).ToOTMutableString());
            }
            if (namedImage != null)
            {
                result = new otCoverImage(productId, namedImage, false);
            }
            return result;
        }

        public static otCoverImage CreateBestCoverForDocument(otDocument doc, bool displayDownloadStatus)
        {
            otCoverImage cover = null;
            // A null document gets the "missing" generic cover with product id 0.
            if (doc == null)
            {
                cover = CreateGenericCoverWithPrimaryCategory(0L, otString.StringWithWChars("missing"));
            }
            else
            {
                if (!otReaderSettings.Instance().GetBoolForId(1237))
                {
                    cover = CreateDownloadedCoverForProductId(doc.GetProductId());
                }
                if (cover == null)
                {
                    cover = CreateGenericCoverWithPrimaryCategory(doc.GetProductId(), doc.GetStringForPrimaryCategory(true));
                }
            }
            // Dimming is applied when requested and the document is null or not downloaded. The
            // object is newly created by the factories, so the dimming affects only this caller's
            // cover.
            if (displayDownloadStatus && cover != null && (doc == null || !doc.IsDownloaded()))
            {
                cover.MarkAsNotDownloaded();
            }
            return cover;
        }

        /// <summary>
        /// Uses the same selection order as CreateBestCoverForDocument, but never dims the cover.
        /// </summary>
        public static otCoverImage CreateBestCoverForDocumentDefinition(DocumentDefinition docDef)
        {
            otCoverImage cover = null;
            if (docDef == null)
            {
                cover = CreateGenericCoverWithPrimaryCategory(0L, otString.StringWithWChars("missing"));
            }
            else
            {
                if (!otReaderSettings.Instance().GetBoolForId(1237))
                {
                    cover = CreateDownloadedCoverForProductId(docDef.GetProductId());
                }
                if (cover == null)
                {
                    cover = CreateGenericCoverWithPrimaryCategory(docDef.GetProductId(), docDef.GetStringForPrimaryCategory());
                }
            }
            return cover;
        }

        public otCoverImage(long productId, otImage img, bool isGeneric)
        {
            mProductId = productId;
            mImg = img;
            mIsGeneric = isGeneric;
            mHasMarkedAsDownloaded = false;
        }

        /// <summary>
        /// Runs at most once per cover because the flag is set before drawing. It copies the image
        /// onto a new image of the same size and fills the whole area with the overlay color. If no
        /// draw primitives are available, the original image is kept and later calls do nothing.
        /// </summary>
        public virtual void MarkAsNotDownloaded()
        {
            if (mHasMarkedAsDownloaded)
            {
                return;
            }
            mHasMarkedAsDownloaded = true;
            int width = mImg.GetWidth();
            int height = mImg.GetHeight();
            otImage mutableImage = null;
            mutableImage = otImage.CreateMutableImage(width, height);
            otDrawPrimitives drawPrimitives = mutableImage.GetDrawPrimitives();
            if (drawPrimitives != null)
            {
                drawPrimitives.DrawImage(mImg, 0.0, 0.0);
                otColor overlayColor = new otColor(100, 100, 100, 100);
                drawPrimitives.SetBackColor(overlayColor);
                drawPrimitives.SetForeColor(overlayColor);
                drawPrimitives.FillRect(0.0, 0.0, width, height);
                overlayColor = null;
                mImg = null;
                mImg = mutableImage;
            }
        }

        public virtual bool IsGeneric()
        {
            return mIsGeneric;
        }

        public virtual otImage GetImage()
        {
            return mImg;
        }

        public virtual long GetProductId()
        {
            return mProductId;
        }

        protected long mProductId;

        protected otImage mImg;

        protected bool mIsGeneric;

        protected bool mHasMarkedAsDownloaded;

        /// <summary>
        /// Static and shared by all covers, keyed by the generic resource path built in
        /// CreateGenericCoverWithPrimaryCategory.
        /// </summary>
        private static otDictionary genericCoverCache = new otDictionary();
    }
}
