/*
 * Shared container bindings for device, application, fonts, files, networking, XML, the database
 * and EPub building. The device and application singletons can also be reached through their
 * IDevice and IApplication interfaces. The daily reading manager comes from its static Instance().
 * When the container first creates it, the bundled reading-plan templates are copied into place
 * and then scanned.
 */
using System;
using System.Linq;
using core.sybeTor.dailyReading;
using core.otData.sql;
using core.otData.sql.util;
using core.evdaTix.builder;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.file;
using core.talleVia.font;
using core.talleVia.network;
using core.talleVia.storage;
using core.talleVia.xml;
using core.talleVia.xml.sax2;
using core.melreTor.webTextView;
using StructureMap;

namespace core
{
    class SharedRegistry : Registry
    {
        public SharedRegistry()
        {
            ForSingletonOf<otDevice>().Use<CoreDevice>();
            Forward<otDevice, IDevice>();
            ForSingletonOf<otApplication>().Use<CoreApplication>();
            Forward<otApplication, IApplication>();
            ForSingletonOf<IDailyReadingWebService>().Use<DailyReadingWebService>();
            ForSingletonOf<ITextViewManager>().Use<TextViewManager>();
            ForSingletonOf<otFontManager>().Use<FontManager>();
            For<otFile>().Use<FileIO>();
            For<IRandomAccessFile>().Use<FileViewArray>();
            For<IMemoryMappedArray<Int32>>().Use<TempFileIntArray>();
            For<IMemoryMappedArray<byte>>().Use<TempFileByteArray>();
            For<otHTTPConnection>().Use<HttpConnection>();
            For<ISaxReader>().Use<XmlSaxReader>();
            For<IDatabase>().Use<SqliteDatabase>();
            For<IEPubBuilder>().Use<core.evdaTix.builder.EPubBuilder>();
            For<IBuilderDefinitionFetcher>().Use<BuilderDefinitionFetcher>();
            For<evdaTixDelegate>().Use<BuilderDelegate>();
            // As a singleton, this OnCreation step runs once per container. It copies files from
            // the install folder's resources\Books whose names start with "readingtemplate_" into
            // the reading plans folder.
            ForSingletonOf<IDailyReadingManager>().Use(() => otDailyReadingManager.Instance())
                .OnCreation("Installing bundled templates", m =>
                {
                    // Any failure is logged and swallowed, so the manager is still returned,
                    // possibly without the scan having run.
                    try
                    {
                        var sourceFolder = otApplicationData.Instance().GetInstallFolder().GetFolder("resources\\Books");
                        var destinationFolder = otApplicationData.ReadingPlansFolder();
                        var templates = sourceFolder.GetFiles().Where(f => f.GetName().StartsWith("readingtemplate_"));

                        foreach (var templateFile in templates)
                        {
                            // Only missing files are copied, so a template already in the
                            // destination is kept, even if it has changed.
                            if (destinationFolder.GetFile(templateFile.GetName()) == null)
                            {
                                templateFile.Copy(destinationFolder, templateFile.GetName(), true);
                            }
                        }

                        // Scanning comes after copying so that the newly copied templates are
                        // picked up.
                        m.ScanForTemplates();
                    }
                    catch (Exception e) { e.LogException(); }
                });
                
        }
    }
}
