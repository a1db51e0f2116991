/*
 * A grouping rule that puts every item into one group named by Name, whatever the item is.
 */
using System.ComponentModel;
using System.Globalization;

namespace BiblePlus.Views.Controls
{
    public class SingleGroupDescription : GroupDescription
    {
        public string Name { get; set; }
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            return Name;
        }
    }
}
