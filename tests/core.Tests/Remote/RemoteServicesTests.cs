// What the program does with the remote services (sign in, sync, download a book, reading-plan templates;
// messages are D/MessageTests), through the core as the program starts it, against the local stand-in
// (stubs/RemoteServices) that CoreFixture starts and points the URL manager at.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using core.evdaTix.builder;
using core.otData.managedData;
using core.otData.syncservice;
using core.sybeTor.annotations;
using core.sybeTor.dailyReading;
using core.sybeTor.dailyReading.store;
using core.sybeTor.library;
using core.sybeTor.library.store;
using core.sybeTor.library.util;
using core.talleVia.application;
using core.talleVia.settings;
using core.talleVia.storage;
using core.talleVia.thread;
using core.Tests.Builder;
using Xunit;

namespace core.Tests.Remote
{
    [Collection("core")]
    public class RemoteServicesTests
    {
        internal const string Email = "reader@example.test";
        internal const string Password = "secret";
        private static bool sSyncStarted;

        private static stubs.RemoteServices.RemoteServices Services => CoreFixture.Services;

        /// <summary>Signs in to the one account of these tests (creating it the first time), as the login window does.</summary>
        internal static void SignIn()
        {
            var passwords = IoC.Get<IPasswordManager>();
            if (passwords.GetRalvoLiaUserName() != Email)
            {
                Assert.True(passwords.AttemptToSetRalvoLiaUsernameAndPassword(Email, Password, true), IoC.Get<IRalvoLiaAccountManager>().GetLastErrorMessage());
            }
        }

        [Fact]
        public void SignInCreatesTheAccountAndAPasswordResetIsSent()
        {
            SignIn();

            var passwords = IoC.Get<IPasswordManager>();
            Assert.True(passwords.HasStoreCredentials());
            Assert.True(passwords.GetRalvoLiaCustomerId(false) > 0);
            Assert.True(RalvoLiaAccountManager.Instance().Login(Email, Password));
            Assert.Equal(passwords.GetRalvoLiaCustomerId(false), RalvoLiaAccountManager.Instance().GetLastCustomerId());
            Assert.True(RalvoLiaAccountManager.Instance().EmailPasswordReset(Email));
        }

        [Fact]
        public void SignInToAnotherAccountStoresThatAccountsCustomerId()
        {
            SignIn();
            var passwords = IoC.Get<IPasswordManager>();
            // The credentials stay while the customer id is not known yet, as after a settings migration.
            core.Properties.Settings.Default.LastKnownCustomerId = 0;
            try
            {
                Assert.True(passwords.AttemptToSetRalvoLiaUsernameAndPassword("second." + Email, Password, true));
                Assert.True(RalvoLiaAccountManager.Instance().Login("second." + Email, Password));
                Assert.Equal(RalvoLiaAccountManager.Instance().GetLastCustomerId(), passwords.GetRalvoLiaCustomerId(false));
            }
            finally
            {
                Assert.True(passwords.AttemptToSetRalvoLiaUsernameAndPassword(Email, Password, false));
            }
        }

        [Fact]
        public void SignInWithAWrongPasswordIsRefusedAndKeepsTheAccountSignedIn()
        {
            SignIn();
            var passwords = IoC.Get<IPasswordManager>();

            Assert.False(passwords.AttemptToSetRalvoLiaUsernameAndPassword(Email, "wrong", false));
            Assert.Equal("invalid credentials", IoC.Get<IRalvoLiaAccountManager>().GetLastErrorMessage());
            Assert.False(passwords.AttemptToSetRalvoLiaUsernameAndPassword(Email, "wrong", true));
            Assert.Equal("existing email", IoC.Get<IRalvoLiaAccountManager>().GetLastErrorMessage());
            Assert.Equal(Email, passwords.GetRalvoLiaUserName());
        }

