using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using core.melreTor.readerSettings;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.crypto;
using core.talleVia.exception;
using core.talleVia.file;
using core.talleVia.json;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.xml.sax2;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.zip;
using Xunit;
using CreationOptions = core.deprecated.dortaRia.common.otEnum.CreationOptions;
using TextEncodingType = core.deprecated.dortaRia.common.otEnum.TextEncodingType;
using EventMessageId = core.deprecated.dortaRia.common.otEnum.EventMessageId;

namespace core.Tests.Foundation
{
    /// <summary>
    /// Values are written through the shared instance and read back through a newly constructed
    /// one, so these tests pass only when a fresh instance sees what the first one stored. The ids
    /// 91001 to 91012 are used nowhere else in these tests.
    /// </summary>
    [Collection("core")]
    public class SettingsTests
    {
        [Fact]
        public void TypedValuesKeptByIdAcrossReopen()
        {
            var settings = melreTorSettings.Instance();
            settings.PutInt32ForId(91001, 42);
            // 1L << 40 is 1,099,511,627,776, above the Int32 range, so the Int64 path must keep
            // the upper bits for the value to come back equal.
            settings.PutInt64ForId(91002, 1L << 40);
            settings.PutBoolForId(91003, true);
            settings.PutStringForId(91004, "Psalm 23:1");

            var reopened = new melreTorSettings();

            Assert.Equal(42, reopened.GetInt32ForId(91001));
            Assert.Equal(1L << 40, reopened.GetInt64ForId(91002));
            Assert.True(reopened.GetBoolForId(91003));
            // The getter returns the core's own string type, so it is converted with
            // ToPlatformString before it is compared with a .NET string.
            Assert.Equal("Psalm 23:1", reopened.GetStringForId(91004).ToPlatformString());
        }

        [Fact]
        public void MissingAndRemovedIdsGiveTheDefault()
        {
            var settings = melreTorSettings.Instance();
            settings.PutInt32ForId(91011, 7);
            // Removing an id that holds a value is expected to report true.
            Assert.True(settings.RemoveInt32ForId(91011));

            var reopened = new melreTorSettings();

            Assert.False(reopened.Int32ForIdExists(91011));
            // With the id removed, the two-argument getter returns the given fallback, here -3,
            // and a string id that was never written reads back as null.
            Assert.Equal(-3, reopened.GetInt32ForId(91011, -3));
            Assert.Null(reopened.GetStringForId(91012));
        }
    }

    [Collection("core")]
    public class ZipArchiveTests
    {
        /// <summary>
        /// The Guid in "N" format adds 32 hex digits without hyphens, so each call gets a new
        /// folder, and ReplaceExisting clears anything left under that name.
        /// </summary>
        private static IStorageFolder NewFolder(string name)
        {
            return otApplicationData.Instance().GetTemporaryFolder().CreateFolder(name + Guid.NewGuid().ToString("N"), CreationOptions.CreationOptionReplaceExisting);
        }

