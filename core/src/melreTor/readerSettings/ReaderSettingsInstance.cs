/*
 * Extension methods that cast an IReaderSettings to otReaderSettings and convert colors between
 * the WPF Color type and the core color type, plus a static property that renders a fixed verse
 * passage through the copy pipeline. The color helpers read and write one setting per id. The
 * sample text is rebuilt on every read, so it shows whatever copy options are current at that
 * moment.
 */
using System.Windows;
using System.Windows.Media;
using core.melreTor.readerSettings;
using core.talleVia.graphics;
using core.talleVia.settings;
using core.talleVia.types;
using core.sybeTor.location;
using core.sybeTor.ePub.contentParsing.util;
using core.sybeTor.ePub.contentParsing.writers;

namespace core.melreTor.readerSettings {
  public static class ReaderSettingsExtensions
  {
    public static Color GetColorForId(this IReaderSettings settings, int id) {
      // The cast throws InvalidCastException when the settings object is any other IReaderSettings
      // implementation, so callers must pass the otReaderSettings instance.
      otReaderSettings instance = (otReaderSettings)settings;
      
      return ColorExtenions.AsWindowsColor(instance.GetColorForId(id));
    }
    
    public static void PutColorForId(this IReaderSettings settings, int id, Color color) {
      otReaderSettings instance = (otReaderSettings)settings;
      
      // The Windows color is first turned into the core color type and then cast, so the stored
      // value uses the core representation.
      instance.PutColorForId(id, (otColor)ColorExtenions.AsCoreColor(color));
    }

    /// <summary>
    /// Only 1 and 2 are matched, and every other value, including 0 and negative numbers, falls
    /// through to the study tools key. Each call passes the color shown in the comment above it as
    /// its second argument.
    /// </summary>
    public static Color GetColorForWindowType(this IReaderSettings settings, int windowType) {
      otReaderSettings instance = (otReaderSettings)settings;

      if (1 == windowType) {
        // background_color_front_matter = "253, 253, 247"
        return (instance.GetColorForId ((int)otReaderSettingIdKeys.background_color_front_matter, new otColor (253, 253, 247))).AsWindowsColor ();
      } else if (2 == windowType) {
        // background_color_new_testament = "255, 255, 255"
        return (instance.GetColorForId ((int)otReaderSettingIdKeys.background_color_new_testament, new otColor (255, 255, 255))).AsWindowsColor ();
      }
        // background_color_study_tools = "240, 240, 240"
        return (instance.GetColorForId ((int)otReaderSettingIdKeys.background_color_study_tools, new otColor (240, 240, 240))).AsWindowsColor ();
    }
  }

  /// <summary>
  /// Gets the sample copy text.
  /// </summary>
  public static class ReaderSettings
  {

    /// <summary>
    /// Get a sample "copy" fragment using 2 Timothy 2, let the settings
    /// inform the look and feel of the dynamic text.
    /// </summary>
    /// <value>
    /// The sample copy text.
    /// </value>
    public static string SampleCopyText
    {
      // Nothing is cached. Each read resolves fresh options from the IoC container, sets them up
      // and builds a new fragment.
      get
      {
        otCopyOptions otCopyOptions = IoC.Get<otCopyOptions>();
        // Both fallback values are set before the fragment is built, because the fragment reads
        // them from the options passed to it.
        otCopyOptions.SetFallbackTitle("ESV Bible");
        otCopyOptions.SetFallbackVerseReference("2 Timothy 2:14-15");
        // The HTML passage and the two verse locations are fixed. The fragment's text is converted
        // to a core string and then cast to a .NET string.
        return (string)new otCopyFragment(-1,
          (otString)
          "<div><a class=\"vnum\" data-vnum=\"55.2.14\">14</a>Remind them of these things, and <a class=\"footnote\">y</a>charge them before God<a class=\"footnote\">1</a> <a class=\"footnote\">z</a>not to quarrel about words, <a class=\"footnote\">a</a>which does no good, but only ruins the hearers.  <a data-verse=\"55.2.15\"></a><a class=\"vnum\" data-vnum=\"55.2.15\">15</a>Do your best to present yourself to God as one approved,<a class=\"footnote\">1</a> a worker <a class=\"footnote\">b</a>who has no need to be ashamed, rightly handling the word of truth.</div>",
          new otVerseLocation(55, 2, 14),
          new otVerseLocation(55, 2, 15),
          otCopyOptions).GetTextFragment().ToOTString();
      }
    }

  }
}
