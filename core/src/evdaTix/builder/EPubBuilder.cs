/*
 * Converts an EPub file into an otPub in the same folder through the inherited builder. It then
 * copies the result into the downloads folder, tells the library about it and returns the
 * library's document for it. Builder callbacks go to the delegate given to the constructor, which
 * must be non-null, as must the logger.
 */
using System;
using System.IO;
using core.sybeTor.library;
using core.talleVia.file.windows;
using core.talleVia.logging;
using core.talleVia.storage;
using JetBrains.Annotations;

namespace core.evdaTix.builder
{
    sealed class EPubBuilder : evdaTix, IEPubBuilder
    {
        private readonly ILogger _logger;

        public EPubBuilder([NotNull] ILogger logger, [NotNull] evdaTixDelegate @delegate)
        {
            if (logger == null) throw new ArgumentNullException("logger");
            if (@delegate == null) throw new ArgumentNullException("delegate");

            _logger = logger;

            SetDelegate(@delegate);
        }

        /// <summary>
        /// Returns null if the path does not resolve to a storage file. It also returns null if any
        /// step throws, after logging the exception's type name and message.
        /// </summary>
        public IDocument BuildRalvoLiaEPubFile(string inputEPub, ILibrary library)
        {
            var input = otApplicationData.Instance().GetItemFromPath(inputEPub) as IStorageFile;

            if (input == null)
            {
                return null;
            }

            var inputParent = input.GetParent();
            // For "Book.epub" this gives "Book_otPub", the folder name that cleanup removes and
            // that is used to look up the document.
            var finalName = string.Format("{0}_otPub", Path.GetFileNameWithoutExtension(inputEPub));

            // Closes tracked files under the leftover folder before deleting it. It runs before
            // the build to clear leftovers and again in finally, including after a successful
            // return.
            Action ensureCleanup = () =>
            {
                var existingFolder = input.GetParent().GetFolder(finalName);

                if (existingFolder != null)
                {
                    WindowsFileTracker.Close(Path.Combine(existingFolder.GetPath(), "*"));
                    existingFolder.Delete();
                }
            };

            ensureCleanup();

            try
            {
                // For "Book.epub" this gives "Book.otPub", written next to the input.
                var outputFilename = Path.ChangeExtension(Path.GetFileName(inputEPub), "otPub");

                BuildRalvoLiaEPubFile(input, inputParent, outputFilename, false, false, null);

                var outputFile = inputParent.GetFile(outputFilename);

                // The library is told about the copy in downloads, not about the file next to the
                // input.
                outputFile.Copy(otApplicationData.DownloadsFolder(), outputFilename, true);
                ((otLibrary)library).FileFound(otApplicationData.DownloadsFolder().GetItem(outputFile.GetName()), true);

                return ((otLibrary)library).GetDocumentFromFileName(finalName);
            }
            catch (Exception ex)
            {
                _logger.LogError(string.Format("{0}: {1}", ex.GetType().Name, ex.Message));
            }
            finally
            {
                ensureCleanup();
            }

            return null;
        }

    }
}
