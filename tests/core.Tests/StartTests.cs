/*
 * Checks that the shared application accessor returns an object whose runtime type is named
 * CoreApplication, and the same object on each call.
 */
using core.talleVia.application;
using Xunit;

namespace core.Tests
{
    [Collection("core")]
    public class StartTests
    {
        [Fact]
        public void ContainerServesTheApplicationOfSharedRegistry()
        {
            var application = otApplication.Instance();
            Assert.Equal("CoreApplication", application.GetType().Name);
            // Assert.Same compares references, so a fresh but equal object would fail.
            Assert.Same(application, otApplication.Instance());
        }
    }
}
