namespace core.sybeTor.library.drm
{
	/// <summary>
	/// A trial or grace timer from a DRM policy, as the app sees it.
	/// </summary>
	public interface IDRMDocumentTimer
	{
		bool IsExpired();

		bool IsTrial();
	}
}
