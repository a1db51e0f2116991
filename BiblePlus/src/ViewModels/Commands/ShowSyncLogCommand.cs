/*
 * A markup command that pushes a sync data sets view model, resolved from the container, onto the
 * navigation control passed as parameter. A null parameter does nothing.
 */
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.Sync;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public class ShowSyncLogCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<NavigationControlViewModel>(OnShowSyncLog);
        }

        private void OnShowSyncLog(NavigationControlViewModel inParent)
        {
            if (inParent == null) return;
            inParent.PushViewModel(core.IoC.Get<SyncDataSetsViewModel>());
        }
    }
}
