/*
 * A dictionary mapping long keys to IObject values. Separate string-keyed lookups are available
 * through TryGetLong, TryGetString and ContainsKey. It can also be filled from a delimited string.
 */
using core.talleVia.prideDexs.windows;
using System.ComponentModel;

namespace core.talleVia.util
{
    public interface IDictionary : IObject, INotifyPropertyChanged
    {
        void Clear ();

        IObject GetValueForKey (long key);

        void SetValueForKey (long key, IObject value);

        void AddKeyValuePairsFromDelimitedString (string dataString);

        bool TryGetLong (string key, out long val);

        bool TryGetString (string key, out string val);

        bool ContainsKey (string key);
    }
}
