/*
 * Items control that uses any item other than a TabItem directly as its own container, and wraps
 * each TabItem in a new ContentPresenter.
 */
using System.Windows;
using System.Windows.Controls;

namespace BiblePlus.Views.Study
{
    public class RootToolsSelectionItemsControl : ItemsControl
    {
        #region Overrides

        protected override bool IsItemItsOwnContainerOverride( object item )
        {
            return !( item is TabItem );
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        #endregion
    }
}