        [Fact]
        public async Task ASyncedNoteComesBackAfterTheLocalAnnotationsAreRemovedAndItsDeletionSyncsToo()
        {
            SignIn();
            var annotations = IoC.Get<IAnnotationManager>();
            string title = "Synced note " + Guid.NewGuid().ToString("N");
            IAnnotation note = await annotations.CreateNoteAsync(title);
            long id = note.ObjectId;

            await Sync();
            RemoveLocalAnnotations();
            Assert.Null(await annotations.GetAnnotationForIdAsync(id));
            await Sync();

            IAnnotation back = await annotations.GetAnnotationForIdAsync(id);
            Assert.NotNull(back);
            Assert.Equal(title, back.Title);

            Assert.True(await annotations.RemoveAnnotationAsync(back));
            await Sync();
            RemoveLocalAnnotations();
            await Sync();
            Assert.Null(await annotations.GetAnnotationForIdAsync(id));
        }

        [Fact]
        public async Task SyncNowWhileASyncRunsEndsWithTheFinishedNotificationAndASuccessfulStatus()
        {
            SignIn();
            await Sync();
            var sync = IoC.Get<ISyncManager>();

            // The sync manager counts a set's start before the test's listener hears of it.
            using (var notifications = new Notifications("ManagedDataSyncClientStartedNewSync", "SyncManagerFinishedSync"))
            {
                sync.SyncAllManagedDataInBackgroundThread(false, false);
                notifications.WaitFor("ManagedDataSyncClientStartedNewSync");
                // Sync now, as the app's Sync command calls it, while that set syncs.
                sync.SyncAllManagedDataInBackgroundThread(true, true);
                notifications.WaitFor("SyncManagerFinishedSync");
            }
            Assert.True(await sync.WasLastSyncSuccessfulAsync(true));
        }

        [Fact]
        public void ABookIsRefusedWhileUnpaidAndDownloadedAndOpenedOnceItIsPaid()
        {
            const long productId = 990101;
            SignIn();
            PutBookInStore(productId);
            var downloads = IoC.Get<IProductDownloadManager>();

            using (var notifications = new Notifications("DocumentDefinitionDownloadFailed"))
            {
                downloads.StartDownloadOfDocumentFromProductIds(new[] { productId }, false, true);
                notifications.WaitFor("DocumentDefinitionDownloadFailed");
            }
            Assert.Null(otLibrary.Instance().GetDocumentFromProductId(productId));

            Services.MarkPaid(Email, productId);
            using (var notifications = new Notifications("ProductDownloadFinished", "DocumentDefinitionDownloadFailed"))
            {
                downloads.StartDownloadOfDocumentFromProductIds(new[] { productId }, false, true);
                Assert.Equal("ProductDownloadFinished", notifications.WaitFor("ProductDownloadFinished", "DocumentDefinitionDownloadFailed"));
            }
            otDocument book = WaitForDocument(productId);
            Assert.True(book.IsDownloaded());
            Assert.NotNull(otLibrary.Instance().GetMainEPubFromProductId(productId));
        }

        [Fact]
        public void ADownloadWithoutRightsIsRefusedWithItsDRMNotification()
        {
            const long productId = 990102;
            SignIn();
            PutBookInStore(productId);
            // Free, but under a deny policy with no authorised install on this device.
            string product = Path.Combine(Services.Folder, "store", productId.ToString(), "product.xml");
            File.WriteAllText(product, File.ReadAllText(product).Replace("</document>", "<price>0</price><drm><violationPolicy>1</violationPolicy></drm></document>"));

            using (var notifications = new Notifications("DRMBlockedDownload", "ProductDownloadFinished"))
            {
                IoC.Get<IProductDownloadManager>().StartDownloadOfDocumentFromProductIds(new[] { productId }, false, true);
                Assert.Equal("DRMBlockedDownload", notifications.WaitFor("DRMBlockedDownload", "ProductDownloadFinished"));
                Assert.Equal(productId, ((IDocumentDefinition)notifications.LastData).ProductId);
            }
        }

