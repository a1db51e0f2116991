using System.Threading.Tasks;
using BiblePlus.ViewModels.Navigation;
using core.pelteTo;
using core.pelteTo.displayable;

namespace BiblePlus.ViewModels.ResourceGuide
{
	public abstract partial class ResourceListViewModelBase
	{
		/// <summary>
		/// The link handlers that the jump table registers and ResourceListViewModel supplies.
		/// </summary>
		protected abstract Task<NavigableViewModelBase> HandleStoreLink(IRCStoreLink storeLink, bool doPopup);

		protected abstract Task<NavigableViewModelBase> HandleAddNoteLink(IRCAddNoteLink addNoteLink, bool doPopup);

		protected abstract Task<NavigableViewModelBase> HandleAnnotationLink(IRCAnnotationLink annotationLink, bool doPopup);
	}
}
