/*
 * Base for preference pages that list related-content sections and the documents of the selected
 * section. Subclasses supply Sections, and Documents is filled on demand from the selected
 * section, pairing each section document with its library document. Changing the section empties
 * Documents and announces the change so the next read rebuilds it. The checkbox command
 * invalidates the section's caches and broadcasts a configuration-changed event, and selecting a
 * store link opens the web store and leaves this page.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using BiblePlus.ViewModels.Store;
using BiblePlus.ViewModels.Windows;
using Microsoft.Practices.Prism.Commands;
using core;
using core.talleVia.application;
using core.pelteTo.displayable;
using core.pelteTo.sections;

namespace BiblePlus.ViewModels.Preferences {
    public abstract class RCPrefsViewModel: ItemsViewModelBase<object> {
        protected RCPrefsViewModel() {
            BookCheckBoxCommand = new DelegateCommand(OnBookCheckBox);
        }
        /// <summary>Gets the list of content sections. Each section contains a list of documents.</summary>
        public abstract ObservableCollection<IRCContentSection> Sections {get;}
        protected ObservableCollection<IRCContentSection> _sections = new ObservableCollection<IRCContentSection>();

        /// <summary>Gets or sets the selected section. Defaults to the first section.</summary>
        public IRCContentSection SelectedSection {
            // Throws if Sections is empty on the first read, since index 0 is accessed.
            get { return _selectedSection ?? (_selectedSection = Sections[0]); }
            set {
                // Null and the current section are ignored; on a real change the cached documents
                // are dropped so the Documents getter reloads them for the new section.
                if (value != null && value != _selectedSection)
                    if (SetProperty(ref _selectedSection, value)) {
                        Documents.Clear();
                        OnPropertyChanged(()=> Documents);
                    }
            }
        }
        IRCContentSection _selectedSection;

        /// <summary>Gets the documents of the selected section, each paired with its library document.</summary>
        public ObservableCollection<ResourceDocument> Documents {
            get {
                if(_documents.Count == 0)
                    foreach(var section in SelectedSection.GetDocumentsAsync().Result) {
                        var doc = new ResourceDocument {LibraryDoc = section.GetDocumentFromLibrary(), SectionDoc = section};
                        _documents.Add(doc);
                    }
                return _documents;
            }
        }
        readonly ObservableCollection<ResourceDocument> _documents = new ObservableCollection<ResourceDocument>();

        /// <summary>Gets the member checkbox command.</summary>
        /// <value>The member checkbox command.</value>
        public ICommand BookCheckBoxCommand {get;}
        void OnBookCheckBox() {
            SelectedSection.InvalidateAllCaches();
            IoC.Get<INotificationCenter>().PostAsync("RelatedContentConfigurationChangedEvent", this, null);
        }

        #region Overrides of ItemsViewModelBase<object>

        protected override async Task OnItemSelected(object selectedItem) {
            // Any other kind of selected item is ignored.
            if(selectedItem is IRCStoreLink) { 
                var web = IoC.Get<WebStoreViewModel>();
                web.SetUri(otWebPage.ResourceGuideContent);
                IoC.Get<MainViewModel>().StoreContent = web;
                PopOrRequestClose();
            }
        }
    #endregion
    }
}
