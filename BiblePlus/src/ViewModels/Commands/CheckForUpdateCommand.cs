/*
 * A markup command that runs the update check, passing true. When the check returns false, it
 * shows an up-to-date message through the dispatcher.
 */
using System;
using BiblePlus.Utils.Updater;
using BiblePlus.Utils;
using BiblePlus.Views.Windows;
using Microsoft.Practices.Prism.Commands;
using core;

namespace BiblePlus.ViewModels.Commands
{
    public class CheckForUpdateCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand(OnExecute);
        }

        private static async void OnExecute()
        {
            var result = await IoC.Get<UpdateChecker>().CheckForUpdate(true);
            // A true result ends the handler here with nothing more done.
            if (!result)
            {
                IoC.Get<IDispatcher>().Invoke(
                    () => IoC.Get<IMessage>().Show("Bible+ is up-to date", "Update"));
            }
        }
    }
}
