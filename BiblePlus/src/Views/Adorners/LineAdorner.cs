/*
 * Draws a small hollow circle on the adorner layer over one element, with a straight line from the
 * circle's right edge to a second point, using a 2-unit pen in the system highlight brush. Both
 * points are dependency properties whose change callback invalidates the visual, so setting either
 * one redraws the adorner. Nothing is drawn until both points are non-null.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BiblePlus.Views.Adorners
{
    public class LineAdorner : Adorner
    {
        private const int RADIUS = 3;
        private readonly Pen _pen;

        public Point? StartingPoint
        {
            get
            {
                return (Point?) this.GetValue(LineAdorner.StartingPointProperty);
            }
            set
            {
                this.SetValue(LineAdorner.StartingPointProperty, value);
            }
        }

        public Point? EndingPoint
        {
            get {
                return (Point?) this.GetValue(LineAdorner.EndingPointProperty);
            }
            set
            {
                this.SetValue(LineAdorner.EndingPointProperty, value);
            }
        }

        public LineAdorner(UIElement adornedElement): base(adornedElement)
        {
            _pen = new Pen(SystemColors.HighlightBrush, 2.0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.StartingPoint != null)
            {
                if (this.EndingPoint != null)
                {
                    // The circle's centre is 4 units right of StartingPoint and its radius is 3,
                    // so it spans X+1 to X+7, and the line starts at X+7, the circle's right edge.
                    // For StartingPoint (10,20) the circle runs from 11 to 17 and the line begins
                    // at (17,20).
                    Point start = new Point(this.StartingPoint.Value.X + 6.0 + 1.0, this.StartingPoint.Value.Y);
                    drawingContext.DrawLine(this._pen, start, this.EndingPoint.Value);
                    Point center = new Point(this.StartingPoint.Value.X + 3.0 + 1.0, this.StartingPoint.Value.Y);
                    drawingContext.DrawEllipse(null, this._pen, center, 3.0, 3.0);
                }
            }
        }

        public  static readonly DependencyProperty StartingPointProperty = DependencyProperty.Register(
            "StartingPoint", typeof (Point?), typeof (LineAdorner),
            new PropertyMetadata(null, (DependencyObject @do, DependencyPropertyChangedEventArgs e) => ((LineAdorner)@do).InvalidateVisual()));

        public static readonly DependencyProperty EndingPointProperty = DependencyProperty.Register(
            "EndingPoint", typeof (Point?), typeof (LineAdorner),
            new PropertyMetadata(null, (DependencyObject @do, DependencyPropertyChangedEventArgs e) => ((LineAdorner)@do).InvalidateVisual()));
    }
}
