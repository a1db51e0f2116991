/*
 * Registers the core assembly's services in a StructureMap container. The constructor runs in
 * three stages: it scans this assembly with the default naming conventions, then AutoRegister maps
 * concrete types to interfaces by name, and last it adds explicit singleton registrations. Because
 * the explicit registrations come last, they become the default for any interface the earlier
 * stages already mapped. Most singletons are taken from each class's own Instance member rather
 * than built by the container.
 */
using System;
using StructureMap;
using core.sybeTor.annotations;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using core.sybeTor.library.store;
using core.sybeTor.library.drm;
using core.pelmeTia;
using core.talleVia.font;
using core.sybeTor.history;
using core.sybeTor.library;
using core.talleVia.settings;
using core.pelteTo;
using core.melreTor.readerSettings;
using core.sybeTor.search;
using core.otData.syncservice;
using core.melreTor.contentSync;
using core.sybeTor.dailyReading.store;
using core.sybeTor.dailyReading;
using core.talleVia.logging;
using core.pelteTo.sections;

namespace core.talleVia.application
{
	public class CoreRegistry : Registry
	{
		public CoreRegistry()
		{
			Scan(scanner =>
			{
				scanner.AssemblyContainingType<CoreRegistry>();
				scanner.WithDefaultConventions();
			});

			// Runs after the convention scan, so a mapping made here replaces the convention
			// default for the same interface.
			AutoRegister();

			For<IAnnotationFetchController>().Use<otAnnotationFetchController>();

			// Each of these singletons is obtained from the class's Instance member rather than by
			// the container calling a constructor. Every later IoC lookup of the interface
			// therefore yields the object that member supplies.
			ForSingletonOf<IAnnotationManager>().Use<otAnnotationManager>(string.Empty, otAnnotationManager.Instance);
			ForSingletonOf<IProductDownloadManager>().Use<otProductDownloadManager>(string.Empty, otProductDownloadManager.Instance);
			ForSingletonOf<IDRMManager>().Use<DRMManager>(string.Empty, DRMManager.Instance);
			ForSingletonOf<IFontManager>().Use<otFontManager>(string.Empty, otFontManager.Instance);
			ForSingletonOf<IHistoryManager>().Use<otHistoryManager>(string.Empty, otHistoryManager.Instance);
			ForSingletonOf<ILibrary>().Use<otLibrary>(string.Empty, otLibrary.Instance);
			// This is the only singleton in this list without an Instance member, so the container
			// constructs it once itself.
			ForSingletonOf<INotificationCenter>().Use<WindowsNotificationCenter>();
			ForSingletonOf<IRalvoLiaAccountManager>().Use<RalvoLiaAccountManager>(string.Empty, RalvoLiaAccountManager.Instance);
			ForSingletonOf<IPasswordManager>().Use<otPasswordManager>(string.Empty, otPasswordManager.Instance);
			ForSingletonOf<IRCRelatedContent>().Use<RCRelatedContent>(string.Empty, RCRelatedContent.Instance);
			ForSingletonOf<IRCUserSectionConfiguration>().Use<RCUserSectionConfiguration>(string.Empty, RCUserSectionConfiguration.Instance);
			ForSingletonOf<IReaderSettings>().Use<otReaderSettings>(string.Empty, otReaderSettings.Instance);
			ForSingletonOf<ISearchAllEngine>().Use<SearchAllEngine>(string.Empty, SearchAllEngine.Instance);
			ForSingletonOf<ISearchContextManager>().Use<otSearchContextManager>(string.Empty, otSearchContextManager.Instance);
			ForSingletonOf<ISyncManager>().Use<otSyncManager>(string.Empty, otSyncManager.Instance);
			ForSingletonOf<IStore>().Use<otStore>(string.Empty, otStore.Instance);
			ForSingletonOf<IContentSyncManager>().Use<otContentSyncManager>(string.Empty, otContentSyncManager.Instance);
			ForSingletonOf<IDailyReadingDownloadManager>().Use<otDailyReadingDownloadManager>(string.Empty, otDailyReadingDownloadManager.Instance);
			ForSingletonOf<IDailyReadingManager>().Use<otDailyReadingManager>(string.Empty, otDailyReadingManager.Instance);
			ForSingletonOf<ILogger>().Use<otLogger>(string.Empty, otLogger.Instance);

			// Requests for the concrete otAnnotationManager are forwarded to the
			// IAnnotationManager registration, so both lookups return the same singleton.
			Forward<IAnnotationManager, otAnnotationManager>();
		}

		private void AutoRegister()
		{
			IEnumerable<TypeInfo> typesInfo = typeof(CoreRegistry).GetTypeInfo().Assembly.DefinedTypes;

			TypeInfo[] ignoredTypes = new Type[]
			{
				typeof(INotificationCenter)
			}.Select(t => t.GetTypeInfo()).ToArray();

			// The filter keeps only concrete types that have no method named Instance declared on
			// the type itself. Types with an Instance member are left to the explicit singleton
			// registrations in the constructor.
			foreach(TypeInfo type in typesInfo.Where(x => !x.IsAbstract && !x.IsInterface && !ignoredTypes.Contains(x) && x.GetDeclaredMethod("Instance") == null))
			{
				// The expected interface name is derived from the type name by dropping a leading
				// "ot" and adding "I". For example, otLibrary gives ILibrary and SearchAllEngine
				// gives ISearchAllEngine.
				string interfaceName = $"I{(type.Name.StartsWith("ot") ? type.Name.Substring(2) : type.Name)}";

				// Only a public interface whose simple name matches exactly counts, and its
				// namespace is ignored. If no interface matches, the type is not registered.
				TypeInfo interfaceType = type.ImplementedInterfaces.Select(t => t.GetTypeInfo()).FirstOrDefault(x => x.IsPublic && x.Name == interfaceName);

				ConstructorInfo[] publicConstructors = type.DeclaredConstructors.Where(ctor => ctor.IsPublic).ToArray();

				ConstructorInfo defaultCtor = publicConstructors
					.SingleOrDefault(x => x.GetParameters().IsNullOrEmpty());

				// A type is registered only if it has both a matching interface and a public
				// parameterless constructor. A type whose public constructors all take parameters
				// is skipped.
				if(interfaceType != null && defaultCtor != null)
				{
					// When there are several public constructors, StructureMap would choose the
					// one with the most parameters. The lambda instead forces the parameterless
					// one, invoking it through reflection on each resolution.
					if(publicConstructors.Length > 1)
					{
						For(interfaceType.AsType()).Use(string.Empty, ctx => defaultCtor.Invoke(new object[]{
						}));
					}
					else
					{
						For(interfaceType.AsType()).Use(type.AsType());
					}
				}
			}
		}
	}
}
