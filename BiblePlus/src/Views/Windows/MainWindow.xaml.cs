/*
 * Code-behind for the application's main window, which extends HeaderedWindow. The constructor
 * subscribes the window to a fixed set of notification names, and HandleNotification turns them
 * into taskbar progress, message boxes or a login prompt, routing the UI work through a
 * dispatcher. Menu and routed-event handlers fetch tool view models from IoC and install them as
 * the MainViewModel's ActiveTool. The first Loaded event hides the splash screen and starts an
 * update check, and closing the window saves settings unless the close was cancelled.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using BiblePlus.Properties;
using BiblePlus.Utils;
using BiblePlus.Utils.Updater;
using BiblePlus.ViewModels.Browse;
using BiblePlus.ViewModels.MyStuff;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.Search;
using BiblePlus.ViewModels.TextRendering;
using BiblePlus.ViewModels.Windows;
using core;
using core.talleVia.application;
using core.talleVia.settings;
using core.melreTor;
using JetBrains.Annotations;
using Settings = BiblePlus.Properties.Settings;

namespace BiblePlus.Views.Windows
{
	public partial class MainWindow : HeaderedWindow
	{
		/// <summary>
		/// Every name here is registered in the constructor; HandleNotification has its own case
		/// for all but SyncManagerPercentDone, which only reaches the base handler.
		/// </summary>
		private static readonly string[] MAIN_WINDOWS_NOTIFICATIONS = {
			"SyncManagerPercentDone",
			"WindowsAnnotationsUpdateStarted",
			"WindowsAnnotationsUpdatePercentDone",
			"WindowsAnnotationsUpdateFinished",
			"ManagedDataCreatedByNewerVersion",
			"HTTPAuthenticationFailed",
		};

		private readonly IPasswordManager _passwordManager;
		private readonly ILocalization _localization;
		/// <summary>
		/// Keeps the invalid-account prompt to one per window; it is set before the dialog is
		/// queued, so repeated failures cannot stack up several prompts.
		/// </summary>
		private bool _hasDisplayedLoginAlert;

		public MainWindow([NotNull] INotificationCenter notificationCenter, [NotNull] IPasswordManager passwordManager, [NotNull] ILocalization localization)
		{
			_passwordManager = passwordManager;
			_localization = localization;
			if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
			if (passwordManager == null) throw new ArgumentNullException(nameof(passwordManager));
			if (localization == null) throw new ArgumentNullException(nameof(localization));
			foreach (string notification in MAIN_WINDOWS_NOTIFICATIONS)
				notificationCenter.Register(this, notification);

			InitializeComponent();

			// Declared as null first so the lambda can refer to itself and unsubscribe, making its
			// body run on the first Loaded event only.
			RoutedEventHandler loadedHandler = null;
			loadedHandler = (sender, e) =>
			{
				SingleInstanceManager.Instance.HideSplash();
				IoC.Get<UpdateChecker>()
					.CheckForUpdate(false);
				Loaded -= loadedHandler;
				LoadSettings();
			};
			Loaded += loadedHandler;
		}

		protected override double CaptionHeightAdjustment()
		{
			return 40;
		}

		protected override async void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			AppClosing = true;
			base.OnClosing(e);
			// Settings are saved only if neither the base class nor another handler cancelled the
			// close.
			if (!e.Cancel)
				await SaveSettings();
		}

		public override async void HandleNotification(object sender, string notificationName, object notificationData)
		{
			base.HandleNotification(sender, notificationName, notificationData);
			switch (notificationName)
			{
				case "WindowsAnnotationsUpdateStarted":
					// The taskbar property belongs to the window's thread, so every change is
					// queued through the dispatcher.
					IoC.Get<IDispatcher>().InvokeAsync(() => TaskbarItemInfo = new TaskbarItemInfo() { ProgressState = TaskbarItemProgressState.Indeterminate });
					break;
				case "WindowsAnnotationsUpdatePercentDone":
					// The payload must be a boxed double, and it is unboxed on the calling thread
					// before dispatch; any other type throws InvalidCastException here.
					double percentDone = (double)notificationData;
					// If no start notification created the taskbar info, it is created on the spot
					// before the value is set.
					IoC.Get<IDispatcher>().InvokeAsync(() => (TaskbarItemInfo ?? (TaskbarItemInfo = new TaskbarItemInfo() { ProgressState = TaskbarItemProgressState.Indeterminate }))
						.ProgressValue = percentDone);
					break;
				case "WindowsAnnotationsUpdateFinished":
					IoC.Get<IDispatcher>().InvokeAsync(() => TaskbarItemInfo = null);
					break;
				case "ManagedDataCreatedByNewerVersion":
					IoC.Get<IDispatcher>().InvokeAsync(() =>
					{
						otMessageBox.Show("The data used by Bible+ was created by a newer version of the application. Please update Bible+", "", MessageBoxButton.OK);
						// The window closes only after the user dismisses the message.
						Close();
					});
					break;
				case "HTTPAuthenticationFailed":
					// Shown only while the user is logged in, and only once.
					if (!_hasDisplayedLoginAlert && _passwordManager.IsLoggedIn())
					{
						_hasDisplayedLoginAlert = true;
						Dispatcher.InvokeAsync(async () =>
						{
							// The failure can arrive before the window has loaded, so the prompt
							// polls every 100 ms until it has.
							while (!IsLoaded)
								await Task.Delay(100);

							// A true DialogResult opens the login view; the conditional cast skips
							// this when DataContext is not a MainViewModel.
							if (otMessageBox.ShowChoice("Your account information appears to be invalid. This may be due to a recent account change. Please try logging in again with your current username and password.",
								new[]
								{
									new otMessageBox.CustomButton(_localization.Localize("login"), true, true, false),
									new otMessageBox.CustomButton(_localization.Localize("ignore"), false, false, true)
								}).DialogResult)
							{
								(DataContext as MainViewModel)?.OpenLoginCommand.Execute(null);
							}
						});
					}
					break;
			}
		}

		/// <summary>
		/// Browse shows the main book's contents, chapters and verses (or dictionary) in the tool
		/// pane.
		/// </summary>
		private void OnBrowse(object sender, RoutedEventArgs e)
		{
			// The hard cast throws if DataContext is not a MainViewModel.
			var mainViewModel = (MainViewModel)DataContext;
			var browse = IoC.Get<BrowseViewModel>();
			browse.SourceBookViewModel = mainViewModel.BookViewModel;
			browse.Document = mainViewModel.BookViewModel.Book;
			mainViewModel.ActiveTool = browse;
		}

		/// <summary>
		/// My Stuff opens at its home list on a navigation stack of its own in the tool pane.
		/// </summary>
		private void OnMyStuff(object sender, RoutedEventArgs e)
		{
			var myStuff = IoC.Get<NavigationControlViewModel>();
			// The home list is pushed as the stack's root before the stack becomes the active
			// tool.
			myStuff.PushViewModel(IoC.Get<MyStuffHomeListViewModel>());
			((MainViewModel)DataContext).ActiveTool = myStuff;
		}

		/// <summary>
		/// Runs before the menu item's ShowSyncLogCommand, which pushes the log onto this new
		/// navigation stack. The stack is handed over as the parameter here: a binding to ActiveTool
		/// would still hold the old tool, as its change reaches bindings later, through the dispatcher.
		/// </summary>
		private void OnShowSyncLog(object sender, RoutedEventArgs e)
		{
			var syncLog = IoC.Get<NavigationControlViewModel>();
			((MenuItem)sender).CommandParameter = syncLog;
			((MainViewModel)DataContext).ActiveTool = syncLog;
		}

		/// <summary>
		/// Ctrl+F in a book view searches that book in the tool pane, highlighting the hits.
		/// </summary>
		private void OnFindRequested(object sender, RoutedEventArgs e)
		{
			// Requests whose source element has no BookViewModel as its DataContext are ignored.
			if (!((e.OriginalSource as FrameworkElement)?.DataContext is BookViewModel book))
				return;
			var search = IoC.Get<SearchInBookViewModelBase>();
			search.Init(book, true);
			var find = IoC.Get<NavigationControlViewModel>();
			find.PushViewModel(search);
			((MainViewModel)DataContext).ActiveTool = find;
		}

		private void LoadSettings()
		{
		}

		private async Task SaveSettings()
		{
			Settings settings = Settings.Default;
			// The core settings and the accounts' windows are saved here; the local settings variable is
			// never used.
			core.Properties.Settings.Default.Save();

			// Awaited so that the final Save call runs only after the current windows have been
			// stored.
			await RalvoLiaUserSettings.Current.SaveCurrentWindows();
			RalvoLiaUserSettings.Default.Save();
		}
	}
}
