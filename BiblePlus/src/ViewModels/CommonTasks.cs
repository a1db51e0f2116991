/*
 * Deletes one item of the user's managed data, choosing a helper by testing the item against each
 * supported interface in turn. Annotations, categories, highlighters and tags go through the
 * annotation manager, and reading plans go through the daily-reading manager; every service is
 * fetched with IoC.Get. Each async manager call is run on the thread pool and blocked on, so the
 * caller gets a plain bool once the removal has finished. Some deletions then post a notification
 * so other windows can repaint or refresh.
 */
using System.Threading.Tasks;
using BiblePlus.Utils;
using BiblePlus.Views.Windows;
using core;
using core.sybeTor.annotations;
using core.sybeTor.dailyReading;
using core.otData.managedData;
using core.pelmeTia;
using core.talleVia.application;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels
{
    public static class CommonTasks
    {
        /// <summary>
        /// The checks run in a fixed order and the first interface the item matches wins, so an
        /// object that implements several of them is handled as an annotation before a category,
        /// and so on down the list.
        /// </summary>
        public static bool DeleteManagedData([NotNull] IManagedData managedData)
        {
            if (managedData.IsOfType(out IAnnotation ann))
                return DeleteAnnotation(ann);

            if (managedData.IsOfType(out IAnnotationCategory cat))
                return DeleteCategory(cat);

            if (managedData.IsOfType(out IAnnotationHighlighter hl))
                return DeleteHighlighter(hl);

            if (managedData.IsOfType(out IAnnotationUserTag tag))
                return DeleteTag(tag);

            if (managedData.IsOfType(out IReadingPlan plan))
                return DeleteReadingPlan(plan);

            // Any other kind of managed data is left alone and reported as not deleted.
            return false;
        }


        #region Helpers
        private static bool DeleteAnnotation(IAnnotation annotation)
        {
            if (IoC.Get<ICommonMessages>().ShowConfirmDelete("annotation"))
            {
                // .Result blocks until the removal completes, so the repaint below is posted
                // afterwards. Each manager call here starts on the pool: its await would otherwise
                // resume on this blocked UI thread.
                bool removed = Task.Run(() => IoC.Get<IAnnotationManager>().RemoveAnnotationAsync(annotation)).Result;

                // Only non-bookmark annotations post the repaint event that marks all text engines
                // dirty; PostAsync is not awaited.
                if (annotation.AnnotationTypeId != AnnotationTypes.Bookmark)
                    IoC.Get<INotificationCenter>().PostAsync("RepaintEvent_AllTextEnginesWithSetDirty");

                return removed;
            }

            return false;
        }

        private static bool DeleteCategory(IAnnotationCategory category)
        {
            // Because of the short-circuit, the manager is called only after the user confirms,
            // and the method returns the manager's own success value.
            return IoC.Get<ICommonMessages>().ShowConfirmDelete("Category", "All subcategories and annotations will be deleted.")
                && Task.Run(() => IoC.Get<IAnnotationManager>().DeleteCategoryAsync(category)).Result;
        }

        private static bool DeleteHighlighter(IAnnotationHighlighter highlighter)
        {
            var list = highlighter.GetAssociatedHighlights();
            // GetAssociatedHighlights may return null or an empty list, and both count as zero
            // highlights.
            int count = list.IsNullOrEmpty() ? 0 : list.Count;
            if (count > 0)
            {
                // The plural is chosen from the count: 1 gives "1 existing highlight" and 3 gives
                // "3 existing highlights".
                otMessageBox.Show($"You cannot delete this highlighter because it has {count} existing highlight" +
                                  $"{(count > 1 ? "s" : "")}");

                return false;
            }

            // This path refuses to remove the last highlighter in HighlighterList, even when that
            // highlighter has no highlights.
            if(IoC.Get<HighlighterList>().Count <= 1)
            {
                otMessageBox.Show("You must have at least one highlighter");
                return false;
            }

            return Task.Run(() => IoC.Get<IAnnotationManager>().RemoveHighlighterAsync(highlighter)).Result;
        }

        private static bool DeleteTag(IAnnotationUserTag tag)
        {
            if (!IoC.Get<ICommonMessages>().ShowConfirmDelete("Tag"))
                return false;

            // Wait only blocks until the deletion task completes and no result is read, so once
            // the user confirms, the method reports true.
            Task.Run(() => IoC.Get<IAnnotationManager>().DeleteTagAsync(tag)).Wait();

            // The deleted tag itself is sent as the notification data, so listeners can tell which
            // tag went away.
            IoC.Get<INotificationCenter>().PostAsync("Windows_TagDeleted", sender:null, data: tag);

            return true;
        }

        private static bool DeleteReadingPlan(IReadingPlan plan)
        {
            // The plan is deleted only after confirmation, and the update notice is posted only
            // when the manager reports success.
            if (IoC.Get<ICommonMessages>().ShowConfirmDelete("plan", "All your progress with be lost.")
                && IoC.Get<IDailyReadingManager>().DeleteReadingPlan(plan))
            {
                IoC.Get<INotificationCenter>().PostAsync("Windows_ReadingPlanUpdated");
                return true;
            }
            return false;
        }
        #endregion
    }
}
