using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using JetBrains.Annotations;
using core.melreTor.readerSettings;
using core.talleVia.application;

namespace core.Properties
{
  /// <summary>
  /// Exposes cached static reading-pane fonts and colours; a settings change notification clears
  /// the caches so each value is reloaded on next access.
  /// </summary>
  public class CoreSettings : INotificationListener
  {
    // static fields!
    private static IReaderSettings _readerSettings;
    private static ICoreDispatcher _dispatcher;
    /// <summary>
    /// If the container cannot build an instance, this yields null and no instance listens for
    /// settings changes.
    /// </summary>
    private static readonly Lazy<CoreSettings> Instance = new Lazy<CoreSettings>(() =>
    {
      try {
        return IoC.Get<CoreSettings> ();
      }
      catch {
        return null;
      }
    });

    /// <summary>
    /// Touching any static member creates the instance, which registers for SettingsChangeEvent.
    /// </summary>
    static CoreSettings()
    {
      // Just trigger it to load the lazy Instance field
      // so we have an instance to react to setting changes.
      var initializer = Instance.Value;
    }

    public CoreSettings(
      [NotNull] IReaderSettings readerSettings,
      INotificationCenter notificationCenter,
      [NotNull] ICoreDispatcher dispatcher)
    {
      if (readerSettings == null) throw new ArgumentNullException("readerSettings");
      if (dispatcher == null) throw new ArgumentNullException("dispatcher");

      _readerSettings = readerSettings;
      _dispatcher = dispatcher;

      // notificationCenter is not checked, so a null value throws NullReferenceException here.
      notificationCenter.Register(this, "SettingsChangeEvent");
    }

    public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

    private static void OnStaticPropertyChanged([CallerMemberName] string name = null)
    {
      var handler = StaticPropertyChanged;
      // Handlers are invoked through the dispatcher, so they run asynchronously and not on the
      // caller's thread.
      if (handler != null) _dispatcher.RunAsync(() => handler(null, new PropertyChangedEventArgs(name)));
    }

    private static void SetProperty<T>(ref T originalValue, T newValue, [CallerMemberName] string propertyName = null)
    {
      // Nothing is raised when the value is unchanged, for example setting null on a cache that
      // was never loaded.
      if (Equals(originalValue, newValue)) return;
      originalValue = newValue;
      OnStaticPropertyChanged(propertyName);
    }

    /// <summary>
    /// The font family used for resource guide text.
    /// </summary>
    public static FontFamily ResourceGuideFontFamily
    {
      // A null cache is loaded lazily, so assigning null forces a reload from the settings.
      get { return _resourceGuideFontFamily ?? (_resourceGuideFontFamily = _loadResourceGuideFontFamily()); }
      set { SetProperty(ref _resourceGuideFontFamily, value); }
    }
    private static FontFamily _resourceGuideFontFamily;

    /// <summary>
    /// Reloads the underlying font family from the settings, used after an update from the settings engine
    /// </summary>
    private static FontFamily _loadResourceGuideFontFamily()
    {
      // Throws NullReferenceException if no instance was created, because _readerSettings is then
      // unset.
      return new FontFamily(_readerSettings.GetFontForId((int) otReaderSettingIdKeys.annotation_font_front_matter_1)
        .GetFace());
    }

    /// <summary>
    /// The font size used for resource guide text.
    /// </summary>
    public static int? ResourceGuideFontSize
    {
      get { return _resourceGuideFontSize ?? (_resourceGuideFontSize = _loadResourceGuideFontSize()); }
      set { SetProperty(ref _resourceGuideFontSize, value); }
    }
    private static int? _resourceGuideFontSize;

    /// <summary>
    /// Reloads the underlying font size from the settings, used after an update from the settings engine
    /// </summary>
    private static int _loadResourceGuideFontSize()
    {
      return _readerSettings.GetFontForId((int) otReaderSettingIdKeys.annotation_font_front_matter_1).GetSize();
    }

    /// <summary>
    /// The foreground color used for resource guide foreground (text) color.
    /// </summary>
    public static SolidColorBrush ResourceGuideForeground
    {
      get { return _resourceGuideForeground ?? (_resourceGuideForeground = _loadResourceGuideForeground()); }
      set { SetProperty(ref _resourceGuideForeground, value); }
    }
    private static SolidColorBrush _resourceGuideForeground;

    /// <summary>
    /// Reloads the underlying resource guide foreground (text) color from the settings, used after an update from the settings engine
    /// </summary>
    private static SolidColorBrush _loadResourceGuideForeground()
    {
      return new SolidColorBrush(_readerSettings.GetColorForId((int) otReaderSettingIdKeys.annotation_color_fore_front_matter_1));
    }


    /// <summary>
    /// The font family used for notes & study tools text
    /// </summary>
    public static FontFamily NotesFontFamily
    {
      get { return _notesFontFamily ?? (_notesFontFamily = _loadNotesFontFamily()); }
      set { SetProperty(ref _notesFontFamily, value); }
    }
    private static FontFamily _notesFontFamily; // 1231 "annotation_font_study_tools_1"

    /// <summary>
    /// Reloads the underlying font family from the settings, used after an update from the settings engine
    /// </summary>
    private static FontFamily _loadNotesFontFamily()
    {
      // The embedded font family is loaded first, and the user's chosen face is inserted before
      // its last map so it takes precedence over that final fallback.
      var fontFamily = new FontFamily(new Uri("pack://application:,,,"), "/resources/#BiblePlusUI");
      var mapCount = fontFamily.FamilyMaps.Count;
      // If the embedded family has no maps, the insert index is -1 and this throws.
      fontFamily.FamilyMaps.Insert(mapCount - 1, new FontFamilyMap { Target = _readerSettings.GetFontForId((int) otReaderSettingIdKeys.annotation_font_study_tools_1).GetFace() });
      return fontFamily;
    }

    /// <summary>
    /// The font size used for notes & study tools text
    /// </summary>
    public static int? NotesFontSize
    {
      get { return _notesFontSize ?? (_notesFontSize = _loadNotesFontSize()); }
      set { SetProperty(ref _notesFontSize, value); }
    }
    private static int? _notesFontSize;

    /// <summary>
    /// Reloads the underlying font size from the settings, used after an update from the settings engine
    /// </summary>
    private static int _loadNotesFontSize()
    {
      return _readerSettings.GetFontForId((int) otReaderSettingIdKeys.annotation_font_study_tools_1).GetSize();
    }

    /// <summary>
    /// The foreground color used for notes & study tools text
    /// </summary>
    public static SolidColorBrush NotesForeground
    {
      get { return _notesForeground ?? (_notesForeground = _loadNotesForeground()); }
      set { SetProperty(ref _notesForeground, value); }
    }
    private static SolidColorBrush _notesForeground;

    /// <summary>
    /// Reloads the underlying notes & study tools text color from the settings, used after an update from the settings engine
    /// </summary>
    private static SolidColorBrush _loadNotesForeground()
    {
      // This reads front-matter colour slot 3, not a study-tools key like the notes font does.
      return new SolidColorBrush(_readerSettings.GetColorForId((int) otReaderSettingIdKeys.annotation_color_fore_front_matter_3));
    }

    public void HandleNotification(object sender, string notificationName, object data)
    {
      // clear the cached values so they are reloaded from the settings on next access
      ResourceGuideFontFamily = null;
      // Each null raises a change notification, so bindings read the property again and reload it.
      ResourceGuideFontSize = null;
      ResourceGuideForeground = null;
      NotesFontFamily = null;
      NotesFontSize = null;
      NotesForeground = null;
    }
  }
}
