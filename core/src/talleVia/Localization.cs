/*
 * Looks up display strings by key in the assembly's embedded "core.Resources.strings" resources,
 * which are loaded once per process, and falls back to the key itself.
 */
using core.melreTor;
using System.Reflection;
using System.Resources;

namespace core.talleVia
{
    internal class Localization : ILocalization
    {
        private static readonly ResourceManager Loader;

        static Localization()
        {
            var type = typeof(Localization);
            var asm = type.Assembly;
            Loader = new ResourceManager("core.Resources.strings", asm);
        }

        public string Localize(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }
            // GetString resolves against the current UI culture and returns null when no entry
            // matches, so an unknown key such as "Save" comes back unchanged.
            return Loader.GetString(key) ?? key;
        }
    }
}
