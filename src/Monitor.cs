/*
 * Holds the shared chart and timer setup for the monitors. Callers set the public colours, fonts
 * and sizes, then call Init, which builds the chart through the overridable InitChart.
 * MonitoringStart then starts the timer, whose ticks reach the subclass's MainTimer_Tick.
 * Subclasses set the X resolution fields before their chart is built and add their own series.
 * ChartUpdatePause and ChartUpdateResume only flip a flag that subclasses read. OnMessageReceived
 * raises MessageEvent for any subscribers.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace EvnoDor
{
    public abstract class Monitor
    {
        public delegate void MessageEventHandler(Monitor sender, string message);
        public event MessageEventHandler MessageEvent;

        /// <summary>
        /// Number of X positions across the plot; subclasses must set it before InitChart reads it
        /// for grid spacing and label ranges.
        /// </summary>
        protected int XDOTS_PER_SCREEN;
        /// <summary>
        /// Number of major X divisions; grid lines fall XDOTS_PER_SCREEN / XMAJOR_GRIDS positions
        /// apart, e.g. 600 / 6 = 100.
        /// </summary>
        protected int XMAJOR_GRIDS;
        /// <summary>
        /// Seconds between samples; subclasses turn it into MainTimer.Interval in milliseconds, so
        /// 0.1 gives 100 ms.
        /// </summary>
        public decimal IntervalCheckSec;
        protected int _intervalShowMin;

        public int ChartWidth;
        public int ChartHeight;
        public string Title = "";

        public Chart MainChart;
        protected ChartArea MainChartArea;
        /// <summary>
        /// A Windows Forms timer, so ticks run on the UI thread and MainTimer_Tick can touch the
        /// chart directly.
        /// </summary>
        protected Timer MainTimer = new Timer();
        public Color MainChartAreaBackColor;

        public Color AxisColor;

        public Color AxisXMajorLineColor;
        public Color AxisXLabelColor;
        public Font AxisXLabelFont;

        public Color AxisYMajorLineColor;
        public Color AxisYLabelColor;
        public Font AxisYLabelFont;

        protected Title MainChartTitle;
        public Color TitleColor;
        public Font TitleFont;

        public Color UsedColor;
        public Color UsedSecondColor;

        public Color FreeColor;
        public Color FreeSecondColor;

        public GradientStyle BarGradientStyle;
        public Color BarBorderColor;
        public int BarBorderWidth;

        public Color BarLabelColor;
        public Font BarLabelFont;
        
        public int IntervalShowMin
        {
            get { return _intervalShowMin; }
            // Accepts 1 to 120 minutes of history on screen; any value outside throws before the
            // field changes.
            set
            {
                if (value > 120)
                {
                    throw new Exception("Value is too big! 120 is max");
                }
                else if (value < 1)
                {
                    throw new Exception("Value is too small! 1 is min");
                }
                _intervalShowMin = value;
            }
        }

        /// <summary>
        /// Set by ChartUpdatePause; subclasses skip redrawing while it is true.
        /// </summary>
        public bool chartUpdatePaused = false;

        public Monitor()
        {
            // Goes through the setter, so the default passes the same range check as later values.
            IntervalShowMin = 1;
            ChartWidth = 700;
            ChartHeight = 300;
            // Wired once here, so subclasses override MainTimer_Tick instead of subscribing.
            MainTimer.Tick += new EventHandler(MainTimer_Tick);
        }

        public virtual void Init()
        {
            InitChart();
        }

        /// <summary>
        /// Creates a new Chart and reads the colour and font fields now, so they must be set first;
        /// later assignments to those fields do not reach the chart.
        /// </summary>
        protected virtual void InitChart()
        {
            MainChart = new Chart { Name = "chart1" };
            MainChartArea = new ChartArea { Name = "ChartArea1" };
            MainChart.ChartAreas.Add(MainChartArea);
            MainChart.Location = new Point(12, 12);
            MainChart.Size = new Size(ChartWidth, ChartHeight);
            MainChart.TabIndex = 0;
            // Positions are percentages of the chart, so the area fills it completely.
            MainChartArea.Position.Auto = false;
            MainChartArea.Position.X = 0;
            MainChartArea.Position.Y = 0;
            MainChartArea.Position.Height = 100;
            MainChartArea.Position.Width = 100;

            // Inner plot percentages of the area leave a 5% left and 6% top margin, and 4% right
            // and 9% bottom (100 - 5 - 91, 100 - 6 - 85).
            MainChartArea.InnerPlotPosition.Auto = false;
            MainChartArea.InnerPlotPosition.X = 5;
            MainChartArea.InnerPlotPosition.Y = 6;
            MainChartArea.InnerPlotPosition.Height = 85;
            MainChartArea.InnerPlotPosition.Width = 91;

            MainChartArea.AxisY.LineColor = AxisColor;
            MainChartArea.AxisY.LabelStyle.ForeColor = AxisYLabelColor;
            MainChartArea.AxisY.LabelStyle.Font = AxisYLabelFont;
            MainChartArea.AxisX.LineColor = AxisColor;
            MainChartArea.AxisX.LabelStyle.ForeColor = AxisXLabelColor;
            MainChartArea.AxisX.LabelStyle.Font = AxisXLabelFont;

            MainChart.BackColor = Color.Transparent;
            MainChartArea.BackColor = MainChartAreaBackColor;
            MainChart.BorderlineColor = Color.Empty;
        }

        protected virtual void MainTimer_Tick(object sender, EventArgs e)
        {

        }

        public virtual void MonitoringStart()
        {
            MainTimer.Start();
        }

        public virtual void MonitoringStop()
        {
            MainTimer.Stop();
        }

        public virtual void ChartUpdatePause()
        {
            chartUpdatePaused = true;
        }

        public virtual void ChartUpdateResume()
        {
            chartUpdatePaused = false;
        }

        protected virtual void OnMessageReceived(string message)
        {
            // With no subscribers the message is dropped.
            if (MessageEvent != null)
                MessageEvent(this, message);
        }

    }
}
