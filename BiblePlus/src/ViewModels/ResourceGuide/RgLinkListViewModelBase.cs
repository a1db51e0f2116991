/*
 * Lists the resources behind one parent link, which drives both loading and saved state.
 * LoadGroups resolves lookup links through related content and entities through their content
 * locations. LoadItems takes the items of cross-reference links directly from their
 * cross-reference locations and otherwise defers to base.LoadItems. The nested state class stores
 * the parent link as a RelatedContent data string and rebuilds it on load, so a restored list can
 * load the same content.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using core;
using core.sybeTor.history;
using core.sybeTor.library;
using core.pelmeTia;
using core.talleVia.application;
using core.pelteTo;
using core.pelteTo.displayable;
using core.pelteTo.entity;
using core.pelteTo.location;
using JetBrains.Annotations;
using BiblePlus.Utils;
using BiblePlus.ViewModels;
using BiblePlus.ViewModels.Navigation;

namespace BiblePlus.ViewModels.ResourceGuide
{
	[DataContract(Name = "BB25B4EE-2DCC-47FF-B252-96F81FB60463")]
	public class RgLinkListViewModelBase : ResourceListViewModel
	{
		#region Constructor

		public RgLinkListViewModelBase([NotNull] IRCRelatedContent relatedContent, ILibrary library, INotificationCenter notificationCenter, IPopupHelper popupHelper, IHistoryManager historyManager) :
			base(relatedContent, library, notificationCenter, popupHelper, historyManager)
		{
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// The handlers in the base list set this before the view model is shown; while it is null,
		/// LoadGroups returns null.
		/// </summary>
		public IRCDisplayable ParentLink { get; set; }
		#endregion

		#region overrides
		/// <summary>
		/// A lookup link loads its groups from zaldazo; an entity gives its own content
		/// locations; with no parent link or another type, no groups load.
		/// </summary>
		protected override async Task<IList<IRCDisplayableGroup>> LoadGroups()
		{
			IRCDisplayable parentLink = ParentLink;

			if (parentLink == null)
				return null;

			IRCLookupLink lookupLink = parentLink as IRCLookupLink;

			if (lookupLink != null)
			{
				string lookupText = lookupLink.GetLookupText();
				return await _relatedContent.GetContentFromLookupLinkAsync(lookupLink);
			}
			IRCEntity entity = parentLink as IRCEntity;

			// Any other link type gives null because the as-cast fails.
			return entity?.GetContentLocations();
		}
		protected override async Task<IList<IRCDisplayable>> LoadItems()
		{
			// Cross-reference links skip the groups entirely: their locations become the item list
			// directly.
			IRCCrossReferencesLink crossReferencesLink = ParentLink as IRCCrossReferencesLink;
			if (crossReferencesLink != null)
			{
				var groups = await crossReferencesLink.GetCrossReferenceLocationsAsync();
				return groups.ToList<IRCDisplayable>();
			}
			return await base.LoadItems();

		}
		#endregion
		
		#region State
		[DataContract(Name = "A849EE53-2B8D-4D89-B094-51C3200F5440")]
		[KnownType(typeof(RgLinkListViewModelState<RgLinkListViewModelBase>))]
		public class RgLinkListViewModelState<T> : NavigatableViewModelState<T> where T : RgLinkListViewModelBase
		{
			[DataMember]
			private string _parentLink;

			public override async Task LoadState(T vm)
			{
				await base.LoadState(vm);
				// An empty or whitespace string leaves ParentLink as it was.
				if (!_parentLink.IsNullOrWhiteSpace())
				{
					IRCDisplayable parentLink = RelatedContent.GetDisplayableFromDataString(_parentLink);
					vm.ParentLink = parentLink;
				}
			}

			public override async Task SaveState(T vm)
			{
				await base.SaveState(vm);

				IRCDisplayable parentLink = vm.ParentLink;

				// With no parent link, the field keeps its previous value, which is null for a
				// fresh state.
				if (parentLink != null)
				{
					_parentLink = RelatedContent.GetDataStringForDisplayable(parentLink);
				}
			}
		}

		public override async Task<ViewModelState> CreateState()
		{
			// The new state is filled from this instance at once, so it captures ParentLink as it
			// is when CreateState is called.
			var state = new RgLinkListViewModelState<RgLinkListViewModelBase>();
			await state.SaveState(this);
			return state;
		}
		#endregion
	}
}
