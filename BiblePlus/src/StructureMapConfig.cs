/*
 * Maps the app's services to their implementations. Each ForSingletonOf entry gives one shared
 * instance per container, so App, the view models and the helpers that ask for it all see the same
 * state.
 */
using BiblePlus.Properties;
using BiblePlus.Utils;
using BiblePlus.ViewModels;
using BiblePlus.ViewModels.Windows;
using BiblePlus.Views.Controls;
using BiblePlus.Views.Windows;
using core.talleVia.application;
using StructureMap;

namespace BiblePlus
{
    /// <summary>
    /// The app's registry, added to the core's PlatformRegistry by IoC.Start: the WPF host's
    /// services and the app's single instances.
    /// </summary>
    public class StructureMapConfig : Registry
    {
        public StructureMapConfig()
        {
            // Dispatcher is a singleton, and the next two entries resolve that same instance
            // through the context. Callers of IDispatcher and ICoreDispatcher therefore share one
            // dispatcher; a plain Use<Dispatcher>() there would give each of them its own.
            ForSingletonOf<Dispatcher>().Use<Dispatcher>();
            For<IDispatcher>().Use(c => c.GetInstance<Dispatcher>());
            For<ICoreDispatcher>().Use(c => c.GetInstance<Dispatcher>());
            ForSingletonOf<IClipboardHelper>().Use<ClipboardHelper>();
            ForSingletonOf<ICopyHelper>().Use<CopyHelper>();
            ForSingletonOf<IPopupHelper>().Use<otPopupHelper>();
            // App resolves ITelemetry once to start a session and ends it on exit, so every other
            // consumer logs into that one session.
            ForSingletonOf<ITelemetry>().Use<Telemetry>();
            ForSingletonOf<IMessage>().Use<Message>();
            ForSingletonOf<ICommonMessages>().Use<CommonMessages>();
            // The settings, the main view model and the lists below are shared, so their state is
            // the same wherever they are resolved.
            ForSingletonOf<RalvoLiaUserSettings>().Use<RalvoLiaUserSettings>();
            ForSingletonOf<MainViewModel>().Use<MainViewModel>();
            ForSingletonOf<RecentBooksList>().Use<RecentBooksList>();
            ForSingletonOf<LibraryCategoriesList>().Use<LibraryCategoriesList>();
            ForSingletonOf<HighlighterList>().Use<HighlighterList>();
            ForSingletonOf<AnnotationCategoriesList>().Use<AnnotationCategoriesList>();
        }
    }
}
