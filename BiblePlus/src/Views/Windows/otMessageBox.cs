using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BiblePlus.Views.Windows
{
    /// <summary>
    /// Shows a message to the user.
    /// </summary>
    public interface IMessage
    {
        /// <summary>True when the user confirmed (OK or Yes).</summary>
        bool Show(string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK);
    }

    /// <summary>
    /// The app's stock questions.
    /// </summary>
    public interface ICommonMessages
    {
        /// <summary>True when the user confirms deleting the named kind of item.</summary>
        bool ShowConfirmDelete(string itemName, string detail = null);
    }

    public class CommonMessages : ICommonMessages
    {
        public bool ShowConfirmDelete(string itemName, string detail = null)
        {
            var message = $"Are you sure you want to delete this {itemName}?";
            if (!string.IsNullOrEmpty(detail))
                message += " " + detail;
            return otMessageBox.Show(message, "Confirm Delete", MessageBoxButton.YesNo);
        }
    }

    /// <summary>
    /// IMessage through otMessageBox.
    /// </summary>
    public class Message : IMessage
    {
        public bool Show(string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK)
        {
            return otMessageBox.Show(message, caption, button);
        }
    }

    /// <summary>
    /// The app's message box: a modal window with the text and a row of buttons.
    /// </summary>
    public class otMessageBox : Window
    {
        /// <summary>
        /// A button of the box: its text, the result it gives, and whether Enter or Escape picks it.
        /// </summary>
        public class CustomButton
        {
            public CustomButton(string content, bool dialogResult, bool isDefault, bool isCancel)
            {
                Content = content;
                DialogResult = dialogResult;
                IsDefault = isDefault;
                IsCancel = isCancel;
            }

            public string Content { get; }
            public bool DialogResult { get; }
            public bool IsDefault { get; }
            public bool IsCancel { get; }
        }

        private CustomButton _chosen;

        private otMessageBox(string message, string caption, CustomButton[] buttons)
        {
            Title = caption ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                Owner = Application.Current.MainWindow;

            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var customButton in buttons)
            {
                var button = new Button
                {
                    Content = customButton.Content,
                    IsDefault = customButton.IsDefault,
                    IsCancel = customButton.IsCancel,
                    MinWidth = 75,
                    Margin = new Thickness(6, 0, 0, 0),
                };
                var picked = customButton;
                button.Click += (s, e) =>
                {
                    _chosen = picked;
                    Close();
                };
                panel.Children.Add(button);
            }

            var root = new StackPanel { Margin = new Thickness(16), MaxWidth = 480 };
            root.Children.Add(new TextBlock { Text = message ?? string.Empty, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });
            root.Children.Add(panel);
            Content = root;
        }

        /// <summary>
        /// Shows the custom buttons and returns the one chosen; closing the box picks the cancel
        /// button (or the last one).
        /// </summary>
        public static CustomButton ShowChoice(string message, CustomButton[] buttons, string caption = "")
        {
            var box = new otMessageBox(message, caption, buttons);
            box.ShowDialog();
            return box._chosen ?? buttons.FirstOrDefault(b => b.IsCancel) ?? buttons.Last();
        }

        /// <summary>
        /// True when the user confirmed (OK or Yes).
        /// </summary>
        public static bool Show(string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK)
        {
            CustomButton[] buttons;
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    buttons = new[] { new CustomButton("OK", true, true, false), new CustomButton("Cancel", false, false, true) };
                    break;
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    buttons = new[] { new CustomButton("Yes", true, true, false), new CustomButton("No", false, false, true) };
                    break;
                default:
                    buttons = new[] { new CustomButton("OK", true, true, true) };
                    break;
            }
            return ShowChoice(message, buttons, caption).DialogResult;
        }
    }
}
