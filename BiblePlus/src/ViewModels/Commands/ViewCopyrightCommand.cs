using core.sybeTor.library;
using Microsoft.Practices.Prism.Commands;
using System;
using BiblePlus.Views.Windows;
using BiblePlus.ViewModels.Library;

namespace BiblePlus.ViewModels.Commands
{
    public class ViewCopyrightCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IDocument>(OnViewCopyright, CanViewCopyright);
        }

        /// <summary>
        /// async void is required by the DelegateCommand action signature; exceptions thrown here
        /// are not returned to the caller.
        /// </summary>
        private async void OnViewCopyright(IDocument document)
        {
            await ChildWindow.ShowWindow(new CopyrightViewModel(document), null, true);
        }

        private bool CanViewCopyright(IDocument document)
        {
            return document != null;
        }
    }
}
