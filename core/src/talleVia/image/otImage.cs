/*
 * Holds encoded image bytes as a buffer plus a count of valid bytes, and builds such holders from
 * raw arrays or readable streams. File loading reads the whole stream into a growing buffer and
 * passes it to CreateImageFromData. When the document has a main EPub resource, the file is read
 * through a decrypting stream keyed by that resource. DecryptImage works apart from this and
 * decrypts a region of a caller's array in place. Readers get the bytes back through GetSourceData
 * with GetSourceDataLen, or through OpenStream.
 */
using System.IO;
using core.sybeTor.library;
using core.sybeTor.library.drm;
using core.talleVia.crypto;
using core.talleVia.datasource;
using core.talleVia.device;
using core.talleVia.file;
using core.talleVia.graphics;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;


namespace core.talleVia.image
{
    internal class otImage : otObject, IImage
    {
        /* This is the main data object for the image data */
        protected byte[] mSourceData;

        /* This is the number of bytes that mSourceData contains */
        protected int mSourceDataLen;

        private static bool mUseCGLayer = true;

        public System.IO.Stream OpenStream()
        {
            // Wraps the existing buffer without copying and exposes only the first mSourceDataLen
            // bytes. MemoryStream rejects a null buffer, so source data must be set before this is
            // called.
            return new MemoryStream(mSourceData, 0, mSourceDataLen);
        }
        private void convHelper()
        {
        }

        /// <summary>
        /// Returns null for a null file, and otherwise whatever CreateImageFromFile gives, which is
        /// null when nothing could be read.
        /// </summary>
        public static otImage ImageFromFile(IStorageFile file, otDocument inDocument)
        {
            if (file == null) return null;

            var fIo = otFile.CreateInstance();
            fIo.SetFileReference(file);
            otImage retImage = null;

            // See if this is from an encrypted document
            if (inDocument != null && inDocument.GetMainEPubResource() != null)
            {
                // With no document, or no main EPub resource, the else branch reads the file as it
                // is.
                var rdrKey = inDocument.GetMainEPubResource().GetDRMEncryptionKey();
                retImage = CreateImageFromFile(new otCryptoReadStream(fIo, rdrKey));
            }
            else
            {
                retImage = CreateImageFromFile(fIo);
            }

            fIo = null;

            return retImage;
        }

        /// <summary>
        /// Decrypts a region of encryptedImage and writes the result back into the same array from
        /// offset onward, returning the decrypted byte count. The decryptor gets a view whose used
        /// length is offset + length and is given offset as well; offset 16 with length 64 makes an
        /// 80-byte view. Returns 0 and leaves the array unchanged when no key exists for productId
        /// or decryption yields null.
        /// </summary>
        public static int DecryptImage(byte[] encryptedImage, int offset, int length, long productId)
        {
            var retLength = 0;
            var key = DRMManager.Instance().GetEncryptionKeyForDocumentWithProductId(productId);
            if (key != null)
            {
                var decryptor = AbstractSymmetricCrypto.CreateInstance(key, true);
                var imageData = new otByteArray(encryptedImage, offset + length, false);
                imageData.SetNumBytesUsed(offset + length);
                var decryptedData = decryptor.decryptData(imageData, offset);

                if (decryptedData != null)
                {
                    var decryptedBytes = decryptedData.GetBytes();
                    // Only decryptedData.Length() bytes are written, so array bytes past that
                    // count keep their old values.
                    for (var ii = 0; ii < decryptedData.Length(); ii++)
                    {
                        encryptedImage[ii + offset] = decryptedBytes[ii];
                    }

                    retLength = decryptedData.Length();
                }

                imageData = null;
            }
            return retLength;
        }

        /// <summary>
        /// Keeps a reference to data rather than a copy, so later changes to the array show
        /// through; dataLen marks how many leading bytes count.
        /// </summary>
        public static otImage CreateImageFromData(byte[] data, int dataLen)
        {
            return new otImage { mSourceData = data, mSourceDataLen = dataLen };
        }


