/*
 * Lists the library's visible Bibles for quick jumping and reloads them when the library changes
 * or a scan finishes. Long lists are cut to five Bibles plus a "more" entry, or shown in full with
 * a "less" entry, depending on DoLimitBibles. Selections are tracked in telemetry before the base
 * class opens them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using core.sybeTor.library;
using core.talleVia.application;
using core.melreTor;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Windows;
using core.talleVia.types;
using core;

namespace BiblePlus.ViewModels.Navigation
{
    public class TopBiblesQuickJumpViewModel : FilteredQuickJumpViewModelBase, INotificationListener
    {
        private readonly ILibrary _library;
        private readonly ITelemetry _telemetry;

        public TopBiblesQuickJumpViewModel(MainViewModel mainViewModel, [NotNull] ILibrary library, [NotNull] INotificationCenter notificationCenter, [NotNull] ILocalization localization, [NotNull] ITelemetry telemetry)
            : base(mainViewModel, localization)
        {
            if (library == null) throw new System.ArgumentNullException(nameof(library));
            if (notificationCenter == null) throw new System.ArgumentNullException(nameof(notificationCenter));
            if (localization == null) throw new System.ArgumentNullException(nameof(localization));
            if (telemetry == null) throw new System.ArgumentNullException(nameof(telemetry));
            _library = library;
            _telemetry = telemetry;

            // Both names route to HandleNotification, which reloads whichever one arrives.
            new[] { @"LibraryChangedEvent", @"LibraryScanComplete" }.ForEach(n => notificationCenter.Register(this, n));
        }

        protected override Task OnItemSelected(object sender)
        {
            _telemetry.TrackEvent(QuickJumpItemSelectedEvent, new Dictionary<string, string> { { QuickJumpItemSelectedTypeKey, @"Top Bible" } });
            return base.OnItemSelected(sender);
        }

        public void HandleNotification(object sender, string notificationName, object notificationData)
        {
            Items.ReloadItems(100);
        }

        protected override Task<IList<object>> LoadItems()
        {
            // The filtering runs on the default task scheduler, and a null library result gives a
            // null item list.
            return _library.GetAllBiblesAsync().ContinueWith<IList<object>>((Task<IList<IDocument>> t) =>
            {
                IList<IDocument> docs = t.Result;
                if (docs == null)
                    return null;

                var result = docs.Where(d => d.IsVisible(false)).ToList<object>();
                // Example: with 7 visible Bibles and DoLimitBibles set, the result is 5 Bibles
                // plus MoreTitle; otherwise it is all 7 plus LessTitle. With 6 or fewer, no toggle
                // entry is added.
                if (result.Count > 6)
                {
                    result = (DoLimitBibles ? result.Take(5).Concat(new[] { MoreTitle }) : result.Concat(new[] { LessTitle })).ToList();
                }

                return result;
            }, TaskScheduler.Default);
        }
    }
}
