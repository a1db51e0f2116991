using core.melreTor.util;
using Xunit;

namespace core.Tests.Reader
{
    /// <summary>
    /// Store page URLs as the store view asks for them; the fixture points the host at the local
    /// stand-in.
    /// </summary>
    [Collection("core")]
    public class StoreUrlTests
    {
        [Fact]
        public void StorePagesAreUnderTheStoreServer()
        {
            IRalvoLiaUrlManager urls = IoC.Get<IRalvoLiaUrlManager>();
            string home = urls.GetStoreHomePageUrl();

            Assert.StartsWith("http://" + CoreFixture.Services.HostAndPort + "/store/br5/app/in-app/pc/", home);
            Assert.Equal(home + "br5", urls.GetStoreResourceGuideContentPageUrl());
            Assert.StartsWith(home, urls.GetStoreSearchPageUrl());
            Assert.Contains("platform=", urls.AppendStandardURLParameters(home));
            Assert.Equal("http://" + CoreFixture.Services.HostAndPort + "/store/br5/app/in-app/pc/manage_app_installs/", urls.GetServerDeviceManagementPageAsString());
        }
    }
}
