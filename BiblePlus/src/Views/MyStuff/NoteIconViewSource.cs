/*
 * Exposes the note icon keys from the NoteIcons.xaml resource dictionary as a grouped and sorted
 * collection view. The keys are read and filtered once per process through a thread-safe lazy
 * value. Each instance then turns every key into an item that holds the full key and its third
 * underscore-separated part, groups the items by that part and sorts them by key.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace BiblePlus.Views.MyStuff
{
    public class NoteIconViewSource : CollectionViewSource
    {
        private static readonly Lazy<string[]> _iconResources = new Lazy<string[]>(LoadIconResources, LazyThreadSafetyMode.ExecutionAndPublication);

        public NoteIconViewSource()
        {
            this.Source = (from key in NoteIconViewSource._iconResources.Value.Cast<string>()
            select new { IconString = key, IconType = key.Split('_')[2] }).ToList();
            // The group and sort descriptions find the anonymous type's properties by name, so
            // these strings must match IconType and IconString.
            this.GroupDescriptions.Add(new PropertyGroupDescription("IconType"));
            this.SortDescriptions.Add(new SortDescription("IconString", ListSortDirection.Ascending));
        }

        private static string[] LoadIconResources()
        {
            // The pack URI names the entry assembly by its short name (a pack URI takes no full
            // assembly name), so NoteIcons.xaml must be compiled into the entry executable.
            Uri source = new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/images/vectors/NoteIcons.xaml", UriKind.RelativeOrAbsolute);
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = source;
            return dictionary.Keys.OfType<string>().Where(IsNoteIconKey).ToArray();
        }

        /// <summary>
        /// Keeps keys that start with "Annotation_Inline" and have at least three
        /// underscore-separated parts, and drops the Bookmark, Tag, Highlight and Bookribbon types.
        /// For example, "Annotation_Inline_Cross_Red" splits into four parts and is kept with type
        /// "Cross". The length check also makes the constructor's [2] index valid.
        /// </summary>
        private static bool IsNoteIconKey(string key)
        {
            if (!key.StartsWith("Annotation_Inline"))
            {
                return false;
            }
            string[] parts = key.Split('_');
            if (parts.Length < 3)
            {
                return false;
            }
            string iconType = parts[2];
            if (iconType == "Bookmark" || iconType == "Tag" || iconType == "Highlight" || iconType == "Bookribbon")
            {
                return false;
            }
            return true;
        }
    }
}