        [Fact]
        public void AReadingPlanTemplateIsDownloadedAndInstalled()
        {
            const long templateId = 7001;
            PutTemplateInStore(templateId);

            using (var notifications = new Notifications(otDailyReadingManager.TEMPLATE_LIST_UPDATED_NOTIFICATION))
            {
                IoC.Get<IDailyReadingDownloadManager>().StartDownloadOfTemplateFromId(templateId);
                notifications.WaitFor(otDailyReadingManager.TEMPLATE_LIST_UPDATED_NOTIFICATION);
            }
            var template = otDailyReadingManager.Instance().GetReadingTemplateHavingId(templateId);
            Assert.NotNull(template);
            Assert.Equal("Gospel Beginnings", template.GetTitle().ToPlatformString());
        }

        /// <summary>
        /// Starts the sync manager as the program's start does (ResumeAsync, once a run: CoreFixture
        /// stops its service loops at the end) and syncs every data set until the annotations
        /// have nothing left to push and no sync of theirs runs (the sync manager may be syncing in
        /// the background as well, so the batch's end notification alone can't say it).
        /// </summary>
        internal static async Task Sync()
        {
            var sync = IoC.Get<ISyncManager>();
            if (!sSyncStarted)
            {
                await sync.ResumeAsync(false);
                sSyncStarted = true;
            }
            otAnnotationManager annotations = otAnnotationManager.Instance();
            for (int i = 0; i < 600; i++)
            {
                if (i % 100 == 0)
                    sync.SyncAllManagedDataInBackgroundThread(true, true);
                await Task.Delay(100);
                if (i >= 10 && !annotations.SyncInProgress() && annotations.GetManagedDataContext().GetSyncClient().GetTotalDirtyCount() == 0)
                    return;
            }
            throw new TimeoutException("The annotations did not sync: " + await sync.GetLastErrorStringAsync());
        }

        /// <summary>
        /// Drops this device's annotations store (not its server copy), moving the annotations data set
        /// to a fresh store the way the persistent store coordinator relocates a data set.
        /// </summary>
        private static void RemoveLocalAnnotations()
        {
            otAnnotationManager manager = otAnnotationManager.Instance();
            IStorageFolder store = otManagedDataPersistentStoreCoordinator.Instance().GetDatastoreForCurrentCustomer();
            string name = manager.GetDatabaseName().ToPlatformString();
            manager.SyncClientDatabaseHandleWillChange();
            manager.GetManagedDataContext().PrepareForPersistentStoreRelocation();
            Directory.Move(Path.Combine(store.GetPath(), name), Path.Combine(store.GetPath(), name + "." + Guid.NewGuid().ToString("N")));
            Assert.True(manager.GetManagedDataContext().PersistentStoreWasRelocated(store), "relocated");
            manager.SyncClientDatabaseHandleChanged();
        }

