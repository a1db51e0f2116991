/*
 * Routes each navigation of a WebBrowser through a bound command that receives the
 * NavigatingCancelEventArgs as its parameter. Navigation goes ahead only when a command is bound
 * and its CanExecute accepts those arguments; otherwise the navigation is cancelled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Navigation;

namespace BiblePlus.Views.Behaviors
{
    public class WebBrowserNavigatingCommandBehavior : Behavior<WebBrowser>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(WebBrowserNavigatingCommandBehavior), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Navigating += WebBrowserNavigating;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.Navigating -= WebBrowserNavigating;
        }

        private void WebBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // With no command bound, every Navigating event is cancelled.
            if (Command == null || !Command.CanExecute(e))
            {
                e.Cancel = true;
                return;
            }

            // The command runs before this handler returns, so it can still set e.Cancel itself,
            // for example to block a link it has taken over.
            Command.Execute(e);
        }
    }
}
