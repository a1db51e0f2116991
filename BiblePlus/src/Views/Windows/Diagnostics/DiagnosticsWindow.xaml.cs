/*
 * Window for the diagnostics commands, bound to a new DiagnosticsViewModel; its continue button
 * closes it with DialogResult true.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for DiagnosticsWindow.xaml
    /// </summary>
    public partial class DiagnosticsWindow
    {
        public DiagnosticsWindow()
        {
            this.DataContext = new DiagnosticsViewModel();
            this.InitializeComponent();
        }

        private void ContinueButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
