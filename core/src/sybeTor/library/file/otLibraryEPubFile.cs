using core.otData.managedData;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.logging;
using core.sybeTor.ePub;

namespace core.sybeTor.library.file
{
    /// <summary>
    /// Library file whose content is opened as an ePub resource.
    /// </summary>
    internal class otLibraryEPubFile : otLibraryFile
    {
        /// <summary>
        /// Helper method used only for documentation conversion purposes.
        /// It is not meant to exist in the final C# implementation of otData!
        /// </summary>
        private void convHelper()
        {
        }

        /// <summary>
        /// This is the constructor that is to be used for expressing new and existing ePub Library Files
        /// </summary>
        public otLibraryEPubFile(long iuid, otLibrary manager)
            : base(iuid, manager)
        {
        }

        /// <summary>
        /// Returns null when the file has no storage item; otherwise wraps that item without
        /// checking that it holds ePub content.
        /// </summary>
        public virtual otEPubResource GetEPubResource()
        {
            otEPubResource result = null;

            IStorageItem mStorageItem = GetStorageItem();

            if (mStorageItem == null)
                return null;

            result = otEPubResource.CreateInstance(mStorageItem);

            return result;
        }
    }
}
