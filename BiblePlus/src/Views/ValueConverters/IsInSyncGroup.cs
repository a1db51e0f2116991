/*
 * Returns whether a content sync listener belongs to the SyncGroup given as the parameter, asking
 * the content sync manager on each call; other inputs give UnsetValue.
 */
using core;
using core.melreTor.contentSync;
using core.melreTor.contentSync.windows;
using System;
using System.Windows;

namespace BiblePlus.Views.ValueConverters
{
    public class IsInSyncGroup : MarkupValueConverter<IsInSyncGroup>
    {
        public override object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            var listener = value as IContentSyncListener;

            // The parameter must be a SyncGroup; any other parameter type falls through to
            // UnsetValue.
            if (listener != null && parameter is SyncGroup)
            {
                var syncGroup        = (SyncGroup) parameter;
                var currentSyncGroup = IoC.Get<IContentSyncManager>().GetCurrentSyncGroup(listener);

                return syncGroup == currentSyncGroup;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