        /// <summary>
        /// Takes the PNG path when the first four bytes match the PNG signature and the JPEG path
        /// otherwise; data of four bytes or fewer always goes to the JPEG path.
        /// </summary>
        public static otImage CreateTextDecorationFromData(byte[] data, int dataLen)
        {
            var isPng = false;
            if (dataLen > 4)
            {
                if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4e && data[3] == 0x47)
                {
                    isPng = true;
                }
            }

            return isPng ? CreateTextDecorationFromPng(data, dataLen) : CreateTextDecorationFromJpg(data, dataLen);
        }

        public static otImage CreateTextDecorationFromJpg(byte[] jpgData, int dataLen)
        {
            return null;
        }

        public static otImage CreateTextDecorationFromPng(byte[] pngData, int dataLen)
        {
            return null;
        }

        public static otImage CreateImageFromDataSource(otIDataSource aDatasource)
        {
            return null;
        }

        /// <summary>
        /// Opens the stream only if it is closed, and in that case closes it again afterward; a
        /// stream that is already open is left open.
        /// </summary>
        public static otImage CreateImageFromFile(IReadStream file)
        {
            if (file == null) return null;
            otImage imageRet = null;
            var shouldClose = false;

            if (!file.IsOpen())
            {
                shouldClose = true;
                file.OpenReadonly();
            }
            if (file.IsOpen())
            {
                // The buffer starts at 100 bytes and grows by 10240 whenever it is full, copying
                // what was read. A first read that fills all 100 bytes makes it 10340, and later
                // reads append at totalRead.
                var maxLength = 100;
                var dataBytes = new byte[maxLength];
                var totalRead = 0;

                var numRead = file.Read(dataBytes, maxLength);
                totalRead = numRead;
                var hadRead = false;
                // Stops at the first read that returns zero or less; if even the first read
                // returns nothing, hadRead stays false and null is returned.
                while (numRead > 0)
                {
                    hadRead = true;
                    if (totalRead >= maxLength)
                    {
                        maxLength += 1024 * 10;
                        var tmpBytes = new byte[maxLength];

                        for (var ii = 0; ii < totalRead; ii++)
                        {
                            tmpBytes[ii] = dataBytes[ii];
                        }
                        dataBytes = null;
                        dataBytes = tmpBytes;
                    }
                    numRead = file.Read(dataBytes, totalRead, maxLength - totalRead);
                    if (numRead > 0) totalRead += numRead;
                }

                if (hadRead)
                {
                    // The buffer is handed over as it is, so it can be longer than totalRead.
                    imageRet = CreateImageFromData(dataBytes, totalRead);
                }
                dataBytes = null;
            }
            if (shouldClose) file.Close();
            return imageRet;
        }

        public static otImage CreateMutableImage(int width, int height)
        {
            return null;
        }

        /// <summary>
        /// The int casts truncate toward zero, so 99.9 by 50.5 becomes 99 by 50.
        /// </summary>
        public static otImage CreateMutableImage(double width, double height)
        {
            return CreateMutableImage((int)width, (int)height);
        }

        public static otImage CreateMutableImage(int width, int height, otImage image)
        {
            return null;
        }

        public static otImage CreateMutableImage(double width, double height, otImage image)
        {
            return CreateMutableImage((int)width, (int)height, image);
        }

        public static otImage GetNamedImage(otMutableString imageName)
        {
            return null;
        }

        public otImage()
        {
            mSourceData = null;
            mSourceDataLen = 0;
        }

        public virtual int GetWidth()
        {
            return 0;
        }

        public virtual int GetHeight()
        {
            return 0;
        }

        public virtual otDrawPrimitives GetDrawPrimitives()
        {
            return null;
        }

        public virtual bool IsMutable()
        {
            return false;
        }

        public virtual byte[] GetSourceData()
        {
            // Returns the internal array itself, which can be longer than the image; readers must
            // stop at GetSourceDataLen.
            return mSourceData;
        }

        public virtual int GetSourceDataLen()
        {
            return mSourceDataLen;
        }

        public virtual otImage ScaleImageToSize(otSize size)
        {
            return null;
        }

        public virtual bool SaveImageToFile(IStorageFile file)
        {
            return false;
        }

    }
}
