using core.talleVia.logging;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.network;
using core.talleVia.file;
using core.talleVia.storage;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.types;
using core.talleVia.thread;


namespace core.sybeTor.library.store
{
    using otLogger = core.talleVia.logging.otLogger;

    using otObject = core.talleVia.prideDexs.otObject;

    ///===============================================================// 
    // otInstallDocumentTask
    ///===============================================================/ 
    internal class otInstallDocumentTask : otObject, ITask
    {
        // #region ATTRIBUTES (1)

        protected util.DocumentDefinition mDefinition;

        // #endregion


        //convHelper

        /// <summary>
        /// convHelper
        /// </summary>
        private void convHelper() { }


        // #region CTORS (1)

        /// <summary>
        /// otInstallDocumentTask
        /// </summary>
        public otInstallDocumentTask(util.DocumentDefinition definition)
        {
            mDefinition = definition;
        }

        // #endregion

        /// <summary>
        /// GetDocumentDefinition
        /// </summary>
        /// <returns></returns>
        public virtual util.DocumentDefinition GetDocumentDefinition()
        {
            return mDefinition;
        }


        /// <summary>
        /// GetProductID
        /// </summary>
        /// <returns></returns>
        public virtual long GetProductID()
        {
            return mDefinition.GetProductId();
        }

        public virtual string TaskName()
        {
            return "com.ralvolia.biblestudy.installDocumentTask";
        }


        /// <summary>
        /// doTask
        /// </summary>
        /// <param name="token">IN -</param>
        public virtual void doTask(otCancelationToken token)
        {
            var definitionFiles = mDefinition.GetFiles();

            //
            // Add every document file of this definition to the library
            //
            for (int i = 0; i < definitionFiles.Length(); i++)
            {
                util.FileDefinition file = definitionFiles.GetAt(i);
                otString kFileName = file.GetFileName().ToOTString();

                //	We also don't want to process any files that aren't pdbs
                if (kFileName.IndexOfSubstring(0, ".pdb", false) <= 0
                 && kFileName.IndexOfSubstring(0, ".otpub", false) <= 0
                  )
                {
                    continue;
                }

                // Otherwise, we get the file from its destination folder
                // and add it to the library.
                IStorageFile kFile = file.GetDestinationFolder().GetFile(kFileName.ToPlatformString());

                if (kFile == null)
                {
                    // A missing file is logged and skipped, so the rest of the definition still
                    // installs.
                    otLogger.Instance().LogWarning("Attempted to install a document that somehow doesn't exist.", "otInstallDocumentTask");
                    continue;
                }

                otLibrary.Instance().AddFileToLibrary(kFile);
            }
        }
    }
    // #endregion methods
}
