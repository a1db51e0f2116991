namespace core.melreTor
{
    /// <summary>
    /// A default localization provider that uses the strings resx as a resource.
    /// </summary>
    internal class Localization : ILocalization
    {
        /// <summary>
        /// Localizes the specified text.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string Localize(string key)
        {
            // Blank keys are never looked up and give an empty string.
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }
            // When a key has no resource, the key itself is shown instead of null.
            return core.Resources.strings.ResourceManager.GetString(key) ?? key;
        }
    }
}