        /// <summary>
        /// Builds the sample ePub under another product id with the program's builder and puts the
        /// book file, with its store entry (no price: unpaid), in the stand-in's store folder.
        /// </summary>
        private static void PutBookInStore(long productId)
        {
            string folder = Path.Combine(Services.Folder, "store", productId.ToString());
            Directory.CreateDirectory(folder);
            string source = Path.Combine(CoreFixture.TestFolder, "Builder", "SampleEPub");
            File.WriteAllText(Path.Combine(folder, "product.xml"), File.ReadAllText(Path.Combine(source, "KJV.product.xml"))
                .Replace(SampleBook.ProductId.ToString(), productId.ToString()).Replace("<price>0</price>", ""));

            string epubFolder = Path.Combine(CoreFixture.Root, "Remote", "epub" + productId);
            CopyFolder(Path.Combine(source, "KJV"), epubFolder);
            string opf = Path.Combine(epubFolder, "OEBPS", "content.opf");
            File.WriteAllText(opf, File.ReadAllText(opf).Replace(SampleBook.ProductId.ToString(), productId.ToString()));
            string epub = Path.Combine(CoreFixture.Root, "Remote", "KJVStore" + productId + ".epub");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddFile(Path.Combine(epubFolder, "mimetype"), "");
                foreach (string file in Directory.GetFiles(epubFolder, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(epubFolder.Length + 1);
                    if (relative != "mimetype")
                        zip.AddFile(file, Path.GetDirectoryName(relative));
                }
                zip.Save(epub);
            }
            var input = (IStorageFile)otApplicationData.Instance().GetItemFromPath(epub);
            ((core.evdaTix.builder.evdaTix)IoC.Get<IEPubBuilder>()).BuildRalvoLiaEPubFile(input, input.GetParent(), Path.ChangeExtension(Path.GetFileName(epub), "otPub"), false, false, null);
            File.Copy(Path.ChangeExtension(epub, "otPub"), Path.Combine(folder, Path.GetFileName(Path.ChangeExtension(epub, "otPub"))), true);
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        private static otDocument WaitForDocument(long productId)
        {
            for (int i = 0; i < 300; i++)
            {
                otDocument document = otLibrary.Instance().GetDocumentFromProductId(productId);
                if (document != null && document.IsDownloaded())
                    return document;
                System.Threading.Thread.Sleep(100);
            }
            throw new TimeoutException("The downloaded book did not reach the library.");
        }

        /// <summary>
        /// Builds a small template from its XML with the program's template builder and puts the
        /// template database, with its store details, in the stand-in's templates folder.
        /// </summary>
        private static void PutTemplateInStore(long templateId)
        {
            string folder = Path.Combine(Services.Folder, "templates");
            Directory.CreateDirectory(folder);
            string xmlFolder = Path.Combine(CoreFixture.Root, "Remote", "template" + templateId);
            Directory.CreateDirectory(xmlFolder);
            string xml = Path.Combine(xmlFolder, "readingtemplate_" + templateId + ".xml");
            File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><otReadingTemplate><otTemplateInfo>"
                + "<otTemplateId>" + templateId + "</otTemplateId><otTemplateTitle>Gospel Beginnings</otTemplateTitle><otTemplateRevision>1</otTemplateRevision>"
                + "<otTemplateType>open</otTemplateType></otTemplateInfo><otReadingPlan>"
                + "<otPlanDay day=\"1\"><otDayDescription>Creation</otDayDescription><otDayAssignment begin=\"1.1.1\" end=\"1.1.5\"/></otPlanDay>"
                + "<otPlanDay day=\"2\"><otDayDescription>The Word</otDayDescription><otDayAssignment begin=\"43.1.1\" end=\"43.1.5\"/></otPlanDay>"
                + "</otReadingPlan></otReadingTemplate>");
            new core.sybeTor.dailyReading.templateParser.otReadingTemplateBuilder().BuildTemplate((IStorageFile)otApplicationData.Instance().GetItemFromPath(xml));
            string built = Path.Combine(otApplicationData.ReadingPlansFolder().GetPath(), "readingtemplate_" + templateId + ".sqlite");
            File.Move(built, Path.Combine(folder, "readingtemplate_" + templateId + ".sqlite"));
            File.WriteAllText(Path.Combine(folder, "readingtemplate_" + templateId + ".json"),
                "{\"template_id\":\"" + templateId + "\",\"title\":\"Gospel Beginnings\",\"source_name\":\"Tests\",\"description\":\"Two days\"}");
        }
    }

    /// <summary>Collects the named notifications as the program's listeners get them.</summary>
    internal class Notifications : INotificationListener, IDisposable
    {
        private readonly string[] mNames;
        private readonly BlockingCollection<string> mSeen = new BlockingCollection<string>();

        public Notifications(params string[] names)
        {
            mNames = names;
            foreach (string name in names)
                IoC.Get<INotificationCenter>().Register(this, name);
        }

        /// <summary>The data of the last notification that came.</summary>
        public object LastData { get; private set; }

        public void HandleNotification(object sender, string notificationName, object data)
        {
            LastData = data;
            mSeen.Add(notificationName);
        }

        /// <summary>Waits for the first of the names and returns it.</summary>
        public string WaitFor(params string[] names)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(60);
            while (mSeen.TryTake(out string name, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (Array.IndexOf(names, name) >= 0)
                    return name;
            }
            throw new TimeoutException("No " + string.Join(" or ", names) + " notification came.");
        }

        public void Dispose()
        {
            foreach (string name in mNames)
                IoC.Get<INotificationCenter>().Unregister(this, name);
        }
    }
}
