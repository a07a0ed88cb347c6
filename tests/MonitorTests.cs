/*
 * Checks the CPU, disk and sensor screens through Run, which starts the plug-in from its own copy
 * of config.xml and the skin. Each test first trims config.xml to the screen it needs. It then
 * pumps the message loop so the monitors' timers tick, and reads the shown Chart's titles, series
 * and points. The sensor tests write log rows of seconds since midnight and two measures, and some
 * append rows while the screen runs. Byte formatting is checked on a MonitorSpace made directly.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms.DataVisualization.Charting;

using EvnoDor;
using Xunit;

namespace SystemMonitor.Tests
{
    /// <summary>The three screens, each started from config.xml as the host starts the plug-in.</summary>
    public class MonitorTests
    {
        [Fact]
        public void CpuTitleFollowsTheCounterAndResumeRebuildsFromSamplesTakenWhilePaused()
        {
            var run = new Run();
            run.Start();
            Chart cpu = run.Shown;
            // Waits, up to PumpUntil's default 10 s, until the counter has rewritten the title: a
            // space-padded percentage, then the uptime as two two-digit fields.
            Assert.True(Run.PumpUntil(() => Regex.IsMatch(cpu.Titles[0].Text, @"^ *\d+% CPU     аптайм \d\d:\d\d$")));
            Run.Pump(0.5);

            run.Plugin.CF_pluginHide();
            // Taken after the hide, so this is the frozen series that the resume must rebuild
            // from.
            double[] before = cpu.Series[0].Points.Select(p => p.YValues[0]).ToArray();
            Run.Pump(0.5);
            run.Plugin.CF_pluginShow();
            double[] after = cpu.Series[0].Points.Select(p => p.YValues[0]).ToArray();

            // The samples taken while hidden come in on the right and push the older ones left.
            Assert.Equal(600, after.Length);
            // The chart keeps 600 slots, so the samples taken in the hidden 0.5 s shift the old
            // ones left. With 5 such samples, before.Skip(5) must equal after.Take(595); any shift
            // from 1 to 20 passes.
            Assert.Contains(Enumerable.Range(1, 20), shift => before.Skip(shift).SequenceEqual(after.Take(600 - shift)));
        }

        [Fact]
        public void DiskScreenHasAUsedAndFreeBarForEachListedDriveThatIsThere()
        {
            var run = new Run();
            run.Edit("config.xml", config =>
            {
                Run.OnlyScreen(config, "MonitorSpace");
                // Q is listed but absent, so only / should get a bar.
                Run.Attribute(config, "//SCREEN", "DisksList", "Q,/");
            });
            run.Start();

            Series used = run.Shown.Series[0], free = run.Shown.Series[1];
            // Each series holds a single point, the one drive present, at X value 2.
            Assert.Equal(2, Assert.Single(used.Points).XValue);
            Assert.Equal(2, Assert.Single(free.Points).XValue);
            // The used and free bars add up to the drive's total size.
            Assert.Equal(new DriveInfo("/").TotalSize, used.Points[0].YValues[0] + free.Points[0].YValues[0]);
            var monitor = new MonitorSpace();
            // The labels must match a fresh MonitorSpace's formatting of the same amounts.
            Assert.Equal(monitor.FormatByteAmountToString((long)used.Points[0].YValues[0]), used.Points[0].Label);
            Assert.Equal(monitor.FormatByteAmountToString((long)free.Points[0].YValues[0]), free.Points[0].Label);
        }

        [Fact]
        public void ByteAmountsAreShownInBinaryUnits()
        {
            // The invariant culture fixes the group separator as ',' and the decimal point as '.'
            // in the expected strings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            var monitor = new MonitorSpace();

            Assert.Equal("0.0 Б", monitor.FormatByteAmountToString(0));
            Assert.Equal("1,023.0 Б", monitor.FormatByteAmountToString(1023));
            // Units step by 1024: 1536 / 1024 gives 1.5 of the second unit.
            Assert.Equal("1.5 Кб", monitor.FormatByteAmountToString(1536));
            Assert.Equal("1.0 Мб", monitor.FormatByteAmountToString(1L << 20));
            Assert.Equal("2.5 Гб", monitor.FormatByteAmountToString(5L << 29));
            // (2^50 − 2^37) / 2^40 = 1024 − 1/8 = 1023.875, which rounds to one decimal as
            // 1,023.9.
            Assert.Equal("1,023.9 Тб", monitor.FormatByteAmountToString((1L << 50) - (1L << 37)));
            // 2^50 bytes would be 1024 of the largest unit, and the expected result is the empty
            // string.
            Assert.Equal("", monitor.FormatByteAmountToString(1L << 50));
        }

        /// <summary>The sensor screen alone, checking its log each second; the log holds three rows.</summary>
        private static Run StartSensorScreen()
        {
            // Three rows 3 s apart, each holding seconds since midnight, Temp1 and HD0.
            var run = new Run(new[] { "36000\t40\t30", "36003\t41\t30", "36006\t42\t31" });
            run.Edit("config.xml", config =>
            {
                Run.OnlyScreen(config, "MonitorSpeedFan");
                // A one-second check lets appended rows reach the chart well within PumpUntil's
                // wait.
                Run.Attribute(config, "//SCREEN", "RefreshRateSec", "1");
            });
            run.Start();
            return run;
        }

        [Fact]
        public void SensorScreenDrawsEachMeasureAndTitlesItFromTheNewestRowAlsoWhenAppended()
        {
            var run = StartSensorScreen();
            Chart chart = run.Shown;

            Assert.Equal("SpeedFan: CPU 42°C, HDD 31°C", chart.Titles[0].Text);
            // Distinct keeps first-seen order. Neither Temp1 40 nor any other value of the first
            // row appears.
            Assert.Equal(new[] { 42d, 41d }, chart.Series[0].Points.Select(p => p.YValues[0]).Distinct());
            Assert.Equal(new[] { 31d, 30d }, chart.Series[1].Points.Select(p => p.YValues[0]).Distinct());

            File.AppendAllLines(run.LogPath, new[] { "36009\t43\t32" });
            Assert.True(Run.PumpUntil(() => chart.Titles[0].Text == "SpeedFan: CPU 43°C, HDD 32°C"));
            Assert.Equal(new[] { 43d, 42d, 41d }, chart.Series[0].Points.Select(p => p.YValues[0]).Distinct());
        }

        [Fact]
        public void RowsWrittenWhileTheWriterHoldsTheLogAreLoadedOnceWhenItLetsGo()
        {
            var run = StartSensorScreen();
            Chart chart = run.Shown;

            // FileShare.None keeps the log exclusively open for the 1.5 s of pumping, so the
            // screen's checks in that time cannot read it.
            using (var writer = new StreamWriter(new FileStream(run.LogPath, FileMode.Append, FileAccess.Write, FileShare.None)))
            {
                writer.WriteLine("36009\t43\t32");
                writer.Flush();
                Run.Pump(1.5);
            }
            File.AppendAllLines(run.LogPath, new[] { "36012\t44\t32" });

            Assert.True(Run.PumpUntil(() => chart.Titles[0].Text == "SpeedFan: CPU 44°C, HDD 32°C"));
            // Row 0, with Temp1 40, is drawn only if the rows already read were loaded a second time.
            Assert.Equal(new[] { 44d, 43d, 42d, 41d }, chart.Series[0].Points.Select(p => p.YValues[0]).Distinct());
        }

        [Fact]
        public void ALogRowThatDoesNotParseIsReportedAndSkipped()
        {
            // The second data row has a non-numeric Temp1.
            var run = new Run(new[] { "36000\t40\t30", "36003\tbad\t30", "36006\t42\t31", "36009\t43\t31" });
            run.Edit("config.xml", config => Run.OnlyScreen(config, "MonitorSpeedFan"));
            run.Start();

            // The dialog names the failing row as "(2)" and quotes the log's file name.
            Assert.Contains("(2)", run.Dialogs.ToString());
            Assert.Contains("\"SFLog20261214.csv\"", run.Dialogs.ToString());
            // The unparsed row is skipped. As in the other sensor tests, the first row's 40 is not
            // drawn.
            Assert.Equal(new[] { 43d, 42d }, run.Shown.Series[0].Points.Select(p => p.YValues[0]).Distinct());
        }
    }
}
