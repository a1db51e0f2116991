using BiblePlus.ViewModels.Library;
using BiblePlus.ViewModels.Navigation;

namespace BiblePlus.ViewModels
{
    /// <summary>
    /// Shows a view model in a popup (Views/Controls/otPopupHelper).
    /// </summary>
    public interface IPopupHelper
    {
        void Show(IRequestCloseViewModel viewModel);
        void Show(NavigableViewModelBase viewModel);
    }
}
