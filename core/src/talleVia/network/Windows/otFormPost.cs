/*
 * Windows-namespace factory returning the network namespace's otFormPost as an IFormPost.
 */
namespace core.talleVia.network.Windows
{
    public static class otFormPost
    {
        public static IFormPost Create(bool initializeStandardParameters)
        {
            return new core.talleVia.network.otFormPost(initializeStandardParameters);
        }
    }
}
