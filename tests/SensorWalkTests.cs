using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

using Xunit;

namespace SystemMonitor.Tests
{
    /// <summary>
    /// How the sensor screen walks the log onto the chart: one minute on screen, 600 slots of 0.1 s, and a
    /// log of 20 rows 3 s apart with Temp1 = 40 … 59 and HD0 = 30, 31, 32, 33 in steps of five rows.
    /// </summary>
    public class SensorWalkTests
    {
        /// <summary>With hd0First, HD0 is the log's first column; the measures stay Temp1, then HD0.</summary>
        private static Chart Start(int breakLimitSec, bool hd0First, params int[] gapAfterRow)
        {
            var rows = Enumerable.Range(0, 20).Select(i => (36000 + 3 * i + (gapAfterRow.Any(g => i > g) ? 60 : 0)) + "\t"
                + (hd0First ? (30 + i / 5) + "\t" + (40 + i) : (40 + i) + "\t" + (30 + i / 5)));
            var run = new Run(rows, hd0First ? "Seconds\tHD0\tTemp1" : "Seconds\tTemp1\tHD0");
            run.Edit("config.xml", config =>
            {
                Run.OnlyScreen(config, "MonitorSpeedFan");
                Run.Attribute(config, "//SCREEN", "IntervalShowMin", "1");
                Run.Attribute(config, "//SCREEN", "BreakLimitSec", breakLimitSec.ToString());
            });
            run.Start();
            return run.Shown;
        }

        private static (double, double)[] FirstSlotOfEachValue(Series series)
        {
            return series.Points.Where(p => !p.IsEmpty).GroupBy(p => p.YValues[0]).Select(g => (g.First().XValue, g.Key)).ToArray();
        }

        [Fact]
        public void EachRowIsReadOnceAndRowsCloserThanTheBreakLimitDoNotBreak()
        {
            Chart chart = Start(5, false);

            var temp1 = FirstSlotOfEachValue(chart.Series[0]);
            Assert.Equal((599d, 59d), temp1[0]);
            Assert.Equal(Enumerable.Range(1, 18).Reverse().Select(row => (60d + 30 * (row - 1), 40d + row)), temp1.Skip(1));
            // Only the marker where the log begins, at the slot of row 0.
            Assert.All(chart.Series[2].Points, p => Assert.Equal(30, p.XValue));
        }

        [Fact]
        public void AGapLongerThanTheBreakLimitBreaksEveryLineWithOneMarker()
        {
            Chart chart = Start(30, false, 9);

            Assert.All(new[] { chart.Series[0], chart.Series[1] }, line => Assert.Single(line.Points, p => p.IsEmpty));
            // One marker where the walk reaches the 63 s gap after row 9, one where the log begins.
            Assert.Equal(new[] { 328d, 328, 328, 59, 59, 59 }, chart.Series[2].Points.Select(p => p.XValue));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SkipIdenticValuesDrawsHD0OnlyWhereItChanges(bool hd0First)
        {
            Chart chart = Start(30, hd0First);

            Series hd0 = chart.Series[1];
            Assert.Equal(new[] { (599d, 33d), (450d, 32d), (300d, 31d), (150d, 30d) }, hd0.Points.Select(p => (p.XValue, p.YValues[0])));
        }
    }
}
