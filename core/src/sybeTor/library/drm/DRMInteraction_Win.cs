#region CommonUsings

#endregion

namespace core.sybeTor.library.drm
{
    /// <summary>
    /// Exports some constructors so that they can be used by C# code, which does
    /// not know about otTypes.
    /// </summary>
    public static class DRMInteraction_Win
    {
        /// <summary>
        /// Entry point for code that can only use plain long and int; docId is passed on as the
        /// product ID.
        /// </summary>
        public static IDRMInteraction Create(long docId,
                                             int issue)
        {
            return new DRMInteraction(docId, issue);
        }
    }
}
