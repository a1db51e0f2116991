/*
 * Lists the user's tags sorted by title and lets the user create, delete and open them. Table add
 * and remove notifications reload the list only when they name the user-tag table. A tag-deleted
 * notification instead removes that tag from Items directly. A new tag is created only when the
 * manager finds no tag matching the name, and subclasses react through OnTagCreated. Selecting a
 * tag pushes a TagDetailsViewModel for it onto the navigation parent.
 */
#region Usings

using JetBrains.Annotations;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Navigation;
using core;
using core.sybeTor.annotations;
using core.talleVia.application;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using core.sybeTor.library;
using core.pelmeTia;
#endregion

namespace BiblePlus.ViewModels.MyStuff
{
    using core.sybeTor.annotations.windows;
    using core.otData.managedData;
    using core.melreTor.readerSettings;

    /// <summary>
    ///     View model for the list of user tags
    /// </summary>
    [DataContract(Name = "CB42C3C5-0012-43DD-96D7-48D3F6338346")]
    public class TagsListViewModel : CollectionViewModelBase<IAnnotationUserTag>, INotificationListener
    {
        readonly DelegateCommand<string> _createTagCommand;
        readonly IAnnotationManager _manager;

        public TagsListViewModel(
            [NotNull]IAnnotationManager manager,
            [NotNull]INotificationCenter notificationCenter
        )
        {
            if (manager == null) throw new ArgumentNullException("manager");
            Title = "Tags";
            _manager = manager;

            // Registers for three notification names; HandleNotification tells them apart by name.
            new[]
            {
                "RemovedManagedDataObjectFromTable", "CreateNewManagedDataObjectInTable",
                "Windows_TagDeleted"
            }.ForEach(n => notificationCenter.Register(this, n));
            _createTagCommand = new DelegateCommand<string>(OnCreateTagCommand);
            DeleteTagCommand = new DelegateCommand<IAnnotationUserTag>(OnDeleteTag);
        }
        protected override Task<IList<IAnnotationUserTag>> LoadItems()
        {
            // Sorting runs on the default scheduler after the fetch completes. task.Result
            // rethrows if the fetch faulted, and a null tag list passes through as null.
            return _manager.GetTagsAsync()
            .ContinueWith<IList<IAnnotationUserTag>>(task =>
            {
                IList<IAnnotationUserTag> tags = task.Result;
                return tags?.OrderBy(t => t.Title).ToList();
            }, TaskScheduler.Default);
        }

        public void HandleNotification(object sender, string notificationName, object notificationData)
        {
            if (string.Equals(notificationName, "RemovedManagedDataObjectFromTable") ||
                string.Equals(notificationName, "CreateNewManagedDataObjectInTable"))
            {
                // notificationData is compared with the user-tag table name, so changes to other
                // tables cause no reload.
                if (otManagedUserTag.TableName.Equals(notificationData)) ReloadItems();
            }
            else if(string.Equals(notificationName, "Windows_TagDeleted"))
            {
                // Data that is not an IAnnotationUserTag becomes null before each item's Equals is
                // called.
                Items.RemoveWhere(x => x.Equals(notificationData as IAnnotationUserTag));
            }
        }

        public ICommand DeleteTagCommand { get; }

        private void OnDeleteTag(IAnnotationUserTag obj)
        {
            // Items is changed and AnnotationDataChanged is posted, with null data, only when
            // DeleteManagedData reports success.
            if (CommonTasks.DeleteManagedData(obj))
            {
                Items.Remove(obj);
                IoC.Get<INotificationCenter>().PostAsync("AnnotationDataChanged", null);
            }
        }

        public ICommand CreateTagCommand => _createTagCommand;

        private async void OnCreateTagCommand(string tagName)
        {
            // Blank or whitespace-only names are ignored.
            if (string.IsNullOrWhiteSpace(tagName)) return;
            //make sure there are no other tags with this name
            IList<IAnnotationUserTag> matchingTags = await _manager.GetTagsMatchingTextAsync(tagName).ConfigureAwait(true);
            // Any tag the manager reports as matching the text blocks creation, and nothing is
            // signalled in that case.
            if (matchingTags.IsNullOrEmpty())
            {
                //success. create a new tag.
                IAnnotationUserTag newTag = await _manager.CreateNewTagAsync(tagName).ConfigureAwait(true);
                if (newTag != null)
                {
                    // Nothing is added to Items here; OnTagCreated, which is empty in this class,
                    // is the hook for subclasses.
                    OnTagCreated(newTag);
                }
            }
        }

        protected virtual void OnTagCreated(IAnnotationUserTag tag)
        {
        }

        protected override async Task OnItemSelected(IAnnotationUserTag selectedItem)
        {
            if (selectedItem == null) return;
            NavigationControlViewModel nav = NavigationParent;
            if (nav != null)
            {
                TagDetailsViewModel tag = IoC.Get<TagDetailsViewModel>();
                // Tag is set before the push, so the details view has its tag when it loads its
                // items.
                tag.Tag = selectedItem;
                nav.PushViewModel(tag);
            }
        }
    }
}