        [Fact]
        public void EntriesReadBack()
        {
            var source = NewFolder("zipsource");
            // The source mimics an ePub layout, with mimetype at the root and a chapter in an
            // OEBPS subfolder, so the archive holds a nested entry path.
            Directory.CreateDirectory(Path.Combine(source.GetPath(), "OEBPS"));
            File.WriteAllText(Path.Combine(source.GetPath(), "OEBPS", "ch1.xhtml"), "<p>In the beginning</p>");
            File.WriteAllText(Path.Combine(source.GetPath(), "mimetype"), "application/epub+zip");
            var work = NewFolder("zipwork");

            // One instance writes the archive; a second instance opened from the saved file does
            // the reading, so reading cannot depend on the writer's state.
            otZipArchive.CreateInstance(work, "text.zip", CreationOptions.CreationOptionReplaceExisting).ZipContentsOfFolder(source);
            var archive = otZipArchive.CreateInstance(work.GetFile("text.zip"));

            // Entry paths use '/' and are relative to the zipped folder, without the folder's own
            // name.
            var entry = archive.GetFileIOForFileAtPathInArchive(otMutableString.CreateMutableString("OEBPS/ch1.xhtml"));
            Assert.NotNull(entry);
            entry.Open();
            // The 23-byte chapter fits the 256-byte buffer, so one Read returns it whole, and the
            // returned count limits the decoded bytes.
            var buffer = new byte[256];
            var read = entry.Read(buffer, buffer.Length);
            entry.Close();
            Assert.Equal("<p>In the beginning</p>", System.Text.Encoding.UTF8.GetString(buffer, 0, read));

            var target = work.CreateFile("mimetype.copy", CreationOptions.CreationOptionReplaceExisting);
            Assert.True(archive.ExtractFileAtPathInArchiveToFile(otMutableString.CreateMutableString("mimetype"), target));
            Assert.Equal("application/epub+zip", File.ReadAllText(target.GetPath()));
            // A missing entry is expected to give null from the getter and false from the
            // extractor rather than an exception.
            Assert.Null(archive.GetFileIOForFileAtPathInArchive(otMutableString.CreateMutableString("OEBPS/none.xhtml")));
            Assert.False(archive.ExtractFileAtPathInArchiveToFile(otMutableString.CreateMutableString("OEBPS/none.xhtml"), work.CreateFile("none.copy", CreationOptions.CreationOptionReplaceExisting)));

            var unzipped = NewFolder("unzipped");
            // Unzipping must recreate the OEBPS subfolder for the chapter path to resolve.
            archive.UnzipContentsToFolder(unzipped);
            Assert.Equal("<p>In the beginning</p>", File.ReadAllText(Path.Combine(unzipped.GetPath(), "OEBPS", "ch1.xhtml")));
        }
    }

    [Collection("core")]
    public class StorageFolderTests
    {
        [Fact]
        public void ReplaceExistingLeavesANewEmptyFileAndFolder()
        {
            // ReplaceExisting is checked on both kinds: an existing file holding text becomes an
            // empty file, and an existing folder becomes an empty folder.
            var temp = otApplicationData.Instance().GetTemporaryFolder();
            var name = "replace" + Guid.NewGuid().ToString("N");
            var folder = temp.CreateFolder(name, CreationOptions.CreationOptionReplaceExisting);
            File.WriteAllText(Path.Combine(folder.GetPath(), "notes.txt"), "Jesus wept.");

            var file = folder.CreateFile("notes.txt", CreationOptions.CreationOptionReplaceExisting);
            Assert.True(File.Exists(file.GetPath()));
            Assert.Equal("", File.ReadAllText(file.GetPath()));

            // The folder now holds notes.txt, so creating it again by the same name must drop that
            // file.
            var replaced = temp.CreateFolder(name, CreationOptions.CreationOptionReplaceExisting);
            Assert.True(Directory.Exists(replaced.GetPath()));
            Assert.Empty(Directory.GetFileSystemEntries(replaced.GetPath()));
        }
    }

    [Collection("core")]
    public class SqliteDatabaseTests
    {
        /// <summary>
        /// A database in another text encoding is rebuilt when it is opened, with its values.
        /// </summary>
        [Fact]
        public void RebuiltDatabaseKeepsIntegersBlobsAndNulls()
        {
            // The database is written by a UTF-8 instance and then opened by a UTF-16 instance;
            // the query reads storage classes and hex so that the check is on how values are
            // stored, not how they print.
            var file = otApplicationData.Instance().GetTemporaryFolder().CreateFile("utf8" + Guid.NewGuid().ToString("N") + ".sqlite", CreationOptions.CreationOptionReplaceExisting);
            var utf8 = otSQLDatabase.Create(TextEncodingType.Encoding_UTF_8);
            utf8.Open(file, (int)OpenModeEnum.otOpenModeCreateOrOpen);
            utf8.ExecuteSchemaChange("CREATE TABLE verses (id, text BLOB, note)");
            // The id and note columns have no declared type, so SQLite keeps 7 as an integer and
            // NULL as null; the rebuild must not turn them into text, and the blob bytes 00 and FF
            // must survive.
            utf8.Execute("INSERT INTO verses VALUES (7, x'00FF', NULL)");
            utf8.Close();

            var utf16 = otSQLDatabase.Create(TextEncodingType.Encoding_UTF_16);
            utf16.Open(file, (int)OpenModeEnum.otOpenModeCreateOrOpen);
            var row = utf16.CreateRowsArrayFromQueryNonVirtualized("SELECT typeof(id), hex(text), typeof(note) FROM verses", null).GetAt(0);
            utf16.Close();

            // Range(0, 3) matches the three selected columns, read as strings: "integer", the hex
            // "00FF" and "null".
            Assert.Equal(new[] { "integer", "00FF", "null" }, Enumerable.Range(0, 3).Select(i => (string)row.GetValueAsStringForColumnAtIndex(i)).ToArray());
        }
    }

