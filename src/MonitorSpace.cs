/*
 * Draws one 100%-stacked bar per disk named in ListDisks, split into used and free space with size
 * labels. On each timer tick it redraws from the live drive list unless paused. ListDisks must be
 * filled before Init, because InitChart sizes the X axis and creates one label per entry from it.
 * LoadNewData rebuilds both series from scratch each time, placing disk i at X = i + 1.
 * FormatByteAmountToString turns the byte counts into bar labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Drawing;

using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace EvnoDor
{
    public class MonitorSpace : Monitor
    {

        /// <summary>
        /// Used and free parts of each bar; StackedBar100 stacks them so every bar reaches 100%
        /// whatever the disk size.
        /// </summary>
        private Series SerieUsed;
        private Series SerieFree;

        private PerformanceCounter CPUCounter;
        private List<float> ListCPUValues;

        /// <summary>
        /// Drive names without the colon and backslash, e.g. C for C:\; list order decides bar
        /// position.
        /// </summary>
        public List<string> ListDisks = new List<string>();

        public MonitorSpace()
        {
            XDOTS_PER_SCREEN = 600;
            XMAJOR_GRIDS = 5;
            // Computed from the default IntervalShowMin of 1, giving 0.1 s; Init turns whatever
            // value the public field holds then into the timer interval, 100 ms by default.
            IntervalCheckSec = IntervalShowMin * 60m / XDOTS_PER_SCREEN;
            CPUCounter = new PerformanceCounter();

            MainChartAreaBackColor = Color.DimGray;

            AxisXLabelFont = new Font("Verdana", 12);
            AxisXLabelColor = Color.White;
            AxisYLabelFont = new Font("Verdana", 12);
            AxisYLabelColor = Color.White;

            FreeSecondColor = Color.Transparent;
            UsedSecondColor = Color.Transparent;
            BarBorderColor = Color.White;
            BarBorderWidth = 1;

            TitleColor = Color.White;
            TitleFont = new Font("Verdana", 12, FontStyle.Bold);
        }

        public override void Init()
        {
            base.Init();
            ListCPUValues = new List<float>();

            MainTimer.Interval = (int)(1000 * IntervalCheckSec);

            CPUCounter.CategoryName = "Processor";
            CPUCounter.CounterName = "% Processor Time";
            CPUCounter.InstanceName = "_Total";
        }

        protected override void InitChart()
        {
            base.InitChart();

            MainChartTitle = new Title("Используемое / свободное место");
            MainChartTitle.Name = "Title1";
            MainChartTitle.DockedToChartArea = MainChartArea.Name;
            MainChartTitle.Docking = Docking.Top;
            MainChartTitle.ForeColor = TitleColor;
            MainChartTitle.Font = new Font(TitleFont.Name, TitleFont.Size, FontStyle.Bold);
            MainChartTitle.TextStyle = TextStyle.Shadow;
            MainChart.Titles.Add(MainChartTitle);

            SerieUsed = new Series();
            SerieUsed.Name = "SerieUsed";
            SerieUsed.BorderWidth = BarBorderWidth;
            SerieUsed.ChartType = SeriesChartType.StackedBar100;
            SerieUsed.Color = UsedColor;
            SerieUsed.BackSecondaryColor = UsedSecondColor;
            SerieUsed.BorderColor = BarBorderColor;
            SerieUsed.BackGradientStyle = BarGradientStyle;
            SerieUsed.Font = BarLabelFont;
            SerieUsed.LabelForeColor = BarLabelColor;
            MainChart.Series.Add(SerieUsed);

            SerieFree = new Series();
            SerieFree.Name = "SerieFree";
            SerieFree.BorderWidth = BarBorderWidth;
            SerieFree.ChartType = SeriesChartType.StackedBar100;
            SerieFree.Color = FreeColor;
            SerieFree.BackSecondaryColor = FreeSecondColor;
            SerieFree.BorderColor = BarBorderColor;
            SerieFree.BackGradientStyle = BarGradientStyle;
            SerieFree.Font = BarLabelFont;
            SerieFree.LabelForeColor = BarLabelColor;
            MainChart.Series.Add(SerieFree);

            MainChartArea.AxisY.IntervalType = DateTimeIntervalType.Number;
            MainChartArea.AxisY.Minimum = 0;
            MainChartArea.AxisY.Maximum = 100;
            MainChartArea.AxisX.Minimum = 0;
            // One unit per disk plus a margin each side: with 3 disks the axis runs 0 to 4 and the
            // bars sit at 1, 2 and 3.
            MainChartArea.AxisX.Maximum = ListDisks.Count + 1;
            // AxisY runs 0 to 100 because StackedBar100 plots percentages.
            MainChartArea.AxisY.LabelStyle.Format = "{0}%";

            // Builds a bold copy because a Font's style cannot be changed after creation.
            MainChartArea.AxisX.LabelStyle.Font = new Font(AxisXLabelFont.Name, AxisXLabelFont.Size, FontStyle.Bold);

            MainChartArea.AxisX.IsLabelAutoFit = false;

            MainChartArea.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            MainChartArea.AxisX.MajorGrid.LineColor = AxisXMajorLineColor;
            MainChartArea.AxisY.MajorGrid.LineColor = AxisYMajorLineColor;

            MainChartArea.AxisX.MajorGrid.Interval = (XDOTS_PER_SCREEN / XMAJOR_GRIDS);
            MainChartArea.AxisX.MajorTickMark.Interval = (XDOTS_PER_SCREEN / XMAJOR_GRIDS);

            // кастомные подписи оси Х {используем созданные объекты CustomLabel}
            // которые позволят задать граничные проезды и соответствующие им текстовые подписи
            for (int i = 0; i < ListDisks.Count; i++)
            {
                // Spans i + 0.5 to i + 1.5, so the label is centred under the bar drawn at x = i +
                // 1.
                // добавим в коллекцию CustomLabels
                MainChartArea.AxisX.CustomLabels.Add(new CustomLabel(i + 0.5, i + 1.5, ListDisks[i], 0, LabelMarkStyle.Box));
            }
        }

        protected override void MainTimer_Tick(object sender, EventArgs e)
        {
            if (chartUpdatePaused == false)
            {
                LoadNewData();
            }
        }

        private void LoadNewData()
        {
            // Clearing both series first means a disk that is missing or not ready simply has no
            // bar on this pass, while its axis label stays.
            SerieFree.Points.Clear();
            SerieUsed.Points.Clear();

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // TotalSize and TotalFreeSpace are read only for ready drives, since reading them
                // on a drive that is not ready throws.
                if (drive.IsReady)
                {
                    // Checks every ListDisks entry, so a name listed twice gets a bar at each of
                    // its positions.
                    for (int i = 0; i < ListDisks.Count; i++)
                    {
                        if (ListDisks[i] == drive.Name.Replace(":\\", ""))
                        {
                            long Free = drive.TotalFreeSpace;
                            long Used = drive.TotalSize - drive.TotalFreeSpace;

                            DataPoint pointFree = new DataPoint(i + 1, Free);
                            // Hides a segment's label when that segment is under 1% of the other.
                            // For example, 5 GB free beside 995 GB used gives 0.005 and no label.
                            // When the other side is 0, the test is skipped and the label is
                            // shown.
                            pointFree.Label = Used != 0 && (Free * 1d / (Used * 1d)) < 0.01 ? "" : FormatByteAmountToString(Free);
                            SerieFree.Points.Add(pointFree);

                            DataPoint pointUsed = new DataPoint(i + 1, Used);
                            pointUsed.Label = Free != 0 && (Used * 1d / (Free * 1d)) < 0.01 ? "" : FormatByteAmountToString(Used);
                            SerieUsed.Points.Add(pointUsed);
                        }
                    }
                }
            }
        }

        public override void ChartUpdateResume()
        {
            base.ChartUpdateResume();
            // Redraws at once instead of waiting for the next tick.
            LoadNewData();
        }

        /// <summary>
        /// Picks the largest 1024-based unit the value reaches and prints one decimal in the
        /// current culture. For example, 1536 gives 1.5 Кб and 5368709120 gives 5.0 Гб. Values of
        /// 1024^5 or more match no branch and return an empty string.
        /// </summary>
        public string FormatByteAmountToString(long value)
        {
            string result = string.Empty;

            // Zero and values below 1024 both print in bytes, e.g. 500 gives 500.0 Б.
            if (value == 0)
            {
                result = string.Format("{0:n1} Б", 0);
            }
            else if (value < (Math.Pow(1024, 1)))
            {
                result = string.Format("{0:n1} Б", value);
            }
            else if (value < (Math.Pow(1024, 2)))
            {
                result = string.Format("{0:n1} Кб", (value / Math.Pow(1024, 1)));
            }
            else if (value < (Math.Pow(1024, 3)))
            {
                result = string.Format("{0:n1} Мб", (value / Math.Pow(1024, 2)));
            }
            else if (value < (Math.Pow(1024, 4)))
            {
                result = string.Format("{0:n1} Гб", (value / Math.Pow(1024, 3)));
            }
            else if (value < (Math.Pow(1024, 5)))
            {
                result = string.Format("{0:n1} Тб", (value / Math.Pow(1024, 4)));
            }

            return result;
        }

    }

}
