using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels
{
    /// <summary>
    /// Content that takes the main window's search box: the store or the search results.
    /// </summary>
    public interface ISearchTarget
    {
        string SearchDescription { get; }
        string SearchString { get; set; }
        DelegateCommand<object> SearchCommand { get; }
        otObservableCollection<object> AutoCompleteSuggestions { get; }
    }
}
