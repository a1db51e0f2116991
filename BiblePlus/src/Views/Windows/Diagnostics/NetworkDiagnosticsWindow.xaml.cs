/*
 * Window for the network diagnostics, bound to a fresh NetworkDiagnosticsViewModel created before
 * its XAML loads.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    /// <summary>
    /// Interaction logic for NetworkDiagnosticsWindow.xaml
    /// </summary>
    public partial class NetworkDiagnosticsWindow
    {
        public NetworkDiagnosticsWindow()
        {
            this.DataContext = new NetworkDiagnosticsViewModel();
            this.InitializeComponent();
        }
    }
}
