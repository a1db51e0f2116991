/*
 * Holds a base theme and a set of text colors chosen by the user. Each value is kept nullable so
 * that null means "no override", and null values are left out of the serialized output. Setters go
 * through SetProperty, which raises PropertyChanged only when the value actually changes.
 * ResetCommand clears every color override back to null. The BaseTheme setter also pushes its
 * value into the running App's Theme.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.Properties
{
   [DataContract, KnownType(typeof(Color?)), KnownType(typeof(AppTheme?))]
   public class UserTheme : INotifyPropertyChanged
   {
      /// <summary>
      /// Created on the first read of ResetCommand and reused afterwards, so bindings always see
      /// the same command instance.
      /// </summary>
      private ICommand _resetCommand;

      /// <summary>
      /// A null here reads back as AppTheme.Light through the BaseTheme getter.
      /// </summary>
      [DataMember(EmitDefaultValue = false)]
      private AppTheme? _baseTheme;
      /// <summary>
      /// This and the following color fields stay null until the user picks a color; views are
      /// expected to treat null as "use the theme's own color".
      /// </summary>
      [DataMember(EmitDefaultValue = false)]
      private Color? _textBackgroundColor;
      [DataMember(EmitDefaultValue = false)]
      private Color? _textColor;
      [DataMember(EmitDefaultValue = false)]
      private Color? _redLetteringColor;
      [DataMember(EmitDefaultValue = false)]
      private Color? _strongsColor;
      [DataMember(EmitDefaultValue = false)]
      private Color? _strongsRedLetteringColor;
      [DataMember(EmitDefaultValue = false)]
      private Color? _verseNumberColor;
      [DataMember(EmitDefaultValue = false)]
      private Color? _footnoteColor;
      [DataMember(EmitDefaultValue = false)]
      private Color? _searchHitColor;
      [DataMember(EmitDefaultValue = false)]
      private Color? _hyperlinkColor;

      public ICommand ResetCommand => _resetCommand ?? (_resetCommand = new DelegateCommand(OnReset));

      /// <summary>
      /// Each color is cleared through its property setter so that every cleared color raises its
      /// own PropertyChanged. BaseTheme is left untouched.
      /// </summary>
      private void OnReset()
      {
         TextBackgroundColor = null;
         TextColor = null;
         RedLetteringColor = null;
         StrongsColor = null;
         StrongsRedLetteringColor = null;
         VerseNumberColor = null;
         FootnoteColor = null;
         SearchHitColor = null;
         HyperlinkColor = null;
      }

      public AppTheme BaseTheme
      {
         get { return _baseTheme ?? AppTheme.Light; }
         // The assignment expression sets App.Theme first and then passes that same value to
         // SetProperty. App.Theme is therefore written on every set, even when the value is
         // unchanged and no event fires.
         set { SetProperty(ref _baseTheme, ((App)Application.Current).Theme = value); }
      }

      public Color? TextBackgroundColor
      {
         get { return _textBackgroundColor; }
         set { SetProperty(ref _textBackgroundColor, value); }
      }

      public Color? TextColor
      {
         get { return _textColor; }
         set { SetProperty(ref _textColor, value); }
      }

      public Color? RedLetteringColor
      {
         get { return _redLetteringColor; }
         set { SetProperty(ref _redLetteringColor, value); }
      }

      public Color? StrongsColor
      {
         get { return _strongsColor; }
         set { SetProperty(ref _strongsColor, value); }
      }

      public Color? StrongsRedLetteringColor
      {
         get { return _strongsRedLetteringColor; }
         set { SetProperty(ref _strongsRedLetteringColor, value); }
      }

      public Color? VerseNumberColor
      {
         get { return _verseNumberColor; }
         set { SetProperty(ref _verseNumberColor, value); }
      }

      public Color? FootnoteColor
      {
         get { return _footnoteColor; }
         set { SetProperty(ref _footnoteColor, value); }
      }

      public Color? SearchHitColor
      {
         get { return _searchHitColor; }
         set { SetProperty(ref _searchHitColor, value); }
      }

      public Color? HyperlinkColor
      {
         get { return _hyperlinkColor; }
         set { SetProperty(ref _hyperlinkColor, value); }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
      {
         // Copying the delegate to a local means a handler that unsubscribes between the null
         // check and the call cannot cause a null dereference.
         var handlers = PropertyChanged;
         if (handlers != null)
            handlers(this, new PropertyChangedEventArgs(propertyName));
      }

      protected bool SetProperty<T>(ref T originalValue, T newValue, [CallerMemberName]string propertyName = null)
      {
         // If the values are equal, nothing is stored and no event fires. For example, setting
         // TextColor to null when it is already null returns false.
         if (EqualityComparer<T>.Default.Equals(originalValue, newValue))
            return false;

         originalValue = newValue;
         // CallerMemberName supplies the calling property's name, for example "TextColor" when
         // this is called from the TextColor setter.
         OnPropertyChanged(propertyName);
         return true;
      }
   }
}