    [Collection("core")]
    public class EventMessageIdTests
    {
        [Fact]
        public void EachEventHasItsOwnId()
        {
            // Enum.GetValues yields one entry per named member, aliases included, so the distinct
            // count is smaller than the full count whenever two names share a value.
            var ids = Enum.GetValues(typeof(EventMessageId)).Cast<EventMessageId>().ToList();

            Assert.NotEqual(EventMessageId.RunCommandFile, EventMessageId.TopicSearchButtonEvent);
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }
    }

    [Collection("core")]
    public class CryptoTests
    {
        [Fact]
        public void AesRoundTrip()
        {
            // The key is 16 bytes, the size of an AES-128 key.
            var key = new otByteArray(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, 16);
            var crypto = AbstractSymmetricCrypto.CreateInstance(key, true);
            const string text = "In the beginning God created the heaven and the earth.";

            var encrypted = crypto.encryptString(otMutableString.CreateMutableString(text));

            // The ciphertext read as UTF-8 must differ from the text, and decryption goes through
            // a second instance built from the same key, so it cannot rely on state left by
            // encrypting.
            Assert.NotEqual(text, System.Text.Encoding.UTF8.GetString(encrypted.GetBytes(), 0, encrypted.Length()));
            var again = AbstractSymmetricCrypto.CreateInstance(key, true);
            Assert.Equal(text, again.decryptAsString(encrypted).ToPlatformString());
        }

        [Fact]
        public void RsaVerificationRefusesATamperedSignature()
        {
            var text = System.Text.Encoding.UTF8.GetBytes("<manifest><expires>never</expires></manifest>");
            var message = new otByteArray(text, text.Length);
            // Seeding Random with 7 makes the 256 bytes, the length of a 2048-bit RSA signature,
            // the same on every run.
            var signature = new byte[256];
            new Random(7).NextBytes(signature);

            var verification = AbstractRSAVerification.CreateInstance();

            // Both a random signature and an empty one must be refused by returning false rather
            // than by throwing.
            Assert.False(verification.VerifyMessage(new RSASignedMessage(message, new otByteArray(signature, signature.Length))));
            Assert.False(verification.VerifyMessage(new RSASignedMessage(message, new otByteArray(new byte[0], 0))));
        }
    }

    /// <summary>Records what the SAX reader hands to its delegate, in order.</summary>
    internal class RecordingSaxDelegate : otObject, ISaxReaderDelegate
    {
        /// <summary>
        /// Events keeps every callback in order, while _started holds each element seen at a start
        /// tag so that each end tag can be matched against one already started.
        /// </summary>
        public readonly List<string> Events = new List<string>();
        private readonly List<otXmlElement> _started = new List<otXmlElement>();

        public void DidStartDocument(otCoreSaxReader parser) { Events.Add("start-document"); }
        public void DidEndDocument(otCoreSaxReader parser) { Events.Add("end-document"); }
        public void ParserError(string errorMessage) { Events.Add("error:" + errorMessage); }

        public void DidStartTag(otCoreSaxReader parser, otXmlElement tag)
        {
            _started.Add(tag);
            var id = tag.GetAttr("id");
            // The id is added only when the element has one, giving "<div id=v1>" with no quotes.
            Events.Add("<" + tag.GetName() + (id != null ? " id=" + id : "") + ">");
        }

        public void DidEndTag(otCoreSaxReader parser, otXmlElement tag)
        {
            Assert.Contains(tag, _started);
            Events.Add("</" + tag.GetName() + ">");
        }

        public void DidFindComment(otCoreSaxReader parser, string comment) { Events.Add("comment:" + comment); }
        public void DidFindText(otCoreSaxReader parser, string text) { Events.Add("text:" + text); }
        public void DidFindCData(otCoreSaxReader parser, string text) { Events.Add("cdata:" + text); }
    }

