namespace core.talleVia.settings
{
	/// <summary>
	/// Reader setting ids that travel with server requests (the same ids otRalvoLiaUrlManager
	/// sends as "debug" and "demo").
	/// </summary>
	internal static class ReaderSettingsId
	{
		internal const int kDebugMode = 125;
		internal const int kDemoMode = 133;
	}
}
