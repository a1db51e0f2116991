/*
 * Picks an icon template from the application resources by entity type: person, place and topic
 * each map to a resource key. Any other value gives null.
 */
using System;
using System.Windows;
using core.pelteTo.entity;
using BiblePlus.Extensions;

namespace BiblePlus.Views.ValueConverters
{
    public class EntityTypeIconConverter : ValueConverterBase
    {
        protected override object ConvertCore(object value, Type targetType, object parameter)
        {
            // A value that is not an RCEntityTypes is switched as 0, which reaches the default
            // case unless one of the three listed members has that value.
            switch ( value is RCEntityTypes ? (RCEntityTypes) value : 0 )
            {
                case RCEntityTypes.Person:
                    return FindResource("RCEntityPeopleIconTemplate");

                case RCEntityTypes.Place:
                    return FindResource("RCEntityPlacesIconTemplate");

                case RCEntityTypes.Topic:
                    return FindResource("RCEntityTopicsIconTemplate");

                default:
                    return null;
            }
        }

        private static object FindResource(string key)
        {
            object outVal;
            // A key missing from the application resources yields null instead of throwing.
            return Application.Current.Resources.TryGetValue(key, out outVal) ? outVal : null;
        }
    }
}