    [Collection("core")]
    public class SaxReaderTests
    {
        [Fact]
        public void TagsAndTextReachTheDelegate()
        {
            var recorder = new RecordingSaxDelegate();

            new otCoreSaxReader().StartParsing(new otMemoryStream(otString.CreateString("<div id=\"v1\"><p>Jesus wept.</p><br/></div>")), recorder);

            // A self-closing <br/> is expected as a start and end pair, and the paragraph's text
            // as one text event.
            Assert.Equal(new[] { "start-document", "<div id=v1>", "<p>", "text:Jesus wept.", "</p>", "<br>", "</br>", "</div>", "end-document" }, recorder.Events);

            // XHTML entities resolve behind the entity DTD.
            var entities = new RecordingSaxDelegate();
            // The entity DTD is placed before the markup so that &nbsp; is defined; it turns into
            // U+00A0 and &amp; into &, both inside one text event.
            new otCoreSaxReader().StartParsing(new otMemoryStream(otString.CreateString(otCoreSaxReader.XHtmlEntityDTD + "<p>a&nbsp;b&amp;c</p>")), entities);
            Assert.Contains("text:a\u00a0b&c", entities.Events);
        }

        [Fact]
        public void DomPathOfABlockRebuildsItsAncestorsAttribute()
        {
            // The attribute is quoted with single quotes so that it can hold double quotes; its
            // nested brackets and quotes must survive the trip through the path string.
            var div = core.talleVia.xml.dom2.otDomParser.CreateDOMFromString("<div data-refs='[\"Gen.1.1\",[\"John.1.1\"]]'><p>Jesus wept.</p></div>").GetRootElement();
            var p = (otXmlElement)div.GetChildren().GetAt(0);

            // The path built from the paragraph is parsed back into a stack of elements, and the
            // top of that stack is expected to be the div with its attribute intact.
            var rebuilt = otXmlElement.BuildDOMStackFromString(p.GetDOMPathToThisElement(true, true)).Peek();
            // An element holds its parent weakly, so the root is kept until the path is built.
            GC.KeepAlive(div);

            Assert.Equal("div", rebuilt.GetName());
            Assert.Equal("[\"Gen.1.1\",[\"John.1.1\"]]", rebuilt.GetAttr("data-refs"));
        }
    }

    /// <summary>A task that runs the given action with its token.</summary>
    internal class ActionTask : otObject, ITask
    {
        /// <summary>
        /// The action gets the runner's cancel token, so a test can write a task that polls for
        /// cancel or one that ends at once.
        /// </summary>
        private readonly Action<otCancelationToken> mAction;

        public ActionTask(Action<otCancelationToken> action) { mAction = action; }

        public void doTask(otCancelationToken token) { mAction(token); }
        public string TaskName() { return "test task"; }
    }

