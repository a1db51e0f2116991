/*
 * A TextBox whose template adds a PART_SuggestionsList ListBox, with keyboard moves between the
 * text and the list. The static constructor points the default style key at this type, so the
 * theme style for SuggestionTextBox supplies that template. Up, Down and Escape are handled in the
 * preview handler, which also sees key presses from inside the list because the list sits in this
 * control's template.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.Views.Controls
{
    public class SuggestionTextBox : TextBox
    {

        #region ListBox property

        private ListBox _listBox;

        /// <summary>
        /// Found lazily after forcing the template to apply. Only a found list is cached, so a
        /// template without the part is searched again on each access and yields null.
        /// </summary>
        private ListBox ListBox
        {
            get
            {
                if (_listBox == null)
                {
                    ApplyTemplate();
                    _listBox = Template.FindName("PART_SuggestionsList", this) as ListBox;
                }

                return _listBox;
            }
        }

        #endregion

        #region Command property

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof (ICommand), typeof (SuggestionTextBox), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        #region IconTemplate property

        public static readonly DependencyProperty IconTemplateProperty =
            DependencyProperty.Register("IconTemplate", typeof (ControlTemplate), typeof (SuggestionTextBox), new PropertyMetadata(null));

        public ControlTemplate IconTemplate
        {
            get { return (ControlTemplate) GetValue(IconTemplateProperty); }
            set { SetValue(IconTemplateProperty, value); }
        }

        #endregion



        #endregion

        #region Suggestions property

        public static readonly DependencyProperty SuggestionsProperty =
            DependencyProperty.Register("Suggestions", typeof (IEnumerable), typeof (SuggestionTextBox), new PropertyMetadata(null));

        public IEnumerable Suggestions
        {
            get { return (IEnumerable) GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }

        #endregion


        static SuggestionTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (SuggestionTextBox), new FrameworkPropertyMetadata(typeof (SuggestionTextBox)));
        }


        #region KeyHandlers

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            var listBox = ListBox;

            switch (e.Key)
            {
                case Key.Up:
                    // Up from the first suggestion clears the selection and returns focus to the
                    // text; Up further down the list is left to the ListBox.
                    if (listBox != null && listBox.IsKeyboardFocusWithin && listBox.SelectedIndex == 0)
                    {
                        listBox.SelectedIndex = -1;
                        Focus();
                    }
                    break;
                case Key.Down:
                    // Down from the text focuses and selects the first suggestion and marks the
                    // key handled so the TextBox doesn't act on it too. With no generated
                    // container, the focus step is skipped.
                    if (listBox != null && !listBox.IsKeyboardFocusWithin)
                    {
                        (listBox.ItemContainerGenerator.ContainerFromIndex(0) as UIElement)?.Focus();
                        listBox.SelectedIndex = 0;

                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    // Escape inside the list returns focus to the text; Escape in the text clears
                    // it.
                    if (listBox != null && listBox.IsKeyboardFocusWithin)
                    {
                        Focus();
                    }
                    else
                        Text = null;

                    break;
            }
        }


        #endregion


        #region ClearCommand

        public ICommand ClearCommand
        {
            // Each read builds a new command that clears Text.
            get { return new DelegateCommand(() => Text = null); }
        }

        #endregion
    }
}
