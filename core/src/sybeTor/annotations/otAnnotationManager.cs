/*
 * Keeps the reader's annotations (notes, highlights, bookmarks and ribbons) in a managed SQL
 * store, together with their categories, user tags and highlighter colours, and answers location,
 * tag and text queries over them. A singleton built by Instance owns the store, optionally
 * registers it for sync and starts a static background updater task. That task receives scan items
 * from this class's methods and from library and sync notifications. The public async members cast
 * interface arguments to the concrete ot types and run the synchronous worker methods on pool
 * threads. Creation methods insert a row, link it to the root category with row id 1, set its
 * fields and save inside a context transaction, while finders build SQL over the annotation and
 * location tables and wrap the returned ids in objects bound to this manager.
 */
namespace core.sybeTor.annotations
{
	using core.otData.sql;
	using System.Linq;
	using core.talleVia.application;
	using core.talleVia.device;
	using core.talleVia.exception;
	using core.talleVia.logging;
	using core.talleVia.storage;
	using core.talleVia.thread;
	using core.talleVia.types;
	using core.talleVia.util;
	using core.sybeTor.annotations.annotationUpdate;
	using core.sybeTor.bibleInfo;
	using core.sybeTor.ePub;
	using core.sybeTor.ePub.index;
	using core.sybeTor.ePub.util;
	using core.sybeTor.library;
	using core.sybeTor.library.util;
	using core.sybeTor.location;
	using core.sybeTor.util;
	using core.otData.syncservice;
	using core.pelmeTia;
	using core.otData.managedData;


	using core.melreTor.readerSettings;
	using core.melreTor.webTextView;
	using StructureMap;
	using core.talleVia.prideDexs;
	using core.pelteTo.entity;

	/// <summary>
	/// The class is the data-set manager for annotations, and it also fills several other roles. It
	/// listens to the persistent store, serves as the annotation manager interface callers see, and
	/// is the delegate the updater calls back when it moves an annotation. It is also the sync
	/// client's row-cleanup delegate. Per-instance state is the inherited context, the cached root
	/// category and its lock. The updater task, the singleton, the data model and the cached
	/// predicate strings are static and shared.
	/// </summary>
	internal class otAnnotationManager : otManagedDataManager, core.otData.managedData.IPersistentStoreListener, core.sybeTor.annotations.IAnnotationManager, core.sybeTor.annotations.annotationUpdate.IAnnotationUpdatedDelegate, core.otData.syncservice.ISyncRowItemCleanupDelegate
	{
		/// <summary>
		/// Only the queuing runs on the pool thread, so the returned task completes once the item
		/// is in the updater's queue, not when the annotation's location has been recomputed. The
		/// cast throws InvalidCastException for IAnnotation implementations other than
		/// otAnnotation. A null passes through the cast and is then ignored by
		/// RequestAnnotationUpdateForAnnotation.
		/// </summary>
		public async System.Threading.Tasks.Task RequestUpdateAnnotationAsync(core.sybeTor.annotations.IAnnotation annotation)
		{
			await System.Threading.Tasks.Task.Run(() =>
			{
				RequestAnnotationUpdateForAnnotation((otAnnotation)annotation);
			});
		}

		/// <summary>
		/// The synchronous toggle runs inside Task.Run. The result is the new ribbon, or null when
		/// an existing ribbon was removed or no start location was available. Exceptions from the
		/// toggle, including the null-view check, surface when the task is awaited.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotation> ToggleBookRibbonAtCurrentLocationAsync(core.melreTor.webTextView.IWebTextView webTextView)
		{
			return await System.Threading.Tasks.Task.Run(() => this.ToggleBookRibbonAtCurrentLocation(webTextView));
		}

		/// <summary>
		/// The existing ribbon is found through GetRibbonForWebTextView, which does not use
		/// webTextView directly. It looks the view up again by WindowId in the view manager and
		/// checks the blocks that view currently shows. When that lookup finds no registered view,
		/// it reports no ribbon, and this method goes on to create one.
		/// </summary>
		private core.sybeTor.annotations.IAnnotation ToggleBookRibbonAtCurrentLocation(core.melreTor.webTextView.IWebTextView webTextView)
		{
			if (webTextView == null)
			{
				throw new System.ArgumentNullException(nameof(webTextView));
			}

			//search for existing ribbon for this book
			otAnnotation annotation = this.GetRibbonForWebTextView(webTextView.WindowId);

			//if we found an existing ribbon, remove it
			if (annotation != null)
			{
				// The toggle returns null both after removing a ribbon and when no ribbon could be
				// created, so callers cannot tell the two apart from the result.
				this.removeExistingManagedAnnotation(annotation);
				return null;
			}

			//no ribbon to remove, create new one

			//get the current location range
			core.sybeTor.util.otLocationRange locRange = ((core.melreTor.webTextView.otWebTextView)webTextView).GetCurrentLocationRange();
			if (locRange != null)
			{
				//get the actual location
				core.sybeTor.location.otDocumentLocation loc = locRange.GetStartLocation();
				if (loc == null)
				{
					return null;
				}

				// A missing end location falls back to the start, which gives a zero-length
				// ribbon.
				core.sybeTor.location.otDocumentLocation endLoc = locRange.GetEndLocation() ?? loc;

				//create empty ribbon anchored at this location
				string title = loc.GetTitleForLocationAsync(true, false).Result;
				// The title comes from an async lookup that is waited on through Result. This
				// holds the pool thread started by ToggleBookRibbonAtCurrentLocationAsync until
				// the title is ready. The ribbon is then created in the root category, spanning
				// loc to endLoc.
				return this.CreateNewManagedAnnotationAsRibbonFromLocationToLocationHavingTitle(loc, endLoc, (otString) title);
			}
			return null;
		}

		/// <summary>
		/// A null view gives false without touching the store. Otherwise the answer is whether
		/// GetRibbonForWebTextView finds a ribbon in the blocks the view shows for its window id.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> HasBookRibbonAtCurrentLocationAsync(core.melreTor.webTextView.IWebTextView webTextView)
		{
			return await System.Threading.Tasks.Task.Run(() => (webTextView != null) && this.HasBookRibbonAtCurrentLocation(webTextView.WindowId));
		}

		private bool HasBookRibbonAtCurrentLocation(long webTextViewId)
		{
			return this.GetRibbonForWebTextView(webTextViewId) != null;
		}

		/// <summary>
		/// The list keeps the order of GetHighlighters, which sorts by each highlighter's user sort
		/// index. A new store therefore returns the five defaults in their creation order.
		/// </summary>
		public async System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationHighlighter>> GetHighlightersAsync()
		{
			return await System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationHighlighter>>(() => this.GetHighlighters().ToList<core.sybeTor.annotations.IAnnotationHighlighter>());
		}

		/// <summary>
		/// Every highlighter is fetched, and the list is then scanned linearly by object id. An id
		/// that is not present gives null.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotationHighlighter> GetHighlighterWithIdAsync(long id)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotationHighlighter>(() => this.GetHighlighters().FirstOrDefault(br => br.GetObjectId() == id));
		}

