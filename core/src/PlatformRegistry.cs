/*
 * StructureMap registry for the platform container. It pulls in the core and shared registries,
 * then binds platform interfaces to implementations. Hashing, formatting, crypto, settings,
 * passwords, localization and application data are singletons; the other bindings have no
 * singleton lifetime.
 */
using core.sybeTor.ePub;
using core.talleVia.application;
using core.talleVia.crypto;
using core.talleVia.datasource;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.settings;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.zip;
using core.melreTor;
using core.Properties;
using StructureMap;

namespace core
{
    public class PlatformRegistry : Registry
    {
        public PlatformRegistry()
        {
            IncludeRegistry<CoreRegistry>();
            IncludeRegistry<SharedRegistry>();
            ForSingletonOf<IHasher>().Use<Hasher>();
            ForSingletonOf<IStringFormatter>().Use<StringFormatter>();
            ForSingletonOf<ICrypto>().Use<Crypto>();
            ForSingletonOf<CoreSettings>();
            ForSingletonOf<otPasswordManager>().Use<PasswordManager>();
            ForSingletonOf<ILocalization>().Use<Localization>();
            ForSingletonOf<IApplicationData>().Use<ApplicationData>();
            // Both application-data interfaces resolve to the same singleton instance rather than
            // to two separate objects.
            Forward<IApplicationData, core.talleVia.storage.windows.IApplicationData>();
            For<AbstractRSAVerification>().Use<RsaVerification>();
            For<otIDataSourceIterator>().Use<DatasourceIterator>();
            For<AbstractSymmetricCrypto>().Use<AesCrypto>();
            For<otEPubResource>().Use<WindowsEPubResource>();
            For<otZipArchive>().Use<ZipArchive>();
            For<otFileDownloadTask>().Use<FileDownloadTask>();
            // Every ILogger the container builds gets a TraceLogListener attached. The cast
            // requires the concrete logger to be an otLogger, or creation throws an
            // InvalidCastException.
            For<ILogger>().OnCreationForAll(x => ((otLogger)x).AddListener(new TraceLogListener()));
        }
    }
}
