using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml;

using centrafuse.Plugins;
using EvnoDor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemMonitor.Tests
{
    /// <summary>
    /// Starts the plug-in as stubs/Host does, in a host folder of its own that holds the shipped config.xml
    /// and skin, with the sensor screen pointed at a log folder of the test's. Dialogs, which the SDK
    /// stand-in writes to standard output, are kept in Dialogs.
    /// </summary>
    public class Run
    {
        public readonly string HostFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runs", Guid.NewGuid().ToString("N"));
        public readonly string LogFolder;
        public readonly StringWriter Dialogs = new StringWriter();
        public CFPlugin Plugin;

        public string PluginFolder => Path.Combine(HostFolder, "plugins", "SystemMonitor");

        /// <summary>Log rows: seconds since midnight, then the header's columns, Temp1 and HD0 by default.</summary>
        public Run(IEnumerable<string> logRows, string header = "Seconds\tTemp1\tHD0")
        {
            LogFolder = Path.Combine(HostFolder, "logs") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(LogFolder);
            File.WriteAllLines(LogPath, new[] { header }.Concat(logRows));
            Edit("config.xml", config => Attribute(config, "//SCREEN[@Type='MonitorSpeedFan']", "LogFileFolderPath", LogFolder));
            Edit(Path.Combine("Skins", "skin.xml"), skin => { });
        }

        public Run() : this(new[] { "36000\t40\t30", "36003\t41\t31" }) { }

        public string LogPath => Path.Combine(LogFolder, "SFLog20261214.csv");

        /// <summary>Edits the plug-in's copy of a shipped file, making that copy first.</summary>
        public void Edit(string file, Action<XmlDocument> edit)
        {
            string path = Path.Combine(PluginFolder, file);
            var doc = new XmlDocument();
            doc.Load(File.Exists(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            edit(doc);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            doc.Save(path);
        }

        public static void Attribute(XmlDocument doc, string xpath, string name, string value)
        {
            ((XmlElement)doc.SelectSingleNode(xpath)).SetAttribute(name, value);
        }

        /// <summary>Leaves only the screens of the given type.</summary>
        public static void OnlyScreen(XmlDocument config, string type)
        {
            foreach (XmlNode screen in config.SelectNodes("//SCREEN[@Type!='" + type + "']"))
                screen.ParentNode.RemoveChild(screen);
        }

        /// <summary>What the host does: create the plug-in, CF_pluginInit, then CF_pluginShow.</summary>
        public void Start()
        {
            CFTools.StartupPath = HostFolder;
            Console.SetOut(Dialogs);
            Plugin = Host.Host.CreatePlugin(typeof(MonitorCPU).Assembly);
            Plugin.CF_pluginInit();
            Plugin.CF_pluginShow();
        }

        public Chart Shown => (Chart)Plugin.Controls.Cast<Control>().Single();

        public bool Command(string id)
        {
            return Plugin.CF_pluginCMLCommand(id, new string[0], CF_ButtonState.Click, 0);
        }

        /// <summary>Runs the host's message loop, where the monitors' timers tick.</summary>
        public static void Pump(double seconds)
        {
            PumpUntil(() => false, seconds);
        }

        public static bool PumpUntil(Func<bool> done, double seconds = 10)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }
    }
}
