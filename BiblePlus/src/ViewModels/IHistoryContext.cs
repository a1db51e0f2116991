using System.Windows.Input;

namespace BiblePlus.ViewModels
{
    /// <summary>
    /// Content with its own back/forward history (the store's web pages).
    /// </summary>
    public interface IHistoryContext
    {
        bool CanNavigateBack { get; }
        ICommand NavigateBackCommand { get; }
        ICommand NavigateForwardCommand { get; }
    }
}
