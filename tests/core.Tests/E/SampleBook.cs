// The sample book of the tests, built once per test run.
//
// A hand-made public-domain ePub lives as plain files under E/SampleEPub/KJV: the King James Version,
// Genesis 1:1-5 and John 1:1-5 (gen1.xhtml, john1.xhtml; verse markup <a data-verse="book.chapter.verse">,
// i.e. "1.1.1" .. "43.1.5"), one spine "main", an NCX table of contents and a cover image.
// SampleBook zips it at run time and builds it through the program's own builder
// (IEPubBuilder.BuildRalvoLiaEPubFile, as the BuildOTPub window does) into the fixture's library.
//
//   IDocument doc = SampleBook.Ensure();   // first call builds and adds the book; later calls return it
//   long id = SampleBook.ProductId;        // 990001
//   otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(SampleBook.ProductId);
//
// Use it from tests in [Collection("core")], so the CoreFixture has started the container.
using System;
using System.IO;
using core.evdaTix.builder;
using core.sybeTor.library;
using Ionic.Zip;

namespace core.Tests.E
{
    public static class SampleBook
    {
        public const long ProductId = 990001;
        public const string Title = "King James Version (Sample)";

        private static readonly object sLock = new object();
        private static IDocument sDocument;

        /// <summary>
        /// Builds the sample book into the library on the first call and returns its document.
        /// Throws when the build fails (the builder logs why).
        /// </summary>
        public static IDocument Ensure()
        {
            lock (sLock)
            {
                if (sDocument == null)
                {
                    string epub = MakeEPub("KJV", "KJVSample");
                    sDocument = IoC.Get<IEPubBuilder>().BuildRalvoLiaEPubFile(epub, IoC.Get<ILibrary>());
                    if (sDocument == null)
                    {
                        throw new InvalidOperationException("The sample book did not build; see the builder's log.");
                    }
                }
                return sDocument;
            }
        }

        /// <summary>
        /// Zips E/SampleEPub/&lt;folder&gt; into a fresh folder as &lt;name&gt;.epub, leaving out the
        /// files named in skip (paths relative to the folder, with '/'), and returns its path.
        /// </summary>
        internal static string MakeEPub(string folder, string name, params string[] skip)
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "E", "SampleEPub", folder);
            string outFolder = Path.Combine(CoreFixture.Root, "epub", name);
            Directory.CreateDirectory(outFolder);
            string path = Path.Combine(outFolder, name + ".epub");

            using (var zip = new ZipFile())
            {
                // The mimetype entry goes first, as ePub readers expect.
                zip.AddFile(Path.Combine(source, "mimetype"), "");
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(source.Length + 1).Replace('\\', '/');
                    if (relative == "mimetype" || Array.IndexOf(skip, relative) >= 0)
                    {
                        continue;
                    }
                    zip.AddFile(file, Path.GetDirectoryName(relative));
                }
                zip.Save(path);
            }
            return path;
        }
    }
}
