/*
 * Handles three kinds of resource-guide link for a resource list by overriding handlers from its
 * base. A store link does not return a view; instead it puts a store view on the resource-guide
 * content page into the main window's store content. An add-note link builds a new note from the
 * first source it has, in the order verse location, linked entity, word, and tags it. An
 * annotation link or a new note opens a note details view, and null is returned when there is
 * nothing to open.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BiblePlus.ViewModels.MyStuff;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.Store;
using BiblePlus.ViewModels.Windows;
using core;
using core.sybeTor.annotations;
using core.sybeTor.history;
using core.sybeTor.library;
using core.sybeTor.location;
using core.pelmeTia;
using core.talleVia.application;
using core.pelteTo;
using core.pelteTo.displayable;
using core.pelteTo.entity;
using core.pelteTo.location;
using core.melreTor.util;
using JetBrains.Annotations;
using BiblePlus.Extensions;

namespace BiblePlus.ViewModels.ResourceGuide
{
	public abstract class ResourceListViewModel : ResourceListViewModelBase
	{
		protected override Task<NavigableViewModelBase> HandleStoreLink(IRCStoreLink storeLink, bool doPopup)
		{
			WebStoreViewModel newStore = IoC.Get<WebStoreViewModel>();
			newStore.SetUri(otWebPage.ResourceGuideContent);
			IoC.Get<MainViewModel>().StoreContent = newStore;
			// The store view is placed directly on the main view model, so null goes back to the
			// caller.
			return Task.FromResult<NavigableViewModelBase>(null); // Don't return anything
		}

		protected ResourceListViewModel([NotNull] IRCRelatedContent relatedContent, [NotNull] ILibrary library, [NotNull] INotificationCenter notificationCenter, [NotNull] IPopupHelper popupHelper, IHistoryManager historyManager) 
			: base(relatedContent, library, notificationCenter, popupHelper, historyManager)
		{
		}

		/// <summary>
		/// Only the first available source is used: a verse location wins over an entity, and an
		/// entity wins over a word.
		/// </summary>
		protected override async Task<NavigableViewModelBase> HandleAddNoteLink(IRCAddNoteLink addNoteLink, bool doPopup)
		{
			IAnnotationManager manager = IoC.Get<IAnnotationManager>();

			IAnnotation newNote = null;

			IVerseLocation locForNote = addNoteLink.GetLocationForNewNote();
			IRCEntity linkedEntity = addNoteLink.GetEntityForNewNote();
			string word = addNoteLink.GetWordForNewNote();
			if (locForNote != null)
			{
				string title = await locForNote.GetTitleForLocationAsync(false, false);
				// The verse location is passed as both the start and the end of the note's range.
				IAnnotation nn = await manager.AddNoteAsync(locForNote, locForNote, title, null);
				newNote = nn;
			}
			else
			{
				if (linkedEntity != null)
				{
					// Caches are invalidated before the entity's title and tags are read.
					linkedEntity.InvalidateCaches();

					IAnnotation nn = await manager.CreateNoteAsync(linkedEntity.Title);
					newNote = nn;

					// Create a tag based on category of entity (typically type of entity)
					IList<IAnnotationUserTag> tagsForEntity = await linkedEntity.GetUserTagsForEntityAsync();
					// Every existing tag on the entity is added to the note; only when there are
					// none is a linked tag fetched, created if needed.
					if (tagsForEntity.NotNullOrEmpty())
					{
						tagsForEntity.ForEach(t => newNote.AddTagAsync(t));
					}
					else
					{
						IAnnotationUserTag tag = await linkedEntity.GetLinkedUserTagForEntityAsync(createTagIfNeeded: true);
						newNote.AddTagAsync(tag);
					}
				}
				else
				{
					if (word != null)
					{
						IAnnotation nn = await manager.CreateNoteAsync(word);
						newNote = nn;

						// Create the tag with the same name as the word
						IList<IAnnotationUserTag> matching = await manager.GetTagsMatchingTextAsync(word);
						// Tags whose text matches the word are all added; if none match, a new tag
						// named after the word is created.
						if (matching.NotNullOrEmpty())
						{
							matching.ForEach(x => newNote.AddTagAsync(x));
						}
						else
						{
							IAnnotationUserTag tag = await manager.CreateNewTagAsync(word);
							newNote.AddTagAsync(tag);
						}
					}
				}
			}

			// This is reached with null when the link gives no location, entity or word.
			if (newNote == null)
			{
				return null;
			}

			NoteDetailsViewModel noteDetails = IoC.Get<NoteDetailsViewModel>();
			noteDetails.Annotation = newNote;
			return noteDetails;
		}

		protected override Task<NavigableViewModelBase> HandleAnnotationLink(IRCAnnotationLink annotationLink, bool doPopup)
		{
			IAnnotation a = annotationLink.Annotation;

			// Cannot open LibraryViewModels at the moment
			if (a.AnnotationTypeId != AnnotationTypes.Note)
			{
				return Task.FromResult<NavigableViewModelBase>(null);
			}

			NoteDetailsViewModel noteDetails = IoC.Get<NoteDetailsViewModel>();
			noteDetails.Annotation = a;
			return Task.FromResult<NavigableViewModelBase>(noteDetails);
		}
	}
}
