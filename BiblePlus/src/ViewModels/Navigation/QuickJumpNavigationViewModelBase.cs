/*
 * Base for quick-jump lists: selecting an item opens it through the main view model, and the
 * constants name the telemetry event and key that subclasses report.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using core.sybeTor.library;
using core.talleVia.application;
using core.talleVia.types;
using core.melreTor;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Windows;
using core;
namespace BiblePlus.ViewModels.Navigation
{
    public abstract class QuickJumpNavigationViewModelBase : CollectionViewModelBase<object>
    {
        protected const string QuickJumpItemSelectedEvent = "QuickJumpItemSelected";
        protected const string QuickJumpItemSelectedTypeKey = "Item type";

        private readonly MainViewModel _mainViewModel;

        protected QuickJumpNavigationViewModelBase(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }

        protected override async Task OnItemSelected(object obj)
        {
            // Only IDocument items are opened here; any other selection does nothing.
            if (obj is IDocument document)
                _mainViewModel.LoadDocument(document, true);
        }
    }
}
