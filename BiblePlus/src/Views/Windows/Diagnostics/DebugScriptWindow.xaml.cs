/*
 * Window that shows a DebugScriptViewModel's output and passes RunScript calls straight to it.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    /// <summary>
    /// Interaction logic for DebugScriptWindow.xaml
    /// </summary>
    public partial class DebugScriptWindow
    {
        private readonly DebugScriptViewModel _viewModel;

        public DebugScriptWindow(DebugScriptViewModel debugScriptViewModel)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the view model at once.
            this.DataContext = this._viewModel = debugScriptViewModel;
            this.InitializeComponent();
        }

        public void RunScript(string script)
        {
            this._viewModel.RunScript(script);
        }
    }
}
