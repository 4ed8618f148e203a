// Stand-in for the Blend SDK's Arc shape (Microsoft.Expression.Drawing), which no registry serves.
// Only what Window1.xaml uses: StartAngle, EndAngle, ArcThickness and ArcThicknessUnit.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Drawing")]

namespace Microsoft.Expression.Drawing
{
    public enum ArcUnit { Pixel, Percent }

    /// <summary>
    /// The ring between StartAngle and EndAngle (degrees, 0 at the top, clockwise).
    /// ArcThickness is in pixels, or with Percent a part of the radius (1 = the whole disc).
    /// </summary>
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register("StartAngle", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(360.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register("ArcThickness", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ArcThicknessUnitProperty = DependencyProperty.Register("ArcThicknessUnit", typeof(ArcUnit), typeof(Arc),
            new FrameworkPropertyMetadata(ArcUnit.Pixel, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle { get { return (double)GetValue(StartAngleProperty); } set { SetValue(StartAngleProperty, value); } }
        public double EndAngle { get { return (double)GetValue(EndAngleProperty); } set { SetValue(EndAngleProperty, value); } }
        public double ArcThickness { get { return (double)GetValue(ArcThicknessProperty); } set { SetValue(ArcThicknessProperty, value); } }
        public ArcUnit ArcThicknessUnit { get { return (ArcUnit)GetValue(ArcThicknessUnitProperty); } set { SetValue(ArcThicknessUnitProperty, value); } }

        protected override Geometry DefiningGeometry
        {
            get
            {
                Point C = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                double R = Math.Min(RenderSize.Width, RenderSize.Height) / 2;
                double T = ArcThicknessUnit == ArcUnit.Percent ? ArcThickness * R : ArcThickness;
                double r = Math.Max(R - T, 0);
                double Sweep = EndAngle - StartAngle;

                if (Math.Abs(Sweep) >= 360)
                {
                    GeometryGroup Ring = new GeometryGroup();//EvenOdd: the inner circle is a hole
                    Ring.Children.Add(new EllipseGeometry(C, R, R));
                    if (r > 0) Ring.Children.Add(new EllipseGeometry(C, r, r));
                    return Ring;
                }

                bool Large = Math.Abs(Sweep) > 180;
                SweepDirection Dir = Sweep >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                SweepDirection Back = Sweep >= 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                StreamGeometry g = new StreamGeometry();
                using (StreamGeometryContext ctx = g.Open())
                {
                    ctx.BeginFigure(PointAt(C, R, StartAngle), true, true);
                    ctx.ArcTo(PointAt(C, R, EndAngle), new Size(R, R), 0, Large, Dir, true, false);
                    ctx.LineTo(PointAt(C, r, EndAngle), true, false);
                    ctx.ArcTo(PointAt(C, r, StartAngle), new Size(r, r), 0, Large, Back, true, false);
                }
                g.Freeze();
                return g;
            }
        }

        private static Point PointAt(Point C, double Radius, double Angle)
        {
            double a = Angle * Math.PI / 180;
            return new Point(C.X + Radius * Math.Sin(a), C.Y - Radius * Math.Cos(a));
        }
    }
}
