/*
 * Keeps shared observable lists of library and annotation data that reload themselves when the
 * notification center reports a change. Each class is resolved once from IoC through a Lazy and
 * reached through its static Instance. Its constructor hands the base collection a delegate that
 * fetches the items through the injected manager, then registers the object as a listener for
 * named notifications. HandleNotification then calls ReloadItems, either always or only when the
 * notification names the table the list shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BiblePlus.Extensions;
using BiblePlus.ViewModels;
using core;
using core.sybeTor.annotations;
using core.sybeTor.annotations.windows;
using core.sybeTor.library;
using core.talleVia.application;
using JetBrains.Annotations;

namespace BiblePlus.Utils
{
    /// <summary>
    /// Description of RecentBibles.
    /// </summary>
    public class RecentBooksList : otObservableCollection<IDocument>, INotificationListener
    {
        /// <summary>
        /// The Lazy resolves the list from IoC on the first read of Instance, and its default
        /// thread-safe mode means concurrent first reads share one object.
        /// </summary>
        private static readonly Lazy<RecentBooksList> LazyRecent = new Lazy<RecentBooksList>(IoC.Get<RecentBooksList>);
        public static RecentBooksList Instance { get { return LazyRecent.Value; } }

        public RecentBooksList([NotNull] ILibrary manager, [NotNull] INotificationCenter notificationCenter)
            : base(() => manager.GetRecentDocumentsAsync(), true)
        {
            // These checks run after the base constructor has already received the loader delegate
            // that captures manager.
            if (manager == null) throw new ArgumentNullException("manager");
            if (notificationCenter == null) throw new ArgumentNullException("notificationCenter");

            notificationCenter.Register(this, "LibraryChangedEvent");
        }

        public void HandleNotification(object sender, string notificationName, object data)
        {
            // Any notification reloads the list, passing 0 where the other lists here pass 250 or
            // 400.
            ReloadItems(0);
        }
    }

    public class LibraryCategoriesList : otObservableCollection<ILibraryCategory>, INotificationListener
    {
        private static readonly Lazy<LibraryCategoriesList> LazyCategories = new Lazy<LibraryCategoriesList>(IoC.Get<LibraryCategoriesList>);
        public static LibraryCategoriesList Instance => LazyCategories.Value;

        public LibraryCategoriesList([NotNull] ILibrary manager, [NotNull] INotificationCenter notificationCenter)
            : base(() => manager.GetAllCategoriesAsync(true), true)
        {
            if (manager == null) throw new ArgumentNullException("manager");
            if (notificationCenter == null) throw new ArgumentNullException("notificationCenter");

            // A library change reloads the categories as well as the recent documents.
            notificationCenter.Register(this, "LibraryChangedEvent");
        }

        public void HandleNotification(object sender, string notificationName, object data)
        {
            ReloadItems(250);
        }
    }

    public class HighlighterList : otObservableCollection<IAnnotationHighlighter>, INotificationListener
    {
        private static readonly Lazy<HighlighterList> LazyHighlighters = new Lazy<HighlighterList>(IoC.Get<HighlighterList>);
        public static HighlighterList Instance { get { return LazyHighlighters.Value; } }

        public HighlighterList([NotNull] IAnnotationManager manager, [NotNull] INotificationCenter notificationCenter) 
            : base(() => manager.GetHighlightersAsync(), true)
        {
            if (manager == null) throw new ArgumentNullException("manager");
            if (notificationCenter == null) throw new ArgumentNullException("notificationCenter");

            notificationCenter.Register(this, "RemovedManagedDataObjectFromTable");
            notificationCenter.Register(this, "CreateNewManagedDataObjectInTable");
            notificationCenter.Register(this, "SyncManagerFinishedSync");
        }

        /// <summary>
        /// Create and remove notifications carry the affected table name as data.
        /// </summary>
        public void HandleNotification(object sender, string notificationName, object data)
        {
            // Only reload the list if we know for a fact that something in the customer's list has changed.
            if (string.Equals("RemovedManagedDataObjectFromTable", notificationName) ||
                string.Equals("CreateNewManagedDataObjectInTable", notificationName))
            {
                string table = data as string;
                // A non-string or missing data value, or another table's name, leaves the list as
                // it is. Every other notification name, such as SyncManagerFinishedSync, reloads
                // it.
                if (table != null && table == otManagedHighlighter.TableName)
                    ReloadItems(400);
            }
            else ReloadItems(400);
        }
    }


    public class AnnotationCategoriesList : otObservableCollection<IAnnotationCategory>, INotificationListener
    {
        private static readonly Lazy<AnnotationCategoriesList> Lazy = new Lazy<AnnotationCategoriesList>(IoC.Get<AnnotationCategoriesList>);
        public static AnnotationCategoriesList Instance { get { return Lazy.Value; } }

        public AnnotationCategoriesList([NotNull] IAnnotationManager manager, [NotNull] INotificationCenter notificationCenter)
            : base(() => LoadCategoriesAsync(manager), true)
        {
            if (manager == null) throw new ArgumentNullException("manager");
            if (notificationCenter == null) throw new ArgumentNullException("notificationCenter");

            notificationCenter.Register(this, "RemovedManagedDataObjectFromTable");
            notificationCenter.Register(this, "CreateNewManagedDataObjectInTable");
            notificationCenter.Register(this, "SyncManagerFinishedSync");
        }

        /// <summary>
        /// Returns null when the root category or its subcategory list is null. Otherwise it
        /// returns the top-level subcategories passed through Flatten.
        /// </summary>
        private static async System.Threading.Tasks.Task<IEnumerable<IAnnotationCategory>> LoadCategoriesAsync(IAnnotationManager manager)
        {
            var rootCategory = await manager.GetRootCategoryAsync();
            if (rootCategory == null)
                return null;

            var subcategories = await rootCategory.GetSubcategoriesAsync();
            if (subcategories == null)
                return null;

            return await System.Threading.Tasks.Task.Run(() =>
            {
                // The child selector blocks on each category's GetSubcategoriesAsync through
                // Result and uses an empty array when that result is null. Running it inside
                // Task.Run keeps these blocking waits on a pool thread, away from the caller's
                // thread.
                return subcategories.ToList().Flatten(c => c.GetSubcategoriesAsync().Result ?? new IAnnotationCategory[0]);
            });
        }

        public void HandleNotification(object sender, string notificationName, object data)
        {
            // Only reload the list if we know for a fact that something in the customer's list has changed.
            if (string.Equals("RemovedManagedDataObjectFromTable", notificationName) ||
                string.Equals("CreateNewManagedDataObjectInTable", notificationName))
            {
                string table = data as string;
                // Here the filter works by returning early, so the shared ReloadItems call below
                // covers both the matching-table case and every other notification.
                if (table == null || table != otAnnotationCategory.TableName)
                    return;
            }

            ReloadItems(400);
        }
    }
}
