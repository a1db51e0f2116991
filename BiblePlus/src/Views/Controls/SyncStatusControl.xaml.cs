/*
 * Shows sync status as a rotating icon while a sync runs, plus a message shown both as text and as
 * the tooltip. On Loaded it subscribes to four notification names and shows the last sync time; on
 * Unloaded it unsubscribes, so notifications reach it only while it is loaded. HandleNotification
 * sets the spin state from the sync manager, then picks the message by notification name. Clicking
 * the main button runs Command with CommandParameter.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BiblePlus.Utils;
using core;
using core.otData.syncservice;
using core.talleVia.application;
using core.melreTor;

#endregion

namespace BiblePlus.Views.Controls
{
    public partial class SyncStatusControl : INotificationListener
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
                                                                                                typeof(ICommand),
                                                                                                typeof(SyncStatusControl),
                                                                                                new PropertyMetadata(
                                                                                                    null,
                                                                                                    OnCommandChanged));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter",
                                        typeof(object),
                                        typeof(SyncStatusControl),
                                        new PropertyMetadata(
                                            null));

        /// <summary>
        /// Rotates the element named Transform from 0 to 360 degrees every two seconds, forever; it
        /// starts paused in the constructor and is resumed or paused through IsSpinning.
        /// </summary>
        private readonly Storyboard _storyboard;
        private readonly ISyncManager _syncManager;
        private readonly ILocalization _localization;

        private bool _isSpinning;

        private static void OnCommandChanged(DependencyObject @do,
                                             DependencyPropertyChangedEventArgs e)
        {
            ((SyncStatusControl)@do).MainButton.Cursor = e.NewValue != null ? Cursors.Hand : Cursors.None;
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }
            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        public SyncStatusControl()
        {
            InitializeComponent();

            // In the designer, construction stops here, so no storyboard, services or load
            // handlers are set up.
            if(DesignerProperties.GetIsInDesignMode(this)) return;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;


            var doubleAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(2),
                RepeatBehavior = RepeatBehavior.Forever
            };

            _storyboard = new Storyboard();
            _storyboard.Children.Add(doubleAnimation);
            Storyboard.SetTargetName(doubleAnimation, "Transform");
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(System.Windows.Media.RotateTransform.AngleProperty));

            // Begun as controllable with this control as owner, which the later Pause, Resume and
            // GetIsPaused calls need; it is paused at once so the icon stays still until a sync
            // starts.
            _storyboard.Begin(this, true);
            _storyboard.Pause(this);

            _syncManager = IoC.Get<ISyncManager>();
            _localization = IoC.Get<ILocalization>();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var notificationCenter = IoC.Get<INotificationCenter>();
            // Every name registered here is unregistered in OnUnloaded, so adding a name means
            // adding it in both places.
            notificationCenter.Register(this, "Windows_ManualSyncStarted");
            notificationCenter.Register(this, "SyncManagerStartedNewSync");
            notificationCenter.Register(this, "SyncManagerFinishedSync");
            notificationCenter.Register(this, "SyncManagerPercentDone");

            SetLastSyncTime();
        }

        private void OnUnloaded(object sender,RoutedEventArgs routedEventArgs)
        {
            var notificationCenter = IoC.Get<INotificationCenter>();
            notificationCenter.Unregister(this, "SyncManagerStartedNewSync");
            notificationCenter.Unregister(this, "Windows_ManualSyncStarted");
            notificationCenter.Unregister(this, "SyncManagerPercentDone");
            notificationCenter.Unregister(this, "SyncManagerFinishedSync");
        }

        /// <summary>
        /// Being async void, exceptions from the awaited sync-manager calls are not returned to the
        /// notification sender.
        /// </summary>
        public async void HandleNotification(object sender,
                                             string notificationName,
                                             object notificationData)
        {
            var syncManager = IoC.Get<ISyncManager>();
            // Accepts notifications sent by the sync manager instance, plus
            // Windows_ManualSyncStarted from any sender.
            if(sender != syncManager && !string.Equals(notificationName, "Windows_ManualSyncStarted")) return;

            // The spin state follows SyncInProgress for every accepted notification, whatever its
            // name.
            IsSpinning = syncManager.SyncInProgress();

            switch(notificationName)
            {
                case "Windows_ManualSyncStarted":
                case "SyncManagerStartedNewSync":
                    SetMessage("Syncing...");
                    break;
                case "SyncManagerPercentDone":
                    // Only int or long payloads are shown, so 42 gives "Syncing... 42% Done"; a
                    // payload of any other type leaves the message unchanged.
                    if(notificationData is int || notificationData is long)
                        SetMessage(String.Format("Syncing... {0}% Done", notificationData));
                    break;
                case "SyncManagerFinishedSync":
                    // On finish, success shows the manager's last sync message; failure shows its
                    // error string, or Unknown Error when that string is null.
                    if(await _syncManager.WasLastSyncSuccessfulAsync(true))
                        SetMessage(await _syncManager.GetLastSyncMessageAsync(true));
                    else
                        SetMessage(await _syncManager.GetLastErrorStringAsync(true) ?? "Unknown Error");
                    break;
            }
        }

        private bool IsSpinning
        {
            set
            {
                // The storyboard is changed only on this control's dispatcher. Each branch checks
                // the paused state first, so setting the same value twice does nothing.
                Dispatcher.BeginInvoke((Action)(() =>
                                                    {
                                                        if(value && _storyboard.GetIsPaused(this))
                                                            _storyboard.Resume(this);
                                                        else if(!value && !_storyboard.GetIsPaused(this))
                                                            _storyboard.Pause(this);
                                                    }));
            }
        }

        private async void SetLastSyncTime()
        {
            long ms = await IoC.Get<ISyncManager>().GetLastSyncTimestampAsync(false);
            // A timestamp above zero, in whatever unit DateTimeHelper.FromLong takes, is shown in
            // local time with the general short format; zero or less shows Never synced.
            SetMessage(ms > 0
                           ? String.Format("Last sync: {0:g}",
                                           DateTimeHelper.FromLong(ms).ToLocalTime())
                           : "Never synced");
        }

        private void SetMessage(string message)
        {
            var dispatcher = IoC.Get<IDispatcher>();
            // Text and tooltip are set together through the IDispatcher service's InvokeAsync
            // rather than directly.
            dispatcher.InvokeAsync(() =>
                                   {
                                       ToolTip =
                                           MessageBox.Text = message;
                                   });
        }

        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            var command = Command;
            var parameter = CommandParameter;

            // A null command, or one whose CanExecute refuses the parameter, makes the click do
            // nothing.
            if(command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
