// Stand-in for Xceed.Wpf.Toolkit.Zoombox: a content control that scales its content, never below
// MinScale, and fits it to its own bounds.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class Zoombox : ContentControl
    {
        public static readonly DependencyProperty MinScaleProperty =
            DependencyProperty.Register(nameof(MinScale), typeof(double), typeof(Zoombox), new PropertyMetadata(0.01));

        private readonly ScaleTransform _scale = new ScaleTransform(1, 1);

        public Zoombox()
        {
            ClipToBounds = true;
        }

        public double MinScale
        {
            get { return (double)GetValue(MinScaleProperty); }
            set { SetValue(MinScaleProperty, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (oldContent is UIElement oldElement)
                oldElement.RenderTransform = Transform.Identity;
            if (newContent is UIElement newElement)
                newElement.RenderTransform = _scale;
        }

        /// <summary>
        /// Scales the content so that all of it shows inside the box, keeping its aspect ratio.
        /// </summary>
        public void FitToBounds()
        {
            if (!(Content is FrameworkElement content) || content.ActualWidth <= 0 || content.ActualHeight <= 0)
                return;
            var scale = Math.Min(ActualWidth / content.ActualWidth, ActualHeight / content.ActualHeight);
            if (double.IsNaN(scale) || double.IsInfinity(scale))
                return;
            scale = Math.Max(scale, MinScale);
            _scale.ScaleX = scale;
            _scale.ScaleY = scale;
        }
    }
}
