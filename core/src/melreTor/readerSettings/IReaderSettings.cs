using core.talleVia.font;
using core.deprecated.dortaRia.common;

namespace core.melreTor.readerSettings
{
    /// <summary>
    /// User-settable settings for reader display. Includes fonts, colors, and other display
    /// settings mainly, largely distinct from non-reader settings such as note settings.
    /// </summary>
    public interface IReaderSettings
    {
        /// <summary>
        /// defaultValue is returned when the setting id has no stored value.
        /// </summary>
        short GetInt16ForId (int id, short defaultValue);

        int GetInt32ForId (int id, int defaultValue);

        bool GetBoolForId (int id, bool defaultValue);

        IFont GetFontForId (int id);

        string GetStringForId (int id);

        void PutStringForId (int id, string value);

        /// <summary>
        /// Groups the Put calls until EndBatchSettingsChanges; the two calls must be paired.
        /// </summary>
        void BeginBatchSettingsChanges ();

        void EndBatchSettingsChanges ();

        void PutBoolForId (int id, bool value);

        /// <summary>
        /// Puts fonts back to their defaults; colors are reset separately.
        /// </summary>
        void ResetFontsToDefaults ();

        void ResetColorsToDefaults ();

        void PutFontForId (int id, IFont font);

        void PutInt32ForId (int id, int value);

        void PutInt16ForId (int id, short value);
    }
}
