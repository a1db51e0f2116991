/*
 * Pairs a preferences mode with the view model that shows it; both can be set only from within
 * this assembly.
 */
namespace BiblePlus.ViewModels.Preferences
{
	public class PreferencesTool
	{
		public PreferencesMode Mode { get; internal set; }
		public ViewModelBase Tool { get; internal set; }
		#region Constructor

		public PreferencesTool()
		{
		}
		#endregion
	}
}
