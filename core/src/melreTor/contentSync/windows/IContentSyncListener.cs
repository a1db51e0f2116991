/*
 * Asynchronous form of the location-change callback; it returns a Task so callers can await
 * delivery.
 */
using System.Threading.Tasks;
using core.sybeTor.location;

namespace core.melreTor.contentSync.windows
{
    public interface IContentSyncListener
    {
        Task LocationChangedAsync (IVerseLocation start, IVerseLocation end);
    }
}
