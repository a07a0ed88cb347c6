// Stand-in for System.Windows.Forms.DataVisualization.Charting: Mono's copy throws NotImplementedException
// and no registry here serves the package. Only the types and members SystemMonitor uses; it keeps what
// is set so that it can be read back, and paints plainly: back colours, titles, point labels and each
// series' points joined as a polyline, with no axes, grids, gradients or legends.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Only Dash and Dot exist here, so an unset Grid.LineDashStyle or Series.BorderDashStyle reads
    /// as Dash. In the library the enum has more members and both default to Solid.
    /// </summary>
    public enum ChartDashStyle { Dash, Dot }

    /// <summary>
    /// Only Number exists here, so an unset Axis.IntervalType reads as Number, where the library's
    /// default is Auto.
    /// </summary>
    public enum DateTimeIntervalType { Number }

    public enum Docking { Top }

    public enum GradientStyle { None, Center, DiagonalLeft, DiagonalRight, HorizontalCenter, LeftRight, TopBottom, VerticalCenter }

    public enum LabelMarkStyle { Box }

    /// <summary>
    /// Area is the first member, so a Series whose ChartType is never set is Area here, whereas the
    /// library defaults it to Column.
    /// </summary>
    public enum SeriesChartType { Area, Line, Spline, StackedBar100 }

    /// <summary>
    /// Only Shadow exists here, so an unset Title.TextStyle reads as Shadow, unlike the library,
    /// whose default is Default.
    /// </summary>
    public enum TextStyle { Shadow }

    /// <summary>Percentages of the chart.</summary>
    public class ElementPosition
    {
        public bool Auto { get; set; } = true;
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class LabelStyle
    {
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public string Format { get; set; }
    }

    public class Grid
    {
        public ChartDashStyle LineDashStyle { get; set; }
        public Color LineColor { get; set; }
        public double Interval { get; set; }
    }

    public class TickMark
    {
        public double Interval { get; set; }
    }

    public class CustomLabel
    {
        public double FromPosition { get; set; }
        public double ToPosition { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// This stub ignores rowIndex and markStyle. The library's CustomLabel keeps them as
        /// RowIndex and LabelMark.
        /// </summary>
        public CustomLabel(double fromPosition, double toPosition, string text, int rowIndex, LabelMarkStyle markStyle)
        {
            FromPosition = fromPosition;
            ToPosition = toPosition;
            Text = text;
        }
    }

    public class Axis
    {
        public Color LineColor { get; set; }
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public DateTimeIntervalType IntervalType { get; set; }
        /// <summary>NaN until set: the range then follows the data.</summary>
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public bool IsLabelAutoFit { get; set; }
        public Grid MajorGrid { get; } = new Grid();
        public TickMark MajorTickMark { get; } = new TickMark();
        public Collection<CustomLabel> CustomLabels { get; } = new Collection<CustomLabel>();
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public ElementPosition Position { get; } = new ElementPosition();
        public ElementPosition InnerPlotPosition { get; } = new ElementPosition();
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Color BackColor { get; set; }
    }

    public class Title
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string DockedToChartArea { get; set; }
        public Docking Docking { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public TextStyle TextStyle { get; set; }

        public Title() : this("") { }

        public Title(string text)
        {
            Text = text;
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; }
        public string Label { get; set; }
        /// <summary>An empty point is not drawn, and the line breaks there.</summary>
        public bool IsEmpty { get; set; }

        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public SeriesChartType ChartType { get; set; }
        public Color Color { get; set; }
        public Color BackSecondaryColor { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public int BorderWidth { get; set; } = 1;
        public Color BorderColor { get; set; }
        public ChartDashStyle BorderDashStyle { get; set; }
        public Font Font { get; set; }
        public Color LabelForeColor { get; set; }
        public Collection<DataPoint> Points { get; } = new Collection<DataPoint>();
    }

    public class Chart : Control
    {
        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();
        public Collection<Title> Titles { get; } = new Collection<Title>();
        public Collection<Series> Series { get; } = new Collection<Series>();
        public Color BorderlineColor { get; set; }

        public Chart()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            // Nothing here reports a change of data or titles, so the chart repaints a few times a second.
            var repaint = new Timer { Interval = 250, Enabled = true };
            repaint.Tick += (s, e) => Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            ChartArea area = ChartAreas[0];
            ElementPosition inner = area.InnerPlotPosition;
            var plot = new RectangleF(Width * inner.X / 100, Height * inner.Y / 100, Width * inner.Width / 100, Height * inner.Height / 100);
            using (var back = new SolidBrush(area.BackColor))
                g.FillRectangle(back, plot);

            float titleY = 0;
            foreach (Title title in Titles)
            {
                Font font = title.Font ?? Font;
                using (var brush = new SolidBrush(title.ForeColor))
                    g.DrawString(title.Text, font, brush, plot.X, titleY);
                titleY += font.GetHeight(g);
            }

            foreach (Series series in Series)
                PaintSeries(g, series, area, plot);
        }

        private void PaintSeries(Graphics g, Series series, ChartArea area, RectangleF plot)
        {
            if (series.Points.Count == 0)
                return;
            // Points whose X values are all zero are drawn by index, as in an indexed series.
            bool indexed = series.Points.All(p => p.XValue == 0);
            double[] x = Fractions(series.Points.Select((p, i) => indexed ? i : p.XValue), area.AxisX);
            // A stacked 100% point is drawn at its share of all stacked points at the same X.
            double[] y = Fractions(series.Points.Select(p => series.ChartType != SeriesChartType.StackedBar100 ? p.YValues[0]
                : 100 * p.YValues[0] / Series.Where(s => s.ChartType == series.ChartType).SelectMany(s => s.Points)
                    .Where(q => q.XValue == p.XValue).Sum(q => q.YValues[0])), area.AxisY);

            PointF? previous = null;
            using (var pen = new Pen(series.Color, series.BorderWidth))
            using (var labelBrush = new SolidBrush(series.LabelForeColor))
            {
                for (int i = 0; i < series.Points.Count; i++)
                {
                    DataPoint point = series.Points[i];
                    if (point.IsEmpty)
                    {
                        previous = null;
                        continue;
                    }
                    var at = new PointF(plot.X + (float)x[i] * plot.Width, plot.Bottom - (float)y[i] * plot.Height);
                    if (previous != null)
                        g.DrawLine(pen, previous.Value, at);
                    if (!string.IsNullOrEmpty(point.Label))
                        g.DrawString(point.Label, series.Font ?? Font, labelBrush, at);
                    previous = at;
                }
            }
        }

        /// <summary>Each value's place between the axis bounds, or between the lowest and highest value where a bound is not set.</summary>
        private static double[] Fractions(IEnumerable<double> values, Axis axis)
        {
            double[] all = values.ToArray();
            double min = double.IsNaN(axis.Minimum) ? all.Min() : axis.Minimum;
            double max = double.IsNaN(axis.Maximum) ? all.Max() : axis.Maximum;
            return all.Select(v => max == min ? 0 : (v - min) / (max - min)).ToArray();
        }
    }
}
