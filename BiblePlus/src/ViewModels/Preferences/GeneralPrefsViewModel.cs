/*
 * Backs the general preferences screen by reading and writing reader settings on every access,
 * with no local copy, so each getter reflects the stored value. The default hyperlink Bible is
 * stored as a product id, where 0 means none, and is resolved to a local document through the
 * library when read. The choices come from an observable collection filled by LoadBibles, which
 * keeps only library documents carrying the Bible usage flag. Background sync reads as on when
 * nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.ViewModels.Navigation;
using core.sybeTor.library;
using core.talleVia;
using core.melreTor;
using core.melreTor.readerSettings;
using JetBrains.Annotations;
using BiblePlus.Utils;

namespace BiblePlus.ViewModels.Preferences
{
    [DataContract(Name = "A955F4B4-5BBF-44CE-8661-5393B07F19E0")]
    public sealed class GeneralPrefsViewModel : NavigableViewModelBase
    {
        private readonly IReaderSettings _settings;
        private readonly ILibrary _library;
        private readonly otObservableCollection<IDocument> _allBibles;

        public GeneralPrefsViewModel(IReaderSettings settings, ILibrary library, [NotNull] ILocalization localization)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (library == null) throw new ArgumentNullException("library");
            if (localization == null) throw new ArgumentNullException("localization");

            _settings = settings;
            _library = library;
            // LoadBibles is handed over as a delegate and not awaited here, so construction does
            // not wait on the library.
            _allBibles = new otObservableCollection<IDocument>(() => LoadBibles(), true);
        }
        public object DefaultBible
        {
            get
            {

                // 0 is both the fallback for a missing setting and the value written for no
                // default, so either case yields null without a library lookup.
                int productId = _settings.GetInt32ForId(CoreConst.OT_DATA_otDisplaySettings_DefaultHyperlinkBible, 0);
                // Waits on the async lookup through Result so the property can return
                // synchronously.
                return productId == 0 ? null : _library.GetLocalDocumentFromProductIdAsync(productId).Result;
            }
            set
            {
                IDocument document = value as IDocument;
                // The comparison is by reference because DefaultBible is typed object; selecting
                // the document already returned skips both the write and the change notification.
                if (document != DefaultBible)
                {
                    if (document != null)
                    {
                        long productId = document.GetProductId();
                        // The long product id is narrowed to int because the setting is stored as
                        // Int32.
                        _settings.PutInt32ForId(CoreConst.OT_DATA_otDisplaySettings_DefaultHyperlinkBible, (int)productId);
                    }
                    else
                    {
                        // A null value, or one that is not an IDocument, clears the default by
                        // writing 0.
                        _settings.PutInt32ForId(CoreConst.OT_DATA_otDisplaySettings_DefaultHyperlinkBible, 0);
                    }

                    OnPropertyChanged(() => DefaultBible);
                }
            }
        }


        private async Task<IEnumerable<IDocument>> LoadBibles()
        {
            IList<IDocument> allDocuments = await _library.GetAllDocumentsAsync();
            // A bitwise test, so a document passes whenever its categories include the Usage_Bible
            // bit, whatever other bits are set.
            return allDocuments.Where(x => (x.GetUserCategories() & CoreConst.Usage_Bible) != 0);
        }

        public ObservableCollection<IDocument> AllBibles
        {
            get { return _allBibles; }
        }

        public bool EnableBackgroundSync
        {
            get { return _settings.GetBoolForId(CoreConst.OT_DATA_otDisplaySettings_AutomaticSync, true); }
            set { _settings.PutBoolForId(CoreConst.OT_DATA_otDisplaySettings_AutomaticSync, value); }
        }
    }
}
