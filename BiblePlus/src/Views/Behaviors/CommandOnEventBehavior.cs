/*
 * Runs a bound command whenever a chosen routed event reaches the element. RoutedEvent can be set
 * before or after attachment: its setter unhooks the old event and hooks the new one, and
 * OnAttached hooks whichever event is set at that moment. Command and CommandParameter are
 * dependency properties so they can be bound, and both are read fresh on each event.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    public class CommandOnEventBehavior : Behavior<UIElement>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandOnEventBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandOnEventBehavior), new PropertyMetadata(null));

        private RoutedEvent _routedEvent;

        /// <summary>
        /// RoutedEvent is a plain CLR property, not a dependency property, so it is set directly
        /// rather than bound.
        /// </summary>
        public RoutedEvent RoutedEvent
        {
            get => _routedEvent;
            set
            {
                // Setting the same event again is ignored, which keeps AddHandler from registering
                // a second handler for it.
                if (_routedEvent != value)
                {
                    // This must run before the field changes, because RemoveHandler reads
                    // RoutedEvent to know which event to drop.
                    RemoveHandler();
                    _routedEvent = value;
                    AddHandler();
                }
            }
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AddHandler();
        }

        protected override void OnDetaching()
        {
            RemoveHandler();
            base.OnDetaching();
        }

        private void AddHandler()
        {
            if (AssociatedObject != null && RoutedEvent != null)
                AssociatedObject.AddHandler(RoutedEvent, new RoutedEventHandler(RoutedEventHandler));
        }

        private void RemoveHandler()
        {
            if (AssociatedObject != null && RoutedEvent != null)
                AssociatedObject.RemoveHandler(RoutedEvent, new RoutedEventHandler(RoutedEventHandler));
        }

        private void RoutedEventHandler(object sender, RoutedEventArgs e)
        {
            var cmd = Command;
            var cmdParam = CommandParameter;
            // A null command, or a CanExecute that returns false, makes the event a no-op.
            if (cmd != null && cmd.CanExecute(cmdParam))
                cmd.Execute(cmdParam);
        }
    }
}
