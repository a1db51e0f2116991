// The sample book of the tests, built once per test run.
//
// A hand-made public-domain ePub lives as plain files under E/SampleEPub/KJV: the King James Version,
// Genesis 1:1-5 and John 1:1-5 (gen1.xhtml, john1.xhtml; verse markup <a data-verse="book.chapter.verse">,
// i.e. "1.1.1" .. "43.1.5"), one spine "main", an NCX table of contents and a cover image.
// SampleBook zips it at run time and builds it through the program's own builder
// (IEPubBuilder.BuildRalvoLiaEPubFile, as the BuildOTPub window does) into the fixture's library.
// The builder asks the store for the product's definition (product_info), so the store entry
// E/SampleEPub/KJV.product.xml is first put in the catalog of the fixture's RemoteServices stand-in;
// the built book takes its title from there ("King James Version (Sample)"; the OPF says otherwise).
//
//   IDocument doc = SampleBook.Ensure();   // first call builds and adds the book; later calls return it
//   long id = SampleBook.ProductId;        // 50001
//   otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(SampleBook.ProductId);
//
// A short dictionary, E/SampleEPub/Dictionary (entries Day, Light (alt. Lights), Word (alt. Logos) as
// <section data-dict="..">), is built the same way on demand:
//
//   IDocument dict = SampleBook.EnsureDictionary();   // product id SampleBook.DictionaryProductId, 50002
//
// Use them from tests in [Collection("core")], so the CoreFixture has started the container.
using System;
using System.IO;
using core.evdaTix.builder;
using core.sybeTor.library;
using Ionic.Zip;

namespace core.Tests.Builder
{
    public static class SampleBook
    {
        public const long ProductId = 50001;
        public const string Title = "King James Version (Sample)";
        public const long DictionaryProductId = 50002;
        public const string DictionaryTitle = "Sample Bible Dictionary";

        private static readonly object sLock = new object();
        private static IDocument sDocument;
        private static IDocument sDictionary;

        /// <summary>
        /// Builds the sample book into the library on the first call and returns its document.
        /// Throws when the build fails (the builder logs why).
        /// </summary>
        public static IDocument Ensure()
        {
            lock (sLock)
            {
                return sDocument ?? (sDocument = Build("KJV", "KJVSample", ProductId));
            }
        }

        /// <summary>
        /// Builds the sample dictionary into the library on the first call and returns its document.
        /// </summary>
        public static IDocument EnsureDictionary()
        {
            lock (sLock)
            {
                return sDictionary ?? (sDictionary = Build("Dictionary", "SampleDictionary", DictionaryProductId));
            }
        }

        private static IDocument Build(string folder, string name, long productId)
        {
            string samples = Path.Combine(CoreFixture.TestFolder, "Builder", "SampleEPub");
            string storeFolder = Path.Combine(CoreFixture.Services.Folder, "store", productId.ToString());
            Directory.CreateDirectory(storeFolder);
            File.Copy(Path.Combine(samples, folder + ".product.xml"), Path.Combine(storeFolder, "product.xml"), true);

            string epub = MakeEPub(folder, name);
            IDocument document = IoC.Get<IEPubBuilder>().BuildRalvoLiaEPubFile(epub, IoC.Get<ILibrary>());
            if (document == null)
            {
                throw new InvalidOperationException("The sample " + folder + " did not build; see the builder's log.");
            }
            return document;
        }

        /// <summary>
        /// Zips E/SampleEPub/&lt;folder&gt; into a fresh folder as &lt;name&gt;.epub, leaving out the
        /// files named in skip (paths relative to the folder, with '/'), and returns its path.
        /// </summary>
        internal static string MakeEPub(string folder, string name, params string[] skip)
        {
            string source = Path.Combine(CoreFixture.TestFolder, "Builder", "SampleEPub", folder);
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
