/*
 * Shows the progress of an annotation update, driven entirely by notifications, and asks its host
 * to close when the update finishes. The Started and Finished notifications set and clear
 * _running, which CanCancel returns, and each change refreshes the cancel command's enabled state.
 * Percent and status notifications update the bound properties. Cancelling clears _running and
 * sets a status text in this view model only.
 */
using core.sybeTor.annotations;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Library;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using core.talleVia.application;
using core.pelteTo;
using System;
using System.Runtime.Serialization;
using System.Windows.Input;
namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract(Name = "A7F056B7-CD4A-4CF9-8460-CA7770772125")]
	public class UpdateAnnotationsViewModel : ViewModelBase,IRequestCloseViewModel
		, INotificationListener
	{
		readonly IAnnotationManager _contextManager;

		private bool _running;
		private double _percentDone;
		private string _status;

		readonly DelegateCommand _cancelCommand;

		public event EventHandler RequestClose;

		public UpdateAnnotationsViewModel(
			[NotNull]IAnnotationManager contextManager,
			[NotNull]INotificationCenter notificationCenter)
		{
			if (contextManager == null) throw new ArgumentNullException(nameof(contextManager));
			if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
			_contextManager = contextManager;
			new[]
			{
				"WindowsAnnotationsUpdateStarted",
				"WindowsAnnotationsUpdatePercentDone",
				"WindowsAnnotationsUpdateStatusChanged",
				"WindowsAnnotationsUpdateFinished"
			}.ForEach(n => notificationCenter.Register(this, n));
			_cancelCommand = new DelegateCommand(OnCancel, CanCancel);
		}

		public double PercentDone
		{
			get => _percentDone;
			set => SetProperty(ref _percentDone, value);
		}

		public string Status
		{
			get => _status;
			set => SetProperty(ref _status, value);
		}

		public ICommand CancelCommand => _cancelCommand;

		private void OnCancel()
		{
			// The command becomes disabled right away, and a later Finished notification still
			// raises RequestClose.
			_running = false;
			_cancelCommand.RaiseCanExecuteChanged();
			Status = "Canceling…";
		}

		bool CanCancel()
		{
			return _running;
		}

		private void BackgroundUpdate()
		{
		}

		public void HandleNotification(object sender, string notificationName, object notificationData)
		{
			if (string.Equals(notificationName, "WindowsAnnotationsUpdateStarted"))
			{
				_running = true;
				_cancelCommand.RaiseCanExecuteChanged();
			}
			else if (string.Equals(notificationName, "WindowsAnnotationsUpdatePercentDone"))
			{
				// Percent data that is not a boxed double is ignored, so PercentDone keeps its
				// last value.
				if (notificationData is double) PercentDone = (double)notificationData;
			}
			else if (string.Equals(notificationName, "WindowsAnnotationsUpdateStatusChanged"))
			{
				// Data that is not a string sets Status to null.
				Status = notificationData as string;
			}
			else if (string.Equals(notificationName, "WindowsAnnotationsUpdateFinished"))
			{
				// _running is cleared before RequestClose is raised, so the cancel command is
				// already disabled when the host closes the view.
				_running = false;
				_cancelCommand.RaiseCanExecuteChanged();
				RequestClose.Raise(this, EventArgs.Empty);
			}
		}
	}
}
