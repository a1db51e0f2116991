/*
 * Code-behind for an image view that sizes a Zoombox so the picture fits the control. Fitting runs
 * once when the control has loaded and again on later size changes or when a new image source is
 * set. Each fit sets the Zoombox's minimum scale to the fit scale, so the user cannot zoom out
 * past it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace BiblePlus.Views.Controls
{
    public partial class ImageViewer : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageViewer), new PropertyMetadata(null, OnImageSourceChanged));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ImageViewer imageViewer)) return;
            if (!(e.NewValue is ImageSource)) return;
            imageViewer.sizeImageToFit();
        }

        public ImageViewer()
        {
            InitializeComponent();

            RoutedEventHandler loadedEventHandler = null;
            // One-shot handler: it removes itself so a later reload of the control does not refit
            // the image.
            loadedEventHandler = (sender, e) =>
            {
                // unsubscribe from event
                Loaded -= loadedEventHandler;
                sizeImageToFit();
            };
            Loaded += loadedEventHandler;
        }

        /// <summary>
        /// Chooses the smaller of the width and height ratios so the whole image fits. For an
        /// 800×600 frame and a 400×400 image the ratios are 2 and 1.5, giving 1.5. Math.Abs is used
        /// only for the comparison, and the returned ratio keeps its sign.
        /// </summary>
        private static double CalculateImageScalar(double frameWidth, double frameHeight, double imageWidth, double imageHeight)
        {
            var wScalar = Math.Abs(frameWidth / imageWidth);
            var hScalar = Math.Abs(frameHeight / imageHeight);

            // Choose whichever scalar is smaller
            double scalar;
            if (wScalar < hScalar)
            {
                scalar = frameWidth / imageWidth;
            }
            else
            {
                scalar = frameHeight / imageHeight;
            }

            return scalar;
        }

        public void sizeImageToFit()
        {
            var scalar = CalculateImageScalar(ActualWidth, ActualHeight, Image.ActualWidth, Image.ActualHeight);
            // NaN (0/0) or infinity (a size over 0) comes before the image's layout; the fit waits
            // for a later size change.
            if (Double.IsNaN(scalar) || Double.IsInfinity(scalar)) return;

            Zoombox.MinScale = scalar;
            Zoombox.FitToBounds();
        }

        private void UserControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first size change comes from an empty size, and the Loaded handler already
            // covers that initial fit.
            if (e.PreviousSize.Height <= 0 && e.PreviousSize.Width <= 0) return;

            sizeImageToFit();
        }
    }
}
