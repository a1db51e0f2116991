/*
 * Runs a drill-down chooser for moving around a book. The root view model picks one chooser root
 * from its document by NavigationType (verse, table of contents or dictionary) and lists that
 * root's children. Picking an item that should not navigate pushes a BookItemNavigationViewModel
 * that lists the item's children onto the navigation parent. Picking one that should navigate
 * opens its location in the main text view. Changing the root's Document or NavigationType reloads
 * the list. When a DictionaryBrowserItem is listed and picked, BrowseDictionaryViewModel is pushed
 * with the same document.
 */
using core;
using core.sybeTor.navigation;
using core.melreTor;
using core.melreTor.webTextView;
using JetBrains.Annotations;
using System.Threading.Tasks;
using core.sybeTor.library;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace BiblePlus.ViewModels.Browse
{

    /// <summary>
    /// Shared selection logic for the root and child choosers. Subclasses supply LoadItems, and
    /// both kinds push and navigate the same way.
    /// </summary>
    public abstract class BookNavigationBaseViewModel : CollectionViewModelBase<IChooserItem>
    {
        private readonly ITextViewManager _textViewManager;

        protected BookNavigationBaseViewModel([NotNull] ITextViewManager textViewManager)
        {
            if (textViewManager == null) throw new System.ArgumentNullException("textViewManager");
            _textViewManager = textViewManager;
        }

        /// <summary>
        /// Null selections are ignored. A non-navigating item with no NavigationParent does
        /// nothing, because there is nowhere to push its child list.
        /// </summary>
        protected override async Task OnItemSelected(IChooserItem navigationData)
        {
            if (navigationData == null) return;

            if (!navigationData.ShouldNavigate())
            {
                if (NavigationParent != null)
                {
                    var vm = IoC.Get<BookItemNavigationViewModel>();
                    // The child chooser gets the picked item as its parent, and its own LoadItems
                    // reads that item's children.
                    vm.ParentItem = navigationData;

                    NavigationParent.PushViewModel(vm);
                }
            }
            else
            {
                // Navigable items open in the main view (WT_MAIN), then this chooser closes.
                var tv = await _textViewManager.GetOrCreateWebTextViewAsync(WindowType.WT_MAIN);
                await tv.ChangeLocationAsync(navigationData.GetLocation(), true);

                RaiseRequestClose();
            }
        }
    }

    [DataContract(Name = "BA2A4EAE-DD5D-47DC-BF31-3A57D4DF0285")]
    public class BookRootNavigationViewModel : BookNavigationBaseViewModel
    {
        /// <summary>
        /// Protected so that BrowseDictionaryViewModel can read the document directly in its own
        /// LoadItems.
        /// </summary>
        protected IDocument _document;
        /// <summary>
        /// Starts on the table of contents, so a new root lists TOC children once a Document is
        /// set.
        /// </summary>
        private NavigationType _navigationType = NavigationType.TOC;

        public BookRootNavigationViewModel([NotNull] ITextViewManager textViewManager)
            : base(textViewManager)
        {
        }

        [NotNull]
        public IDocument Document
        {
            get { return _document; }
            set
            {
                if (value == null) throw new System.ArgumentNullException("value");
                // Null throws. A reload happens only when SetProperty reports a change, so
                // assigning the same document again does not reload.
                if (SetProperty(ref _document, value)) ReloadItems(withTimeout:0, force:false);
            }
        }

        public NavigationType NavigationType
        {
            get { return _navigationType; }
            set
            {
                if (!SetProperty(ref _navigationType, value)) return;
                ReloadItems(withTimeout: 0, force: false);
            }
        }

        protected override async Task OnItemSelected(IChooserItem navigationData)
        {
            if (navigationData == null) return;
            // DictionaryBrowserItem is the entry that LoadItems puts first in the list. Picking it
            // opens the filterable dictionary browser for this document instead of navigating.
            if (navigationData is DictionaryBrowserItem)
            {
                var vm = IoC.Get<BrowseDictionaryViewModel>();
                vm.Document = _document;
                NavigationParent.PushViewModel(vm);
            }
            else
            {
                base.OnItemSelected(navigationData);
            }
        }
        /// <summary>
        /// Chains two continuations. The outer one picks the chooser root and sets Title, and the
        /// inner one fetches that root's children. The outer continuation blocks on the inner one's
        /// Result, so the returned task completes with the final list. It returns null when the
        /// document gives no choosers or has no root of the selected type.
        /// </summary>
        protected override Task<IList<IChooserItem>> LoadItems()
        {
            return _document.GetDocumentChoosersAsync().ContinueWith(t =>
            {
                var choosers = t.Result;

                if (null == choosers) return null;

                IChooserRoot currentChooser = null;

                // Only the first root of the matching interface is used. Any other NavigationType
                // value leaves currentChooser null, so Title becomes empty and no items load.
                switch (_navigationType)
                {
                    case NavigationType.Verse:
                        currentChooser = choosers.OfType<IVerseChooserRoot>().FirstOrDefault();
                        break;
                    case NavigationType.TOC:
                        currentChooser = choosers.OfType<ITOCChooserRoot>().FirstOrDefault();
                        break;
                    case NavigationType.Dictionary:
                        currentChooser = choosers.OfType<IDictionaryChooserRoot>().FirstOrDefault();
                        break;
                    default:
                        break;
                }

                Title = currentChooser != null ? currentChooser.Title : string.Empty;

                // The null-conditional makes the whole expression null when no chooser root was
                // found, so no children are requested.
                return currentChooser?.GetChildrenDataAsync().ContinueWith(t2 =>
                {
                    var childrenData = t2.Result;

                    //Items are different depending upon if they are opened from the first nav bar item or subsequent.
                    if (NavigationParent is BrowseViewModel && ((BrowseViewModel) NavigationParent).BrowseViewType != BrowseViewType.Chooser && choosers.OfType<IDictionaryChooserRoot>().Any())
                    {
                        // Example: NavigationType is Verse, the document has verse and dictionary
                        // roots, and the parent is a BrowseViewModel whose type is not Chooser.
                        // The result is the DictionaryBrowserItem followed by every verse child.
                        return new[]{new DictionaryBrowserItem()}.Concat(childrenData).ToList();
                    }

                    return childrenData;
                }).Result;      
            });
        }       
    }

    /// <summary>
    /// Lists the children of one chooser item. It inherits push-or-navigate selection, so deeper
    /// levels keep drilling down.
    /// </summary>
    [DataContract(Name = "FC515148-D388-44F5-A028-D9D862110377")]
    public class BookItemNavigationViewModel : BookNavigationBaseViewModel
    {
        private IChooserItem _parentItem;

        public BookItemNavigationViewModel([NotNull] ITextViewManager textViewManager)
            : base(textViewManager)
        {
        }
       
        public IChooserItem ParentItem
        {
            get { return _parentItem; }
            set
            {
                // Setting ParentItem does not reload by itself. The new item's children appear on
                // the next ReloadItems.
                SetProperty(ref _parentItem, value);
            }
        }

        protected override async Task<IList<IChooserItem>> LoadItems()
        {
            // A missing parent gives an empty array rather than null.
            return _parentItem == null ? new IChooserItem[0] : await _parentItem.GetChildrenDataAsync();
        }        
    }
}
