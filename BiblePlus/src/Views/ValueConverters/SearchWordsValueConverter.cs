/*
 * Splits query text into normalized search words and hands them to a derived class.
 * SearchWordsValueConverter returns the word list itself, and HasMultipleSearchWordsValueConverter
 * returns the HasMultiple result for it. Convert sends only non-blank strings through
 * GetSearchWords, and other values give null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;
using BiblePlus.Extensions;
using core.talleVia.types;

namespace BiblePlus.Views.ValueConverters
{
    public class SearchWordsValueConverter : BaseSearchWordsValueConverter<SearchWordsValueConverter>
    {
        protected override object HandleSearchWords( IEnumerable<string> searchWords )
        {
            return searchWords;
        }
    }

    public class HasMultipleSearchWordsValueConverter : BaseSearchWordsValueConverter< HasMultipleSearchWordsValueConverter >
    {
        protected override object HandleSearchWords(IEnumerable<string> searchWords)
        {
            return searchWords.HasMultiple();
        }
    }

    public abstract class BaseSearchWordsValueConverter<T> : MarkupValueConverter<T> where T : class, new()
    {
        /// <summary>
        /// Receives the words from GetSearchWords. This can be an empty sequence when the text held
        /// only punctuation.
        /// </summary>
        protected abstract object HandleSearchWords( IEnumerable<string> searchWords );

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var queryText = value as string;

            // Blank, whitespace-only or non-string values never reach HandleSearchWords.
            if( !string.IsNullOrWhiteSpace( queryText ) )
                return HandleSearchWords( GetSearchWords( queryText ) );

            return null;
        }

        [CanBeNull]
        protected static IEnumerable< string > GetSearchWords( string text )
        {
            // Convert never passes null here, but derived classes can call this static helper
            // directly.
            if( text == null )
                return null;

            // Text is trimmed both before and after conversion to search-index form, so the
            // punctuation and possessive checks below see the edges of the text.
            text = text.Trim();
            text = otStringHelper.ConvertStringToSearchIndexForm( text );

            text = text.Trim();

            // Trim periods from beginning and end of query
            text = otStringHelper.TrimPunctuation( text );

            //Remove any single quote s's in string
            if( text.EndsWith( "'s" ) )
                text = text.Substring( 0, text.Length - 2 ); //Chop off 's at end

            //converting any '@' into ' '
            text = text.Replace( '@', ' ' );

            //getting rid of any special punctuation
            text = otStringHelper.RemoveAllPuctuation( text, true );

            // Splits on spaces and newlines only and drops empty entries, so runs of spaces do not
            // produce empty words.
            return text.Split( new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries );
        }
    }
}
