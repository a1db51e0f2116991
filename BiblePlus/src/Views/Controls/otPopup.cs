/*
 * A Popup that closes itself on a click outside its content, on Escape, on a Window's Loaded
 * raised from outside it, or when its IRequestCloseViewModel data context asks. While open, each
 * instance listens to a static RequestClose event, fed by a class handler for Window Loaded. It
 * also listens to a mouse hook that is created in OnOpened and disposed in OnClosed. It can center
 * itself along its target and exposes commands to show and hide it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Library;
using BibleStudyText.Utilities;
using core.pelmeTia;
using Microsoft.Practices.Prism.Commands;
using Xceed.Wpf.Toolkit;

namespace BiblePlus.Views.Controls
{
    [SuppressMessage("ReSharper", "RedundantDefaultFieldInitializer")]
    public class otPopup : Popup
    {
        public static readonly DependencyProperty CenterPlacementProperty =
            DependencyProperty.Register("CenterPlacement", typeof(bool), typeof(otPopup), new PropertyMetadata(false));

        static otPopup()
        {
            RoutedEventHandler eventHandler = RaiseRequestClose;
            // handledEventsToo is true, so Loaded still reaches RequestClose after another handler
            // has marked it handled.
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, eventHandler, true);
        }

        /// <summary>
        /// Shared by all instances; a popup is subscribed only between its Opened and Closed
        /// events.
        /// </summary>
        private static event RoutedEventHandler RequestClose;

        private static void RaiseRequestClose(object sender, RoutedEventArgs args)
        {
            RequestClose?.Invoke(sender, args);
        }

        public bool CenterPlacement
        {
            get { return (bool)GetValue(CenterPlacementProperty); }
            set { SetValue(CenterPlacementProperty, value); }
        }

        public otPopup()
        {
            UseLayoutRounding = true;
            DataContextChanged += PopupDataContextChanged;

            Opened += otPopup_Opened;
            Closed += otPopup_Closed;
        }

        void otPopup_Opened(object sender, EventArgs e)
        {
            RequestClose += ExternalRequestClose;
        }

        private void otPopup_Closed(object sender, EventArgs e)
        {
            RequestClose -= ExternalRequestClose;
        }

        #region Commands

        private DelegateCommand _hidePopupCommand = null;
        private DelegateCommand _showPopupCommand = null;
        private LowLevelMouseHook _mouseHook;

        public ICommand HidePopupCommand
        {
            get
            {
                // Built on first read and reused afterwards.
                return _hidePopupCommand ?? (_hidePopupCommand = new DelegateCommand(OnHidePopup));
            }
        }

        private void OnHidePopup()
        {
            IsOpen = false;
        }

        public ICommand ShowPopupCommand
        {
            get
            {
                return _showPopupCommand ?? (_showPopupCommand = new DelegateCommand(OnShowPopup));
            }
        }

        private void OnShowPopup()
        {
            IsOpen = true;
        }

        #endregion

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            // Uses PlacementTarget, or else the logical Parent, as the element to center against.
            var parent = (PlacementTarget as FrameworkElement) ?? Parent as FrameworkElement;
            var child = Child as FrameworkElement;

            if (CenterPlacement && parent != null && child != null)
            {
                switch (Placement)
                {
                    case PlacementMode.Bottom:
                    case PlacementMode.Top:
                        // E.g. a target 200 wide and a child 80 wide give HorizontalOffset 60.
                        // Other placement modes keep their offsets.
                        HorizontalOffset = parent.ActualWidth/2 - child.ActualWidth/2;
                        break;
                    case PlacementMode.Right:
                    case PlacementMode.Left:
                        VerticalOffset = parent.ActualHeight/2 - child.ActualHeight/2;
                        break;
                }
            }

            var hook = new LowLevelMouseHook(Dispatcher);
            // A new hook replaces any hook left from an earlier open; the previous one, if there
            // is one, is unhooked and disposed.
            var mh = Interlocked.Exchange(ref _mouseHook, hook);
            hook.MouseButtonDown += Mouse_MouseButtonClicked;

            if (mh == null) return;
            mh.MouseButtonDown -= Mouse_MouseButtonClicked;
            mh.Dispose();
        }

        private void Mouse_MouseButtonClicked(object sender, Tuple<MouseButton, Point> tuple)
        {
            try
            {
                // Clicks are ignored while the child is not shown in a live window source.
                var hostSource = (PresentationSource.FromVisual(Child) as System.Windows.Interop.HwndSource);
                if (hostSource?.CompositionTarget == null)
                {
                    return;
                }

                // The point is converted from screen coordinates. A hit inside the child, or an
                // element under the mouse that has the child as an ancestor, keeps the popup open.
                var pos = Child.PointFromScreen(tuple.Item2);
                if (Child.InputHitTest(pos) != null) return;

                var child = Mouse.PrimaryDevice.DirectlyOver as DependencyObject;
                var parent = child?.FindParent(d => d == Child);

                if (parent != null) return;

                IsOpen = false;
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown from the hook callback.
                ex.LogException();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Exchanging with null releases the hook once, even if OnClosed runs again.
            var mh = Interlocked.Exchange(ref _mouseHook, null);
            if (mh != null)
            {
                mh.MouseButtonDown -= Mouse_MouseButtonClicked;
                mh.Dispose();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Only an Escape that no handler has consumed closes the popup.
            if (!e.Handled && e.Key == Key.Escape)
            {
                PopupRequestClose(null, EventArgs.Empty);
            }
        }

        protected virtual void PopupDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves the RequestClose subscription from the old view model to the new one, so only
            // the current data context can close the popup.
            RemoveRequestCloseEventHandler(e.OldValue);
            AddRequestCloseEventHandler(e.NewValue);
        }

        private void RemoveRequestCloseEventHandler(object viewModel)
        {
            var vm = viewModel as IRequestCloseViewModel;
            if (vm != null)
            {
                vm.RequestClose -= PopupRequestClose;
            }
        }

        private void AddRequestCloseEventHandler(object viewModel)
        {
            var vm = viewModel as IRequestCloseViewModel;
            if (vm != null)
            {
                vm.RequestClose += PopupRequestClose;
            }
        }

        private void ExternalRequestClose(object sender, RoutedEventArgs e)
        {
            if (!IsOpen)
                return;

            // Walks up the Popup ancestors of the event's source; if none of them is this popup,
            // the event came from outside and the popup closes.
            var source = e.OriginalSource as DependencyObject;
            var parentPopup = source?.FindParentOfType<Popup>();
            while (parentPopup != null && parentPopup != this)
                parentPopup = parentPopup.FindParentOfType<Popup>();

            if (parentPopup == null)
                PopupRequestClose(sender, e);
        }

        private void PopupRequestClose(object sender, EventArgs e)
        {
            // Closing is queued on the dispatcher, so it runs after the current handler returns
            // rather than inside it.
            Dispatcher.InvokeAsync(() => IsOpen = false);
        }
    }
}