    [Collection("core")]
    public class TaskTests
    {
        [Fact]
        public void TasksQueuedAfterCancelAllStillRun()
        {
            var controller = new otSerialTaskController();
            var started = new ManualResetEventSlim();
            // The first task sets started and then polls the token every 10 ms until cancel is
            // asked; waiting on started makes sure CancelAll runs while the task is running.
            controller.EnqueueTask(new ActionTask(token => { started.Set(); while (!token.CancelRequested()) Thread.Sleep(10); }));
            controller.StartQueuedTasks();
            Assert.True(started.Wait(TimeSpan.FromSeconds(10)));

            controller.CancelAll();
            var ran = new ManualResetEventSlim();
            // A task queued after CancelAll must still run, and the 10-second waits turn a hang
            // into a failed assert.
            controller.EnqueueTask(new ActionTask(token => ran.Set()));
            controller.StartQueuedTasks();

            Assert.True(ran.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void ATaskThatThrowsStopsRunning()
        {
            // The task throws at once; SpinUntil polls IsRunning for up to 10 seconds and returns
            // false if it never stops.
            var runner = otTaskRunner.StartNew(new ActionTask(token => throw new InvalidOperationException("no data")), true, false, null);

            Assert.True(SpinWait.SpinUntil(() => !runner.IsRunning(), TimeSpan.FromSeconds(10)));
        }
    }

    [Collection("core")]
    public class NetworkTests
    {
        private static string ServerUrl(string path)
        {
            return "http://" + CoreFixture.Services.HostAndPort + path;
        }

        [Fact]
        public void AnErrorStatusIsNotSavedAsTheDownloadedFile()
        {
            var folder = otApplicationData.Instance().GetTemporaryFolder().CreateFolder("download" + Guid.NewGuid().ToString("N"), CreationOptions.CreationOptionReplaceExisting);
            var download = otFileDownloadTask.Create(ServerUrl("/templates/files/none.sqlite"), "GET", null, folder, "none.sqlite");

            Assert.Throws<otException>(() => download.doTask(new otCancelationToken()));
            Assert.Null(folder.GetFile("none.sqlite"));
        }

        [Fact]
        public void ResponseTextKeepsCharactersSplitAcrossReads()
        {
            // The é straddles the first 512-byte read.
            string text = new string('a', 511) + "é ὁ λόγος";
            Directory.CreateDirectory(Path.Combine(CoreFixture.Services.Folder, "templates"));
            // File.WriteAllText writes UTF-8 without a byte order mark, so the response starts
            // straight with the text.
            File.WriteAllText(Path.Combine(CoreFixture.Services.Folder, "templates", "utf8.txt"), text);

            // The stream is disposed by the using block, and ToOTString decodes the whole response
            // at once.
            using (otInputStream stream = otHTTPConnection.CreateInstance().Open(ServerUrl("/templates/files/utf8.txt"), null, null))
            {
                Assert.Equal(text, stream.ToOTString().ToPlatformString());
            }
        }
    }

    [Collection("core")]
    public class JsonTests
    {
        [Fact]
        public void DateLikeStringsStayTextAndNullParses()
        {
            // The value looks like an ISO 8601 date; GetAsString is expected to return the same
            // text rather than a date conversion of it.
            var json = (IJsonObject)otJsonUtility.Parse("{\"selectedText\":\"2014-01-02T03:04:05Z\"}");

            Assert.Equal("2014-01-02T03:04:05Z", json.GetAsString("selectedText"));
            // A bare null must parse to a JSON primitive, not to a null reference or an exception.
            Assert.IsAssignableFrom<IJsonPrimitive>(otJsonUtility.Parse("null"));
        }
    }

    internal class CountingListener : INotificationListener
    {
        public int Count;
        public object LastData;
        public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

        public void HandleNotification(object sender, string notificationName, object data)
        {
            LastData = data;
            // Count is raised with Interlocked because PostAsync may deliver on a thread other
            // than the test's; LastData is read only after Received has been waited on.
            Interlocked.Increment(ref Count);
            Received.Set();
        }
    }

    [Collection("core")]
    public class NotificationCenterTests
    {
        [Fact]
        public void PostedNotificationReachesItsListenerAndNotAfterRemoval()
        {
            var center = IoC.Get<INotificationCenter>();
            var listener = new CountingListener();
            var other = new CountingListener();
            var otherName = new CountingListener();
            // Two listeners share one name and a third listens to another name, so the test can
            // check delivery, removal and separation by name.
            center.Register(listener, "Foundation.TestNotification");
            center.Register(other, "Foundation.TestNotification");
            center.Register(otherName, "Foundation.OtherNotification");

            center.PostAsync("Foundation.TestNotification", this, "first");
            Assert.True(listener.Received.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("first", listener.LastData);

            // The first listener is removed after its first delivery; the second listener's event
            // is then waited on and reset, so the next Wait can only be met by the second post.
            center.Unregister(listener, "Foundation.TestNotification");
            Assert.True(other.Received.Wait(TimeSpan.FromSeconds(10)));
            other.Received.Reset();
            center.PostAsync("Foundation.TestNotification", this, "second");
            Assert.True(other.Received.Wait(TimeSpan.FromSeconds(10)));

            Assert.Equal("second", other.LastData);
            // Afterwards the removed listener has still been called only once, and the listener on
            // the other name never.
            Assert.Equal(1, listener.Count);
            Assert.Equal(0, otherName.Count);
        }
    }
}
