using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.ViewModels.Search;
using BiblePlus.ViewModels.TextRendering;
using core;
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.melreTor.webTextView;

namespace BiblePlus.ViewModels.StudyTools
{
    /// <summary>
    /// The content of a study window: the main book, an optional study book beside it (the split
    /// pane), and the active tool (search results and the other tool panes).
    /// </summary>
    [DataContract(Name = "6A1E8B3F-0D27-4C59-9F84-B2D6E7A1C305")]
    public abstract class StudyContentViewModel : ViewModelBase
    {
        private BookViewModel _bookViewModel;

        /// <summary>
        /// The main book, created on first use and set up by InitBookViewModel.
        /// </summary>
        public BookViewModel BookViewModel
        {
            get
            {
                if (_bookViewModel == null)
                {
                    _bookViewModel = IoC.Get<BookViewModel>();
                    InitBookViewModel(_bookViewModel);
                }
                return _bookViewModel;
            }
        }

        protected virtual void InitBookViewModel(BookViewModel vm)
        {
        }

        private BookViewModel _studyBookViewModel;
        public BookViewModel StudyBookViewModel
        {
            get { return _studyBookViewModel; }
            private set { SetProperty(ref _studyBookViewModel, value); }
        }

        /// <summary>
        /// Opens the document beside the main book, at its last-read location.
        /// </summary>
        public async void LoadStudyBook(IDocument document)
        {
            var vm = StudyBookViewModel ?? IoC.Get<BookViewModel>();
            if (StudyBookViewModel == null)
                await vm.Init(document, WindowType.Split);
            vm.OpenDocumentCommand.Execute(document);
            StudyBookViewModel = vm;
        }

        private SearchViewModel _searchResultsViewModel;

        /// <summary>
        /// The search results tool; fetched on first use, since it needs this view model itself.
        /// </summary>
        public SearchViewModel SearchResultsViewModel => _searchResultsViewModel ?? (_searchResultsViewModel = IoC.Get<SearchViewModel>());

        private object _activeTool;
        public object ActiveTool
        {
            get { return _activeTool; }
            set { SetProperty(ref _activeTool, value); }
        }

        [DataContract(Name = "B84C2E90-5F1A-4D37-8E6B-0C9A3F7D2E15")]
        public class StudyContentViewModelState<T> : ViewModelState<T> where T : StudyContentViewModel
        {
        }
    }
}
