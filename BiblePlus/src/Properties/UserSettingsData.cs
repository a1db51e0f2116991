using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Windows;
using BiblePlus.Views.Windows;
using BiblePlus.Views.Workspace;
using core;
using JetBrains.Annotations;

namespace BiblePlus.Properties
{
   /// <summary>
   /// Describes the assembly of window definitions, dependent on the content that
   /// supports it (that content is entirely the responsibility of the originating 
   /// displays). As implemented, the sets of content suportable is limited to the
   /// main window and possibly one each of the entire set of child "tool" windows.
   /// </summary>
   // We are using kewords like this to try to eliminate that rather nasty "includes from other xml document" warning
   // See also: http://stackoverflow.com/questions/11151789/how-to-overcome-it-does-not-have-a-valid-root-namespace-warning-when-using-data
   [DataContract, KnownType(typeof(GridLength?)), KnownType(typeof(UserTheme)), KnownType(typeof(AppTheme?)), KnownType(typeof(TextViewMetrics))]
   public class UserSettingsData : INotifyPropertyChanged
   {
      public const AppTheme DefaultAppTheme = AppTheme.Light;

      #region Null Properties; Fields

      /// <summary>
      /// Null fields are omitted from the XML, and the property getters supply the defaults.
      /// </summary>
      [DataMember(EmitDefaultValue = false)]
      private bool? _toolsVisible;
      [DataMember(EmitDefaultValue = false)]
      private GridLength? _sidebarSize;
      [DataMember(EmitDefaultValue = false)]
      private GridLength? _mainSize;
      [DataMember(EmitDefaultValue = false)]
      private GridLength? _toolsSize;

      [DataMember(EmitDefaultValue = false)]
      private AppTheme? _appTheme;
      [DataMember(EmitDefaultValue = false)]
      private UserTheme _userTheme;
      [DataMember(EmitDefaultValue = false)]
      private string _fontFamily;
      [DataMember(EmitDefaultValue = false)]
      private double? _fontSize;
       /// <summary>
       /// Unlike its neighbours, this field is written even when null.
       /// </summary>
       [DataMember]
       private bool? _useSavedWorkspace;
      /// <summary>
      /// Deserialization does not run this initializer, hence the OnDeserialized fallback.
      /// </summary>
      [DataMember(EmitDefaultValue = false)]
      private Dictionary<long, TextViewMetrics> _textViewMetrics = new Dictionary<long, TextViewMetrics>();

      #endregion

      [OnDeserialized]
      void OnDeserialized(StreamingContext context)
      {
         _textViewMetrics = _textViewMetrics ?? new Dictionary<long, TextViewMetrics>();
      }

      [DataMember]
      public long CustomerId { get; set; }

      public AppTheme AppTheme
      {
         get { return _appTheme ?? AppTheme.Light; }
         // As with UserTheme.BaseTheme, the application theme is applied before the equality
         // check.
         set { SetProperty(ref _appTheme, ((App)Application.Current).Theme = value); }
      }

      /// <summary>
      /// Created on first access, so callers never get null.
      /// </summary>
      public UserTheme UserTheme => _userTheme ?? (_userTheme = new UserTheme());

      public FontFamily FontFamily
      {
         // "Sitka Text" is used if any installed family name contains "Sitka", otherwise Cambria.
         // Only the family's Source string is stored.
         get { return new FontFamily(_fontFamily ?? (_hasSitka ? "Sitka Text" : "Cambria")); }
         set { SetProperty(ref _fontFamily, value.Source); }
      }

      public double? FontSize
      {
         // The getter never returns null, but an explicit set is still compared against the raw
         // field. Setting 14 over an unset value therefore counts as a change.
         get { return _fontSize ?? 14.0d; }
         set
         {
            // A changed global size clears every per-view size override. For example, going from
            // 14 to 16 sets each TextViewMetrics.FontSize to null.
            if (SetProperty(ref _fontSize, value))
               _textViewMetrics.ForEach(kv => kv.Value.FontSize = null);
         }
      }

       /// <summary>
       /// Raises no change notification, unlike the other settings.
       /// </summary>
       public bool UseSavedWorkspace { get { return _useSavedWorkspace ?? true; } set { _useSavedWorkspace = value; } }

