/*
 * Publishes four of the internal DRMInteraction issue codes as read-only public properties, each
 * reading its field on every call; the general, grace-period and explicit-authorization codes are
 * not published here.
 */
#region CommonUsings


#endregion

namespace core.sybeTor.library.drm
{
    /// <summary>
    /// Exports the controlled variables from DRMInteraction.
    /// </summary>
    public static class DRM
    {
        public static int InteractionBlockedAccess
        {
            get { return DRMInteraction.DRMInteractionBlockedAccess; }
        }

        public static int InteractionPromptBeforeUse
        {
            get { return DRMInteraction.DRMInteractionPromptBeforeUse; }
        }

        public static int InteractionTrialPeriod
        {
            get { return DRMInteraction.DRMInteractionTrialPeriod; }
        }

        public static int InteractionBlockedDownload
        {
            get { return DRMInteraction.DRMInteractionBlockedDownload; }
        }
    }
}
