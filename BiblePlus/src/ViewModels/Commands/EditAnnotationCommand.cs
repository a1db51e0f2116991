/*
 * Opens an editor for a managed data item, chosen by its runtime type. Annotations are routed by
 * type id, and categories always open in a child window. Notes are pushed onto the navigation
 * parent given at construction, so they open inside that navigation stack. Bookmarks and
 * highlights get their details view model in a child window. Each details view model is resolved
 * fresh from the container and given the annotation before it is shown. Items that are neither
 * annotations nor categories, and annotations of other types, are ignored.
 */
using BiblePlus.ViewModels.MyStuff;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.Views.Windows;
using core.sybeTor.annotations;
using core.otData.managedData;
using core.talleVia.application;
using System;
using System.Threading.Tasks;

namespace BiblePlus.ViewModels.Commands
{
    public class EditAnnotationCommand : ViewModelCommand<IManagedData>
    {
        /// <summary>
        /// Needed only for notes. The constructor rejects null, so EditAnnotation uses it without
        /// checks.
        /// </summary>
        private readonly NavigationControlViewModel _navigationParent;

        public EditAnnotationCommand(NavigationControlViewModel navigationParent)
        {
            if (navigationParent == null) throw new ArgumentNullException(nameof(navigationParent));
            _navigationParent = navigationParent;
        }

        /// <summary>
        /// Being async void, this returns to the command caller before any awaited window work
        /// finishes.
        /// </summary>
        protected override async void OnExecute(IManagedData item)
        {
            // An item implementing both interfaces is treated as an annotation, because this check
            // comes first.
            if(item is IAnnotation)
            {
                await EditAnnotation(item as IAnnotation);
            }
            else if(item is IAnnotationCategory)
            {
                await EditCategory(item as IAnnotationCategory);
            }
        }

        protected override bool OnCanExecute(IManagedData parameter)
        {
            return parameter != null;
        }

        private async Task EditAnnotation(IAnnotation annotation)
        {
            if(annotation.AnnotationTypeId == AnnotationTypes.Note)
            {
                var detailsViewModel = core.IoC.Get<NoteDetailsViewModel>();
                detailsViewModel.Annotation = annotation;
                _navigationParent.PushViewModel(detailsViewModel);
            }
            else if(annotation.AnnotationTypeId == AnnotationTypes.Bookmark)
            {
                var detailsViewModel = core.IoC.Get<BookmarkDetailsViewModel>();
                detailsViewModel.Annotation = annotation;
                await ChildWindow.ShowWindow(detailsViewModel, null, false);
            }
            else if(annotation.AnnotationTypeId == AnnotationTypes.Highlight)
            {
                var detailsViewModel = core.IoC.Get<HighlightDetailsViewModel>();
                detailsViewModel.Annotation = annotation;
                await ChildWindow.ShowWindow(detailsViewModel, null, false);
            }
        }

        private static async Task EditCategory(IAnnotationCategory category)
        {
            // Builds the category view model directly, with the notification center and annotation
            // manager taken from the container.
            await ChildWindow.ShowWindow(new EditCategoryViewModel(core.IoC.Get<INotificationCenter>(), category, core.IoC.Get<IAnnotationManager>()), null, false);
        }
    }
}
