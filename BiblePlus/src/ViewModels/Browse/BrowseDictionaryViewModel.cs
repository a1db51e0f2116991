/*
 * Shows a document's dictionary entries, filtered by FilterText. Each filter change reloads the
 * list with a 300 timeout argument. It keeps the Document property of BookRootNavigationViewModel
 * but replaces both loading and selection. Every entry picked is opened in the main text view, and
 * the browser then closes.
 */
using core.sybeTor.navigation;
using core.melreTor;
using core.melreTor.webTextView;
using JetBrains.Annotations;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;

namespace BiblePlus.ViewModels.Browse
{
    [DataContract(Name = "C59FCD55-004E-42BA-A42A-0A3DF4C5B314")]
    public class BrowseDictionaryViewModel : BookRootNavigationViewModel
    {
        /// <summary>
        /// The base class's text view manager is private, so this class keeps its own reference for
        /// navigation.
        /// </summary>
        private readonly ITextViewManager _textViewManager;

        public BrowseDictionaryViewModel([NotNull] ITextViewManager textViewManager, ILocalization localization)
            : base(textViewManager)
        {
            if (textViewManager == null) throw new System.ArgumentNullException("textViewManager");
            _textViewManager = textViewManager;

            Title = localization.Localize("Browse Dictionary");
        }

        private string _filterText;
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (SetProperty(ref _filterText, value)) ReloadItems(withTimeout: 300, force: false);
            }
        }

        /// <summary>
        /// Unlike the base, there is no ShouldNavigate branch: every entry navigates and nothing is
        /// pushed.
        /// </summary>
        protected override async Task OnItemSelected(IChooserItem selectedItem)
        {
            var tv = await _textViewManager.GetOrCreateWebTextViewAsync(WindowType.WT_MAIN);
            await tv.ChangeLocationAsync(selectedItem.GetLocation(), true);

            RaiseRequestClose();
        }

        protected override async Task<System.Collections.Generic.IList<IChooserItem>> LoadItems()
        {
            var doc = _document;

            // With no document, or further down with no dictionary chooser root, the list is null.
            if (doc == null) return null;

            var chooserList = await doc.GetDocumentChoosersAsync();

            var dictionaryChooserRoot = chooserList.OfType<IDictionaryChooserRoot>().FirstOrDefault();

            if (dictionaryChooserRoot != null)
            {
                // The current filter is passed as it is, including null before any text is
                // entered.
                return await dictionaryChooserRoot.GetDictionaryChildrenDataAsync(_filterText);
            }

            return null;
        }
    }
}
