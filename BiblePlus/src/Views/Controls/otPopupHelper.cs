/*
 * Shows view models in popups placed at the mouse pointer. A navigable view model is first loaded
 * into the navigation control, marked as in a popup, and that control is shown instead. The popup
 * is built and opened through the dispatcher and carries the application's resources and a styled
 * content host.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BiblePlus.Utils;
using BiblePlus.ViewModels;
using BiblePlus.ViewModels.Library;
using BiblePlus.ViewModels.Navigation;
using core;

namespace BiblePlus.Views.Controls
{
	public class otPopupHelper : IPopupHelper
	{
		#region Implementation of IPopupHelper

		public void Show(IRequestCloseViewModel viewModel)
		{
			IoC.Get<IDispatcher>().InvokeAsync(() => _createPopup(viewModel).IsOpen = true);
		}

		public void Show(NavigableViewModelBase viewModel)
		{
			var navControl = IoC.Get<NavigationControlViewModel>();
			navControl.IsInPopup = true;
			navControl.ReplaceWith(viewModel);
			Show(navControl);
		}

		#endregion

		private static Popup _createPopup(object viewModel)
		{
			var popup = new otPopup
			{
				Resources = Application.Current.Resources,
				DataContext = viewModel,
				Placement = PlacementMode.MousePoint,
				StaysOpen = true,
				Child = new ContentControl
				{
					Content = viewModel,
					Style = Application.Current.TryFindResource("popup_container_control_style") as Style,
				}
			};
			return popup;
		}
	}
}
