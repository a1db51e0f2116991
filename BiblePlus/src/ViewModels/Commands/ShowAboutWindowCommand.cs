/*
 * A markup command that resolves the about window from the container, makes the application's main
 * window its owner and shows it modally until closed.
 */
using BiblePlus.Views.Windows;
using Microsoft.Practices.Prism.Commands;


namespace BiblePlus.ViewModels.Commands
{
    public class ShowAboutWindowCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand(OnShowAboutWindow);
        }

        private void OnShowAboutWindow()
        {
            var window = core.IoC.Get<AboutWindow>();
            window.Owner = System.Windows.Application.Current.MainWindow;
            window.ShowDialog();
        }
    }
}
