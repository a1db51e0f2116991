/*
 * Finds the user section configuration for a tree view node. It takes the TreeViewItem's
 * DataContext as a display group, checks that the group is an item of the parent ItemsControl,
 * then returns the first enabled configuration whose title matches. Any step that fails returns
 * null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using JetBrains.Annotations;
using core;
using core.pelteTo.displayable;
using core.pelteTo.sections;

namespace BiblePlus.Views.ValueConverters
{
    public class SectionConfigConverter : MarkupValueConverter<SectionConfigConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var treeViewItem = value as TreeViewItem;

            if( treeViewItem == null )
                return null;

            var grouping = treeViewItem.DataContext as IRCDisplayableGroup;

            if( grouping == null )
                return null;

            var parentControl = ItemsControl.ItemsControlFromItemContainer( treeViewItem );

            if( parentControl == null )
                return null;

            // Only the sign matters: a group not found in the parent's Items gives null.
            var itemIndex = parentControl.Items.IndexOf( grouping );

            if( itemIndex < 0 )
                return null;

            // Resolves the configuration collection on every call and matches on Title, so two
            // enabled entries with the same title resolve to the first one.
            return IoC.Get<IRCUserSectionConfiguration>().FirstOrDefault( x => x.Enabled && x.Title == grouping.Title );
        }
    }
}
