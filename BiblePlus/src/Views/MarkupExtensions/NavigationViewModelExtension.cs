/*
 * Gives XAML a NavigationControlViewModel resolved from the IoC container, and pushes TopView onto
 * it as the first view model when one is set.
 */
using BiblePlus.ViewModels.Navigation;
using core;
using System;
using System.Windows.Markup;

namespace BiblePlus.Views.MarkupExtensions
{
    [MarkupExtensionReturnType(typeof(NavigationControlViewModel))]
    public class NavigationViewModelExtension : MarkupExtension
    {
        [ConstructorArgument("topView")]
        public NavigableViewModelBase TopView { get; set; }

        public NavigationViewModelExtension()
        {
        }

        public NavigationViewModelExtension(NavigableViewModelBase topView)
        {
            this.TopView = topView;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            NavigationControlViewModel navigationControlViewModel = IoC.Get<NavigationControlViewModel>();
            NavigableViewModelBase topView = this.TopView;
            // Each ProvideValue call pushes TopView onto whatever instance the container returns,
            // so if the container returns the same instance, each use adds another push.
            if (topView != null)
            {
                navigationControlViewModel.PushViewModel(topView);
            }
            return navigationControlViewModel;
        }
    }
}