		/// <summary>
		/// Every interface argument is cast to its concrete type before the worker runs, so non-ot
		/// implementations throw InvalidCastException. The worker needs both start and end: if
		/// either is null, it creates nothing and returns null.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotation> AddHighlightAsync(core.sybeTor.location.IDocumentLocation start, core.sybeTor.location.IDocumentLocation end, string title, core.sybeTor.annotations.IAnnotationHighlighter highlighter, core.sybeTor.library.IDocument referenceDocument)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotation>(() => this.AddHighlightForTextSelectionWithTitleInReferencingDocument((otDocumentLocation)start, (otDocumentLocation)end, (otString)title, (otAnnotationHighlighter)highlighter, (otDocument)referenceDocument));
		}

		/// <summary>
		/// This is the verse-based form of AddHighlightAsync. The range is stored as verse
		/// locations, not document locations, and a null start gives null.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotation> AddBCVHighlightAsync(core.sybeTor.location.IVerseLocation start, core.sybeTor.location.IVerseLocation end, string title, core.sybeTor.annotations.IAnnotationHighlighter highlighter, core.sybeTor.library.IDocument referenceDocument)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotation>(() => this.AddBCVHighlightAtLocationWithTitleAndHighlighterInReferencingDocument((otVerseLocation)start, (otVerseLocation)end, (otString)title, (otAnnotationHighlighter)highlighter, (otDocument)referenceDocument));
		}

		/// <summary>
		/// The note has no location and is placed in the root category. A null title is stored as
		/// "Untitled Note", while any other title, including an empty one, is stored as given.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotation> CreateNoteAsync(string title)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotation>(() => this.CreateNewManagedAnnotationHavingTitle(otAnnotation.ANNOTATIONS_NOTE_TYPE_ID, (otString)title));
		}

		/// <summary>
		/// Start and end must both be non-null, or nothing is created. A null or empty title is
		/// replaced by the start's verse reference, then the document title, then "Note", in that
		/// order.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotation> AddNoteAsync(core.sybeTor.location.IDocumentLocation start, core.sybeTor.location.IDocumentLocation end, string title, core.sybeTor.library.IDocument book)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotation>(() => this.AddNoteForTextSelectionWithTitleInReferencingDocument((otDocumentLocation)start, (otDocumentLocation)end, (otString)title, (otDocument)book));
		}

		/// <summary>
		/// No title is taken, because it is formatted from the start verse. A null start returns
		/// null without creating anything or opening a transaction.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotation> AddBCVNoteAsync(core.sybeTor.location.IVerseLocation start, core.sybeTor.location.IVerseLocation end)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotation>(() => this.AddNoteAt((otVerseLocation)start, (otVerseLocation)end));
		}

		/// <summary>
		/// No parent category is passed, so the bookmark stays only in the root category. Its last
		/// title fallback is the localized bookmark type name.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotation> AddBookmarkAsync(core.sybeTor.location.IDocumentLocation start, core.sybeTor.location.IDocumentLocation end, string title, core.sybeTor.library.IDocument book)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotation>(() => this.AddBookmarkAtLocationWithTitleInReferencingDocument((otDocumentLocation)start, (otDocumentLocation)end, (otString)title, null, (otDocument)book));
		}

		/// <summary>
		/// A missing row or a store with no context gives null, not an exception. The returned
		/// wrapper is bound to this manager.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotation> GetAnnotationForIdAsync(long iuid)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotation>(() => this.CreateExistingManagedAnnotationHavingId(iuid));
		}

		/// <summary>
		/// The result is the context's removal result. annotation must not be null, because the
		/// worker reads its type before it removes the row.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> RemoveAnnotationAsync(core.sybeTor.annotations.IAnnotation annotation)
		{
			return await System.Threading.Tasks.Task.Run<bool>(() => this.removeExistingManagedAnnotation((otAnnotation)annotation));
		}

		/// <summary>
		/// An id of -1, which the root category uses as its parent, is rejected before the database
		/// is asked. Other ids that do not exist also give null.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotationCategory> GetCategoryForIdAsync(long iuid)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotationCategory>(() => this.CreateExistingManagedCategoryHavingId(iuid));
		}

		/// <summary>
		/// Subcategories are deleted recursively, then the category's annotations, then the
		/// category itself. False means that at least one of those steps failed, and some rows may
		/// already be gone.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> DeleteCategoryAsync(core.sybeTor.annotations.IAnnotationCategory annotationCategory)
		{
			return await System.Threading.Tasks.Task.Run<bool>(() => this.DeleteCategory((otAnnotationCategory)annotationCategory));
		}

		public async System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotation>> GetRecentAnnotationsAsync()
		{
			return await System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotation>>(() =>
			{
				// The controller is bound to the singleton returned by Instance, not to this
				// object, so the query reads the singleton's store.
				otAnnotationFetchController fetchController = new otAnnotationFetchController(otAnnotationManager.Instance());

				// Only the 20 most recently modified annotations are returned, newest first,
				// regardless of type.
				fetchController.SetSelectStatement((otString)string.Format("SELECT rowid FROM {0} ORDER BY {1} DESC LIMIT 20", otAnnotation.TableName(), otAnnotation.ANNOTATION_MODIFIED_DATE_COL_WCHAR));
				// Rows are wrapped in the select's order, so the list stays newest first.
				return fetchController.GetResultsAsAnnotationsForSection(0).SafeToList<otAnnotation, core.sybeTor.annotations.IAnnotation>(false);
			});
		}

		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotationCategory> GetRootCategoryAsync()
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotationCategory>(() => GetRootCategory());
		}

		/// <summary>
		/// A null highlighter or a missing context gives false. The data model puts a deny rule on
		/// the highlighter side of its link to annotations, so a highlighter still in use may be
		/// refused.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> RemoveHighlighterAsync(core.sybeTor.annotations.IAnnotationHighlighter hl)
		{
			return await System.Threading.Tasks.Task.Run<bool>(() => RemoveHighlighter((otAnnotationHighlighter)hl));
		}

		/// <summary>
		/// A null name returns null without touching the store.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotationCategory> CreateCategoryWithNameAsync(string name)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotationCategory>(() => this.CreateNewManagedCategoryHavingName((otString)name));
		}

		/// <summary>
		/// The new category is nested under parentId. CreateNewManagedCategoryHavingNameAndParentId
		/// describes how the parent id is written.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotationCategory> CreateCategoryWithNameAndParentIdAsync(string name, long parentId)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotationCategory>(() => this.CreateNewManagedCategoryHavingNameAndParentId((otString)name, parentId));
		}

		/// <summary>
		/// Highlighters get a generated id and are listed by GetHighlighters in sort-index order.
		/// This call writes no sort index.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotationHighlighter> CreateHighlighterAsync(string name)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotationHighlighter>(() => this.CreateNewManagedHighlighterHavingTitle((otString)name));
		}

		/// <summary>
		/// Gives null when no tag row with that id exists.
		/// </summary>
		public async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotationUserTag> GetTagFromIdAsync(long iuid)
		{
			return await System.Threading.Tasks.Task.Run(() => this.CreateExistingManagedUserTagHavingId(iuid));
		}

		/// <summary>
		/// Explicit interface implementations like this one can be reached only through
		/// IAnnotationManager. Matching here compares the whole tag name, without regard to case,
		/// and does not search for substrings.
		/// </summary>
		async System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationUserTag>> core.sybeTor.annotations.IAnnotationManager.GetTagsMatchingTextAsync(string text)
		{
			return await System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationUserTag>>(() => this.GetTagsMatchingText((otString)text).SafeToList<otAnnotationUserTag, core.sybeTor.annotations.IAnnotationUserTag>(true));
		}

		/// <summary>
		/// Passing false for onlyAllowPrefix lets the text appear anywhere in the tag name, so
		/// "ace" matches both "Grace" and "Acer".
		/// </summary>
		async System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationUserTag>> core.sybeTor.annotations.IAnnotationManager.GetTagsFromTextAsync(string text)
		{
			return await System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationUserTag>>(() => this.GetTagsFromText((otString)text, false).SafeToList<otAnnotationUserTag, core.sybeTor.annotations.IAnnotationUserTag>(true));
		}

		async System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationUserTag>> core.sybeTor.annotations.IAnnotationManager.GetCustomTagsFromTextAsync(string text)
		{
			return await System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationUserTag>>(() =>
			{
				// This throws if text is null. Any text that is not whitespace is matched as a
				// case-insensitive substring, with single quotes doubled to escape them for the
				// SQL literal.
				text = text.Trim();

				// A missing context gives null, not an empty list, so callers must handle both
				// results.
				otManagedDataContext context = this.GetManagedDataContext();

				if (context == null)
				{
					return null;
				}

				// The request returns tag row ids sorted by name. Blank text leaves the predicate
				// unset, so every tag is fetched and then filtered by entity.
				otFetchRequest fr = new otFetchRequest(otAnnotationUserTag.TableName());

				fr.SetSortDescriptors(new otArray<otString>(new otString[] {(otString)otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR}, 1));

				if (!string.IsNullOrWhiteSpace(text))
				{
					fr.SetPredicate((otString)string.Format("lower({0}) LIKE lower('%{1}%')", otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR, text.Replace("'", "''")), (otSQLArgs)null);
				}

				otArray<otInt64> tagIds = context.PerformFetchRequest(fr);
				if (tagIds == null)
				{
					return null;
				}

				// Each id becomes a tag wrapper bound to this manager. The sequence is lazy and is
				// enumerated when the tasks below are created.
				var tags = tagIds.Select(id => (core.sybeTor.annotations.IAnnotationUserTag)new otAnnotationUserTag(id.GetValue(), this));

				var tasks = tags.Select(async tag =>
				{
					var entity = await tag.GetEntityAsync();

					// Only tags without an attached entity are kept, so entity-linked tags are
					// filtered out. Every tag is checked in parallel, and .Result waits for all of
					// them.
					return (entity == null) ? tag : null;
				});

				// WhenAll returns results in the order of the tasks, so once nulls are dropped the
				// list is still sorted by tag name. Waiting on Result holds the pool thread until
				// every entity lookup has finished.
				return System.Threading.Tasks.Task.WhenAll(tasks).Result.Where(t => t != null).ToList();
			});
		}
	

		public async System.Threading.Tasks.Task<long> CountContainedCategoriesAsync(long categoryId)
		{
			return await System.Threading.Tasks.Task.Run<long>(() =>
			{
				// The recursive CTE gathers categoryId and all of its descendants. UNION, as
				// opposed to UNION ALL, stops a cycle in the parent links from recursing forever.
				// The category itself is then excluded from the count.
				var query = $@"
					WITH RECURSIVE
					  in_cat(n) AS (
						VALUES({categoryId})
						UNION
						SELECT id FROM {otAnnotationCategory.TableName()}, in_cat
						WHERE {otAnnotationCategory.TableName()}.{otAnnotationCategory.ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR}=in_cat.n
					  )

					SELECT count(*)
					FROM {otAnnotationCategory.TableName()}
					WHERE id IN in_cat
					  AND id != {categoryId}
				";

				// categoryId is a long formatted straight into the SQL, so no quoting is involved.
				// For example, if category 1 has children 2 and 3, and 3 has child 4, in_cat
				// becomes {1, 2, 3, 4} and the count is 3. When no row comes back, the result is
				// 0.
				otSQLRow row = this.mManagedDataContext.GetAccessor().GetDatabase().CreateRowsArrayFromQueryNonVirtualized(query, null).FirstOrDefault();

				if (row == null)
				{
					return 0;
				}
				return row.GetValueAsIntegerForColumnAtIndex(0);
			});
		}

		public async System.Threading.Tasks.Task<long> CountContainedAnnotationsAsync(long categoryId, long annotationType, long? filterHighlightId)
		{
			return await System.Threading.Tasks.Task.Run<long>(() =>
			{
				// The same descendant set is used, but annotations in the category itself are
				// counted too. annotationType is a bit mask: an annotation is counted when any of
				// its type bits overlap. For example, 16 | 256 counts highlights and bookmarks.
				var query = $@"
					WITH RECURSIVE
					  in_cat(n) AS (
						VALUES({categoryId})
						UNION
						SELECT id FROM {otAnnotationCategory.TableName()}, in_cat
						WHERE {otAnnotationCategory.TableName()}.{otAnnotationCategory.ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR}=in_cat.n
					  )

					SELECT count(*)
					FROM {otAnnotation.TableName()}
					WHERE ({otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR} & {annotationType}) != 0 
					  AND {otAnnotation.GetCategoryMappingColumnName()} IN in_cat
					  {(filterHighlightId.HasValue ? $@"AND {otAnnotation.GetHighlighterMappingColumnName()}={filterHighlightId.Value}" : string.Empty)}
				";

				// For example, categoryId 1, type 16 and filter 2 count the highlights that use
				// highlighter 2 in the root and in every category below it. A null filter leaves
				// the highlighter clause out. The empty line it leaves does not change the query.
				otSQLRow row = this.mManagedDataContext.GetAccessor().GetDatabase().CreateRowsArrayFromQueryNonVirtualized(query, null).FirstOrDefault();

				if (row == null)
				{
					return 0;
				}
				return row.GetValueAsIntegerForColumnAtIndex(0);
			});
		}

		/// <summary>
		/// The name is inserted without checking whether a tag with the same name already exists. A
		/// failed insert returns null.
		/// </summary>
		async System.Threading.Tasks.Task<core.sybeTor.annotations.IAnnotationUserTag> core.sybeTor.annotations.IAnnotationManager.CreateNewTagAsync(string tagName)
		{
			return await System.Threading.Tasks.Task.Run<core.sybeTor.annotations.IAnnotationUserTag>(() => this.CreateNewManagedUserTagHavingName((otString)tagName));
		}

		/// <summary>
		/// DeleteTag ignores a null tag. The cast throws for IAnnotationUserTag implementations
		/// other than otAnnotationUserTag.
		/// </summary>
		async System.Threading.Tasks.Task core.sybeTor.annotations.IAnnotationManager.DeleteTagAsync(core.sybeTor.annotations.IAnnotationUserTag tag)
		{
			await System.Threading.Tasks.Task.Run(() => this.DeleteTag((otAnnotationUserTag)tag));
		}

		/// <summary>
		/// Returns all tags, sorted by name, collected from every section of the fetch controller.
		/// </summary>
		async System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationUserTag>> core.sybeTor.annotations.IAnnotationManager.GetTagsAsync()
		{
			return await System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotationUserTag>>(() => this.GetTags().SafeToList<otAnnotationUserTag, core.sybeTor.annotations.IAnnotationUserTag>(false));
		}

		/// <summary>
		/// Annotations are found through the annotation-to-tag mapping table, and mapping rows
		/// whose annotation no longer exists are skipped. tag must not be null, because its id is
		/// read to build the predicate.
		/// </summary>
		async System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotation>> core.sybeTor.annotations.IAnnotationManager.GetAnnotationsTaggedWithTagAsync(core.sybeTor.annotations.IAnnotationUserTag tag)
		{
			return await System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<core.sybeTor.annotations.IAnnotation>>(() => this.GetAnnotationsTaggedWithTag((otAnnotationUserTag)tag).SafeToList<otAnnotation, core.sybeTor.annotations.IAnnotation>(false));
		}

		/// <summary>
		/// Holds the wrapper for row 1 of the categories table. GetRootCategory fills it lazily
		/// under mLock, and it is reset to null whenever the database handle is about to change or
		/// has changed.
		/// </summary>
		protected otAnnotationCategory mRootCategory;

		/// <summary>
		/// Guards only the lazy fill of mRootCategory.
		/// </summary>
		protected otThreadMutex mLock;

		/// <summary>
		/// The context field starts null, so every method that checks it returns null, false or 0
		/// until a context is attached. Instance calls InitContextManager right after it constructs
		/// the singleton.
		/// </summary>
		public otAnnotationManager() : base(MANAGED_DATA_SET_NAME_WCHAR, MANAGED_DATA_SET_NAME_FOR_UI_WCHAR)
		{
			this.mManagedDataContext = null;
			this.mRootCategory = null;
			this.mLock = new otThreadMutex();
			// Notification registration happens only when constructed on the main thread.
			// FinalizeManager unregisters under the same condition, so both must run on the same
			// kind of thread.
			if (otThread.IsMainThread())
			{
				otNotificationCenter.Instance().RegisterObjectForNotification(this, "SyncDidFinishOnOtherThread");
				otNotificationCenter.Instance().RegisterObjectForNotification(this, "DocumentsDoneDownloading");
				otNotificationCenter.Instance().RegisterObjectForNotification(this, "SyncManagerFinishedSync");
				otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
			}
			// Registration with the persistent store coordinator happens on any thread, unlike the
			// notification registrations. FinalizeManager undoes it on any thread as well.
			otManagedDataPersistentStoreCoordinator.Instance().RegisterManagedDataContext(this);
			this.mCancelAnnotationUpdateRequested = false;

			// Starting at 0 means that the first FixOrphanedData call to see a positive sequence
			// number starts the repair task.
			this.mOrphanedDataFixLastRunAtSequenceNumber = 0;
		}

		public virtual void FinalizeManager()
		{
			if (core.talleVia.thread.otThread.IsMainThread())
			{
				core.talleVia.application.otNotificationCenter.Instance().UnregisterObjectForNotification(this, "SyncDidFinishOnOtherThread");
				core.talleVia.application.otNotificationCenter.Instance().UnregisterObjectForNotification(this, "DocumentsDoneDownloading");
				core.talleVia.application.otNotificationCenter.Instance().UnregisterObjectForNotification(this, "SyncManagerFinishedSync");
				core.talleVia.application.otNotificationCenter.Instance().UnregisterObjectForNotification(this, "Core_LibraryChangedEvent");
			}
			core.otData.managedData.otManagedDataPersistentStoreCoordinator.Instance().UnregisterManagedDataContext(this);
			// Sync unregistration is called whether or not RegisterAsSyncable ran earlier.
			otSyncManager.Instance().UnregisterSyncableDataSet(this);

			// Clearing the cleanup delegate reverses what RegisterAsSyncable set, so the sync
			// client stops calling FixupSyncRowItem on this manager.
			otGenericSyncClient syncClient = this.GetSyncClient();
			//if we are a syncable dataset we need to unregister our syncclient from the syncmanager
			syncClient?.SetSyncRowItemCleanupDelegate(null);
		}

		/// <summary>
		/// The finalizer calls FinalizeManager again even after FinalizeInstance has already run
		/// it, so teardown must tolerate a repeat call.
		/// </summary>
		~otAnnotationManager()
		{
			this.FinalizeManager();
		}

		/// <summary>
		/// Holds the singleton. Instance creates it lazily under mInstanceLock, and
		/// FinalizeInstance clears it.
		/// </summary>
		private static otAnnotationManager mInstance = null;

		/// <summary>
		/// The updater task is shared by all instances and is created with the singleton. Methods
		/// that call it without a null check need Instance to have run first.
		/// IsAnnotationUpdaterWorking is the only one that checks for null.
		/// </summary>
		private static core.sybeTor.annotations.annotationUpdate.otAnnotationUpdaterTask mUpdaterTask = null;

		private static core.talleVia.thread.otThreadMutex mInstanceLock = new core.talleVia.thread.otThreadMutex();

		private static otThreadMutex mDataModelLock = new otThreadMutex();

		/// <summary>
		/// One data model serves every manager instance. DataModel builds it on first use under
		/// mDataModelLock and returns the same object afterwards.
		/// </summary>
		private static otDataModel mDataModel = null;

		/// <summary>
		/// The model is built once per process under a lock. All relationships are wired before the
		/// tables are added to it.
		/// </summary>
		public static otDataModel DataModel()
		{
			lock (mDataModelLock)
			{
				if (mDataModel == null)
				{
					mDataModel = new otDataModel();

					// All ten table models are fetched before any relationship is built, so each
					// relationship can refer to both of its ends.
					otTableModel categoryTable = otAnnotationCategory.TableModel();
					otTableModel tagTable = otAnnotationUserTag.TableModel();
					otTableModel deviceTable = otAnnotationUserDevice.TableModel();
					otTableModel highlighterTable = otAnnotationHighlighter.TableModel();
					otTableModel namedLocationTable = otAnnotationNamedLocation.TableModel();
					otTableModel rawLocationTable = otAnnotationRawLocation.TableModel();
					otTableModel annotationTable = otAnnotation.TableModel();
					otTableModel locationTable = otAnnotationLocation.TableModel();
					otTableModel locationVersionTable = otAnnotationLocationVersionInfo.TableModel();
					otTableModel metaDataTable = otAnnotationMetaData.TableModel();

					// Annotation to category is many-to-one. Deleting a category is denied while
					// annotations point at it, and deleting an annotation leaves the category
					// alone.
					otTableModelRelationship toOne = new otTableModelRelationship(annotationTable);
					otTableModelRelationship toMany = new otTableModelRelationship(categoryTable);
					// Each link is built as a pair. The side constructed on a table points at the
					// other table as its destination, and each side names the other as its
					// inverse. Both sides get their to-many flag and delete rule, and each is then
					// added to its own table. The locals are cleared so that the next pair starts
					// fresh.
					toOne.SetToMany(false);
					toMany.SetToMany(true);
					toOne.SetInverseRelationship(toMany);
					toMany.SetInverseRelationship(toOne);
					toOne.SetDestinationTable(categoryTable);
					toMany.SetDestinationTable(annotationTable);

					toOne.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
					toMany.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DENY);

					annotationTable.AddRelationship(toOne);
					categoryTable.AddRelationship(toMany);
					toOne = null;
					toMany = null;

					otTableModelRelationship toOneTagAnnotations = new otTableModelRelationship(annotationTable);
					otTableModelRelationship toManyTagAnnotations = new otTableModelRelationship(tagTable);
					// Tag links are many-to-many. Deleting an annotation cascades to its tag
					// links, and deleting a tag nullifies them.
					toOneTagAnnotations.SetToMany(true);
					toManyTagAnnotations.SetToMany(true);
					toOneTagAnnotations.SetInverseRelationship(toManyTagAnnotations);
					toManyTagAnnotations.SetInverseRelationship(toOneTagAnnotations);
					toOneTagAnnotations.SetDestinationTable(tagTable);
					toManyTagAnnotations.SetDestinationTable(annotationTable);

					toOneTagAnnotations.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
					toManyTagAnnotations.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);

					annotationTable.AddRelationship(toOneTagAnnotations);
					tagTable.AddRelationship(toManyTagAnnotations);
					toOneTagAnnotations = null;
					toManyTagAnnotations = null;

					// The created-by and modified-by device links follow the category pattern. An
					// annotation names one device, and a device cannot be deleted while
					// annotations refer to it.
					otTableModelRelationship toOneCreatedDevice = new otTableModelRelationship(annotationTable);
					otTableModelRelationship toManyCreatedDevice = new otTableModelRelationship(deviceTable);
					toOneCreatedDevice.SetToMany(false);
					toManyCreatedDevice.SetToMany(true);
					toOneCreatedDevice.SetInverseRelationship(toManyCreatedDevice);
					toManyCreatedDevice.SetInverseRelationship(toOneCreatedDevice);
					toOneCreatedDevice.SetDestinationTable(deviceTable);
					toManyCreatedDevice.SetDestinationTable(annotationTable);

					toOneCreatedDevice.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
					toManyCreatedDevice.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DENY);
					otString createdColumnName = otString.CreateString("created_user_device_id");
					// Two separate device relationships exist, so each needs its own column name.
					// Without the overrides, the created and modified device links would share one
					// default column.
					toManyCreatedDevice.SetColumnNameOverride(createdColumnName);
					createdColumnName = null;

					annotationTable.AddRelationship(toOneCreatedDevice);
					deviceTable.AddRelationship(toManyCreatedDevice);
					toOneCreatedDevice = null;
					toManyCreatedDevice = null;

					otTableModelRelationship toOneModifiedDevice = new otTableModelRelationship(annotationTable);
					otTableModelRelationship toManyModifiedDevice = new otTableModelRelationship(deviceTable);
					toOneModifiedDevice.SetToMany(false);
					toManyModifiedDevice.SetToMany(true);
					toOneModifiedDevice.SetInverseRelationship(toManyModifiedDevice);
					toManyModifiedDevice.SetInverseRelationship(toOneModifiedDevice);
					toOneModifiedDevice.SetDestinationTable(deviceTable);
					toManyModifiedDevice.SetDestinationTable(annotationTable);

					toOneModifiedDevice.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
					toManyModifiedDevice.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DENY);
					otString modifiedColumnName = otString.CreateString("modified_user_device_id");
					toManyModifiedDevice.SetColumnNameOverride(modifiedColumnName);
					modifiedColumnName = null;

					annotationTable.AddRelationship(toOneModifiedDevice);
					deviceTable.AddRelationship(toManyModifiedDevice);
					toOneModifiedDevice = null;
					toManyModifiedDevice = null;

					// Annotation to highlighter is many-to-one, with the same rules as the
					// category link. Removing an annotation leaves its highlighter alone, and a
					// highlighter in use cannot be deleted.
					otTableModelRelationship toOneHighlighter = new otTableModelRelationship(annotationTable);
					otTableModelRelationship toManyHighlighter = new otTableModelRelationship(highlighterTable);
					toOneHighlighter.SetToMany(false);
					toManyHighlighter.SetToMany(true);
					toOneHighlighter.SetInverseRelationship(toManyHighlighter);
					toManyHighlighter.SetInverseRelationship(toOneHighlighter);
					toOneHighlighter.SetDestinationTable(highlighterTable);
					toManyHighlighter.SetDestinationTable(annotationTable);

					toOneHighlighter.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
					toManyHighlighter.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DENY);

					annotationTable.AddRelationship(toOneHighlighter);
					highlighterTable.AddRelationship(toManyHighlighter);
					toOneHighlighter = null;
					toManyHighlighter = null;

					otTableModelRelationship toOneRawLocation = new otTableModelRelationship(annotationTable);
					otTableModelRelationship toManyRawLocation = new otTableModelRelationship(rawLocationTable);
					// Annotation to raw location is one-to-one, and deleting the annotation
					// cascades to its raw location.
					toOneRawLocation.SetToMany(false);
					toManyRawLocation.SetToMany(false);
					toOneRawLocation.SetInverseRelationship(toManyRawLocation);
					toManyRawLocation.SetInverseRelationship(toOneRawLocation);
					toOneRawLocation.SetDestinationTable(rawLocationTable);
					toManyRawLocation.SetDestinationTable(annotationTable);

					toOneRawLocation.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
					toManyRawLocation.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DENY);

					annotationTable.AddRelationship(toOneRawLocation);
					rawLocationTable.AddRelationship(toManyRawLocation);
					toOneRawLocation = null;
					toManyRawLocation = null;

					// This pair is attached to the raw-location table, not the annotation table.
					// Many raw locations name one named location, and a named location still in
					// use cannot be deleted.
					otTableModelRelationship toOneNamedLocation = new otTableModelRelationship(rawLocationTable);
					otTableModelRelationship toManyNamedLocation = new otTableModelRelationship(namedLocationTable);
					toOneNamedLocation.SetToMany(false);
					toManyNamedLocation.SetToMany(true);
					toOneNamedLocation.SetInverseRelationship(toManyNamedLocation);
					toManyNamedLocation.SetInverseRelationship(toOneNamedLocation);
					toOneNamedLocation.SetDestinationTable(namedLocationTable);
					toManyNamedLocation.SetDestinationTable(rawLocationTable);

					toOneNamedLocation.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
					toManyNamedLocation.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DENY);

					rawLocationTable.AddRelationship(toOneNamedLocation);
					namedLocationTable.AddRelationship(toManyNamedLocation);
					toOneNamedLocation = null;
					toManyNamedLocation = null;

					otTableModelRelationship toOneAnnotationLocations = new otTableModelRelationship(annotationTable);
					otTableModelRelationship toManyAnnotationLocations = new otTableModelRelationship(locationTable);
					// An annotation has many locations, and each location has many version infos.
					// Deletes cascade from annotation to location to version info.
					toOneAnnotationLocations.SetToMany(true);
					toManyAnnotationLocations.SetToMany(false);
					toOneAnnotationLocations.SetInverseRelationship(toManyAnnotationLocations);
					toManyAnnotationLocations.SetInverseRelationship(toOneAnnotationLocations);
					toOneAnnotationLocations.SetDestinationTable(locationTable);
					toManyAnnotationLocations.SetDestinationTable(annotationTable);

					toOneAnnotationLocations.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
					toManyAnnotationLocations.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);

					annotationTable.AddRelationship(toOneAnnotationLocations);
					locationTable.AddRelationship(toManyAnnotationLocations);
					toOneAnnotationLocations = null;
					toManyAnnotationLocations = null;

					otTableModelRelationship toOneAnnotationLocationVersionInfos = new otTableModelRelationship(locationTable);
					otTableModelRelationship toManyAnnotationLocationVersionInfos = new otTableModelRelationship(locationVersionTable);
					toOneAnnotationLocationVersionInfos.SetToMany(true);
					toManyAnnotationLocationVersionInfos.SetToMany(false);
					toOneAnnotationLocationVersionInfos.SetInverseRelationship(toManyAnnotationLocationVersionInfos);
					toManyAnnotationLocationVersionInfos.SetInverseRelationship(toOneAnnotationLocationVersionInfos);
					toOneAnnotationLocationVersionInfos.SetDestinationTable(locationVersionTable);
					toManyAnnotationLocationVersionInfos.SetDestinationTable(locationTable);

					toOneAnnotationLocationVersionInfos.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
					toManyAnnotationLocationVersionInfos.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);

					locationTable.AddRelationship(toOneAnnotationLocationVersionInfos);
					locationVersionTable.AddRelationship(toManyAnnotationLocationVersionInfos);
					toOneAnnotationLocationVersionInfos = null;
					toManyAnnotationLocationVersionInfos = null;

					// Tables are added only after every relationship is wired. Categories, tags,
					// devices, highlighters and named and raw locations come before annotations,
					// and annotations come before their locations and version infos.
					mDataModel.AddTable(categoryTable);
					mDataModel.AddTable(tagTable);
					mDataModel.AddTable(deviceTable);
					mDataModel.AddTable(highlighterTable);
					mDataModel.AddTable(namedLocationTable);
					mDataModel.AddTable(rawLocationTable);
					mDataModel.AddTable(annotationTable);
					mDataModel.AddTable(locationTable);
					mDataModel.AddTable(locationVersionTable);
					mDataModel.AddTable(metaDataTable);
				}
			}
			return otAnnotationManager.mDataModel;
		}

		/// <summary>
		/// Every instance returns the same shared model.
		/// </summary>
		public override otDataModel GetDataModel()
		{
			return otAnnotationManager.DataModel();
		}

		protected virtual bool InitDefaultValues()
		{
			bool success = false;
			otSQLContentValues db_row;
			// Row id 1 is reserved for the root category, with parent -1. GetRootCategory and new
			// annotations rely on that id.
			if (!this.mManagedDataContext.ObjectExistsWithIdInTable(otAnnotation.ANNOTATIONS_ROOT_CATEGORY_ID, otAnnotationCategory.TableName()))
			{
				db_row = new otSQLContentValues();
				db_row.AppendStringValue(otAnnotationCategory.ANNOTATION_CATEGORY_NAME_COL_WCHAR, "Annotations");
				// The root row is inserted with the fixed root id and only a name. The parent id
				// of -1 is then written through the wrapper and saved.
				if (this.mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otAnnotation.ANNOTATIONS_ROOT_CATEGORY_ID, otAnnotationCategory.TableName(), db_row))
				{
					otAnnotationCategory rootCategory = new otAnnotationCategory(otAnnotation.ANNOTATIONS_ROOT_CATEGORY_ID, this);
					rootCategory.SetParentCategoryId(-1L);
					rootCategory.Save();
				}
				else
				{
					// success here actually records failure, which is why the method returns
					// !success.
					success = true;
				}
				db_row = null;

			}
			// The highlighter defaults are checked separately from the root. A store that already
			// has its root but no highlighters still gets the five defaults.
			otArray<otAnnotationHighlighter> existingHighlighters = this.GetHighlighters();
			// The five default highlighters are created only when the table is empty. They use
			// fixed ids 1 to 5 and sort indexes 0 to 4 in creation order.
			if ((existingHighlighters == null) || (existingHighlighters.Length() == 0))
			{
				otSQLContentValues contentsValue;

				//yellow
				contentsValue = new otSQLContentValues();
				contentsValue.AppendStringValue(otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR, otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_0_NAME);
				if (this.mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_0_ID, otAnnotationHighlighter.TableName(), contentsValue))
				{
					// The channels are set one at a time on the wrapper, and Save writes them
					// together. This one stores red 255, green 255 and blue 0, with sort index 0.
					otAnnotationHighlighter highlighter = new otAnnotationHighlighter(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_0_ID, this);

					long red = 255;
					long green = 255;
					long blue = 0;

					highlighter.SetRed(red);
					highlighter.SetGreen(green);
					highlighter.SetBlue(blue);
					highlighter.SetUserSortIndex(0);
					highlighter.Save();

				}
				else
				{
					// A failed insert marks the whole method as failed, but the remaining defaults
					// are still attempted.
					success = true;
				}
				contentsValue = null;

				//pink
				contentsValue = new otSQLContentValues();
				contentsValue.AppendStringValue(otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR, otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_1_NAME);
				if (this.mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_1_ID, otAnnotationHighlighter.TableName(), contentsValue))
				{
					otAnnotationHighlighter highlighter = new otAnnotationHighlighter(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_1_ID, this);

					long red = 255;
					long green = 0;
					long blue = 85;

					highlighter.SetRed(red);
					highlighter.SetGreen(green);
					highlighter.SetBlue(blue);
					highlighter.SetUserSortIndex(1);
					highlighter.Save();

				}
				else
				{
					success = true;
				}
				contentsValue = null;

				//purple
				contentsValue = new otSQLContentValues();
				contentsValue.AppendStringValue(otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR, otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_2_NAME);
				if (this.mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_2_ID, otAnnotationHighlighter.TableName(), contentsValue))
				{
					otAnnotationHighlighter highlighter = new otAnnotationHighlighter(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_2_ID, this);

					long red = 200;
					long green = 0;
					long blue = 255;

					highlighter.SetRed(red);
					highlighter.SetGreen(green);
					highlighter.SetBlue(blue);
					highlighter.SetUserSortIndex(2);
					highlighter.Save();
				}
				else
				{
					success = true;
				}
				contentsValue = null;

				//green
				contentsValue = new otSQLContentValues();
				contentsValue.AppendStringValue(otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR, otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_3_NAME);
				if (this.mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_3_ID, otAnnotationHighlighter.TableName(), contentsValue))
				{
					otAnnotationHighlighter highlighter = new otAnnotationHighlighter(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_3_ID, this);

					long red = 0;
					long green = 255;
					long blue = 0;

					highlighter.SetRed(red);
					highlighter.SetGreen(green);
					highlighter.SetBlue(blue);
					highlighter.SetUserSortIndex(3);
					highlighter.Save();
				}
				else
				{
					success = true;
				}
				contentsValue = null;

				//blue
				contentsValue = new otSQLContentValues();
				contentsValue.AppendStringValue(otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR, otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_4_NAME);
				if (this.mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_4_ID, otAnnotationHighlighter.TableName(), contentsValue))
				{
					otAnnotationHighlighter highlighter = new otAnnotationHighlighter(otAnnotation.ANNOTATIONS_DEFAULT_HIGHLIGHTER_4_ID, this);

					long red = 2;
					long green = 68;
					long blue = 255;

					highlighter.SetRed(red);
					highlighter.SetGreen(green);
					highlighter.SetBlue(blue);
					highlighter.SetUserSortIndex(4);
					highlighter.Save();
				}
				else
				{
					success = true;
				}
				contentsValue = null;
			}

			// For example, if only the pink insert fails, the root and the other four highlighters
			// are still created. success then holds true, and the method returns false.
			return !success;
		}

		protected override bool PrepareDatabaseForFirstUse()
		{
			bool success = false;

			otAutoReleasePool pool = new otAutoReleasePool();

			// Store setup and the extra table are created in one transaction. Default values are
			// added after it ends, because they go through the managed context's own operations.
			this.mManagedDataContext.BeginContextTransaction();

			this.mManagedDataContext.InitPersistentStore();

			//make sure we have a secondary table for annotations. 
			//we used to have one in the product_ids table, and moved it over to our own table, this table can be removed in a future release
			this.CreateAnnotationsForProductIdInvalidTable();

			this.mManagedDataContext.EndContextTransaction();
			// The double negation means this returns true only when InitDefaultValues reports
			// success.
			if (!this.InitDefaultValues())
			{
				success = true;
			}

			return !success;
		}

		// ==================================
		// START otManagedDataManager methods
		// ==================================

		private static int CURRENT_VERSION = 1;

		public override int GetExpectedVersion()
		{
			return otAnnotationManager.CURRENT_VERSION;
		}

		/// <summary>
		/// These predicate strings are each built once by their Get...PredicateString method and
		/// kept for the life of the process.
		/// </summary>
		private static otString UPDATABLE_ANNOTATIONS_PREDICATE_STRING = null;
		private static otString INVALID_ANNOTATIONS_PREDICATE_STRING = null;

		/// <summary>
		/// Both are passed to the base constructor: first the data set name, then the name for
		/// display.
		/// </summary>
		private static string MANAGED_DATA_SET_NAME_WCHAR = "managed_annotations";
		private static string MANAGED_DATA_SET_NAME_FOR_UI_WCHAR = "Annotations";

		/// <summary>
		/// Relocation needs no work for this data set. Both relocation hooks return true and do
		/// nothing else.
		/// </summary>
		public virtual bool PrepareForPersistentStoreRelocation()
		{
			return true;
		}

		public virtual bool PersistentStoreWasRelocated(IStorageFolder folder)
		{
			return true;
		}

		// ==============================
		// END otManagedDataManager methods
		// ==============================

		// ===============================
		// START AnnotationManager Methods
		// ===============================
		/*
		 * Custom remove method because this class adds its own functionality beyond the base remove method.
		 */
		public virtual bool removeExistingManagedAnnotation(otAnnotation annotation)
		{
			bool success = false;

			// The type is read before removal, because the delayed notification carries it after
			// the row is gone.
			long annotationType = annotation.GetAnnotationTypeId();

			if (this.mManagedDataContext != null)
			{
				// The data model's rules cascade this delete to the annotation's tag links, its
				// raw location and its locations. The rules leave its category, devices and
				// highlighter alone.
				success = this.mManagedDataContext.RemoveExistingManagedData(annotation);
			}
			otInt64 ann_data = otInt64.Int64WithValue(annotationType);
			// The notification is posted even when the removal failed or the context was null.
			otNotificationCenter.Instance().PostNotificationDelayed((otObject)annotation, "DeletedAnnotationData", (otObject)ann_data);

			return success;
		}

		/// <summary>
		/// Unlike the highlighter, location and category lookups below, this one does not reject -1
		/// up front. It sends -1 to the existence check like any other id.
		/// </summary>
		public virtual otAnnotation CreateExistingManagedAnnotationHavingId(long iuid)
		{
			otAnnotation annotation = null;
			if ((this.mManagedDataContext != null) && this.mManagedDataContext.ObjectExistsWithIdInTable(iuid, otAnnotation.TableName()))
			{
				annotation = new otAnnotation(iuid, this);
			}
			return annotation;
		}

		/// <summary>
		/// These lookups share one shape. Each rejects -1, requires a context and requires the row
		/// to exist, then wraps the id in an object bound to this manager.
		/// </summary>
		public virtual otAnnotationHighlighter CreateExistingManagedHighlighterHavingId(long iuid)
		{
			otAnnotationHighlighter highlighter = null;
			if ((iuid != -1) && (this.mManagedDataContext != null) && this.mManagedDataContext.ObjectExistsWithIdInTable(iuid, otAnnotationHighlighter.TableName()))
			{
				highlighter = new otAnnotationHighlighter(iuid, this);
			}
			return highlighter;
		}

		public virtual otAnnotationLocation CreateExistingManagedAnnotationLocationHavingId(long iuid)
		{
			otAnnotationLocation loc = null;

			if ((iuid != -1) && (this.mManagedDataContext != null) && this.mManagedDataContext.ObjectExistsWithIdInTable(iuid, otAnnotationLocation.TableName()))
			{
				loc = new otAnnotationLocation(iuid, this);
			}
			return loc;
		}

		public virtual otAnnotationCategory CreateExistingManagedCategoryHavingId(long iuid)
		{
			otAnnotationCategory category = null;
			if ((iuid != -1) && (this.mManagedDataContext != null) && this.mManagedDataContext.ObjectExistsWithIdInTable(iuid, otAnnotationCategory.TableName()))
			{
				category = new otAnnotationCategory(iuid, this);
			}
			return category;
		}

		public virtual otAnnotationCategory CreateNewManagedCategoryHavingNameAndParentId(otString name, long parentId)
		{
			otAnnotationCategory category = null;
			if ((name != null) && (this.mManagedDataContext != null))
			{
				otSQLContentValues contents = new otSQLContentValues();
				contents.AppendStringValue(otAnnotationCategory.ANNOTATION_CATEGORY_NAME_COL_WCHAR, name);

				// The parent id is written as given, with no check that it names an existing
				// category. The root itself uses -1 as its parent.
				contents.AppendInt64Value(otAnnotationCategory.ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR, parentId);

				long categoryId = this.mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otAnnotationCategory.TableName(), contents);
				// Ids of 0 or less mean the insert failed, and then no category object is
				// returned.
				if (categoryId > 0)
				{
					category = new otAnnotationCategory(categoryId, this);
				}
				contents = null;
			}

			return category;
		}

		/// <summary>
		/// No parent id is written, so this call does not place the category under the root or
		/// under any other category.
		/// </summary>
		public virtual otAnnotationCategory CreateNewManagedCategoryHavingName(otString name)
		{
			otAnnotationCategory category = null;

			if ((name != null) && (this.mManagedDataContext != null))
			{
				otSQLContentValues contents = new otSQLContentValues();
				contents.AppendStringValue(otAnnotationCategory.ANNOTATION_CATEGORY_NAME_COL_WCHAR, name);
				long categoryId = this.mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otAnnotationCategory.TableName(), contents);

				if (categoryId > 0)
				{
					category = new otAnnotationCategory(categoryId, this);
				}
				contents = null;
			}

			return category;
		}

		public virtual otAnnotation CreateNewManagedAnnotationHavingTitle(long annotationType, otString title)
		{
			otAnnotation annotation = null;
			// The root category is taken from the singleton before the transaction starts, and the
			// new annotation is linked to it. If row 1 is missing, the root here is null.
			if (this.mManagedDataContext != null)
			{
				//add it to the root category
				otAnnotationCategory root = otAnnotationManager.Instance().GetRootCategory();
				otSQLContentValues contents = new otSQLContentValues();
				if (title == null)
				{
					title = otString.CreateString("Untitled Note");
				}

				// The UTC time is truncated to a whole number when stored. The created and
				// modified dates get the same value, so a new annotation heads
				// GetRecentAnnotationsAsync until another annotation is modified.
				double nowDate = otDevice.Instance().GetUTCTime();

				contents.AppendInt64Value(otAnnotation.ANNOTATION_CREATED_DATE_COL_WCHAR, (long)nowDate);
				contents.AppendInt64Value(otAnnotation.ANNOTATION_MODIFIED_DATE_COL_WCHAR, (long)nowDate);
				contents.AppendInt64Value(otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR, annotationType);
				// 113 is stored as the icon string for every new annotation.
				contents.AppendStringValue(otAnnotation.ANNOTATION_ICON_COL_WCHAR, otString.StringWithInteger(113L));

				// The insert, category link, title and save all run in one transaction, so a
				// partial annotation is not seen outside it.
				this.mManagedDataContext.BeginContextTransaction();
				long annotationId = this.mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otAnnotation.TableName(), contents);

				// An id of 0 or less means the insert failed. The transaction is still closed and
				// null is returned, with no category link and no title written.
				if (annotationId > 0)
				{
					annotation = new otAnnotation(annotationId, this);
					otAnnotationManager.Instance().AssociateManagedDataObjects(annotation, root);
					annotation.SetTitle(title);
					annotation.Save();
				}

				this.mManagedDataContext.EndContextTransaction();
				contents = null;
			}
			return annotation;
		}

		public virtual otAnnotation CreateNewManagedAnnotationHavingTitleAtLocation(long annotationType, otString title, ot_DeprecatedBookLocation startLocation, ot_DeprecatedBookLocation endLocation)
		{
			otAnnotation annotation = null;

			if (this.mManagedDataContext != null)
			{
				// In this creator, unlike the others, the transaction opens before the content
				// values are built. The type, icon and title are set on the wrapper after the
				// insert, not in the inserted row.
				this.mManagedDataContext.BeginContextTransaction();
				otSQLContentValues contents = new otSQLContentValues();

				double nowDate = otDevice.Instance().GetUTCTime();

				contents.AppendInt64Value(otAnnotation.ANNOTATION_CREATED_DATE_COL_WCHAR, (long)nowDate);
				contents.AppendInt64Value(otAnnotation.ANNOTATION_MODIFIED_DATE_COL_WCHAR, (long)nowDate);

				//set the beginning location

				//old annotations tables
				if (startLocation != null)
				{
					// The begin record and offset are written only when the location has a record
					// offset. The doc id and its version are each written only when positive, and
					// anything skipped is left out of the insert.
					if (startLocation.HasRecordOffset())
					{
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR, startLocation.GetAbsoluteRecord());
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_OFFSET_BEGIN_COL_WCHAR, startLocation.GetAbsoluteOffset());

						if (startLocation.Get_DeprecatedDocId() > 0)
						{
							contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_DOCID_COL_WCHAR, startLocation.Get_DeprecatedDocId());
						}
						if (startLocation.GetTimestamp() > 0)
						{
							contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_DOCID_VERSION_COL_WCHAR, startLocation.GetTimestamp());
						}
					}
					// Book, chapter and verse are written together whenever the book is positive,
					// even if chapter or verse is 0.
					if (startLocation.GetBook() > 0)
					{
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_BOOK_BEGIN_COL_WCHAR, startLocation.GetBook());
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_CHAPTER_BEGIN_COL_WCHAR, startLocation.GetChapter());
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_VERSE_BEGIN_COL_WCHAR, startLocation.GetVerse());
					}
					if (startLocation.GetUserCategory() > 0)
					{
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_DOC_TYPE_COL_WCHAR, startLocation.GetUserCategory());
					}
				}

				//set the ending location

				//old locations system
				if (endLocation != null)
				{
					// The end location mirrors the start, but it writes no doc id, version or
					// category.
					if (endLocation.HasRecordOffset())
					{
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_RECORD_END_COL_WCHAR, endLocation.GetAbsoluteRecord());
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_OFFSET_END_COL_WCHAR, endLocation.GetAbsoluteOffset());
					}
					if (endLocation.GetBook() > 0)
					{
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_BOOK_END_COL_WCHAR, endLocation.GetBook());
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_CHAPTER_END_COL_WCHAR, endLocation.GetChapter());
						contents.AppendInt64Value(otAnnotation.ANNOTATION_DEPRECATED_VERSE_END_COL_WCHAR, endLocation.GetVerse());
					}
				}

				long annotationId = this.mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otAnnotation.TableName(), contents);

				if (annotationId > 0)
				{
					annotation = new otAnnotation(annotationId, this);
					otAnnotationManager.Instance().AssociateManagedDataObjects(annotation, otAnnotationManager.Instance().GetRootCategory());

					annotation.SetAnnotationTypeId(annotationType);
					// StringWithFormat renders 113 as text, which is the same icon value that
					// CreateNewManagedAnnotationHavingTitle stores.
					otString iconIndex = otString.StringWithFormat("%1$d", 113);
					annotation.SetIconString(iconIndex);
					annotation.SetTitle(title);

					annotation.Save();
				}
				contents = null;
				this.mManagedDataContext.EndContextTransaction();
			}

			return annotation;
		}

		public virtual otAnnotation CreateNewManagedAnnotationAsRibbonFromLocationToLocationHavingTitle(otDocumentLocation fromLocation, otDocumentLocation toLocation, otString title)
		{
			otAnnotation annotation = null;
			if (this.mManagedDataContext != null)
			{
				//add it to the root category
				otAnnotationCategory root = otAnnotationManager.Instance().GetRootCategory();
				double nowDate = otDevice.Instance().GetUTCTime();
				otSQLContentValues contents = new otSQLContentValues();
				contents.AppendInt64Value(otAnnotation.ANNOTATION_CREATED_DATE_COL_WCHAR, (long)nowDate);
				contents.AppendInt64Value(otAnnotation.ANNOTATION_MODIFIED_DATE_COL_WCHAR, (long)nowDate);
				// 4096 marks a ribbon. GetRibbonForWebTextView searches for this exact value.
				contents.AppendInt64Value(otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR, otAnnotation.ANNOTATIONS_RIBBON_TYPE_ID);

				this.mManagedDataContext.BeginContextTransaction();
				// Ribbons get no icon value, unlike notes and highlights. The location setter
				// below receives true, as it does when highlights, notes and bookmarks are
				// created. AnnotationUpdated passes false when the updater moves a location.
				long annotationId = this.mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otAnnotation.TableName(), contents);

				if (annotationId > 0)
				{
					annotation = new otAnnotation(annotationId, this);
					otAnnotationManager.Instance().AssociateManagedDataObjects(annotation, root);
					annotation.SetTitle(title);
					annotation.SetLocationAsDocumentLocation(fromLocation, toLocation, true);
					annotation.Save();
				}
				this.mManagedDataContext.EndContextTransaction();
				contents = null;
			}
			return annotation;
		}

		public virtual otAnnotationUserTag CreateNewManagedUserTagHavingName(otString tagName)
		{
			otAnnotationUserTag userTag = null;
			if (this.mManagedDataContext != null)
			{
				otSQLContentValues contents = new otSQLContentValues();
				// The insert runs without first checking for an existing tag with the same name.
				contents.AppendStringValue(otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR, tagName);
				long tagId = this.mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otAnnotationUserTag.TableName(), contents);
				contents = null;
				if (tagId > 0)
				{
					userTag = new otAnnotationUserTag(tagId, this);
				}
			}
			return userTag;
		}

		public virtual otAnnotationLocation CreateNewManagedAnnotationLocationWithId(long iuid)
		{
			otAnnotationLocation annotationLocation = null;

			if (this.mManagedDataContext != null)
			{
				//Check if the row already exists, and undelete it if necessary
				if (this.mManagedDataContext.ObjectExistsWithIdInTable(iuid, otAnnotationLocation.TableName(), true))
				{
					otManagedData managedData = new otManagedData(iuid, otAnnotationLocation.TableName(), this.mManagedDataContext);
					if (this.mManagedDataContext.UndeleteExistingManagedData(managedData))
					{
						annotationLocation = new otAnnotationLocation(iuid, this);
					}
					managedData = null;
				}
				//or create a new row
				else if (this.mManagedDataContext.CreateNewManagedDataWithIdInTable(iuid, otAnnotationLocation.TableName()))
				{
					annotationLocation = new otAnnotationLocation(iuid, this);
				}
			}
			return annotationLocation;
		}

		public virtual otAnnotationUserTag CreateExistingManagedUserTagHavingId(long iuid)
		{
			otAnnotationUserTag userTag = null;
			if ((this.mManagedDataContext != null) && this.mManagedDataContext.ObjectExistsWithIdInTable(iuid, otAnnotationUserTag.TableName()))
			{
				userTag = new otAnnotationUserTag(iuid, this);
			}
			return userTag;
		}

		/// <summary>
		/// The tags of annotations (type mask 273) in the verse range are collected without
		/// duplicates, in order of first appearance. A maxHits of 0 or less means no limit. hasMore
		/// is set to 1 only when one more distinct tag was found beyond the limit. The result is
		/// null when no annotations were found.
		/// </summary>
		public virtual otArray<otAnnotationUserTag> getTagsForContentInVerseRange(otVerseLocation start, otVerseLocation end, int maxHits, otInt64 hasMore)
		{
			if (hasMore != null)
			{
				hasMore.SetValue(0);
			}

			otMutableArray<otAnnotationUserTag> resultTags = null;

			//get annotations
			otArray<otAnnotation> annotations = this.GetAnnotationsForBCVLocations(otAnnotation.ANNOTATIONS_ALL_TYPE_ID, start, end);
			// Because end is passed, GetAnnotationsForBCVLocations splits the range and returns
			// each annotation once. Annotations of every type in the mask are included, not only
			// those that carry tags.
			if ((annotations != null) && (annotations.Length() > 0))
			{
				bool limitReached = false;
				resultTags = new otMutableArray<otAnnotationUserTag>();

				for (int a = 0; !limitReached && (a < annotations.Length()); a++)
				{
					otAnnotation annotation = annotations.GetAt(a);

					//get tags
					otArray<otAnnotationUserTag> tags = annotation.GetTags();
					if ((tags != null))
					{
						//unique additions to resulting data
						int tagslength = tags.Length();
						for (int b = 0; !limitReached && (b < tagslength); b++)
						{
							otAnnotationUserTag tag = tags.GetAt(b);
							bool shouldAddTag = true;

							//check to see if selected tag is already in the result set
							int resultslength = resultTags.Length();
							// Duplicates are found by a linear scan of the results by object id.
							// The cost grows with the number of tags times the number already
							// collected.
							for (int c = 0; c < resultslength; c++)
							{
								otAnnotationUserTag resultTag = resultTags.GetAt(c);
								if (tag.GetObjectId() == resultTag.GetObjectId())
								{
									shouldAddTag = false;
									break;
								}
							}

							//add if it's not there, and we're not at our max results
							if (shouldAddTag)
							{
								// The limit is checked only when a new distinct tag turns up. For
								// example, with maxHits 2 and tags A, B, A, C, tags A and B are
								// added and the second A is skipped. C then sets hasMore to 1 and
								// ends both loops.
								if ((maxHits > 0) && (resultTags.Length() >= maxHits))
								{
									if (hasMore != null)
									{
										hasMore.SetValue(1);
									}

									limitReached = true;
									break;
								}
								resultTags.Append(tag);
							}
						}
					}
				}
			}
			return resultTags;
		}

		/// <summary>
		/// A null highlighter or a missing context gives false. Otherwise the result is the
		/// context's removal result.
		/// </summary>
		public virtual bool RemoveHighlighter(otAnnotationHighlighter highlighter)
		{
			bool success = false;
			if ((this.mManagedDataContext != null) && (highlighter != null))
			{
				success = this.mManagedDataContext.RemoveExistingManagedData(highlighter);
			}
			return success;
		}

		public virtual otAnnotationHighlighter CreateNewManagedHighlighterHavingTitle(otString title)
		{
			otAnnotationHighlighter highlighter = null;
			otSQLContentValues contents = new otSQLContentValues();
			// title must not be null, and the context must be set. New highlighters have only blue
			// set to 0, and the other colour channels are left at their defaults.
			contents.AppendStringValue(otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR, title.ToPlatformString());
			long annotationHighlightId = this.mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otAnnotationHighlighter.TableName(), contents);
			contents = null;

			if (annotationHighlightId > 0)
			{
				highlighter = new otAnnotationHighlighter(annotationHighlightId, this);
				highlighter.SetBlue(0);
				highlighter.Save();
			}
			return highlighter;
		}

		public static otAnnotationManager Instance()
		{
			lock (otAnnotationManager.mInstanceLock)
			{
				// All setup happens inside the lock. A second caller therefore waits until sync
				// registration and the updater loop are done before it receives the instance.
				if (otAnnotationManager.mInstance == null)
				{
					otAnnotationManager.mInstance = new otAnnotationManager();
					// The sync registration depends on reader setting 1294, which defaults to
					// true. The updater task starts exactly once, with the singleton.
					otAnnotationManager.mInstance.InitContextManager(false, true);

					if (otReaderSettings.Instance().GetBoolForId(1294, true))
					{
						// Registering also sets this manager as the sync client's row-cleanup
						// delegate, so FixupSyncRowItem trims incoming location phrases.
						otAnnotationManager.mInstance.RegisterAsSyncable(otManagedDataManager.SYNC_PRIORITY_VERY_HIGH);
					}

					//annotation updater
					otAnnotationManager.mUpdaterTask = new otAnnotationUpdaterTask();
					// The loop started here handles the items queued through QueueScanItem. Later
					// Instance calls reuse it for as long as the singleton lives.
					otAnnotationManager.mUpdaterTask.StartServiceLoop();
				}
			}

			return otAnnotationManager.mInstance;
		}

		public static void FinalizeInstance()
		{
			// After teardown the field is cleared, so the next Instance call builds a new manager
			// and a new updater task.
			lock (otAnnotationManager.mInstanceLock)
			{
				if (otAnnotationManager.mInstance != null)
				{
					otAnnotationManager.mInstance.FinalizeManager();
					otAnnotationManager.mInstance = null;
				}
			}
		}

		public override void RegisterAsSyncable(int priority)
		{
			// The delegate is set after base registration. If GetSyncClient still returns null, no
			// delegate is set and incoming location phrases are not trimmed.
			base.RegisterAsSyncable(priority);

			otGenericSyncClient syncClient = this.GetSyncClient();
			syncClient?.SetSyncRowItemCleanupDelegate(this);
		}

		/// <summary>
		/// The predicate is cached after the first build without locking, so concurrent first calls
		/// may each build it, which is harmless. It expects three bound arguments in order: docid,
		/// docid version, and the ribbon-invalid value.
		/// </summary>
		public static otString GetUpdatableAnnotationsPredicateString()
		{
			if (otAnnotationManager.UPDATABLE_ANNOTATIONS_PREDICATE_STRING == null)
			{
				otMutableString annString = otMutableString.CreateMutableString();
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR);
				// It matches annotations with a record and offset for the given doc whose version
				// is missing or older, and whose invalid flag differs from the given value. A NULL
				// flag counts as differing.
				annString.Append(" > '0' AND ");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_OFFSET_BEGIN_COL_WCHAR);
				annString.Append(" != '-1' AND ");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_DOCID_COL_WCHAR);
				annString.Append(" = ? AND (");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_DOCID_VERSION_COL_WCHAR);
				annString.Append(" IS NULL OR ");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_DOCID_VERSION_COL_WCHAR);
				annString.Append(" < ?) AND (");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_WCHAR);
				annString.Append(" <> ? OR ");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_WCHAR);
				annString.Append(" IS NULL)");
				// For example, with the column names written as begin, offset, docid, version and
				// invalid, the cached string reads: begin > '0' AND offset != '-1' AND docid = ?
				// AND (version IS NULL OR version < ?) AND (invalid <> ? OR invalid IS NULL).
				otAnnotationManager.UPDATABLE_ANNOTATIONS_PREDICATE_STRING = annString.ToOTString();
			}
			return otAnnotationManager.UPDATABLE_ANNOTATIONS_PREDICATE_STRING;
		}

		/// <summary>
		/// This predicate is built and cached in the same unlocked way as the updatable one. Its
		/// three bound arguments are again the doc id, the version and the flag value, in that
		/// order.
		/// </summary>
		public static otString GetInvalidAnnotationsPredicateString()
		{
			if (otAnnotationManager.INVALID_ANNOTATIONS_PREDICATE_STRING == null)
			{
				otMutableString annString = otMutableString.CreateMutableString();
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR);
				annString.Append(" > '0' AND ");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_OFFSET_BEGIN_COL_WCHAR);
				annString.Append(" != '-1' AND ");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_DOCID_COL_WCHAR);
				annString.Append(" = ? AND ");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_DOCID_VERSION_COL_WCHAR);
				// Unlike the updatable predicate, this requires a non-null older version and an
				// invalid flag equal to the argument.
				annString.Append(" < ? AND ");
				annString.Append(otAnnotation.ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_WCHAR);
				annString.Append(" == ? ");
				otAnnotationManager.INVALID_ANNOTATIONS_PREDICATE_STRING = annString.ToOTString();
			}
			return otAnnotationManager.INVALID_ANNOTATIONS_PREDICATE_STRING;
		}

		public virtual void ClearAllAnnotationsInvalidFlag()
		{
			otAutoReleasePool pool = new otAutoReleasePool();
			otMutableString annString = otMutableString.CreateMutableString();
			annString.Append("UPDATE ");
			annString.Append(otAnnotation.ANNOTATION_TABLE_NAME_WCHAR);
			annString.Append(" SET ");
			annString.Append(otAnnotation.ANNOTATION_DEPRECATED_INVALID_RECOVERY_COL_WCHAR);
			annString.Append(" = NULL");

			// The update runs through the raw accessor in its own SQL transaction, not through the
			// managed context. It sets the invalid-recovery column of every annotation row to
			// NULL. The updatable predicate treats a NULL flag as differing, so cleared rows can
			// match it again.
			this.mManagedDataContext.GetAccessor().BeginSQLTransaction();
			this.mManagedDataContext.GetAccessor().ExecuteSQLStatement(annString.ToOTString());
			this.mManagedDataContext.GetAccessor().EndSQLTransaction();
			annString = null;
		}

		public virtual otArray<otAnnotationUserTag> GetTagsMatchingText(otString text)
		{
			otMutableArray<otAnnotationUserTag> tags = null;
			if (this.GetManagedDataContext() != null)
			{
				// Tag rows are read from section 0 of the controller, sorted by name.
				otFetchController controller = new otFetchController(this, otAnnotationUserTag.TableName());

				otMutableArray<otString> array = new otMutableArray<otString>();
				otString col = otString.CreateString(otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR);
				array.Append(col);
				controller.SetSortDescriptors(array);
				array = null;
				col = null;

				otMutableString stmt = otMutableString.CreateMutableString("lower(");
				stmt.Append(otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR);
				// This is a case-insensitive exact match, with double quotes doubled so the text
				// stays inside the SQL string literal.
				stmt.Append(") = lower(\"");
				stmt.Append(((string)text)?.Replace("\"", "\"\""));
				stmt.Append("\")");

				otFetchPredicate predicate = new otFetchPredicate(stmt, null);
				controller.SetPredicate(predicate);
				predicate = null;

				controller.ReloadData();

				// The result is null, not empty, when nothing matches.
				for (int a = controller.GetTotalRowsInSection(0), b = 0; b < a; b++)
				{
					otAnnotationUserTag tag = new otAnnotationUserTag(controller.GetManagedDataIDAt(0, b).GetValue(), this);
					if (tags == null)
					{
						tags = new otMutableArray<otAnnotationUserTag>();
					}

					tags.Append(tag);
					tag = null;
				}

				controller = null;
			}
			return tags;
		}

		public virtual otArray<otAnnotationUserTag> GetTagsFromText(otString text, bool onlyAllowPrefix)
		{
			otMutableArray<otAnnotationUserTag> tags = null;
			if (this.GetManagedDataContext() != null)
			{
				otFetchController controller = new otFetchController(this, otAnnotationUserTag.TableName());

				otMutableArray<otString> array = new otMutableArray<otString>();
				otString col = otString.CreateString(otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR);
				array.Append(col);
				controller.SetSortDescriptors(array);
				array = null;
				col = null;

				otMutableString stmt = otMutableString.CreateMutableString("lower(");
				stmt.Append(otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR);
				stmt.Append(") LIKE lower(\"");
				// With onlyAllowPrefix, the text must start the name. Otherwise it may appear
				// anywhere. % and _ in the text still act as wildcards.
				if (!onlyAllowPrefix)
				{
					stmt.Append("%");
				}
				stmt.Append(((string)text)?.Replace("\"", "\"\""));
				// For example, for "ab" the predicate is lower(name) LIKE lower("%ab%"), and with
				// onlyAllowPrefix it is lower(name) LIKE lower("ab%"). "abc" matches both, while
				// "cab" matches only the first.
				stmt.Append("%\")");

				otFetchPredicate predicate = new otFetchPredicate(stmt, null);
				controller.SetPredicate(predicate);
				predicate = null;

				controller.ReloadData();

				for (int a = controller.GetTotalRowsInSection(0), b = 0; b < a; b++)
				{
					otAnnotationUserTag tag = new otAnnotationUserTag(controller.GetManagedDataIDAt(0, b).GetValue(), this);
					if (tags == null)
					{
						tags = new otMutableArray<otAnnotationUserTag>();
					}

					tags.Append(tag);
					tag = null;
				}

				controller = null;
			}
			return tags;
		}

		//Annotation Updater
		//We keep track of Annotations as they're being used and when the product id doesn't match the location
		//Then requests the annotation be changed to match it's new location
		public virtual void RequestFullAnnotationUpdateScan()
		{
			// A single queue item of type SCAN_TYPE_ALL covers everything. The sync-finished
			// notification queues a different item for the same scope, of type
			// SCAN_TYPE_ANNOTATION.
			otAnnotationUpdaterQueueItem scanItem = new otAnnotationUpdaterQueueItem(otAnnotationUpdaterQueueItem.SCAN_TYPE_ALL, otAnnotationUpdaterQueueItem.SCAN_EVERYTHING_OF_TYPE);
			otAnnotationManager.mUpdaterTask.QueueScanItem(scanItem);
			scanItem = null;
		}

		public virtual void RequestAnnotationUpdateForAnnotation(otAnnotation annotation)
		{
			if (annotation != null)
			{
				// Only the object id goes into the queue item.
				otAnnotationUpdaterQueueItem scanItem = new otAnnotationUpdaterQueueItem(otAnnotationUpdaterQueueItem.SCAN_TYPE_ANNOTATION, annotation.GetObjectId());
				otAnnotationManager.mUpdaterTask.QueueScanItem(scanItem);
				scanItem = null;
			}
		}

		/// <summary>
		/// Disable, pause and resume all forward to the one static updater task, so they affect
		/// every manager instance.
		/// </summary>
		public virtual void DisableUpdater()
		{
			otAnnotationManager.mUpdaterTask.Disable();
		}

		public virtual bool IsUpdaterEnabled()
		{
			return otAnnotationManager.mUpdaterTask.IsEnabled();
		}

		public virtual void PauseUpdater()
		{
			otAnnotationManager.mUpdaterTask.RequestPause();
		}

		public virtual void PauseUpdaterAndWait()
		{
			otAnnotationManager.mUpdaterTask.RequestPauseAndWait();
		}

		public virtual void ResumeUpdater()
		{
			otAnnotationManager.mUpdaterTask.Resume();
		}

		//This returns Annotations that match the string the user typed in by looking up TagNames and AnnotationText
		public virtual otArray<otAnnotation> GetAnnotationsMatchingWordOrPhrase(otString text, bool includeTags)
		{
			// The result is never null, unlike most finders here. Matches from the tag, title and
			// content passes are merged with unique adds, so an annotation found by two passes
			// appears once.
			otMutableArray<otAnnotation> results = new otMutableArray<otAnnotation>();
			if (this.GetManagedDataContext() != null)
			{
				if (includeTags)
				{
					// Tag matches here are exact and case-insensitive. Title matches are
					// substrings of any annotation type, but content matches are limited to type
					// 1.
					otArray<otAnnotationUserTag> tags = this.GetTagsMatchingText(text);
					if (tags != null)
					{
						for (int i = tags.Length(), n = 0; n < i; n++)
						{
							otAnnotationUserTag tag = tags.GetAt(n);
							otArray<otAnnotation> annotations = this.GetAnnotationsTaggedWithTag(tag);
							results.AddUniqueObjectsFromArray(annotations);
						}
					}
				}

				otFetchController controller;
				otFetchPredicate predicate;
				int count;

				// The text is escaped once and reused for both LIKE predicates. Any % and _ in it
				// still act as wildcards.
				string escapedText = ((string)text)?.Replace("\"", "\"\"");

				controller = new otFetchController(this, otAnnotation.TableName());
				otMutableString titleString = otMutableString.CreateMutableString("lower(");
				titleString.Append(otAnnotation.ANNOTATION_TITLE_COL_WCHAR);
				titleString.Append(") LIKE lower(\"%");
				titleString.Append(escapedText);
				titleString.Append("%\")");
				predicate = new otFetchPredicate(titleString, null);
				controller.SetPredicate(predicate);
				predicate = null;
				// The controller is reused. Setting the content predicate and reloading replaces
				// the title rows, which have already been copied out, before the rows are read
				// again.
				controller.ReloadData();

				count = controller.GetTotalRowsInSection(0);
				for (int i = 0; i < count; i++)
				{
					otAnnotation annotation = new otAnnotation(controller.GetManagedDataIDAt(0, i).GetValue(), this);
					results.AddUniqueObject(annotation);
					annotation = null;
				}

				otMutableString contentString = otMutableString.CreateMutableString("lower(");
				contentString.Append(otAnnotation.ANNOTATION_CONTENT_COL_WCHAR);
				contentString.Append(") LIKE lower(\"%");
				contentString.Append(escapedText);
				contentString.Append("%\") AND ");
				contentString.Append(otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR);
				contentString.Append("=");
				contentString.AppendInt32(1);
				// For example, for "grace" the predicate reads lower(content) LIKE
				// lower("%grace%") AND type=1, using the real column names.
				predicate = new otFetchPredicate(contentString, null);
				controller.SetPredicate(predicate);
				predicate = null;
				controller.ReloadData();
				count = controller.GetTotalRowsInSection(0);
				for (int i = 0; i < count; i++)
				{
					otAnnotation annotation = new otAnnotation(controller.GetManagedDataIDAt(0, i).GetValue(), this);
					results.AddUniqueObject(annotation);
					annotation = null;
				}

				controller = null;

			}
			return results;
		}

		public virtual otArray<otAnnotation> GetAnnotationsTaggedWithWord(otString word)
		{
			otArray<otAnnotation> results = null;
			otAnnotationUserTag tag = null;

			otFetchRequest searchRequest = new otFetchRequest();

			otString tableName = otString.CreateString(otAnnotationUserTag.USER_TAG_TABLE_NAME_WCHAR);
			searchRequest.SetTableName(tableName);

			// Only tags with no user entity are searched, and only the first one that still exists
			// is used.
			otMutableString predicateString = otMutableString.CreateMutableString(otAnnotationUserTag.USER_TAG_USER_ENTITY_ID_COL_WCHAR);
			predicateString.Append(" IS NULL AND lower(");
			predicateString.Append(otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR);
			predicateString.Append(") == lower(\"");
			predicateString.Append(((string)word)?.Replace("\"", "\"\""));
			predicateString.Append("\")");
			otFetchPredicate predicate = new otFetchPredicate(predicateString, null);
			searchRequest.SetPredicate(predicate);
			predicate = null;

			// The context comes from the singleton, while any matching tag is wrapped with this
			// instance.
			otManagedDataContext managedData = otAnnotationManager.Instance().GetManagedDataContext();

			if (managedData != null)
			{
				otArray<otInt64> tagIds = managedData.PerformFetchRequest(searchRequest);
				if (tagIds != null)
				{
					bool foundTag = false;
					// No sort is set on the request. When several tags share the name, the first
					// live id in fetch order wins.
					for (int i = tagIds.Length(), n = 0; !foundTag && (n < i); n++)
					{
						otInt64 tagId = tagIds.GetAt(n);
						if ((tagId != null) && managedData.ObjectExistsWithIdInTable(tagId.GetValue(), tableName))
						{
							tag = new otAnnotationUserTag(tagId.GetValue(), this);
							foundTag = true;
						}
					}
				}
			}

			tableName = null;
			searchRequest = null;

			if (tag != null)
			{
				results = this.GetAnnotationsTaggedWithTag(tag);
				tag = null;
			}

			// Null when no tag matched or when the matched tag has no annotations.
			return results;
		}

		public virtual otArray<otAnnotation> GetAnnotationsTaggedWithEntity(RCEntity entity)
		{
			otMutableArray<otAnnotation> results = null;
			// entity must not be null. The result is null when no tag has annotations.
			otArray<otAnnotationUserTag> tags = entity.GetUserTagsForEntity();
			if (tags != null)
			{
				for (int a = tags.Length(), b = 0; b < a; b++)
				{
					otAnnotationUserTag tag = tags.GetAt(b);

					otArray<otAnnotation> annotations = this.GetAnnotationsTaggedWithTag(tag);
					if (annotations != null)
					{
						if (results == null)
						{
							results = new otMutableArray<otAnnotation>();
						}
						// An annotation that carries several of the entity's tags appears only
						// once.
						results.AddUniqueObjectsFromArray(annotations);
					}
				}
			}
			return results;
		}

		public virtual otArray<otAnnotation> GetAnnotationsTaggedWithTag(otAnnotationUserTag tag)
		{
			otMutableArray<otAnnotation> results = null;

			otFetchRequest searchRequest = new otFetchRequest();
			// The mapping table and column names are built before they are read below.
			otAnnotation.BuildAnnotationsToTagMappingTableStrings();
			searchRequest.SetTableName(otAnnotation.ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME);

			// The tag id is bound as an argument rather than formatted into the SQL.
			otMutableString predicateString = otMutableString.CreateMutableString(otAnnotation.MAPPING_TO_TAGS_COLUMN_NAME);
			predicateString.Append(" = ? ");

			otSQLArgs predicateArgs = new otSQLArgs();
			predicateArgs.AddInt64(tag.GetObjectId());

			otFetchPredicate predicate = new otFetchPredicate(predicateString, predicateArgs);

			searchRequest.SetPredicate(predicate);
			predicate = null;
			predicateArgs = null;

			otManagedDataContext managedData = this.GetManagedDataContext();

			if (managedData != null)
			{
				// The fetch returns mapping-row ids, not annotation ids. Each mapping row is
				// loaded and its annotation column is read before the annotation is wrapped.
				otArray<otInt64> annotationMappingIds = managedData.PerformFetchRequest(searchRequest);
				if (annotationMappingIds != null)
				{
					int len = annotationMappingIds.Length();
					for (int a = 0; a < len; a++)
					{
						otInt64 mappingId = annotationMappingIds.GetAt(a);
						if (mappingId != null)
						{
							otManagedData managedMappingData = managedData.CreateExistingManagedDataHavingIdInTable(mappingId.GetValue(), otAnnotation.ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME, this);
							if (managedMappingData != null)
							{
								long annotationIuid = managedMappingData.getInt64AtColumnNamed(otAnnotation.MAPPING_TO_ANNOTATIONS_COLUMN_NAME);
								otAnnotation managedAnnotation = this.CreateExistingManagedAnnotationHavingId(annotationIuid);
								if (managedAnnotation != null)
								{
									if (results == null)
									{
										results = new otMutableArray<otAnnotation>();
									}
									// Results keep the order of the mapping rows and are appended
									// without removing duplicates.
									results.Append(managedAnnotation);
								}
								managedAnnotation = null;
							}
							managedMappingData = null;
						}
					}
				}
			}

			searchRequest = null;
			return results;
		}

		/// <summary>
		/// This is the single-verse form: with no end, there is no range splitting and duplicates
		/// are not removed.
		/// </summary>
		public virtual otArray<otAnnotation> GetAnnotationsForBCVLocation(long typeFlag, otVerseLocation loc)
		{
			return this.GetAnnotationsForBCVLocations(typeFlag, loc, null);
		}

		public virtual otArray<otAnnotation> GetAnnotationsForBCVLocations(long typeFlag, otVerseLocation start, otVerseLocation end)
		{
			otMutableArray<otAnnotation> results = new otMutableArray<otAnnotation>();

			// When an end is given, the span is split into contiguous verse ranges using the verse
			// data of the start's product, falling back to KJV. Each range is queried separately,
			// and ids are de-duplicated because one annotation can span several ranges.
			if (end != null)
			{
				// start must not be null on this path, because its product picks the verse data
				// used for splitting.
				long productId = start.GetProductId();
				otBibleInfo bookInfo = null;

				otEPubResource epubResource = otLibrary.Instance().GetMainEPubFromProductId(productId);
				if (epubResource != null)
				{
					bookInfo = epubResource.GetVerseData();
				}
				if (bookInfo == null)
				{
					bookInfo = otKJVBibleInfo.GetInstance();
				}

				// Each returned range is passed to GetDataForBCVRange with its own start and end
				// verse.
				otArray<otLocationRange> verseRanges = bookInfo.GetContiguousVerseRangesInRange(start, end);
				otMutableArray<otInt64> alreadyQueried = new otMutableArray<otInt64>();
				// The ranges are queried in order. A later range adds only annotations that no
				// earlier range returned.
				for (int i = 0; i < verseRanges.Length(); i++)
				{
					otLocationRange range = verseRanges.GetAt(i);
					otVerseLocation startLoc = range.GetStartLocation().GetVerseLocation();
					otVerseLocation endLoc = range.GetEndLocation().GetVerseLocation();
					otArray<otSQLRow> rangeAnnotationRows = this.GetDataForBCVRange(typeFlag, startLoc, endLoc);
					if (rangeAnnotationRows != null)
					{
						int rowCount = rangeAnnotationRows.Length();
						for (int j = 0; j < rowCount; j++)
						{
							long annotationId = rangeAnnotationRows.GetAt(j).GetValueAsIntegerForColumnAtIndex(0);
							otInt64 savedId = new otInt64(annotationId);
							if (!alreadyQueried.ContainsObject(savedId))
							{
								otAnnotation annotation = new otAnnotation(annotationId, this);
								results.Append(annotation);
								annotation = null;
								alreadyQueried.Append(savedId);
							}
							savedId = null;
						}
					}
				}
				alreadyQueried = null;

			}
			else
			{
				// When no end is given, the single-verse query runs without de-duplication. An
				// annotation with two locations covering that verse can therefore appear twice.
				otArray<otSQLRow> annRows = this.GetDataForBCVRange(typeFlag, start, end);
				if (annRows != null)
				{
					int lenTmp = annRows.Length();
					for (int a = 0; a < lenTmp; a++)
					{
						otAnnotation annotation = new otAnnotation(annRows.GetAt(a).GetValueAsIntegerForColumnAtIndex(0), this);
						results.Append(annotation);
						annotation = null;
					}
				}
			}

			return results;
		}

		/// <summary>
		/// There is one entry per matching location row, not per annotation. An annotation with
		/// several locations in the range therefore appears several times. The list is empty, never
		/// null, when nothing matches.
		/// </summary>
		public virtual otArray<otAnnotationLocation> GetManagedLocationsForBCVRange(long typeFlag, otVerseLocation start, otVerseLocation end)
		{

			otMutableArray<otAnnotationLocation> locArray = null;
			otArray<otSQLRow> dataRows = this.GetDataForBCVRange(typeFlag, start, end);
			locArray = new otMutableArray<otAnnotationLocation>();
			if (dataRows != null)
			{
				for (int i = dataRows.Length(), n = 0; n < i; n++)
				{
					// Column 1 of GetDataForBCVRange is the location id.
					otAnnotationLocation ourLocation = new otAnnotationLocation(dataRows.GetAt(n).GetValueAsIntegerForColumnAtIndex(1), this);
					locArray.Append(ourLocation);
					ourLocation = null;
				}
			}
			return locArray;
		}

		public virtual otArray<otSQLRow> GetDataForBCVRange(long typeFlag, otVerseLocation start, otVerseLocation end)
		{
			if (start == null)
			{
				throw new otArgumentNullException(nameof(start));
			}

			if (end == null)
			{
				end = start;
			}

			// A location matches when it begins at or before the end verse and ends at or after
			// the start verse. Verses are compared by book, then chapter, then verse.
			int bookStart = start.GetBook();
			int chapterStart = start.GetChapter(), verseStart = start.GetVerse();

			int bookEnd = end.GetBook();
			int chapterEnd = end.GetChapter(), verseEnd = end.GetVerse();

			// Chapter values 220, 221, 222 and 224, and book values 220 to 222, are folded to 0 so
			// they sort before every real chapter or book. Chapter 224 is folded but book 224 is
			// not.
			if (chapterStart == 220 || chapterStart == 221 || chapterStart == 222 || chapterStart == 224)
			{
				chapterStart = 0;
			}
			if (chapterEnd == 220 || chapterEnd == 221 || chapterEnd == 222 || chapterEnd == 224)
			{
				chapterEnd = 0;
			}
			if (bookStart == 220 || bookStart == 221 || bookStart == 222)
			{
				bookStart = 0;
			}
			if (bookEnd == 220 || bookEnd == 221 || bookEnd == 222)
			{
				bookEnd = 0;
			}

			// When the start book is 230, 231 or 232, the range starts at chapter 0, verse 0 of
			// the end book, so the query covers the whole of that book from its beginning.
			if ((bookStart == 230) || (bookStart == 232) || (bookStart == 231))
			{
				bookStart = bookEnd;
				chapterStart = 0;
				verseStart = 0;
			}

			// When the end book is 230, 231 or 232, the end book is replaced by the start book.
			// This branch assigns the start chapter and verse, not the end ones, so the end
			// chapter and verse stay as passed in.
			if (bookEnd == 231 || bookEnd == 232 || bookEnd == 230)
			{
				bookEnd = bookStart;
				chapterStart = 199;
				verseStart = 199;
			}

			// Only location rows whose block-hash column is NULL take part, which leaves out the
			// rows GetDataForWordRange matches by hash. For example, a query from 1:2:5 to 1:3:1
			// matches a location from 1:2:10 to 1:2:12, but not one that ends at 1:2:4. Rows come
			// back newest-modified first.
			otSyncDataAccessor accessor = this.mManagedDataContext.GetAccessor();

			//our where clause is in 2 parts, first that the annotation falls within one of the 2 ranges
			//then that the annotation is applicable to the current document
			otString command =
				otString.StringWithFormat("         SELECT %1$@.id AS annotationId, locs.id AS locationId         FROM %2$@ AS locs         JOIN %3$@ ON %4$@_id = %5$@.id         WHERE         locs.%6$@ IS NULL AND         (locs.%7$@ < %8$d         OR (locs.%9$@ = %10$d AND locs.%11$@ < %12$d)         OR (locs.%13$@ = %14$d AND locs.%15$@ = %16$d AND locs.%17$@ <= %18$d))             AND         (locs.%19$@ > %20$d         OR (locs.%21$@ = %22$d AND locs.%23$@ > %24$d)         OR (locs.%25$@ = %26$d AND locs.%27$@ = %28$d AND locs.%29$@ >= %30$d))             AND (%31$@ & %32$lld) != 0 ORDER BY %33$@.%34$@ DESC", (otAnnotation.TableName()).ToPlatformString(), (otAnnotationLocation.TableName()).ToPlatformString(), (otAnnotation.TableName()).ToPlatformString(), otString.StringWithSingularFormOfWord(otAnnotation.TableName()).ToPlatformString(), (otAnnotation.TableName()).ToPlatformString(), otAnnotationLocation.BLOCK_HASH_COL, otAnnotationLocation.BOOK_BEGIN_COL, bookEnd, otAnnotationLocation.BOOK_BEGIN_COL, bookEnd, otAnnotationLocation.CHAPTER_BEGIN_COL, chapterEnd, otAnnotationLocation.BOOK_BEGIN_COL, bookEnd, otAnnotationLocation.CHAPTER_BEGIN_COL, chapterEnd, otAnnotationLocation.VERSE_BEGIN_COL, verseEnd, otAnnotationLocation.BOOK_END_COL, bookStart, otAnnotationLocation.BOOK_END_COL, bookStart, otAnnotationLocation.CHAPTER_END_COL, chapterStart, otAnnotationLocation.BOOK_END_COL, bookStart, otAnnotationLocation.CHAPTER_END_COL, chapterStart, otAnnotationLocation.VERSE_END_COL, verseStart, otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR, typeFlag, otAnnotation.TableName().ToPlatformString(), otAnnotation.ANNOTATION_MODIFIED_DATE_COL_WCHAR);
			// Column 0 holds the annotation id and column 1 the location id. Callers read both by
			// index, so the SELECT order must not change.
			return accessor.GetDatabase().CreateRowsArrayFromQueryNonVirtualized(command, null);
		}

		public virtual otArray<otAnnotation> GetAnnotationsForWordLocation(long typeFlag, otEPubWordLocation loc)
		{
			return this.GetAnnotationsForWordLocations(typeFlag, loc, null);
		}

		/// <summary>
		/// Rows are reduced to one per annotation id, keeping the first. The word query has no
		/// ORDER BY, so the order is whatever the database returns. The result is empty rather than
		/// null when nothing matches.
		/// </summary>
		public virtual otArray<otAnnotation> GetAnnotationsForWordLocations(long typeFlag, otEPubWordLocation start, otEPubWordLocation end)
		{
			otMutableArray<otAnnotation> retArray = null;

			otArray<otSQLRow> locationAnnotationRows = this.GetDataForWordRange(typeFlag, start, end);
			retArray = new otMutableArray<otAnnotation>();
			otMutableArray<otInt64> uniqueIds = new otMutableArray<otInt64>();
			if (locationAnnotationRows != null)
			{
				for (int i = locationAnnotationRows.Length(), n = 0; n < i; n++)
				{
					long annotationId = locationAnnotationRows.GetAt(n).GetValueAsIntegerForColumnAtIndex(0);
					otInt64 savedId = new otInt64(annotationId);
					// A new wrapper is made for each row, and ContainsObject compares it with the
					// ids already seen.
					if (!uniqueIds.ContainsObject(savedId))
					{
						uniqueIds.Append(savedId);
						otAnnotation annotation = new otAnnotation(annotationId, this);
						retArray.Append(annotation);
						annotation = null;
					}
					savedId = null;
				}
			}
			uniqueIds = null;
			return retArray;
		}

		/// <summary>
		/// There is one entry per location row, with the location id read from column 1.
		/// </summary>
		public virtual otArray<otAnnotationLocation> GetManagedLocationsForWordRange(long typeFlag, otEPubWordLocation start, otEPubWordLocation end)
		{
			otMutableArray<otAnnotationLocation> locArray = null;

			otArray<otSQLRow> dataRows = this.GetDataForWordRange(typeFlag, start, end);
			locArray = new otMutableArray<otAnnotationLocation>();
			if (dataRows != null)
			{
				for (int i = dataRows.Length(), n = 0; n < i; n++)
				{
					otAnnotationLocation location = new otAnnotationLocation(dataRows.GetAt(n).GetValueAsIntegerForColumnAtIndex(1), this);
					locArray.Append(location);
					location = null;
				}
			}

			return locArray;
		}

		public virtual otArray<otSQLRow> GetDataForWordRange(long typeFlag, otEPubWordLocation start, otEPubWordLocation end)
		{
			otArray<otSQLRow> retArray = null;

			if (start == null)
			{
				throw new otArgumentNullException(nameof(start));
			}

			if (end == null)
			{
				end = start;
			}

			long blockIdStart = start.GetBlockId();
			long wordIndexStart = start.GetWordCountInBlock();

			long blockIdEnd = end.GetBlockId();
			long wordIndexEnd = end.GetWordCountInBlock();

			string annTable = otString.StringWithSingularFormOfWord(otAnnotation.TableName()).ToPlatformString();
			string col = otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR;
			string col1 = otAnnotationLocation.BLOCK_HASH_COL;
			string col2 = otAnnotationLocation.PRODUCT_ID_COL;

			// Only the start's product id is used, both for the product filter and for looking up
			// every block in the range.
			long prodId = start.GetProductId();

			// The leading '+' on the product id column disables SQLite's index use for that term,
			// so the planner prefers another index. The statement is left open at the block-hash
			// column, and one of the branches below completes it.
			otMutableString commandString = otMutableString.CreateMutableStringWithFormat("SELECT annots.id, locs.id                                                                                      FROM %1$@ AS locs JOIN %2$@ AS annots ON locs.%3$@_id == annots.id                                                                                      WHERE (annots.%4$@ & %5$lld) != 0                                                                                          AND +locs.%6$@ == %7$lld                                                                                          AND locs.%8$@", otAnnotationLocation.TableName().ToPlatformString(), otAnnotation.TableName().ToPlatformString(), annTable, col, typeFlag, col2, prodId, col1);
			// When start and end are in one block, the query matches that block's hash only. Word
			// indexes are not compared, so every annotation anywhere in the block matches.
			if (blockIdStart == blockIdEnd)
			{
				otEPubBlockElement block = otEPubBlockElement.GetBlockForDoc(prodId, blockIdStart);
				if (block != null)
				{
					commandString.AppendFormat(" == '%1$@'", block.GetWordHash().ToPlatformString());
				}
				else
				{
					otLogger.Instance().LogWarning(otStringExtensions.PrintF("Could not find block for block id %1$lld in product %2$lld", blockIdStart, prodId));
					// An empty command means no query is run and the method returns null, not an
					// empty array.
					commandString.Clear();
				}
			}
			else if (blockIdStart < blockIdEnd)
			{
				// For example, for start block 4 and end block 6 with all three found, the clause
				// lists the quoted word hashes of blocks 4, 5 and 6, separated by commas.
				commandString.Append(" IN (");
				bool appended = false;
				// Block ids are walked inclusively from start to end, and missing blocks are
				// skipped. If none of them resolve, this produces "IN ()".
				for (long n = blockIdStart; n <= blockIdEnd; n++)
				{
					otEPubBlockElement block = otEPubBlockElement.GetBlockForDoc(prodId, n);
					if (block != null)
					{
						if (appended)
						{
							commandString.Append(',');
						}
						commandString.AppendFormat("'%1$@'", block.GetWordHash().ToPlatformString());
						appended = true;
					}
				}
				commandString.Append(")");
			}
			else
			{
				// A reversed range (start block after end block) yields null without querying.
				commandString.Clear();
			}

			// A cleared command means no query runs and the method returns null. Otherwise each
			// row holds the annotation id in column 0 and the location id in column 1.
			if (commandString.Length() > 0)
			{
				retArray = this.mManagedDataContext.GetAccessor().GetDatabase().CreateRowsArrayFromQueryNonVirtualized(commandString.ToOTString(), null);
			}
			commandString = null;
			return retArray;
		}

		/// <summary>
		/// The count is recursive: annotations directly in the category, plus those of every
		/// subcategory found through the parent column. For example, a category with two
		/// annotations and one child holding three gives 5.
		/// </summary>
		public virtual int GetTotalAnnotationsInCategory(otAnnotationCategory category)
		{
			int count = 0;

			if (category != null)
			{
				otFetchRequest request = new otFetchRequest();
				request.SetTableName(otAnnotationCategory.TableName());

				otMutableString predicate = otMutableString.CreateMutableString(otAnnotationCategory.ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR);
				predicate.Append(" = ?");
				otSQLArgs args = new otSQLArgs();
				args.AddInt64(category.GetObjectId());
				otFetchPredicate fetchPredicate = new otFetchPredicate(predicate, args);
				request.SetPredicate(fetchPredicate);
				// Each subcategory id is checked for existence before the count recurses into it.
				otArray<otInt64> categories = this.mManagedDataContext.PerformFetchRequest(request);
				args = null;
				fetchPredicate = null;
				request = null;

				if (categories != null)
				{
					for (int len = categories.Length(), n = 0; n < len; n++)
					{
						otInt64 intId = categories.GetAt(n);
						if (intId != null)
						{
							otAnnotationCategory savedCategory = this.CreateExistingManagedCategoryHavingId(intId.GetValue());
							if (savedCategory != null)
							{
								// The child's total is added before this category's own
								// annotations are counted.
								count += this.GetTotalAnnotationsInCategory(savedCategory);
							}
							savedCategory = null;
						}
					}
				}

				request = new otFetchRequest();
				request.SetTableName(otAnnotation.TableName());

				otMutableString pp = otMutableString.CreateMutableString(otAnnotation.GetCategoryMappingColumnName());
				pp.Append(" = ?");
				args = new otSQLArgs();
				args.AddInt64(category.GetObjectId());
				fetchPredicate = new otFetchPredicate(pp, args);
				request.SetPredicate(fetchPredicate);
				// The categories variable is reused here for annotation ids, and only its length
				// is read.
				categories = this.mManagedDataContext.PerformFetchRequest(request);

				if (categories != null)
				{
					count += categories.Length();
				}
				args = null;
				fetchPredicate = null;
				request = null;
			}

			return count;
		}

		/// <summary>
		/// The check is word-based by default, because verseBased is passed as false.
		/// </summary>
		public virtual bool IsLocationHighlighted(otDocumentLocation startLocation, otDocumentLocation endLocation, otDocument doc)
		{
			return this.IsLocationHighlighted(startLocation, endLocation, doc, false);
		}

		public virtual bool IsLocationHighlighted(otDocumentLocation startLocation, otDocumentLocation endLocation, otDocument doc, bool verseBased)
		{
			return this.GetHighlightForRange(startLocation, endLocation, doc, verseBased) != null;
		}

		public virtual otAnnotation GetHighlightForRange(otDocumentLocation startLocation, otDocumentLocation endLocation, otDocument doc, bool verseBased)
		{
			otAnnotation ann = null;

			otString sql = null;
			string highTable = otAnnotation.TableName().ToPlatformString();
			string locTable = otAnnotationLocation.TableName().ToPlatformString();
			string blockCol = otAnnotationLocation.BLOCK_HASH_COL;
			string wbCol = otAnnotationLocation.WORD_INDEX_BEGIN_COL;
			string weCol = otAnnotationLocation.WORD_INDEX_END_COL;
			string typeCol = otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR;
			long typeRef = otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID;
			// idCol is the annotation's foreign-key column in the locations table, taken from the
			// mapping strings for the pair of tables.
			string idCol = GetMappingTableStringsForTables(otAnnotation.TableName(), otAnnotationLocation.TableName()).GetLeftMappingColName().ToPlatformString();
			if (verseBased)
			{
				string vbCol = otAnnotationLocation.VERSE_BEGIN_COL;
				string veCol = otAnnotationLocation.VERSE_END_COL;
				string cbCol = otAnnotationLocation.CHAPTER_BEGIN_COL;
				string ceCol = otAnnotationLocation.CHAPTER_END_COL;
				string bbCol = otAnnotationLocation.BOOK_BEGIN_COL;
				string beCol = otAnnotationLocation.BOOK_END_COL;

				if (endLocation == null)
				{
					endLocation = startLocation;
				}

				// startLocation must not be null. A null end falls back to the start only on this
				// verse path, because the word path reads endLocation directly.
				otVerseLocation startVerseLocation = startLocation.GetVerseLocation();
				otVerseLocation endVerseLocation = endLocation.GetVerseLocation();

				int verseBegin = startVerseLocation.GetVerse();
				int chapBegin = startVerseLocation.GetChapter();
				int bookBegin = startVerseLocation.GetBook();

				int verseEnd = endVerseLocation.GetVerse();
				int chapEnd = endVerseLocation.GetChapter();
				int bookEnd = endVerseLocation.GetBook();

				// A verse highlight matches only when one of its locations begins exactly at the
				// start verse, one ends exactly at the end verse, and no location begins after the
				// end or ends before the start. This means an exact match, not an overlap.
				otMutableString str = otMutableString.CreateMutableStringWithFormat("SELECT id FROM %1$@ WHERE %2$@ & %3$lli != 0 AND EXISTS (SELECT * FROM %4$@ WHERE %5$@ = %6$@.id", highTable, typeCol, typeRef, locTable, idCol, highTable);
				// For example, take a highlight whose only location runs from book 1, chapter 3,
				// verse 1 to verse 4. It matches a query for 1:3:1 to 1:3:4, but not one for 1:3:2
				// to 1:3:4, because none of its locations begins at verse 2.
				str.AppendFormat(" AND %1$@ = %2$i", bbCol, bookBegin);
				str.AppendFormat(" AND %1$@ = %2$i", cbCol, chapBegin);
				str.AppendFormat(" AND %1$@ = %2$i)", vbCol, verseBegin);

				str.AppendFormat(" AND EXISTS (SELECT * FROM %1$@ WHERE %2$@ = %3$@.id AND %4$@ = %5$i", locTable, idCol, highTable, beCol, bookEnd);
				str.AppendFormat(" AND %1$@ = %2$i", ceCol, chapEnd);
				str.AppendFormat(" AND %1$@ = %2$i)", veCol, verseEnd);

				str.AppendFormat(" AND NOT EXISTS (SELECT * FROM %1$@ WHERE %2$@ = %3$@.id", locTable, idCol, highTable);
				str.AppendFormat(" AND (%1$@ > %2$i OR (%3$@ = %4$i AND %5$@ > %6$i) OR (%7$@ = %8$i AND %9$@ = %10$i AND %11$@ > %12$i)))", bbCol, bookEnd, bbCol, bookEnd, cbCol, chapEnd, bbCol, bookEnd, cbCol, chapEnd, vbCol, verseEnd);

				str.AppendFormat(" AND NOT EXISTS (SELECT * FROM %1$@ WHERE %2$@ = %3$@.id", locTable, idCol, highTable);
				str.AppendFormat(" AND (%1$@ < %2$i OR (%3$@ = %4$i AND %5$@ < %6$i) OR (%7$@ = %8$i AND %9$@ = %10$i AND %11$@ < %12$i)))", beCol, bookBegin, beCol, bookBegin, ceCol, chapBegin, beCol, bookBegin, ceCol, chapBegin, veCol, verseBegin);
				sql = str.ToOTString();
				str = null;
			}
			else
			{
				otEPubWordLocation startWordLocation = startLocation.GetWordLocation();
				otEPubWordLocation endWordLocation = endLocation.GetWordLocation();

				long blockStart = startWordLocation.GetBlockId();
				long wordStart = startWordLocation.GetWordCountInBlock();

				long blockEnd = endWordLocation.GetBlockId();
				long wordEnd = endWordLocation.GetWordCountInBlock();

				string startBlockHash = startWordLocation.GetBlockHash().ToPlatformString();

				// Within a single block, the block hash and both word indexes must match exactly.
				if (blockStart == blockEnd)
				{
					// For example, a selection in one block from word 5 to word 9 matches a
					// highlight with a location in that block that begins at word 5 and ends at
					// word 9. It matches nothing wider or narrower.
					sql = otString.StringWithFormat("SELECT id FROM %1$@ WHERE %2$@ & %3$lli != 0 AND EXISTS (SELECT * FROM %4$@ WHERE %5$@ = %6$@.id AND %7$@ = '%8$@' AND %9$@ = %10$lli AND %11$@ = %12$lli)", highTable, typeCol, typeRef, locTable, idCol, highTable, blockCol, startBlockHash, wbCol, wordStart, weCol, wordEnd);
				}
				else
				{
					// Across blocks, the query matches the start word in the start block and the
					// end word in the end block. It rejects highlights that also touch the block
					// just before or just after, so larger highlights that merely contain the
					// selection do not count. doc must be non-null on this path.
					otEPubBlockIndex idx = null;
					otEPubBlockElement prevBlock = null;
					otEPubBlockElement endBlock = null;
					otEPubBlockElement nextBlock = null;

					// The neighbouring blocks come from the block index of the document's main
					// resource. A selection that starts at the first block or ends at the last has
					// no neighbour on that side, and the exclusion for that side is left out.
					idx = doc.GetMainEPubResource().GetBlockIndex();
					otEPubBlockElement startBlock = idx.GetBlockWithHash(startWordLocation.GetBlockHash().ToOTString());
					endBlock = idx.GetBlockWithHash(endWordLocation.GetBlockHash().ToOTString());

					nextBlock = idx.GetNextBlock(endBlock);
					prevBlock = idx.GetPreviousBlock(startBlock);

					string endBlockHash = endWordLocation.GetBlockHash().ToPlatformString();
					otMutableString ms = otMutableString.CreateMutableStringWithFormat("SELECT id FROM %1$@ WHERE %2$@ & %3$lli != 0", highTable, typeCol, typeRef);
					ms.AppendFormat(" AND EXISTS (SELECT * FROM %1$@ WHERE %2$@ = %3$@.id AND %4$@ = '%5$@' AND %6$@ = %7$lli)", locTable, idCol, highTable, blockCol, startBlockHash, wbCol, wordStart);
					ms.AppendFormat(" AND EXISTS (SELECT * FROM %1$@ WHERE %2$@ = %3$@.id AND %4$@ = '%5$@' AND %6$@ = %7$lli)", locTable, idCol, highTable, blockCol, endBlockHash, weCol, wordEnd);

					//exclude edge blocks from matches
					if (prevBlock != null)
					{
						string block = prevBlock.GetWordHash().ToPlatformString();
						ms.AppendFormat(" AND NOT EXISTS (SELECT * FROM %1$@ WHERE %2$@ = %3$@.id AND %4$@ = '%5$@')", locTable, idCol, highTable, blockCol, block);
					}
					if (nextBlock != null)
					{
						string block = nextBlock.GetWordHash().ToPlatformString();
						ms.AppendFormat(" AND NOT EXISTS (SELECT * FROM %1$@ WHERE %2$@ = %3$@.id AND %4$@ = '%5$@')", locTable, idCol, highTable, blockCol, block);
					}
					sql = ms.ToOTString();
					ms = null;
				}
			}

			// Only the first row is used. If several highlights match, which one is returned
			// depends on the query's row order.
			ISQLCursor cursor = this.GetManagedDataContext().GetAccessor().CreateCursorFromQuery(sql);

			if ((cursor != null) && cursor.First())
			{
				//queried the id alone, lets cache all relevant fields to prevent context thrashing if queried later
				long annId = cursor.GetInt64AtCol(0);
				// Rows still present but flagged deleted by the sync layer are not returned.
				if (!this.GetManagedDataContext().IsObjectWithIdInTableDeleted(annId, otAnnotation.TableName()))
				{
					ann = new otAnnotation(annId, this);
				}
			}

			cursor = null;

			return ann;
		}

		public virtual bool RemoveAllHighlightsAtLocation(otDocumentLocation location)
		{
			bool failed = false;
			if (this.mManagedDataContext != null)
			{
				this.mManagedDataContext.BeginContextTransaction();

				// Only verse-based highlights on the location's single verse are removed.
				// Word-based ones are handled by RemoveAllHighlightsWithinLocationRange.
				otArray<otAnnotation> highlights = this.GetAnnotationsForBCVLocations(otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID, location.GetVerseLocation(), location.GetVerseLocation());

				// Start and end are the same verse, so the verse query goes through range
				// splitting and each highlight appears once. location must not be null.
				if (highlights != null)
				{
					int len = highlights.Length();
					for (int a = 0; a < len; a++)
					{
						otAnnotation ann = highlights.GetAt(a);
						if (ann != null)
						{
							// Each removal posts its own delayed deletion notification while the
							// outer transaction is still open.
							this.removeExistingManagedAnnotation(ann);
						}
						else
						{
							failed = true;
						}
					}
				}

				this.mManagedDataContext.EndContextTransaction();
			}
			// failed is set only for null entries in the result. The removal result of each
			// annotation does not change the return value.
			return !failed;
		}

		/// <summary>
		/// Word-based highlights are removed first, in one transaction, and then verse-based ones
		/// at the start verse only, in a second. Word matching works on whole blocks, so every
		/// highlight with a location in those blocks is removed. The verse step still runs when the
		/// word step was skipped because end was null.
		/// </summary>
		public virtual bool RemoveAllHighlightsWithinLocationRange(otDocumentLocation startLocation, otDocumentLocation endLocation, otDocument doc)
		{
			bool failed = false;
			if ((startLocation != null) && (endLocation != null) && (this.mManagedDataContext != null))
			{
				this.mManagedDataContext.BeginContextTransaction();

				otArray<otAnnotation> highlights = this.GetAnnotationsForWordLocations(otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID, startLocation.GetWordLocation(), endLocation.GetWordLocation());

				if (highlights != null)
				{
					int len = highlights.Length();
					for (int a = 0; a < len; a++)
					{
						otAnnotation ann = highlights.GetAt(a);
						if (ann != null)
						{
							this.removeExistingManagedAnnotation(ann);
						}
						else
						{
							failed = true;
						}
					}
				}

				this.mManagedDataContext.EndContextTransaction();
			}
			else
			{
				failed = true;
			}

			//delete verse based highlights
			if ((startLocation != null) && (startLocation.GetVerseLocation() != null))
			{
				// This call opens its own transaction after the word-based one has closed.
				this.RemoveAllHighlightsAtLocation(startLocation);
			}

			return !failed;
		}

		public virtual void RemoveHighlightAtLocation(otDocumentLocation startLocation, otDocumentLocation endLocation, otDocument doc, bool verseBased)
		{
			// At most one highlight is removed: the first exact match that GetHighlightForRange
			// finds.
			otAnnotation annHigh = this.GetHighlightForRange(startLocation, endLocation, doc, verseBased);
			if (annHigh != null)
			{
				this.removeExistingManagedAnnotation(annHigh);
			}
		}

		public virtual otAnnotation AddHighlightForTextSelectionWithTitleInReferencingDocument(otDocumentLocation textSelectionStart, otDocumentLocation textSelectionEnd, otString title, otAnnotationHighlighter highlighter, otDocument referencingDocument)
		{
			// The "AddedAnnotationData" notification is posted even when annotation is null.
			otAnnotation annotation = null;

			if ((this.mManagedDataContext != null) && (textSelectionStart != null) && (textSelectionEnd != null))
			{
				this.mManagedDataContext.BeginContextTransaction();

				otLibrary library = otLibrary.Instance();
				// The document is looked up only for the title fallback. The annotation itself
				// does not store it.
				otDocument describedDocument = referencingDocument;
				if ((library != null) && (describedDocument == null))
				{
					describedDocument = library.GetDocumentFromProductId(textSelectionStart.GetProductId());
				}

				//create a default title if we were given a null title
				if ((title == null) || (title.Length() == 0))
				{
					//try to generate a title from the selected text location
					otVerseLocation verseLocation = textSelectionStart.CreateVerseLocation();
					// A title is generated only when the given one is null or empty. The fallbacks
					// are the start's verse reference, then the document title, then "Highlight".
					if (verseLocation != null)
					{
						title = verseLocation.GetFormattedString().ToOTString();
					}

					//if that didn't work, fall back on either the book name or a generic title
					if (title == null)
					{
						if (describedDocument != null)
						{
							title = describedDocument.GetTitle();
						}
						else
						{
							title = otString.CreateString("Highlight");
						}
					}
				}
				// 16 is the highlight type, and highlight queries elsewhere test this bit.
				annotation = this.CreateNewManagedAnnotationHavingTitle(otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID, title);
				// CreateNewManagedAnnotationHavingTitle opens and closes its own transaction
				// inside this outer pair. The location and highlighter are written before the
				// outer pair closes.
				if (annotation != null)
				{
					// A null highlighter is passed on as given.
					annotation.SetLocationAsDocumentLocation(textSelectionStart, textSelectionEnd, true);
					annotation.SetHighlighter(highlighter);
					annotation.Save();
				}
				this.mManagedDataContext.EndContextTransaction();
			}

			// The sender is this manager, and the data is the new annotation, or null when nothing
			// was created.
			otNotificationCenter.Instance().PostNotification((otObject)this, "AddedAnnotationData", annotation);

			return annotation;
		}

		public virtual otAnnotation AddBCVHighlightAtLocationWithTitleAndHighlighterInReferencingDocument(otVerseLocation startLocation, otVerseLocation endLocation, otString title, otAnnotationHighlighter highlighter, otDocument referencingDocument)
		{
			otAnnotation annotation = null;

			// The transaction is opened even when startLocation is null. In that case nothing is
			// created, and null is posted and returned.
			if (this.mManagedDataContext != null)
			{
				this.mManagedDataContext.BeginContextTransaction();

				if (startLocation != null)
				{
					otLibrary library = otLibrary.Instance();
					otDocument describedDocument = referencingDocument;
					if ((library != null) && (describedDocument == null))
					{
						describedDocument = library.GetDocumentFromProductId(startLocation.GetProductId());
					}

					//create a default title if we were given a null title
					if ((title == null) || (title.Length() == 0))
					{
						//try to generate a title from the selected text location
						title = startLocation.GetFormattedString().ToOTString();

						//if that didn't work, fall back on either the book name or a generic title
						if (title == null)
						{
							if (describedDocument != null)
							{
								title = describedDocument.GetTitle();
							}
							else
							{
								title = otString.StringWithWChars("Highlight");
							}
						}
					}
					annotation = this.CreateNewManagedAnnotationHavingTitle(otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID, title);
					if (annotation != null)
					{
						// endLocation may be null and is passed to SetLocationAsVerseLocation as
						// given.
						annotation.SetLocationAsVerseLocation(startLocation, endLocation);
						annotation.SetHighlighter(highlighter);
						annotation.Save();
					}
				}
				this.mManagedDataContext.EndContextTransaction();
			}

			otNotificationCenter.Instance().PostNotification((otObject)this, "AddedAnnotationData", annotation);

			return annotation;
		}

		public virtual otAnnotation AddBookmarkAtLocationWithTitleInReferencingDocument(otDocumentLocation startLocation, otDocumentLocation endLocation, otString title, otAnnotationCategory parentCategory, otDocument referencingDocument)
		{
			otAnnotation annotation = null;

			if ((startLocation != null) && (this.mManagedDataContext != null))
			{
				this.mManagedDataContext.BeginContextTransaction();

				otLibrary library = otLibrary.Instance();
				otDocument describedDocument = referencingDocument;
				if ((library != null) && (describedDocument == null))
				{
					describedDocument = library.GetDocumentFromProductId(startLocation.GetProductId());
				}

				//create a default title if we were given a null title
				if ((title == null) || (title.Length() == 0))
				{
					//try to generate a title from the selected text location
					otVerseLocation verseLocation = startLocation.CreateVerseLocation();
					if (verseLocation != null)
					{
						title = verseLocation.GetFormattedString().ToOTString();
					}
					verseLocation = null;

					//if that didn't work, fall back on either the book name or a generic title
					if (title == null)
					{
						if (describedDocument != null)
						{
							title = describedDocument.GetTitle();
						}
						else
						{
							// The last fallback is the localized text for
							// "ann_type_name_bookmark", resolved through the IoC container.
							title = otString.StringWithWChars(IoC.Get<core.melreTor.ILocalization>().Localize("ann_type_name_bookmark"));
						}
					}
				}
				// 256 is the bookmark type. No "AddedAnnotationData" notification is posted for
				// bookmarks.
				annotation = this.CreateNewManagedAnnotationHavingTitle(otAnnotation.ANNOTATIONS_BOOKMARK_TYPE_ID, title);
				if (annotation != null)
				{
					if (parentCategory != null)
					{
						// When a parent category is given, the annotation is added to it after it
						// has been created in the root.
						parentCategory.AddManagedAnnotation(annotation);
					}
					annotation.SetLocationAsDocumentLocation(startLocation, endLocation, true);
				}

				this.mManagedDataContext.EndContextTransaction();
			}

			return annotation;
		}

		public virtual otAnnotation AddNoteForTextSelectionWithTitleInReferencingDocument(otDocumentLocation textSelectionStart, otDocumentLocation textSelectionEnd, otString title, otDocument referencingDocument)
		{
			// This path mirrors the highlight path, with "Note" as the last title fallback and no
			// highlighter.
			otAnnotation annotation = null;

			if ((this.mManagedDataContext != null) && (textSelectionStart != null) && (textSelectionEnd != null))
			{
				this.mManagedDataContext.BeginContextTransaction();

				otLibrary library = otLibrary.Instance();
				otDocument describedDocument = referencingDocument;
				if ((library != null) && (describedDocument == null))
				{
					describedDocument = library.GetDocumentFromProductId(textSelectionStart.GetProductId());
				}

				//create a default title if we were given a null title
				if ((title == null) || (title.Length() == 0))
				{
					//try to generate a title from the selected text location
					otVerseLocation verseLocation = textSelectionStart.CreateVerseLocation();
					if (verseLocation != null)
					{
						title = verseLocation.GetFormattedString().ToOTString();
					}
					verseLocation = null;

					//if that didn't work, fall back on either the book name or a generic title
					if (title == null)
					{
						if (describedDocument != null)
						{
							title = describedDocument.GetTitle();
						}
						else
						{
							title = otString.CreateString("Note");
						}
					}
				}
				annotation = this.CreateNewManagedAnnotationHavingTitle(otAnnotation.ANNOTATIONS_NOTE_TYPE_ID, title);
				if (annotation != null)
				{
					annotation.SetLocationAsDocumentLocation(textSelectionStart, textSelectionEnd, true);
				}
				this.mManagedDataContext.EndContextTransaction();
			}
			otNotificationCenter.Instance().PostNotification((otObject)this, "AddedAnnotationData", annotation);
			return annotation;
		}

		public virtual otAnnotation AddNoteAt(otVerseLocation startLocation, otVerseLocation endLocation)
		{
			otAnnotation annotation = null;
			if ((startLocation != null) && (this.mManagedDataContext != null))
			{
				this.mManagedDataContext.BeginContextTransaction();

				// The title comes from the start verse. The localized "annotations_new_note" text
				// is used only when that conversion gives null.
				otString title = startLocation.GetFormattedString().ToOTString();
				if (title == null)
				{
					title = otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("annotations_new_note"));
				}
				// annotation is used without a null check, so a failed insert throws before
				// EndContextTransaction runs.
				annotation = this.CreateNewManagedAnnotationHavingTitle(otAnnotation.ANNOTATIONS_NOTE_TYPE_ID, title);
				// endLocation may be null and is passed on unchanged.
				annotation.SetLocationAsVerseLocation(startLocation, endLocation);
				this.mManagedDataContext.EndContextTransaction();
			}
			otNotificationCenter.Instance().PostNotification((otObject)this, "AddedAnnotationData", annotation);

			return annotation;
		}

		public virtual otAnnotationCategory GetRootCategory()
		{
			lock (this.mLock)
			{
				// The root is cached only once row 1 exists. Until then, every call queries again
				// and returns null.
				if ((this.mRootCategory == null) && (this.mManagedDataContext != null) && this.mManagedDataContext.ObjectExistsWithIdInTable(otAnnotation.ANNOTATIONS_ROOT_CATEGORY_ID, otAnnotationCategory.TableName()))
				{
					this.mRootCategory = new otAnnotationCategory(otAnnotation.ANNOTATIONS_ROOT_CATEGORY_ID, this);
				}
			}

			return this.mRootCategory;
		}

		public virtual otArray<otAnnotationHighlighter> GetHighlighters()
		{
			otMutableArray<otAnnotationHighlighter> retArray = null;

			//ignore all flags since we actually usually want flagged items
			otFetchRequest request = new otFetchRequest(otAnnotationHighlighter.TableName());

			// The sort index orders the results, so the five defaults come back in order 0 to 4
			// unless their indexes change.
			otMutableArray<otString> sortOrder = new otMutableArray<otString>();
			sortOrder.Append(otString.StringWithWChars(otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_USER_SORT_INDEX_COL_WCHAR));
			request.SetSortDescriptors(sortOrder);
			sortOrder = null;

			this.mManagedDataContext.BeginContextTransaction();

			otArray<otInt64> ids = this.mManagedDataContext.PerformFetchRequest(request);

			if (ids != null)
			{
				for (int i = ids.Length(), n = 0; n < i; n++)
				{
					otInt64 currID = ids.GetAt(n);
					// Each id is checked again for existence, and any row that fails the check is
					// dropped.
					if ((currID != null) && this.mManagedDataContext.ObjectExistsWithIdInTable(currID.GetValue(), otAnnotationHighlighter.TableName()))
					{
						otAnnotationHighlighter highlighter = new otAnnotationHighlighter(currID.GetValue(), this);
						if (retArray == null)
						{
							retArray = new otMutableArray<otAnnotationHighlighter>();
						}
						retArray.Append(highlighter);
						highlighter = null;
					}
				}
			}

			this.mManagedDataContext.EndContextTransaction();

			request = null;

			// The result is null rather than empty when no highlighters exist, and
			// InitDefaultValues depends on that to seed the table.
			return retArray;
		}

		public virtual otArray<otAnnotationUserTag> GetTags()
		{
			// The result is never null. The loop walks every section of the controller, not just
			// section 0.
			otMutableArray<otAnnotationUserTag> results = new otMutableArray<otAnnotationUserTag>();
			otFetchController controller = new otFetchController(this, otAnnotationUserTag.TableName());
			otMutableArray<otString> array = new otMutableArray<otString>();
			otString col = otString.CreateString(otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR);
			array.Append(col);
			controller.SetSortDescriptors(array);
			array = null;
			col = null;

			controller.ReloadData();
			for (int sections = controller.GetTotalSections(), n = 0; n < sections; n++)
			{
				for (int rows = controller.GetTotalRowsInSection(n), r = 0; r < rows; r++)
				{
					otInt64 id = controller.GetManagedDataIDAt(n, r);
					if (id != null)
					{
						otAnnotationUserTag userTag = new otAnnotationUserTag(id.GetValue(), this);
						results.Append(userTag);
						userTag = null;
					}
				}
			}
			controller = null;
			return results;
		}

		public virtual long GetNumberOfAnnotationsOfType(long type)
		{
			// For example, with type 16 an annotation stored as 16 is counted, but one stored as
			// 272, which is 16 | 256, is not.
			otFetchController controller = new otFetchController(this, otAnnotation.TableName());
			otFetchPredicate predicate = new otFetchPredicate();
			predicate.AndColumnConstraint(otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR, type);
			controller.SetPredicate(predicate);
			// This is an exact type match, not a bit test, so combined type masks are not counted.
			long total = controller.GetTotalRowsInSection(0);
			predicate = null;
			return total;
		}

		public virtual bool DeleteCategory(otAnnotationCategory category)
		{
			bool failure = false;
			if (category != null)
			{
				// Deletion goes depth first: each child category, with its own children and
				// annotations, is removed before this category's annotations. For example,
				// deleting A with child B removes B's annotations, then B, then A's annotations,
				// then A.
				otFetchRequest subCategoryRequest = new otFetchRequest();
				subCategoryRequest.SetTableName(otAnnotationCategory.TableName());

				otMutableString descriptor1 = otMutableString.CreateMutableString(otAnnotationCategory.ANNOTATION_CATEGORY_PARENT_CATEGORY_ID_COL_WCHAR);
				descriptor1.Append(" = ?");
				otSQLArgs args = new otSQLArgs();
				args.AddInt64(category.GetObjectId());
				otFetchPredicate fetchPredicateCategories = new otFetchPredicate(descriptor1, args);
				subCategoryRequest.SetPredicate(fetchPredicateCategories);
				otArray<otInt64> subCategories = this.mManagedDataContext.PerformFetchRequest(subCategoryRequest);
				args = null;
				fetchPredicateCategories = null;
				subCategoryRequest = null;

				// Children are deleted before the category itself. The category's own delete is
				// denied while annotations still refer to it.
				if (subCategories != null)
				{
					for (int len = subCategories.Length(), n = 0; n < len; n++)
					{
						otInt64 intId = subCategories.GetAt(n);
						if (intId != null)
						{
							otAnnotationCategory savedCategory = this.CreateExistingManagedCategoryHavingId(intId.GetValue());
							if (savedCategory != null)
							{
								//delete child category
								if (!this.DeleteCategory(savedCategory))
								{
									failure = true;
								}
							}
							else
							{
								// A child id that no longer resolves marks failure, but the
								// remaining children are still processed.
								failure = true;
							}
							savedCategory = null;
						}
					}
				}

				otFetchRequest annotationsInCategoryRequest = new otFetchRequest();
				annotationsInCategoryRequest.SetTableName(otAnnotation.TableName());

				otMutableString descriptor2 = otMutableString.CreateMutableString(otAnnotation.GetCategoryMappingColumnName());
				descriptor2.Append(" = ?");
				args = new otSQLArgs();
				args.AddInt64(category.GetObjectId());
				otFetchPredicate fetchPredicateAnnotations = new otFetchPredicate(descriptor2, args);
				annotationsInCategoryRequest.SetPredicate(fetchPredicateAnnotations);
				subCategories = this.mManagedDataContext.PerformFetchRequest(annotationsInCategoryRequest);

				if (subCategories != null)
				{
					// Annotation removal stops at the first failure, but the category delete is
					// still attempted afterwards.
					for (int len = subCategories.Length(), n = 0; !failure && (n < len); n++)
					{
						otInt64 intId = subCategories.GetAt(n);

						if (intId != null)
						{
							otAnnotation ann = this.CreateExistingManagedAnnotationHavingId(intId.GetValue());
							if (ann != null)
							{
								this.removeExistingManagedAnnotation(ann);
							}
							else
							{
								failure = true;
							}
							ann = null;
						}
					}
				}

				args = null;
				fetchPredicateAnnotations = null;
				annotationsInCategoryRequest = null;

				// Failure is also reported when the context is null or refuses to delete the
				// category.
				if ((this.mManagedDataContext == null) || !this.mManagedDataContext.RemoveExistingManagedData(category))
				{
					failure = true;
				}
			}

			return !failure;
		}

		public override void SyncClientDatabaseHandleWillChange()
		{
			base.SyncClientDatabaseHandleWillChange();
			// The cached root belongs to the old database handle, so it is dropped before the
			// switch.
			this.mRootCategory = null;
		}

		public override void SyncClientDatabaseHandleChanged()
		{
			this.mRootCategory = null;
			// A new handle may be a fresh file, so the store, the extra table and the defaults are
			// ensured again before dependants are told.
			this.PrepareDatabaseForFirstUse();

			if (this == otAnnotationManager.Instance())
			{
				//this is the singleton annotations manager, so notify managers that depend 
				//on annotation getting nulled that this manager's handle has changed
				otNotificationCenter.Instance().PostNotification((otObject)this, "AnnotationContextManagerChangedDatabaseHandle");
			}

			// The base handler runs last, after the defaults are restored and the handle-changed
			// notification is posted.
			base.SyncClientDatabaseHandleChanged();
		}

		/// <summary>
		/// These callbacks only create a wrapper for the row id. The result is discarded.
		/// </summary>
		public virtual void SyncWillUpdateRow(string tableName, long rowid)
		{
			this.CreateExistingManagedAnnotationHavingId(rowid);
		}

		public virtual void SyncDidUpdateRow(string tableName, long rowid)
		{
			this.CreateExistingManagedAnnotationHavingId(rowid);
		}

		public virtual void SyncWillDeleteRow(string tableName, long rowid)
		{
			this.CreateExistingManagedAnnotationHavingId(rowid);
		}

		public virtual void SyncDidDeleteRow(string tableName, long rowid)
		{
			if (tableName != null)
			{
				otStringUtilities.Stricmp(tableName, "annotation_categories");
			}
		}

		public virtual void SyncWillInsertRow(string tableName, long rowid)
		{
		}

		public virtual void SyncDidInsertRow(string tableName, long rowid)
		{
			this.CreateExistingManagedAnnotationHavingId(rowid);
		}

		/// <summary>
		/// Stores the sequence number at which FixOrphanedData last started the repair. Only a
		/// higher number starts it again.
		/// </summary>
		protected long mOrphanedDataFixLastRunAtSequenceNumber;

		public virtual void FixOrphanedData()
		{
			// Only the singleton runs the repair.
			if ((this.mManagedDataContext != null) && (this == otAnnotationManager.mInstance))
			{
				otSyncDataAccessor accessor = this.mManagedDataContext.GetAccessor();
				if (accessor != null)
				{
					accessor.BeginSQLTransaction();
					long currentSequenceNumber = accessor.GetCachedSequenceNumber();
					accessor.EndSQLTransaction();

					//don't waste cycles by doing this multiple times for the same sequence number, since some 
					//annotations might never get fixed
					if (this.mOrphanedDataFixLastRunAtSequenceNumber < currentSequenceNumber)
					{
						// The task is started without being awaited, and the marker is set right
						// away. A repair that leaves some rows unfixed is therefore not retried
						// until the sequence number grows.
						otTaskRunner.StartNewAndForget(new otFixAnnotationOrphanDataTask());
						this.mOrphanedDataFixLastRunAtSequenceNumber = currentSequenceNumber;
					}
				}
			}
		}

		public virtual long GetLastSyncTimestamp()
		{
			// 0 when there is no context.
			long timestamp = 0;
			if (this.mManagedDataContext != null)
			{
				timestamp = this.mManagedDataContext.GetLastSyncTimestamp();
			}
			return timestamp;
		}

		public virtual otString GetLastErrorString()
		{
			otString error = null;
			if (this.mManagedDataContext != null)
			{
				error = this.mManagedDataContext.GetLastErrorString();
			}
			return error;
		}

		/// <summary>
		/// Callers pair this with endTransaction, as the other methods here do with the context.
		/// </summary>
		public virtual bool beginTransaction()
		{
			return this.mManagedDataContext.BeginContextTransaction();
		}

		public virtual bool endTransaction()
		{
			return this.mManagedDataContext.EndContextTransaction();
		}

		// ==================================
		// START otAnnotationManagerManager Methods
		// ==================================

		private static string ANNOTATIONS_FOR_PRODUCT_ID_INVALID_TABLE_NAME_WCHAR = "__a_annotations_for_productId_invalid__";
		private static string ANNOTATIONS_FOR_PRODUCT_ID_INVALID_DEPRECATED_DOCID_COL_NAME_WCHAR = "product_id";

		/// <summary>
		/// For example, the statement built here is CREATE TABLE
		/// __a_annotations_for_productId_invalid__ (product_id INTEGER PRIMARY KEY), and it runs
		/// through the schema-change entry point.
		/// </summary>
		protected virtual void CreateAnnotationsForProductIdInvalidTable()
		{
			otSyncDataAccessor accessor = this.mManagedDataContext.GetAccessor();
			if ((accessor != null) && !accessor.TableExists(otAnnotationManager.ANNOTATIONS_FOR_PRODUCT_ID_INVALID_TABLE_NAME_WCHAR))
			{
				otMutableString sql = otMutableString.CreateMutableString(256);
				sql.Append("CREATE TABLE ");
				sql.Append(otAnnotationManager.ANNOTATIONS_FOR_PRODUCT_ID_INVALID_TABLE_NAME_WCHAR);
				sql.Append(" (");
				sql.Append(otAnnotationManager.ANNOTATIONS_FOR_PRODUCT_ID_INVALID_DEPRECATED_DOCID_COL_NAME_WCHAR);
				sql.Append(" INTEGER PRIMARY KEY)");

				accessor.ExecuteSchemaChangeSQLStatement(sql.ToOTString());
				sql = null;
			}
		}

		/// <summary>
		/// Returns the distinct legacy doc ids of annotations that have a positive begin record and
		/// doc id. The result is null when no cursor could be created and empty when nothing
		/// matches.
		/// </summary>
		public virtual otArray<otInt64> GetProductIdsNeedingAnnotationValidation()
		{
			otMutableArray<otInt64> productIds = null;

			otMutableString sqlString = otMutableString.CreateMutableString(256);
			sqlString.Append("SELECT DISTINCT ");
			sqlString.Append(otAnnotation.ANNOTATION_DEPRECATED_DOCID_COL_WCHAR);
			sqlString.Append(" FROM ");
			sqlString.Append(otAnnotation.ANNOTATION_TABLE_NAME_WCHAR);
			sqlString.Append(" WHERE ");
			sqlString.Append(otAnnotation.ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR);
			sqlString.Append(" > 0 AND ");
			sqlString.Append(otAnnotation.ANNOTATION_DEPRECATED_DOCID_COL_WCHAR);
			sqlString.Append(" > 0");

			otSyncDataAccessor accessor = this.mManagedDataContext.GetAccessor();

			// The query runs in its own SQL transaction on the raw accessor, not through the
			// managed context.
			accessor.BeginSQLTransaction();

			ISQLCursor cursor = accessor.CreateCursorFromQuery(sqlString.ToOTString());

			if (cursor != null)
			{
				productIds = new otMutableArray<otInt64>();
				while (cursor.Next())
				{
					otInt64 prodId = new otInt64(cursor.GetInt64AtCol(0));
					productIds.Append(prodId);
					prodId = null;
				}
			}

			accessor.EndSQLTransaction();

			sqlString = null;
			cursor = null;

			return productIds;
		}

		public virtual int QueryTotalAnnotationsThatAreInvalid(bool useCachedValue)
		{
			return 0;
		}

		public virtual void DeleteInvalidAnnotations()
		{
		}

		public virtual int QueryTotalAnnotationsNeedingUpdate(bool useCachedValue)
		{
			return 0;
		}

		/// <summary>
		/// A null annotation is ignored.
		/// </summary>
		public virtual void AnnotationUpdated(otAnnotation annotation, otDocumentLocation newBeginLocation, otDocumentLocation newEndLocation)
		{
			if (annotation != null)
			{
				annotation.SetLocationAsDocumentLocation(newBeginLocation, newEndLocation, false);
			}
		}

		public virtual void DeleteTag(otAnnotationUserTag tag)
		{
			if (tag != null)
			{
				this.mManagedDataContext.RemoveExistingManagedData(tag);
			}
		}

		public virtual void holdDatabaseChangedEvents(bool hold)
		{
			otSyncDataAccessor accessor = this.mManagedDataContext.GetAccessor();
			if (accessor != null)
			{
				accessor.HoldDatabaseChangedEvents(hold);
			}
		}

		protected bool mCancelAnnotationUpdateRequested;

		public virtual void CancelAnnotationUpdateRequested(bool cancel)
		{
			this.mCancelAnnotationUpdateRequested = cancel;
		}

		public virtual otAnnotation GetRibbonForWebTextView(long windowId)
		{
			otAnnotation ribbon = null;

			// The window id is resolved to a view through the view manager. With no view, or no
			// word location at the start, the method returns null without querying.
			otWebTextView textEngine = otWebTextViewManager.Instance().GetWebTextViewForID(windowId);

			otDocumentLocation startLocation = (textEngine == null) ? null : textEngine.GetCurrentStartLocation();
			otDocumentLocation endLocation = (textEngine == null) ? null : textEngine.GetCurrentEndLocation();

			//query for a ribbon with the blocks between the current book location
			otEPubWordLocation startWordLocation = (startLocation == null) ? null : startLocation.GetWordLocation();
			otEPubWordLocation endWordLocation = (endLocation == null) ? null : endLocation.GetWordLocation();
			long startBlockId = (startWordLocation == null) ? -1 : startWordLocation.GetBlockId();
			long endBlockId = (endWordLocation == null) ? -1 : endWordLocation.GetBlockId();
			otEPubBlockElement startBlock = (startWordLocation == null) ? null : startWordLocation.GetEnclosingBlock();
			if (startBlock != null)
			{
				// The product id comes from the start block. It filters the location rows and is
				// used to look up each block in the range.
				long prodId = startBlock.GetLocation().GetProductId();
				otMutableString blockIn = otMutableString.CreateMutableString();
				// Block hashes from start to end are joined into an IN list. A ", " is written
				// after every block but the last id, so a missing final block leaves a trailing
				// comma. If the end id is -1, nothing is written.
				for (long i = startBlockId; i <= endBlockId; i++)
				{
					otEPubBlockElement block = otEPubBlockElement.GetBlockForDoc(prodId, i);
					if (block != null)
					{
						if (i < endBlockId)
						{
							blockIn.AppendFormat("'%1$@', ", block.GetWordHash().ToPlatformString());
						}
						else
						{
							blockIn.AppendFormat("'%1$@'", block.GetWordHash().ToPlatformString());
						}
					}
				}

				string locTable = otAnnotationLocation.TableName().ToPlatformString();
				string hlTable = otAnnotation.TableName().ToPlatformString();
				// The join column is the singular form of the annotation table name with _id
				// appended.
				string idCol = otString.StringWithFormat("%1$@_id", otString.StringWithSingularFormOfWord(otAnnotation.TableName()).ToPlatformString()).ToPlatformString();

				// 4096 is the ribbon type, and an equality test is used here, not a bit test. The
				// same type id is written by
				// CreateNewManagedAnnotationAsRibbonFromLocationToLocationHavingTitle.
				otString sql = otString.CreateStringWithFormat("SELECT %1$@.id FROM %2$@                                                                     JOIN %3$@ ON %4$@.id == %5$@.%6$@                                                                     WHERE %7$@.%8$@ == %9$lld AND                                                                     %10$@.%11$@ == %12$lld AND                                                                     %13$@.%14$@ IN (%15$@)", hlTable, hlTable, locTable, hlTable, locTable, idCol, locTable, otAnnotationLocation.PRODUCT_ID_COL, prodId, hlTable, otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR, otAnnotation.ANNOTATIONS_RIBBON_TYPE_ID, locTable, otAnnotationLocation.BLOCK_HASH_COL, blockIn.ToPlatformString());

				otFetchRequest fetchRequest = new otFetchRequest(otAnnotation.TableName());
				fetchRequest.SetSelectStatement(sql, null);
				sql = null;

				// The query and the existence checks run inside one context transaction.
				this.mManagedDataContext.BeginContextTransaction();
				otArray<otInt64> ribbons = this.mManagedDataContext.PerformFetchRequest(fetchRequest);
				fetchRequest = null;
				if (ribbons != null)
				{
					// The first id that still exists is returned. Ids flagged deleted are skipped.
					for (int len = ribbons.Length(), n = 0; (ribbon == null) && (n < len); n++)
					{
						otInt64 id = ribbons.GetAt(n);
						if (id != null)
						{
							// The existence check drops ids flagged deleted, so the first live id
							// is the one wrapped.
							if (this.mManagedDataContext.ObjectExistsWithIdInTable(id.GetValue(), otAnnotation.TableName()))
							{
								ribbon = new otAnnotation(id.GetValue(), this);
							}
						}
					}
				}
				this.mManagedDataContext.EndContextTransaction();
				blockIn = null;
			}

			return ribbon;
		}

		private const string HIGHLIGHTER_UPDATED_NOTIFICATION = "HighlighterUpdatedNotification";

		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
		{
			if (notificationName == "Core_LibraryChangedEvent")
			{
				otLibraryChangedEventArgs eventArgs = notificationData as otLibraryChangedEventArgs;
				string updateType = eventArgs.GetUpdateType();
				long prodId = eventArgs.GetDataId();

				// Only a positive product id queues a scan, and the scan is limited to that
				// product's annotations.
				if (prodId > 0)
				{
					otAnnotationUpdaterQueueItem scanItem = new otAnnotationUpdaterQueueItem(otAnnotationUpdaterQueueItem.SCAN_TYPE_PRODUCT, prodId);
					otAnnotationManager.mUpdaterTask.QueueScanItem(scanItem);
					scanItem = null;
				}
			}
			else if (notificationName == "SyncDidFinishOnOtherThread")
			{
				otDictionary dat = notificationData as otDictionary;
				if (dat != null)
				{
					// Only changes to the annotations table are handled. Original-row snapshots
					// are skipped, and deletes are routed through the update path.
					otArray<otObject> changes = dat.GetValueForKey(this.GetManagedDataSetName()) as otArray<otObject>;
					// The payload maps data-set names to lists of change events, and only the list
					// under this manager's name is read.
					if (changes != null)
					{
						int len = changes.Length();
						for (int i = 0; i < len; i++)
						{
							otSyncChangeEvent changeEvent = changes.GetAt(i) as otSyncChangeEvent;
							if (changeEvent != null)
							{
								otSyncRow syncRow = changeEvent.GetSyncRow();
								if (syncRow != null)
								{
									otString tableName = syncRow.GetTableName();
									if ((tableName != null) && tableName.Equals((string)otAnnotation.TableName(), true))
									{
										if (changeEvent.GetSyncChangeEventType() == otGenericSyncClient.SYNC_UPDATED_ORIG_ROW_TYPE)
										{
											continue;
										}
										else if (changeEvent.GetSyncChangeEventType() == otGenericSyncClient.SYNC_UPDATED_ROW_TYPE)
										{
											this.SyncDidUpdateRow(tableName.ToPlatformString(), (long)syncRow.GetItemUniqueId());
										}
										else if (changeEvent.GetSyncChangeEventType() == otGenericSyncClient.SYNC_DELETED_ROW_TYPE)
										{
											this.SyncDidUpdateRow(tableName.ToPlatformString(), (long)syncRow.GetItemUniqueId());
										}
										else if (changeEvent.GetSyncChangeEventType() == otGenericSyncClient.SYNC_INSERTED_ROW_TYPE)
										{
											this.SyncDidInsertRow(tableName.ToPlatformString(), (long)syncRow.GetItemUniqueId());
										}
									}
								}
							}
						}
					}
				}
			}
			else if (notificationName == "SyncManagerFinishedSync")
			{
				// After a full sync, orphan repair is attempted, and then every annotation is
				// queued for location update.
				this.FixOrphanedData();
				otAnnotationUpdaterQueueItem scanItem = new otAnnotationUpdaterQueueItem(otAnnotationUpdaterQueueItem.SCAN_TYPE_ANNOTATION, otAnnotationUpdaterQueueItem.SCAN_EVERYTHING_OF_TYPE);
				otAnnotationManager.mUpdaterTask.QueueScanItem(scanItem);
				scanItem = null;
			}

			// Every notification, whether handled here or not, is also passed to the base handler.
			base.HandleNotification(sender, notificationName, notificationData);
		}

		public virtual void CleanUpEvernoteMess()
		{
		}


		public virtual void ClearAllLocationsForProductId(long productId)
		{
			otFetchRequest locationsRequest = new otFetchRequest(otAnnotationLocation.TableName());
			otFetchPredicate predicate = new otFetchPredicate();

			// A product id greater than 0 clears that product's locations, and -1 clears every
			// location with a product id. Any other value does nothing.
			if (productId > 0)
			{
				// For example, productId 42 clears only rows for product 42, and -1 clears every
				// row whose product id is not NULL. 0 or -5 returns at once, without stopping the
				// updater.
				predicate.AndColumnConstraint(otAnnotationLocation.PRODUCT_ID_COL, productId);
			}
			else if (productId == -1)
			{
				predicate.OrColumnConstraintIsNotNull(otAnnotationLocation.PRODUCT_ID_COL);
			}
			else
			{
				return;
			}

			locationsRequest.SetPredicate(predicate);

			//make sure the updater is done, if it ran while we're deleting this would cause a crash
			otAnnotationManager.mUpdaterTask.StopScan(true);

			// Location rows are removed one at a time through the context inside one transaction,
			// after the updater has been stopped.
			this.mManagedDataContext.BeginContextTransaction();
			otArray<otInt64> locationIds = this.mManagedDataContext.PerformFetchRequest(locationsRequest);

			if (locationIds != null)
			{
				// The data model declares a cascade from a location to its version infos.
				for (int i = 0; i < locationIds.Length(); i++)
				{
					otInt64 currentId = locationIds.GetAt(i);
					if (currentId != null)
					{
						otManagedData managedData = new otManagedData(currentId.GetValue(), otAnnotationLocation.TableName(), this.mManagedDataContext);
						this.mManagedDataContext.RemoveExistingManagedData(managedData);
						managedData = null;
					}
				}
			}

			this.mManagedDataContext.EndContextTransaction();

			//kick out an initial scan item
			otAnnotationUpdaterQueueItem scanItem = new otAnnotationUpdaterQueueItem(otAnnotationUpdaterQueueItem.SCAN_TYPE_PRODUCT, productId);
			otAnnotationManager.mUpdaterTask.QueueScanItem(scanItem);
			scanItem = null;

			predicate = null;
			locationsRequest = null;
		}

		public virtual void ClearSuspectAnnotationLocations()
		{
			otAnnotationManager.mUpdaterTask.StopScan(true);

			//first, find all annotations that have legit reference counts
			otString command = otString.StringWithWChars("SELECT annotation_id,COUNT(annotation_id) as annotation_count FROM annotation_locations GROUP BY annotation_id ORDER BY annotation_count DESC");

			this.mManagedDataContext.BeginContextTransaction();
			// The removals happen while the count cursor is still open, inside the same context
			// transaction.
			ISQLCursor cursor = this.mManagedDataContext.GetAccessor().CreateCursorFromQuery(command);

			bool countTooLow = false;
			while (!countTooLow && (cursor != null) && cursor.Next())
			{
				// Rows are ordered by location count, highest first. Annotations with more than 5
				// locations have all of them removed, and the loop stops at the first annotation
				// with 5 or fewer.
				if (cursor.GetInt64AtCol(1) > 5)
				{
					// For example, counts of 9, 7, 5 and 2 remove every location of the first two
					// annotations and stop at 5.
					long annotationId = cursor.GetInt64AtCol(0);
					otFetchRequest fetchRequest = new otFetchRequest(otAnnotationLocation.TableName());
					otFetchPredicate predicate = new otFetchPredicate();
					predicate.AndColumnConstraint(otAnnotationLocation.ANNOTATION_ID, annotationId);

					fetchRequest.SetPredicate(predicate);

					otArray<otInt64> locationIds = this.mManagedDataContext.PerformFetchRequest(fetchRequest);
					for (int i = 0; (locationIds != null) && (i < locationIds.Length()); i++)
					{
						otInt64 currentId = locationIds.GetAt(i);
						// Rows already flagged deleted are skipped.
						if ((currentId != null) && !this.mManagedDataContext.IsObjectWithIdInTableDeleted(currentId.GetValue(), otAnnotationLocation.TableName()))
						{
							otAnnotationLocation loc = new otAnnotationLocation(currentId.GetValue(), this);
							this.mManagedDataContext.RemoveExistingManagedData(loc);
							loc = null;
						}
					}
					fetchRequest = null;
					predicate = null;
				}
				else
				{
					countTooLow = true;
				}
			}

			this.mManagedDataContext.EndContextTransaction();
		}

		public virtual int CleanUpLongHighlights(int slackLevel, bool countOnly)
		{
			// With countOnly true, nothing is removed and the return value is the number of
			// highlights that match.
			int deleted = 0;
			otAnnotationFetchController fetchController = new otAnnotationFetchController(this);
			otFetchPredicate anPredicate = new otFetchPredicate();
			otMutableString comparator = otMutableString.CreateMutableString();
			comparator.Append(otAnnotation.ANNOTATION_DEPRECATED_RECORD_END_COL_WCHAR);
			// This matches highlights (type exactly 16) whose end record lies more than slackLevel
			// records past the begin. For example, with a slack of 3, records 10 to 14 match but
			// 10 to 13 do not.
			comparator.Append(" > (");
			comparator.Append(otAnnotation.ANNOTATION_DEPRECATED_RECORD_BEGIN_COL_WCHAR);
			comparator.Append(" + ? ) AND ");
			comparator.Append(otAnnotation.ANNOTATION_TYPE_ID_COL_WCHAR);
			comparator.Append(" == ?");
			otSQLArgs args = new otSQLArgs();
			args.AddInt64(slackLevel);
			// The slack and the highlight type are bound in the same order as the two ? marks.
			args.AddInt64(otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID);
			anPredicate.SetPredicate(comparator, args);
			fetchController.SetPredicate(anPredicate);

			otArray<otAnnotation> highlights = fetchController.GetResultsAsAnnotationsForSection(0);
			if (highlights != null)
			{
				for (int i = 0; i < highlights.Length(); i++)
				{
					otAnnotation high = highlights.GetAt(i);
					if (!countOnly)
					{
						this.removeExistingManagedAnnotation(high);
					}
					deleted++;
				}
			}
			anPredicate = null;
			comparator = null;
			args = null;
			return deleted;
		}


		public virtual void BumpAnnotationUpdaterSequenceNumber()
		{
			// The current database sequence number is recorded in a metadata row, so that
			// IsAnnotationUpdaterInSync can compare against it later. The row is created on first
			// use. Without a context or accessor, the row is saved with its title but its value is
			// not updated.
			otAnnotationMetaData metaData = otAnnotationMetaData.GetMetadataForKey(otAnnotationMetaData.ANNOTATIONS_UPDATED_SQUENCE_NUMBER_META_DATA_TITLE_WCHAR);
			if (metaData == null)
			{
				metaData = otAnnotationMetaData.CreateNewMetadataWithGeneratedID();
				if (metaData == null)
				{
					// When no metadata row can be created, nothing is recorded and
					// IsAnnotationUpdaterInSync keeps reporting out of sync.
					otLogger.Instance().LogError("Annotation Updater failed to create new metadata item for tracking sequence number");
					return;
				}
				metaData.SetMetaDataTitle(otAnnotationMetaData.ANNOTATIONS_UPDATED_SQUENCE_NUMBER_META_DATA_TITLE_WCHAR);
			}

			if ((this.mManagedDataContext != null) && (this.mManagedDataContext.GetAccessor() != null))
			{
				long currentSequenceNumber = this.mManagedDataContext.GetAccessor().GetCachedSequenceNumber();
				metaData.SetMetaDataValueAsInt(currentSequenceNumber);
			}

			metaData.Save();
		}

		public virtual bool IsAnnotationUpdaterInSync()
		{
			long annotationsCompleteSequenceNumber = -1;
			long databaseSequenceNumber = 0;

			// For example, bumping at sequence 42 while the database is still at 42 gives true.
			// Once a change raises the number to 43, the result is false until the next bump.
			otAnnotationMetaData currentSeqNumberMetaData = otAnnotationMetaData.GetMetadataForKey(otAnnotationMetaData.ANNOTATIONS_UPDATED_SQUENCE_NUMBER_META_DATA_TITLE_WCHAR);
			if (currentSeqNumberMetaData != null)
			{
				annotationsCompleteSequenceNumber = currentSeqNumberMetaData.GetMetaDataValueAsInt();
			}

			if ((this.mManagedDataContext != null) && (this.mManagedDataContext.GetAccessor() != null))
			{
				databaseSequenceNumber = this.mManagedDataContext.GetAccessor().GetCachedSequenceNumber();
			}

			// A missing metadata row gives -1, which never equals a real sequence number, so the
			// updater reports out of sync.
			return annotationsCompleteSequenceNumber == databaseSequenceNumber;
		}

		public virtual bool IsMissingBCVFixupDone()
		{
			otAnnotationMetaData metadata = otAnnotationMetaData.GetMetadataForKey(otAnnotationMetaData.ANNOTATIONS_MISSING_BCV_FIXUP_DONE);
			// True only when the metadata row exists with a positive value, which SetBCVFixupDone
			// sets by writing 1.
			return (metadata != null) && (metadata.GetMetaDataValueAsInt() > 0);
		}

		public virtual void SetBCVFixupDone()
		{
			// When the row cannot be created, nothing is saved and IsMissingBCVFixupDone keeps
			// returning false.
			otAnnotationMetaData metadata = otAnnotationMetaData.GetMetadataForKey(otAnnotationMetaData.ANNOTATIONS_MISSING_BCV_FIXUP_DONE);
			if (metadata == null)
			{
				metadata = otAnnotationMetaData.CreateNewMetadataWithGeneratedID();
				if (metadata != null)
				{
					metadata.SetMetaDataTitle(otAnnotationMetaData.ANNOTATIONS_MISSING_BCV_FIXUP_DONE);
				}
			}

			if (metadata != null)
			{
				metadata.SetMetaDataValueAsInt(1);
				metadata.Save();
			}
		}

		public virtual bool IsAnnotationUpdaterWorking()
		{
			// The static task is checked for null, so this returns false before Instance has run.
			return (otAnnotationManager.mUpdaterTask != null) && otAnnotationManager.mUpdaterTask.IsServicing();
		}

		public virtual long GetAnnotationUpdaterSequenceNumber()
		{
			// A missing metadata row gives 0 here, while IsAnnotationUpdaterInSync starts from -1
			// for the same case.
			long annotationsCompleteSequenceNumber = 0;

			otAnnotationMetaData currentSeqNumberMetaData = otAnnotationMetaData.GetMetadataForKey(otAnnotationMetaData.ANNOTATIONS_UPDATED_SQUENCE_NUMBER_META_DATA_TITLE_WCHAR);
			if (currentSeqNumberMetaData != null)
			{
				annotationsCompleteSequenceNumber = currentSeqNumberMetaData.GetMetaDataValueAsInt();
			}

			return annotationsCompleteSequenceNumber;
		}

		public virtual bool ToggleRibbonForTextEngineWithId(int textEngineId)
		{
			bool operationSuccessful = false;
			otAnnotation ribbon = this.GetRibbonForWebTextView(textEngineId);
			if (ribbon != null)
			{
				// This always returns false, even after removing a ribbon, and it never creates
				// one.
				this.GetManagedDataContext().RemoveExistingManagedData(ribbon);
			}
			return operationSuccessful;
		}

		public virtual void FixupSyncRowItem(otSyncRow syncRowItem)
		{
			// Only annotation-location rows are changed, and the two phrase columns are trimmed in
			// place on the sync row.
			if (syncRowItem.GetTableName().Equals((string)otAnnotationLocation.TableName(), true))
			{
				this._fixupColumnValueLengthForRow(syncRowItem, otAnnotationLocation.START_PHRASE_COL);
				this._fixupColumnValueLengthForRow(syncRowItem, otAnnotationLocation.END_PHRASE_COL);
			}
		}

		protected virtual void _fixupColumnValueLengthForRow(otSyncRow syncRowItem, string columnName)
		{
			otSyncAttribute attr = syncRowItem.GetColumnNamed(columnName);
			if (attr != null)
			{
				otString value = attr.GetValueAsString();
				// Phrases over 127 characters are cut back to whole words until under 127, with
				// words joined by single spaces. The first word is always kept, even if it alone
				// is longer. For example, a 200-character phrase keeps words while the total plus
				// one space stays below 127, and later short words may still fit after a long one
				// is skipped.
				if ((value != null) && (value.Length() > 127))
				{
					otMutableString tmp = otMutableString.CreateMutableString();
					otArray<otString> words = value.Explode(' ');
					for (int i = 0; i < words.Length(); i++)
					{
						otString aWord = words.GetAt(i);
						//first add is without a leading space
						if (i == 0)
						{
							// The first word is appended without a length check.
							tmp.Append(aWord);
						}
						else if ((tmp.Length() + aWord.Length() + 1) < 127)
						{
							// The check uses the length built so far. For example, at 120
							// characters a 10-character word is skipped, because 120 + 10 + 1 is
							// 131, but a following 5-character word is kept, giving 126.
							tmp.AppendFormat(" %@", aWord.ToPlatformString());
						}
					}
					// The trimmed text replaces the attribute's value on the sync row.
					attr.SetStringValue(tmp.ToPlatformString());
					tmp = null;
				}
			}
		}
	}

}
