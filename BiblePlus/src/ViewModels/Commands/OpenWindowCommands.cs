/*
 * Commands that open at most one window per view-model type. OpenWindow searches the application's
 * windows for one whose DataContext is a T. If found, it restores that window from minimized,
 * activates it and returns its view model. Otherwise it resolves a new T from IoC and shows it
 * through ChildWindow. OpenOptionsCommand reuses this, then applies the PreferencesMode given as
 * the command parameter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BiblePlus.ViewModels.Library;
using BiblePlus.ViewModels.Preferences;
using BiblePlus.Views.Windows;
using core;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public abstract class OpenWindowCommand<T> : BaseCommandExtension where T : ViewModelBase
    {
        protected async Task<T> OpenWindow()
        {
            // FirstOrDefault picks the first matching window, so if several share a T only that
            // one is reused.
            var existingWindow =
                Application
                    .Current
                    .Windows
                    .OfType<Window>()
                    .FirstOrDefault((win) => win.DataContext is T);

            if (existingWindow != null)
            {
                if (existingWindow.WindowState == WindowState.Minimized)
                {
                    existingWindow.WindowState = WindowState.Normal;
                }

                existingWindow.Activate();

                // Reusing an existing window returns its current view model, so callers may change
                // state that is already on screen.
                return (T) existingWindow.DataContext;
            }

            var viewModel = IoC.Get<T>();
            await ChildWindow.ShowWindow(viewModel);
            return viewModel;
        }

        protected override ICommand GetCommand()
        {
            // The returned Task is discarded, so the command cannot observe when the window is
            // shown or whether showing failed.
            return new DelegateCommand(() => OpenWindow());
        }
    }

    public class OpenLibraryCommand : OpenWindowCommand<LibraryWindowViewModel> { }
    
    public class OpenOptionsCommand : OpenWindowCommand<PreferencesViewModel>
    {
        protected override ICommand GetCommand()
        {
            return new otDelegateCommand<PreferencesMode>(OnExecute);
        }

        async void OnExecute(PreferencesMode mode)
        {
            // vm is either the existing window's view model or the newly resolved one. The mode is
            // applied only after OpenWindow's await completes.
            var vm = await OpenWindow();
            if (vm != null)
            {
                vm.SelectedMode = mode;
            }
        }
    }
}
