/*
 * Executes a bound command when one specific key is pressed while the element or one of its
 * descendants has focus, since KeyDown bubbles up from descendants. Key defaults to Key.None, and
 * Command and CommandParameter are bindable dependency properties.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    public class KeyDownBehavior : Behavior<UIElement>
    {
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(KeyDownBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(KeyDownBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(Key), typeof(KeyDownBehavior), new PropertyMetadata(Key.None));

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public Key Key
        {
            get => (Key)GetValue(KeyProperty);
            set => SetValue(KeyProperty, value);
        }

        protected override void OnAttached()
        {
            AssociatedObject.KeyDown += AssociatedObjectKeyDown;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= AssociatedObjectKeyDown;
            base.OnDetaching();
        }

        private void AssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            // Modifier keys are not checked, so Ctrl+Enter also matches Key = Enter. e.Handled is
            // never set, whether or not the command runs.
            if (e.Key != Key || Command == null || !Command.CanExecute(CommandParameter))
                return;

            Command.Execute(CommandParameter);
        }
    }
}