      public bool ToolsVisible
      {
         get { return _toolsVisible ?? true; }
         set { SetProperty(ref _toolsVisible, value); }
      }

      public GridLength SidebarSize
      {
         // The sidebar defaults to 200 pixels. Main and tools split the remaining space 7:3, which
         // is 70% and 30%.
         get { return _sidebarSize ?? new GridLength(200); }
         set { SetProperty(ref _sidebarSize, value); }
      }

      public GridLength MainSize
      {
         get { return _mainSize ?? new GridLength(7, GridUnitType.Star); }
         set { SetProperty(ref _mainSize, value); }
      }

      public GridLength ToolsSize
      {
         get { return _toolsSize ?? new GridLength(3, GridUnitType.Star); }
         set { SetProperty(ref _toolsSize, value); }
      }

      [DataMember]
      public List<WindowDefinition> Windows { get; set; }

      public async Task SaveCurrentWindows()
      {
         Windows = (await WindowDefinition.Create(Application.Current.Windows.Cast<Window>().ToArray())).ToList();
      }

      public async Task LoadSavedWindows()
      {
         Action<Window, WindowDefinition> showWindow = (window, definition) =>
         {
            // The handler is attached before Show so it is in place when SourceInitialized fires.
            if (definition != null)
               window.SourceInitialized += (o, e) => definition.OnOnitialized(window);
            window.Show();
         };

         // A missing window list is treated as empty.
         List<WindowDefinition> windowDefinitions = Windows ?? new List<WindowDefinition>();
         // This snapshot is taken before the new main window is created, so closing it below never
         // closes that window.
         Window[] currentWindows = Application.Current.Windows.Cast<Window>().ToArray();

         var mainVm = IoC.Get<MainViewModel>();
         bool useSaved = _useSavedWorkspace ?? true;
         WindowDefinition mainDefinition = null;
         if (useSaved)
         {
            // Only the first main-window definition with the expected state type is used. Its
            // state is loaded into the view model before the window is shown.
            mainDefinition = windowDefinitions.FirstOrDefault(def => def.IsMainWindow && def.StateObject is MainViewModel.MainViewModelState<MainViewModel>);
            if (mainDefinition != null)
               await ((MainViewModel.MainViewModelState<MainViewModel>)mainDefinition.StateObject).LoadState(mainVm);
         }

         // heads-up: if we need to serialize other types, then we need to enhance this stream by adding
         // additional types via inclusion, reflection, whatever (don't use the <KnownType> method above
         // becasue that is "cached" in some file which the user may not see and possibly overwrite on
         // upgrade, and there is no other way to control and you create a whole mess)

         Window main = Application.Current.MainWindow = IoC.Get<MainWindow>();
         currentWindows.ForEach(w => w.Close());
         main.DataContext = mainVm;
         showWindow(main, mainDefinition);

         // Without a saved workspace, only the main window is shown, and with no definition no
         // saved placement is applied.
         if (!useSaved)
            return;

         // Child states are built concurrently. The main definition is excluded by reference, and
         // definitions whose state builds to null are dropped.
         var definitions = (await Task.WhenAll(windowDefinitions.Where(def => def != mainDefinition && def.StateObject != null)
            .Select(async d => new { Definition = d, DataContext = await d.StateObject.BuildObject()}))).Where(o => o.DataContext != null);

         foreach (var def in definitions)
            showWindow(new ChildWindow(def.DataContext) { ShowActivated = false, Owner = null }, def.Definition);
      }

      protected bool SetProperty<T>(ref T originalValue, T newValue, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
      {
          if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(originalValue, newValue))
              return false;

          originalValue = newValue;
          OnPropertyChanged(propertyName);
          return true;
      }

      public event PropertyChangedEventHandler PropertyChanged;

      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
      {
          var handlers = PropertyChanged;
          if (handlers != null)
              handlers(this, new PropertyChangedEventArgs(propertyName));
      }

      public Dictionary<long, TextViewMetrics> TextViewMetrics => _textViewMetrics;

      /// <summary>
      /// Evaluated once per process.
      /// </summary>
      static bool _hasSitka = Fonts.SystemFontFamilies.Any(ff => ff.Source.Contains("Sitka"));
   }
}
