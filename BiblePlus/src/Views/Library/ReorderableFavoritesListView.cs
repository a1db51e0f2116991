/*
 * When a favorite document is dropped on another item in the list, moves it in the items source
 * and then asks the library to record the same move by index.
 */
using BiblePlus.Extensions;
using BiblePlus.Views.DragDrop;
using core;
using core.sybeTor.library;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BiblePlus.Views.Library
{
    public class ReorderableFavoritesListView : ReorderablePanel<IDocument, ListViewItem>
    {
        protected override async void ItemDropped(IDocument document, DDSourceArgs args)
        {
            Point point = args.DragEventArgs.GetPosition(this);
            UIElement uielement = InputHitTest(point) as UIElement;
            if (uielement != null)
            {
                ListViewItem listViewItem = uielement.FindParentOfType<ListViewItem>();
                var targetDocument = listViewItem?.DataContext as IDocument;
                // A drop that misses every ListViewItem holding a document, or lands on the
                // dragged document itself, leaves the order unchanged.
                if (targetDocument == null)
                {
                    return;
                }
                if (targetDocument == document)
                {
                    return;
                }

                IEnumerable enumerable = uielement.FindParentOfType<ItemsControl>().ItemsSource;
                var list = enumerable as IList ?? enumerable.Cast<object>().ToList<object>();
                Point itemPoint = args.DragEventArgs.GetPosition(listViewItem);
                ReorderablePanel<IDocument, ListViewItem>.InsertLocation insertLocation = GetInsertLocation(listViewItem, itemPoint);
                int oldIndex = list.IndexOf(document);
                // The dragged item is removed before the target is looked up, so the target's
                // index is counted in the list without it. InsertLocation's numeric value is then
                // added as an offset: 0 inserts before the target and 1 after it. Example: in
                // [A,B,C,D], A is dropped on C, so oldIndex is 0 and C is at 1 after the removal,
                // giving [B,A,C,D] for 0 or [B,C,A,D] for 1.
                list.Remove(document);
                int targetDocumentIndex = list.IndexOf(targetDocument);
                int theTargetIndex = targetDocumentIndex + (int)insertLocation;
                list.Insert(theTargetIndex, document);
                ILibrary theLibrary = IoC.Get<ILibrary>();

                await theLibrary.MoveFavoriteFromIndexToIndexAsync((long)oldIndex, (long)theTargetIndex);
            }
        }
    }
}
