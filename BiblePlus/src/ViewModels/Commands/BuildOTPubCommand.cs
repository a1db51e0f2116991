/*
 * A markup command that, when the QA mode setting is on, asks for an .epub file and then shows a
 * modal diagnostics window for it, owned by the main window.
 */
using System.Windows;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    class BuildOTPubCommand: BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand(OnBuildOTPub);
        }

        private static void OnBuildOTPub()
        {
            // Outside QA mode it returns at once, yet it stays enabled because no can-execute
            // check is given.
            if (!Properties.Settings.Default.isQAMode)
            {
                return;
            }

            var fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "ePub File|*.epub";

            var result = fileDialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            var window =
                new Views.Windows.Diagnostics.BuildOTPubWindow(fileDialog.FileName) {Owner = Application.Current.MainWindow};
            window.ShowDialog();
        }
    }
}
