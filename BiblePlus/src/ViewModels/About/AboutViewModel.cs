/*
 * Shows build identification strings and offers a command that copies text to the clipboard. The
 * constructor reads the full build id, the platform and core commit ids and the build date once
 * from the application's build id, and no later code changes them. The copy command passes its
 * parameter, as text, to the injected clipboard helper.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Input;
using core.talleVia.application;
using core.melreTor.buildIdDiviner;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using JetBrains.Annotations;
using BiblePlus.Utils;

namespace BiblePlus.ViewModels.About
{
    [DataContract(Name = "E8D57662-06A4-430E-A0CA-C2A45FC36B3F")]
    public class AboutViewModel : BindableBase
    {
        public AboutViewModel(IApplication application, [NotNull] IClipboardHelper clipboardHelper)
        {
            if (application == null) throw new ArgumentNullException("application");
            if (clipboardHelper == null) throw new ArgumentNullException("clipboardHelper");
            _clipboardHelper = clipboardHelper;

            // The command has no CanExecute predicate, so it is always enabled; CopyInfoCommand
            // returns this single instance.
            _copyInfoCommand = new DelegateCommand<object>(OnCopyInfo);
            
            IBuildId buildId = application.GetBuildId();
            FullBuildId = buildId.GetFullBuildIdString();
            PlatformCommitId = buildId.GetPlatformCommit();
            CoreCommitId = buildId.GetCoreCommit();
            BuildDate = buildId.GetBuildDateString();
        }

        private readonly IClipboardHelper _clipboardHelper;
        private readonly DelegateCommand<object> _copyInfoCommand;

        public string FullBuildId { get; private set; }
        
        public string PlatformCommitId { get; private set; }

        public string CoreCommitId { get; private set; }

        public string BuildDate { get; private set; }

        public ICommand CopyInfoCommand
        {
            get { return _copyInfoCommand; }
        }

        public void OnCopyInfo(object parameter)
        {
            // The parameter must be non-null because ToString is called on it.
            _clipboardHelper.SetText(parameter.ToString(), false);
        }
    }
}
