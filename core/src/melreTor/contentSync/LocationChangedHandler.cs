/*
 * Delegate signature for location changes, carrying a start and an end verse location.
 */
using core.sybeTor.location;

namespace core.melreTor.contentSync
{
    public delegate void LocationChangedHandler (IVerseLocation start, IVerseLocation end);
}
