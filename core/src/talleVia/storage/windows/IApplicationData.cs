/*
 * Abstracts where the application's local storage folder comes from, as a DirectoryInfo.
 */
using System.IO;

namespace core.talleVia.storage.windows
{
    public interface IApplicationData
    {
        DirectoryInfo GetLocalFolder();
    }
}
