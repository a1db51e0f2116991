/*
 * Drives a page that either makes a new reading plan from a chosen template or renames a plan
 * passed to EditExisting. The Name and SelectedTemplate setters re-evaluate the save command, so
 * its enabled state follows the input. Saving posts Windows_ReadingPlanUpdated, which
 * PlanListViewModel listens for, and then leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Input;
using BiblePlus.ViewModels.Navigation;
using core.sybeTor.dailyReading;
using core.sybeTor.dailyReading.readingTemplate.windows;
using core.talleVia.application;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.MyStuff.DailyReading
{
	/// <summary>
	/// Creates a reading plan from a template, or renames an existing plan (EditExisting).
	/// </summary>
	[DataContract(Name = "B2D7C540-1E93-4A6F-8C05-6D3F9A2E7B81")]
	public class CreateEditReadingPlanViewModel : NavigableViewModelBase
	{
		private readonly IDailyReadingManager _manager;
		private readonly INotificationCenter _notificationCenter;
		private readonly DelegateCommand _saveCommand;
		/// <summary>
		/// Null in create mode. Once EditExisting sets it, saving renames this plan instead of
		/// creating one, and no template is needed.
		/// </summary>
		private IReadingPlan _existingPlan;

		public CreateEditReadingPlanViewModel([NotNull] IDailyReadingManager manager, [NotNull] INotificationCenter notificationCenter)
		{
			if (manager == null) throw new ArgumentNullException(nameof(manager));
			if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
			_manager = manager;
			_notificationCenter = notificationCenter;
			Title = "New Reading Plan";
			_saveCommand = new DelegateCommand(OnSave, CanSave);
		}

		public IList<IReadingTemplate> Templates => _manager.GetAllReadingTemplates();

		private IReadingTemplate _selectedTemplate;
		public IReadingTemplate SelectedTemplate
		{
			get { return _selectedTemplate; }
			set
			{
				if (SetProperty(ref _selectedTemplate, value))
					_saveCommand.RaiseCanExecuteChanged();
			}
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set
			{
				if (SetProperty(ref _name, value))
					_saveCommand.RaiseCanExecuteChanged();
			}
		}

		public ICommand SaveCommand => _saveCommand;

		public void EditExisting([NotNull] IReadingPlan plan)
		{
			// Call this right after resolving the page; until then it behaves as a create page.
			_existingPlan = plan ?? throw new ArgumentNullException(nameof(plan));
			Title = "Edit Reading Plan";
			// Goes through the Name setter, so the save command is re-evaluated for the edit case.
			Name = plan.Name;
		}

		private bool CanSave()
		{
			// Example: a Name of "  " always fails. A Name of "Gospels" with no template passes
			// only in edit mode.
			return !string.IsNullOrWhiteSpace(Name) && (_existingPlan != null || SelectedTemplate != null);
		}

		private async void OnSave()
		{
			if (_existingPlan != null)
			{
				// Trimmed so that "  Gospels " is stored as "Gospels", the same text that CanSave
				// checked as non-blank.
				_existingPlan.Name = Name.Trim();
				await _existingPlan.SaveAsync();
			}
			else if (_manager.CreateNewReadingPlanForTemplate(Name.Trim(), SelectedTemplate) == null)
			{
				// A null plan from the manager leaves the page open, and no update is posted.
				return;
			}
			// Not awaited, so the page may close before listeners reload.
			_notificationCenter.PostAsync("Windows_ReadingPlanUpdated");
			PopOrRequestClose();
		}
	}
}
