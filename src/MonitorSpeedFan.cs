/*
 * Plots selected columns of a SpeedFan log as splines over a fixed time window, with dashed
 * vertical lines where the log has gaps. Each timer tick asks LogReader to check for new data. The
 * reader's NewDataLoadedEvent calls NewDataEvent, which sorts the rows and matches Measures to log
 * columns by LogId. It then puts the newest values in the title and replots every series from
 * scratch, newest row at the right. Measures and IntervalCheckSec must be set before Init, since
 * InitChart creates one series per measure and Init turns IntervalCheckSec into the timer
 * interval. Reader messages are passed on through MessageEvent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace EvnoDor
{
    public class MonitorSpeedFan : Monitor
    {

        public SpeedFanLogReader LogReader;
        public List<SpeedFanMeasure> Measures = new List<SpeedFanMeasure>();
        public int GraphLineWidth;

        public int AxisYMin;
        public int AxisYMax;

        /// <summary>
        /// Dashed vertical markers. Each marker is a top point, a bottom point and an empty point,
        /// and the empty point stops the line joining the next marker.
        /// </summary>
        public Series BreakSeries;

        public int DataIntervalSec;
        /// <summary>
        /// Gap between consecutive log rows, in seconds, above which the curves are cut and a
        /// marker is drawn.
        /// </summary>
        public int BreakLimitSec;

        public MonitorSpeedFan()
        {
            XMAJOR_GRIDS = 6;

            GraphLineWidth = 1;

            AxisYMin = 0;
            AxisYMax = 100;

            LogReader = new SpeedFanLogReader();

            BreakSeries = new Series()
            {
                BorderWidth = 1,
                BorderDashStyle = ChartDashStyle.Dash,
                Color = Color.White,
                ChartType = SeriesChartType.Line
            };

            LogReader.NewDataLoadedEvent += NewDataEvent;
            LogReader.MessageEvent += SpeedFanMessage;
        }

        public override void Init()
        {
            // IntervalCheckSec is not derived in this class, so the caller's value is used as is:
            // 2 gives a 2000 ms tick.
            MainTimer.Interval = (int)(1000 * IntervalCheckSec);

            // Set before base.Init because InitChart reads it for grid spacing and label ranges.
            XDOTS_PER_SCREEN = 600;

            base.Init();
        }

        protected override void InitChart()
        {
            base.InitChart();

            MainChartTitle = new Title();
            MainChartTitle.Name = "Title1";
            MainChartTitle.DockedToChartArea = MainChartArea.Name;
            MainChartTitle.Docking = Docking.Top;
            MainChartTitle.ForeColor = TitleColor;
            MainChartTitle.Font = TitleFont;
            MainChartTitle.TextStyle = TextStyle.Shadow;
            MainChart.Titles.Add(MainChartTitle);

            MainChartArea.AxisY.LineColor = AxisColor;
            MainChartArea.AxisX.LineColor = AxisColor;
            MainChartArea.AxisY.Minimum = AxisYMin;
            MainChartArea.AxisY.Maximum = AxisYMax;
            MainChartArea.AxisY.LabelStyle.ForeColor = AxisYLabelColor;

            MainChartArea.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            MainChartArea.AxisX.MajorGrid.LineColor = AxisXMajorLineColor;
            MainChartArea.AxisY.MajorGrid.LineColor = AxisYMajorLineColor;

            MainChartArea.AxisX.MajorGrid.Interval = (XDOTS_PER_SCREEN / XMAJOR_GRIDS);
            MainChartArea.AxisX.MajorTickMark.Interval = (XDOTS_PER_SCREEN / XMAJOR_GRIDS);

            // Each measure keeps a reference to its series, which NewDataEvent clears and refills.
            foreach (SpeedFanMeasure Measure in Measures)
            {
                Series SerieTmp = new Series()
                {
                    ChartType = SeriesChartType.Spline,
                    BorderWidth = GraphLineWidth,
                    Color = Measure.GraphColor,
                };

                Measure.Series = SerieTmp;
                MainChart.Series.Add(SerieTmp);
            }

            MainChart.Series.Add(BreakSeries);

            // Same time labels as the CPU chart, oldest at the left, e.g. 01:00 down to 00:10 for
            // 1 minute and 6 grids.
            int nextLabelFrom = 0;
            for (int i = XMAJOR_GRIDS - 1; i >= 0; i--)
            {
                decimal min = IntervalShowMin / (decimal)XMAJOR_GRIDS * (i + 1);
                TimeSpan time = new TimeSpan(0, (int)Math.Round(min), (int)((min - Math.Round(min)) * 60));
                string lbltxt = (time.Hours * 60 + time.Minutes).ToString("00") + ":" + time.ToString("ss");
                MainChartArea.AxisX.CustomLabels.Add(new CustomLabel(nextLabelFrom, nextLabelFrom + XDOTS_PER_SCREEN / XMAJOR_GRIDS, lbltxt, 0, LabelMarkStyle.Box));
                nextLabelFrom = nextLabelFrom + XDOTS_PER_SCREEN / XMAJOR_GRIDS;
            }

            // Started only after every measure has its series, which NewDataEvent writes into.
            LogReader.Init();

        }

        protected override void MainTimer_Tick(object sender, EventArgs e)
        {
            LogReader.CheckNew();
        }

        public void NewDataEvent(int ListId)
        {
            // Ascending by Time, so walking the list backwards goes from newest to oldest.
            LogReader.LogItems.Sort(CompareItemsByDate);

            #region find column for every measure
            Dictionary<int, int> MeasureFound = new Dictionary<int, int>();
            // Field 0 is skipped, and field i pairs with YItems[i - 1]; the map goes from that
            // value index to the measure index. Two measures with the same LogId would add the
            // same key and make Add throw.
            for (int i = 1; i < LogReader.LogFieldNames.Count; i++)
            {
                string ColumnId = LogReader.LogFieldNames[i];
                for (int m = 0; m < Measures.Count; m++)
                {
                    SpeedFanMeasure currentMeasure = Measures[m];

                    if (currentMeasure.LogId == ColumnId)
                    {
                        MeasureFound.Add(i - 1, m);
                    }
                }
            }
            #endregion

            #region Prepare Series for new data
            foreach (SpeedFanMeasure Measure in Measures)
            {
                Measure.Series.Points.Clear();
            }

            BreakSeries.Points.Clear();
            #endregion

            #region read and process series of log values
            // Needs at least one row; the newest row supplies both the title values and the right
            // edge of the time window.
            SpeedFanLogItem itemCurrent = LogReader.LogItems[LogReader.LogItems.Count - 1];
            SpeedFanLogItem itemPrevious = itemCurrent;
            SpeedFanLogItem itemPreviousUploaded = null;

            DateTime CheckTimeEnd = itemCurrent.Time;
            // Seconds per X slot, 60 / 600 = 0.1 with defaults.
            double checkIntervalSeconds = IntervalShowMin * 60.0 / XDOTS_PER_SCREEN;
            // The window for the rightmost slot ends at the newest row's time and reaches one slot
            // width back.
            DateTime CheckTimeStart = CheckTimeEnd.AddSeconds(-checkIntervalSeconds);

            // rowIndex walks log rows from newest to oldest. slotIndex walks chart slots from right
            // to left.
            int rowIndex = LogReader.LogItems.Count - 1;
            int slotIndex = XDOTS_PER_SCREEN - 1;

            bool isBreakPoint = false;

            if (MeasureFound.Count > 0)
            {
                // For example, Title CPU and one measure Temp with unit C at 45 gives "CPU: Temp
                // 45C"; the trailing comma and space are cut off.
                string titleText = string.IsNullOrEmpty(Title) ? "" : Title + ": ";
                foreach (KeyValuePair<int, int> Found in MeasureFound)
                {
                    titleText = titleText + Measures[Found.Value].Label + " " + itemPrevious.YItems[Found.Key].ToString() + Measures[Found.Value].UnitLabel + ", ";
                }
                MainChartTitle.Text = titleText.Substring(0, titleText.Length - 2);
            }

            while (slotIndex >= 0 && rowIndex >= 0)
            {
                // разрывы графика
                while (rowIndex > 0 && CheckTimeEnd < itemCurrent.Time)
                {
                    rowIndex--;
                    itemPrevious = itemCurrent;
                    itemCurrent = LogReader.LogItems[rowIndex];
                    // разрываем график
                    if ((itemPrevious.Time.Subtract(itemCurrent.Time)).TotalSeconds > BreakLimitSec)
                    {
                        // On a gap, the window is realigned to the older row, so the idle stretch
                        // takes no slots. Each curve gets its last plotted value at this slot
                        // followed by an empty point, which cuts the spline there.
                        CheckTimeEnd = itemCurrent.Time;
                        CheckTimeStart = CheckTimeEnd.AddSeconds(-checkIntervalSeconds);
                        BreakSeries.Points.Add(new DataPoint(slotIndex, AxisYMax));
                        BreakSeries.Points.Add(new DataPoint(slotIndex, AxisYMin));
                        BreakSeries.Points.Add(new DataPoint(slotIndex, AxisYMin) { IsEmpty = true });
                        foreach (KeyValuePair<int, int> Found in MeasureFound)
                        {
                            Measures[Found.Value].Series.Points.Add(new DataPoint(slotIndex, itemPreviousUploaded.YItems[Found.Key]));
                            Measures[Found.Value].Series.Points.Add(new DataPoint(slotIndex, AxisYMin) { IsEmpty = true });
                        }
                        itemPreviousUploaded = null;
                        isBreakPoint = true;
                    }
                }

                // Moves the window left one slot at a time until it reaches the current row;
                // skipped slots get no points and the spline joins across them. With the 0.1 s
                // default and no break, a row 1 s older than the newest lands at slot 590.
                while (CheckTimeStart > itemCurrent.Time && slotIndex > 0)
                {
                    CheckTimeEnd = CheckTimeEnd.AddSeconds(-checkIntervalSeconds);
                    CheckTimeStart = CheckTimeEnd.AddSeconds(-checkIntervalSeconds);
                    slotIndex--;
                }

                // Plots only while slotIndex and rowIndex are both above 0; otherwise the walk
                // ends.
                if (slotIndex > 0 && rowIndex > 0)
                {
                    foreach (KeyValuePair<int, int> Found in MeasureFound)
                    {
                        SpeedFanMeasure Measure = Measures[Found.Value];
                        // A value is plotted when skipping is off, nothing has been plotted since
                        // the last break, it differs from the previously processed row, or the row
                        // follows a break.
                        if (!Measure.SkipIdenticValues || itemPreviousUploaded == null || itemCurrent.YItems[Found.Key] != itemPreviousUploaded.YItems[Found.Key] || isBreakPoint)
                        {
                            Measure.Series.Points.Add(new DataPoint(slotIndex, itemCurrent.YItems[Found.Key]));
                        }
                    }
                    // Recorded even when its values were skipped, so SkipIdenticValues compares
                    // with the previous row reached here, not the last value drawn.
                    itemPreviousUploaded = itemCurrent;

                    CheckTimeEnd = CheckTimeEnd.AddSeconds(-checkIntervalSeconds);
                    CheckTimeStart = CheckTimeEnd.AddSeconds(-checkIntervalSeconds);
                    slotIndex--;

                    // The next row is read by the break loop above, which steps rowIndex itself.
                    isBreakPoint = false;
                }
                else
                {
                    break;
                }
            }

            // If the rows run out before slot 0, a marker at the last slot shows where the data
            // starts.
            if (slotIndex != 0)
            {
                // чистим ненужную часть графика (осталось некоторое время в начале)
                BreakSeries.Points.Add(new DataPoint(slotIndex, AxisYMax));
                BreakSeries.Points.Add(new DataPoint(slotIndex, AxisYMin));
                BreakSeries.Points.Add(new DataPoint(slotIndex, AxisYMin) { IsEmpty = true });
            }

            // Fixes the X range to the slot count so the view does not rescale to the points
            // present.
            MainChartArea.AxisX.Minimum = 0;
            MainChartArea.AxisX.Maximum = XDOTS_PER_SCREEN;
            #endregion
        }

        /// <summary>
        /// Null rows sort before any row and the rest compare by Time, giving ascending order.
        /// </summary>
        private static int CompareItemsByDate(SpeedFanLogItem x, SpeedFanLogItem y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (y == null)
                    return 1;
                else
                {
                    return x.Time.CompareTo(y.Time);
                }
            }
        }

        public void SpeedFanMessage(string message)
        {
            // Republishes the reader's message with this monitor as sender.
            base.OnMessageReceived(message);
        }
    }

    /// <summary>
    /// Settings for one plotted log column: LogId selects the column, Label and UnitLabel build the
    /// title text, GraphColor colours the spline, and InitChart fills in Series.
    /// </summary>
    public class SpeedFanMeasure
    {
        public string Id;
        public string LogId;
        public string Label;
        public string UnitLabel;
        public Color GraphColor;
        public Series Series;
        /// <summary>
        /// When true, a row whose value equals the previous row's is not plotted, and the spline
        /// runs straight past it.
        /// </summary>
        public bool SkipIdenticValues;

        public SpeedFanMeasure()
        {
            SkipIdenticValues = false;
        }

    }
}
