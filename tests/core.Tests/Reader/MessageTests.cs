using System.IO;
using System.Linq;
using core.melreTor.messages;
using core.talleVia.thread;
using Xunit;

namespace core.Tests.Reader
{
    /// <summary>
    /// Message channels, subscriptions and messages fetched from the message center (the remote
    /// services' stand-in) and kept in the messages data set.
    /// </summary>
    [Collection("core")]
    public class MessageTests
    {
        /// <summary>
        /// Writes the JSON under the fixture's services folder, in "messages", where the update
        /// tasks read it. The folder is created if missing, and an existing file is overwritten.
        /// </summary>
        private static void Serve(string name, string json)
        {
            string folder = Path.Combine(CoreFixture.Services.Folder, "messages");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), json);
        }

        [Fact]
        public void ChannelsSubscriptionsAndMessagesAreKeptAndPruned()
        {
            // Channel 3 is marked default and starts subscribed; channel 4 is not.
            Serve("message_channels.json", "{\"message_channels\":[{\"id\":3,\"name\":\"News\",\"priority\":1,\"default\":true},{\"id\":4,\"name\":\"Tips\",\"priority\":2,\"default\":false}]}");
            // Push 21 has end_date 0 and stays valid. Push 22 has end_date 1 and is left out of
            // the valid push messages below.
            Serve("messages.json", "{\"messages\":[{\"id\":11,\"title\":\"Welcome\",\"body\":\"Hello\",\"start_date\":0,\"end_date\":0}],"
                + "\"featured\":[{\"id\":12,\"title\":\"Featured\",\"start_date\":0,\"end_date\":0}],"
                + "\"push\":[{\"id\":21,\"message_channel_id\":3,\"title\":\"Now\",\"start_date\":0,\"end_date\":0},{\"id\":22,\"message_channel_id\":3,\"title\":\"Over\",\"start_date\":0,\"end_date\":1}]}");

            var channelTask = new otMessageChannelUpdateTask();
            channelTask.doTask(new otCancelationToken());
            Assert.True(channelTask.DidSucceed());
            var channels = otMessageCenter.Instance().Channels();
            // Sorted before comparing, so the test does not depend on the order the channels come
            // back in.
            Assert.Equal(new long[] { 3, 4 }, Enumerable.Range(0, channels.Length()).Select(i => channels.GetAt(i).GetObjectId()).OrderBy(i => i));
            Assert.True(otManagedMessageChannel.GetExistingMessageChannelWithId(3).IsSubscribed());
            Assert.False(otManagedMessageChannel.GetExistingMessageChannelWithId(4).IsSubscribed());

            otManagedMessageChannel.GetExistingMessageChannelWithId(4).Subscribe();
            Assert.True(otManagedMessageChannel.GetExistingMessageChannelWithId(4).IsSubscribed());

            var messageTask = new otMessageUpdateTask();
            messageTask.doTask(new otCancelationToken());
            Assert.True(messageTask.DidSucceed());
            var pull = otMessageCenter.Instance().PullMessages();
            // The pull messages hold both the "messages" and the "featured" lists: 11 and 12.
            Assert.Equal(new long[] { 11, 12 }, Enumerable.Range(0, pull.Length()).Select(i => pull.GetAt(i).GetObjectId()).OrderBy(i => i));
            var push = otMessageCenter.Instance().ValidPushMessages();
            Assert.Equal(new long[] { 21 }, Enumerable.Range(0, push.Length()).Select(i => push.GetAt(i).GetObjectId()));
            // Channel 3 holds both pushes, but only 21 counts as valid.
            Assert.Equal(1, otManagedMessageChannel.GetExistingMessageChannelWithId(3).GetValidMessages().Length());

            // Messages the server no longer lists are deleted on the next update.
            Serve("messages.json", "{\"messages\":[{\"id\":12,\"title\":\"Featured\",\"start_date\":0,\"end_date\":0}],\"featured\":[]}");
            // The new file has no "push" list, so push 21 goes as well as message 11.
            new otMessageUpdateTask().doTask(new otCancelationToken());
            pull = otMessageCenter.Instance().PullMessages();
            Assert.Equal(new long[] { 12 }, Enumerable.Range(0, pull.Length()).Select(i => pull.GetAt(i).GetObjectId()));
            Assert.Equal(0, otMessageCenter.Instance().ValidPushMessages().Length());
        }
    }
}
