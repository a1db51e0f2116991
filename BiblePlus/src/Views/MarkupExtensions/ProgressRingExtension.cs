/*
 * Builds a progress indicator for each use: a ContentControl drawn with the application's
 * ProgressRingControlTemplate resource, square at the given width (40 by default) and centred in
 * its slot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BiblePlus.Views.MarkupExtensions
{
    public class ProgressRingExtension : MarkupExtension
    {
        private readonly double _width;

        public ProgressRingExtension()
          : this(40.0)
        {
        }

        public ProgressRingExtension(double width)
        {
            this._width = width;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A new control is returned each time because a WPF element can have only one parent.
            // IsHitTestVisible is false so clicks pass through to whatever lies beneath the ring.
            return new ContentControl()
            {
                Template = Application.Current.FindResource("ProgressRingControlTemplate") as ControlTemplate,
                Height = this._width,
                Width = this._width,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false
            };
        }
    }
}
