/*
 * Lists the entries shown when the chooser is in dictionary mode. A non-blank lookup word yields
 * one DictionaryItem for each full-lookup match from the main ePub resource's dictionary. A blank
 * word falls back to the table-of-contents list. The asynchronous interface method runs the same
 * logic on the thread pool with a caller-supplied word, while the synchronous path uses the stored
 * word.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.library;
using core.pelmeTia;
using core.talleVia.types;

namespace core.sybeTor.navigation
{
    internal class DictionaryChooser : ChooserRoot, IDictionaryChooserRoot
    {
        private string _lookupWord;

        public override ChooserType ChooserType
        {
            get { return ChooserType.Dictionary; }
        }

        internal DictionaryChooser(otDocument doc) : base(doc)
        {
        }

        Task<IList<IChooserItem>> IDictionaryChooserRoot.GetDictionaryChildrenDataAsync(string lookupWord)
        {
            return Task.Run<IList<IChooserItem>>(() => _getChildrenDataImpl(coreDocument.GetMainEPubResource(), lookupWord));
        }

        /// <summary>
        /// Synchronous path; reads the word held in _lookupWord rather than taking one from the
        /// caller.
        /// </summary>
        internal override IList<IChooserItem> _getChildrenData()
        {
            otEPubResource mainResource = coreDocument.GetMainEPubResource();
            return _getChildrenDataImpl(mainResource, _lookupWord);
        }

        private IList<IChooserItem> _getChildrenDataImpl(otEPubResource epub, string lookup)
        {
            if (!otExtensionMethods.IsNullOrWhiteSpace(lookup))
            {
                otEPubDictionaryData dictData = epub.GetDictionaryData();
                if (dictData != null)
                {
                    // Each match is turned into a string and becomes a parentless-group item whose
                    // parent is this chooser, so the items report the Dictionary type through
                    // their own class.
                    return dictData.FullLookup((otString)lookup)
                        .Select(o => o.ToString())
                        .Select(s => new DictionaryItem(Document) { _parent = this, Title = s, Group = "" })
                        .ToArray<IChooserItem>();
                }
            }
            else
            {
                IDocumentNavigationNode rootNavController = epub.GetTOCNavigation();
                return TOCChooserItem._buildListFromNavController(Document, rootNavController, this);
            }

            // Reached only when a lookup word was given but the resource has no dictionary data.
            return new IChooserItem[0];
        }
    }
}
