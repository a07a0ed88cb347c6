/*
 * Plots total processor load as an area chart of a fixed number of samples. It scrolls one point
 * per timer tick and shows the current load and system uptime in the title. Init derives the tick
 * interval from IntervalShowMin, so one screen holds exactly IntervalShowMin minutes of samples.
 * Each tick appends the reading to a history list that grows even while redrawing is paused.
 * ChartUpdateResume rebuilds the series from that list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace EvnoDor
{
    public class MonitorCPU : Monitor
    {
        private Series MainChartSerie;
        public Color AxisLabelColor;
        public Font AxisLabelFont;
        public Color GraphColor;
        public Color GraphSecondColor;
        public GradientStyle GraphGradientStyle;
        private PerformanceCounter CPUCounter;
        private PerformanceCounter UpTimeCounter;
        /// <summary>
        /// Last XDOTS_PER_SCREEN readings, oldest first; filled on every tick whether or not the
        /// chart is paused.
        /// </summary>
        private List<float> ListCPUValues;

        public MonitorCPU()
        {
            XDOTS_PER_SCREEN = 600;
            XMAJOR_GRIDS = 6;
            CPUCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            UpTimeCounter = new PerformanceCounter("System", "System Up Time");

            MainChartAreaBackColor = Color.DimGray;

            TitleColor = Color.White;
            TitleFont = new Font("Verdana", 12, FontStyle.Bold);

            GraphColor = Color.LightGreen;
            GraphSecondColor = Color.Transparent;
            GraphGradientStyle = GradientStyle.None;
        }

        public override void Init()
        {
            base.Init();
            // With the defaults, 1 * 60 / 600 = 0.1 s per point, so the timer fires every 100 ms;
            // at 120 minutes it is 12 s.
            IntervalCheckSec = IntervalShowMin * 60m / XDOTS_PER_SCREEN;
            ListCPUValues = new List<float>();
            MainTimer.Interval = (int)(1000 * IntervalCheckSec);
        }

        protected override void InitChart()
        {
            base.InitChart();

            MainChartTitle = new Title("0%");
            MainChartTitle.Name = "Title1";
            MainChartTitle.DockedToChartArea = MainChartArea.Name;
            MainChartTitle.Docking = Docking.Top;
            MainChartTitle.ForeColor = TitleColor;
            MainChartTitle.Font = TitleFont;
            MainChartTitle.TextStyle = TextStyle.Shadow;
            MainChartTitle.Text = "CPU 0%";
            MainChart.Titles.Add(MainChartTitle);

            MainChartSerie = new Series();
            MainChartSerie.Name = "Series1";
            MainChartSerie.ChartType = SeriesChartType.Area;
            MainChartSerie.Color = GraphColor;
            MainChartSerie.BackSecondaryColor = GraphSecondColor;
            MainChartSerie.BackGradientStyle = GraphGradientStyle;

            MainChartArea.AxisY.IntervalType = DateTimeIntervalType.Number;
            MainChartSerie.BorderWidth = 2;
            MainChart.Series.Add(MainChartSerie);

            MainChartArea.AxisY.Minimum = 0;
            MainChartArea.AxisY.Maximum = 100;

            MainChartArea.AxisX.IsLabelAutoFit = false;

            MainChartArea.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            MainChartArea.AxisX.MajorGrid.LineColor = AxisXMajorLineColor;
            MainChartArea.AxisY.MajorGrid.LineColor = AxisYMajorLineColor;

            MainChartArea.AxisX.MajorGrid.Interval = (XDOTS_PER_SCREEN / XMAJOR_GRIDS);
            MainChartArea.AxisX.MajorTickMark.Interval = (XDOTS_PER_SCREEN / XMAJOR_GRIDS);

            // кастомные подписи оси Х {используем созданные объекты CustomLabel}
            // которые позволят задать граничные проезды и соответствующие им текстовые подписи
            int nextLabelFrom = 0;
            // Labels run from the oldest time at the left to the most recent at the right. With 1
            // minute and 6 grids they read 01:00, 00:50, 00:40, 00:30, 00:20 and 00:10, each
            // spanning 100 X positions.
            for (int i = XMAJOR_GRIDS - 1; i >= 0; i--)
            {
                decimal min = IntervalShowMin / (decimal)XMAJOR_GRIDS * (i + 1);
                // Rounding can push minutes up and seconds negative, which TimeSpan folds back.
                // For 5/6 minute, Round gives 1 and (0.833 - 1) * 60 truncates to -10, so the span
                // is 50 s. Decimal Math.Round rounds halves to even, so 0.5 gives 0 minutes and 30
                // s.
                TimeSpan time = new TimeSpan(0, (int)Math.Round(min), (int)((min - Math.Round(min)) * 60));
                // Minutes include whole hours, so 120 minutes shows as 120:00 instead of wrapping.
                string lbltxt = (time.Hours * 60 + time.Minutes).ToString("00") + ":" + time.ToString("ss");
                MainChartArea.AxisX.CustomLabels.Add(new CustomLabel(nextLabelFrom, nextLabelFrom + XDOTS_PER_SCREEN / XMAJOR_GRIDS, lbltxt, 0, LabelMarkStyle.Box));
                nextLabelFrom = nextLabelFrom + XDOTS_PER_SCREEN / XMAJOR_GRIDS;
            }

            // первоначальное добавление 0-х данных
            MainChartSerie.Points.Clear();
            // Prefills the series with zeros, so the chart starts full width and every tick can
            // drop one point and add one.
            for (int i = 0; i < XDOTS_PER_SCREEN; i++)
            {
                MainChartSerie.Points.Add(new DataPoint(0, 0d));
            }
        }

        protected override void MainTimer_Tick(object sender, EventArgs e)
        {

            float value = CPUCounter.NextValue();
            // The first read is discarded and the second read supplies the uptime.
            UpTimeCounter.NextValue();
            TimeSpan Time = TimeSpan.FromSeconds(UpTimeCounter.NextValue());

            // Caps the history at one screen of samples by dropping the oldest first.
            if (ListCPUValues.Count == XDOTS_PER_SCREEN)
            {
                ListCPUValues.RemoveAt(0);
            }
            ListCPUValues.Add(value);

            if (chartUpdatePaused == false)
            {
                // Every point has X 0, so the chart places points by their order. Removing the
                // first and appending keeps the count at XDOTS_PER_SCREEN and scrolls the curve
                // left.
                MainChartSerie.Points.RemoveAt(0);
                MainChartSerie.Points.Add(new DataPoint(0, value));

                string padding = string.Empty;
                // Pads one-digit loads with two spaces. For example, 7.4 with 27 h 5 min of uptime
                // shows as "  7% CPU" followed by 27:05.
                if (Math.Round((double)value) < 10)
                {
                    padding = "  ";
                }
                MainChartTitle.Text = string.Format(padding + "{0:n0}% CPU     аптайм {1:00}:{2:mm}", value, (int)Time.TotalHours, Time);
            }

        }

        public override void ChartUpdateResume()
        {
            base.ChartUpdateResume();
            MainChartSerie.Points.Clear();
            for (int i=0; i<XDOTS_PER_SCREEN; i++)
            {
                float CPUValue = 0;
                // Left-pads with zeros. With 250 readings, slots 0 to 349 stay 0 and slot i from
                // 350 on takes ListCPUValues[i - 350], ending with the newest at 599.
                if (i > (XDOTS_PER_SCREEN - ListCPUValues.Count - 1))
                {

                    CPUValue = ListCPUValues[i - (XDOTS_PER_SCREEN - ListCPUValues.Count)];
                }

                MainChartSerie.Points.Add(new DataPoint(0, CPUValue));
            }
        }

    }
}
