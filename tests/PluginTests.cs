/*
 * Drives the plug-in through Run as the host does: init, show, CML commands, hide and show. Each
 * test checks which Chart is shown, its title, and what SDK dialogs were written. With the shipped
 * config.xml, the screens in file order are the CPU, disk and sensor charts.
 */
using System;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml;

using centrafuse.Plugins;
using Xunit;

namespace SystemMonitor.Tests
{
    /// <summary>Start, paging, hide and show, through the plug-in as the host creates it.</summary>
    public class PluginTests
    {
        private const string DiskTitle = "Используемое / свободное место";

        [Fact]
        public void StartShowsTheFirstScreenAndStartsItsTimer()
        {
            var run = new Run();
            run.Start();

            Chart cpu = run.Shown;
            // Right after start the title still reads "CPU 0%". The first timer tick switches it
            // to the "% CPU" form.
            Assert.Equal("CPU 0%", cpu.Titles[0].Text);
            Assert.True(Run.PumpUntil(() => cpu.Titles[0].Text.Contains("% CPU")));
            // A normal start writes no dialog.
            Assert.Equal("", run.Dialogs.ToString());
        }

        [Fact]
        public void WithoutConfigNothingIsShownOrPaged()
        {
            var run = new Run();
            File.Delete(Path.Combine(run.PluginFolder, "config.xml"));
            run.Start();

            // The dialog names the missing config path, expected here with backslashes.
            Assert.Contains(run.HostFolder + "\\plugins\\SystemMonitor\\config.xml", run.Dialogs.ToString());
            Assert.True(run.Command("SYSMONBTNNEXT"));
            Assert.True(run.Command("SYSMONBTNPREV"));
            run.Plugin.CF_pluginHide();
            run.Plugin.CF_pluginShow();
            // Paging and hide/show return normally but add no chart.
            Assert.Empty(run.Plugin.Controls);
        }

        [Theory]
        [InlineData("MonitorCPU")]
        [InlineData("MonitorSpeedFan")]
        public void MissingSkinAttributeStopsTheStartWithADialog(string control)
        {
            var run = new Run();
            run.Edit(Path.Combine("Skins", "skin.xml"), skin =>
                ((XmlElement)skin.SelectSingleNode("//CONTROL[@id='" + control + "']")).RemoveAttribute("AxisColor"));

            // Start throws on the missing attribute, after writing a dialog that begins with
            // "<control> init error! ".
            Exception error = Assert.ThrowsAny<Exception>(() => run.Start());

            Assert.Contains(control + "\\AxisColor", error.Message);
            Assert.StartsWith(control + " init error! ", run.Dialogs.ToString());
            Assert.Contains(control + "\\AxisColor", run.Dialogs.ToString());
        }

        [Fact]
        public void NextAndPrevPageThroughTheScreensInFileOrderAndWrap()
        {
            var run = new Run();
            run.Start();
            Chart cpu = run.Shown;

            Assert.True(run.Command("SYSMONBTNNEXT"));
            Assert.Equal(DiskTitle, run.Shown.Titles[0].Text);
            // A lower-case id pages too.
            Assert.True(run.Command("sysmonbtnnext"));
            Assert.StartsWith("SpeedFan: ", run.Shown.Titles[0].Text);
            Assert.True(run.Command("SYSMONBTNNEXT"));
            // Wrapping returns the very same Chart, so a screen is kept rather than rebuilt.
            Assert.Same(cpu, run.Shown);
            Assert.True(run.Command("SYSMONBTNPREV"));
            Assert.StartsWith("SpeedFan: ", run.Shown.Titles[0].Text);
            Assert.True(run.Command("SYSMONBTNPREV"));
            Assert.Equal(DiskTitle, run.Shown.Titles[0].Text);

            Assert.False(run.Command("SYSMONBTNOTHER"));
            // Any button state other than Click gives false and does not page.
            Assert.False(run.Plugin.CF_pluginCMLCommand("SYSMONBTNNEXT", new string[0], (CF_ButtonState)1, 0));
            Assert.Equal(DiskTitle, run.Shown.Titles[0].Text);
        }

        [Fact]
        public void ADiskScreenWithoutDisksIsLeftOut()
        {
            var run = new Run();
            // Removing DisksList drops the disk screen, so Next goes from the CPU screen straight
            // to the sensor screen.
            run.Edit("config.xml", config => ((XmlElement)config.SelectSingleNode("//SCREEN[@Type='MonitorSpace']")).RemoveAttribute("DisksList"));
            run.Start();

            Assert.True(run.Command("SYSMONBTNNEXT"));
            Assert.StartsWith("SpeedFan: ", run.Shown.Titles[0].Text);
        }

        [Fact]
        public void HidePausesTheChartAndShowResumesItInPlace()
        {
            var run = new Run();
            run.Start();
            Chart cpu = run.Shown;
            Run.Pump(0.3);

            run.Plugin.CF_pluginHide();
            // Slot 599 holds the newest sample. While hidden it stays the same object, and after
            // the show a new one replaces it.
            DataPoint newest = cpu.Series[0].Points[599];
            Run.Pump(0.5);
            Assert.Same(newest, cpu.Series[0].Points[599]);
            Assert.Same(cpu, run.Shown);

            run.Plugin.CF_pluginShow();
            Assert.Same(cpu, run.Shown);
            newest = cpu.Series[0].Points[599];
            Assert.True(Run.PumpUntil(() => cpu.Series[0].Points[599] != newest));
        }
    }
}
