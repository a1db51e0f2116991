/*
 * A markup command that deletes the managed data item given as its parameter through
 * CommonTasks.DeleteManagedData. Its can-execute check reports false for a null item.
 */
using Microsoft.Practices.Prism.Commands;
using core.otData.managedData;

namespace BiblePlus.ViewModels.Commands
{
    public class DeleteManagedDataCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IManagedData>(OnDelete, CanDelete);
        }

        private void OnDelete(IManagedData managedData)
        {
            BiblePlus.ViewModels.CommonTasks.DeleteManagedData(managedData);
        }

        private bool CanDelete(IManagedData managedData)
        {
            return managedData != null;
        }
    }
}
