/*
 * Runs a centrafuse plugin that shows one chart screen at a time from a list of CPU, disk-space
 * and SpeedFan monitors. At init it sizes the chart area from the plugin bounds, reads SCREEN
 * elements from the plugin config.xml, builds each monitor with fonts and colors taken from skin
 * attributes, and starts monitoring for every screen built. Showing the plugin puts the current
 * screen's chart into the control tree and resumes its updates, and hiding pauses it. Prev and
 * Next commands step CurrentScreenId round the list, taking the old chart out before adding the
 * new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.IO;

using centrafuse.Plugins;
using System.Windows.Forms.DataVisualization.Charting;

namespace EvnoDor
{
    class SystemMonitor : CFPlugin
    {
        // Constants
        public static string LogFilePath = CFTools.AppDataPath + "\\Plugins\\SystemMonitor\\" + LogFile;
        private const string PluginName = "SystemMonitor";
        /// <summary>
        /// Relative to CFTools.StartupPath; LoadScreensConfig joins it with ConfigurationFile to
        /// find the screens file.
        /// </summary>
        private const string PluginPath = "plugins\\SystemMonitor\\";
        private const string PluginPathSkins = "plugins\\SystemMonitor\\Skins\\";
        private const string PluginPathLanguages = "plugins\\SystemMonitor\\Languages\\";
        private const string PluginPathIcons = "plugins\\SystemMonitor\\Icons\\";
        private const string ConfigurationFile = "config.xml";
        private const string ScreensConfigFile = "config.xml";
        private const string LogFile = "SystemMonitor.log";

        /// <summary>
        /// Chart rectangle shared by every screen, set in CF_pluginInit before any monitor is
        /// built; the Init methods copy width and height into each chart, and ActivateScreen places
        /// each chart at GraphPosX, GraphPosY.
        /// </summary>
        public int GraphPosX;
        public int GraphPosY;
        public int GraphWidth;
        public int GraphHeight;

        /// <summary>
        /// Index into ListScreens of the screen on show; it stays within 0..Count-1, and every
        /// reader checks first that the list is not empty.
        /// </summary>
        public int CurrentScreenId;
        /// <summary>
        /// Filled once by LoadScreensConfig in SCREEN element order, which is also the order that
        /// Prev and Next step through.
        /// </summary>
        public List<Screen> ListScreens = new List<Screen>();

        public SystemMonitor()
        {
            
        }


        public override void CF_pluginInit()
        {
            // Plugin and skin section setup run first, before the Init methods read skin
            // attributes through pluginSkinReader.
            CF3_initPlugin(PluginName, true);
            CF_localskinsetup();

            // The left eighth of the plugin width is left free and the chart takes the rest at
            // full height: a width of 800 gives GraphPosX 100 and GraphWidth 700. Integer division
            // drops the remainder first, so a width of 805 still gives 100 and 700.
            GraphPosX = this.Bounds.Width / 8;
            GraphWidth = (this.Bounds.Width / 8) * 7;
            GraphPosY = 0;
            GraphHeight = this.Bounds.Height;

            // Must follow the geometry lines, since each Init method copies GraphWidth and
            // GraphHeight into its monitor.
            LoadScreensConfig();

            CurrentScreenId = 0;

            //activate monitorings
            foreach (Screen sc in ListScreens)
            {
                // LoadScreensConfig sets only the monitor that matches the screen's type, so the
                // type test picks the one reference to start.
                if (sc.ScreenType == ScreenType.MonitorCPU)
                    sc.MonitorCPU.MonitoringStart();

                if (sc.ScreenType == ScreenType.MonitorSpace)
                    sc.MonitorSpace.MonitoringStart();

                if (sc.ScreenType == ScreenType.MonitorSpeedFan)
                    sc.MonitorSpeedFan.MonitoringStart();
            }
        }

        /// <summary>
        /// A missing file shows a dialog and leaves ListScreens empty, which the show, hide and
        /// button handlers tolerate through their Count checks.
        /// </summary>
        private void LoadScreensConfig()
        {
                string path = CFTools.StartupPath + "\\" + PluginPath + ConfigurationFile;

                if (!File.Exists(path))
                {
                    ShowOkDialog("SystemMonitor Не найден файл настроек! " + path);
                    return;
                }

                XmlDocument doc = new XmlDocument();
                // Malformed XML makes Load throw, and nothing in this method catches it, so
                // CF_pluginInit stops.
                doc.Load(path);

                // Elements are matched by the exact tag name SCREEN anywhere in the document,
                // while attribute names below are matched case-insensitively through ToUpper.
                XmlNodeList nodelist = doc.GetElementsByTagName("SCREEN");
                if (nodelist != null && nodelist.Count > 0)
                {
                    foreach (XmlNode node in nodelist)
                    {
                        // Nullable locals record which attributes were present; a screen type that
                        // needs one calls .Value on it, which throws InvalidOperationException
                        // when the attribute was absent.
                        ScreenType? screenType = null;
                        int? refreshRateSec = null;
                        int? intervalShowMin = null;
                        int? dataIntervalSec = null;
                        int? breakLimitSec = null;
                        String disksList = String.Empty;
                        String title = String.Empty;
                        String logFolder = String.Empty;
                        List<string> listDisks = new List<string>();

                        // Attributes
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            // Unknown attribute names are ignored. Int32.Parse throws
                            // FormatException on text such as "5s", and TYPE goes through
                            // StringToScreenType, which throws on unknown or differently cased
                            // names; neither failure is caught here.
                            switch (attr.Name.ToUpper())
                            {
                                case "TYPE":
                                    screenType = StringToScreenType(attr.Value); break;
                                case "REFRESHRATESEC":
                                    refreshRateSec = Int32.Parse(attr.Value); break;
                                case "INTERVALSHOWMIN":
                                    intervalShowMin = Int32.Parse(attr.Value); break;
                                case "DISKSLIST":
                                    disksList = attr.Value; break;
                                case "TITLE":
                                    title = attr.Value; break;
                                case "LOGFILEFOLDERPATH":
                                    logFolder = attr.Value; break;
                                case "DATAINTERVALSEC":
                                    dataIntervalSec = Int32.Parse(attr.Value); break;
                                case "BREAKLIMITSEC":
                                    breakLimitSec = Int32.Parse(attr.Value); break;
                            }
                        }

                        // Set
                        if (screenType != null)
                        {
                            Screen screen = new Screen(screenType.Value);

                            switch (screen.ScreenType)
                            { 
                                case ScreenType.MonitorCPU:
                                    // CPU screens need REFRESHRATESEC and INTERVALSHOWMIN; the
                                    // other attributes are read but not passed on.
                                    screen.MonitorCPU = InitMonitorCPU(refreshRateSec.Value, intervalShowMin.Value);
                                    break;
                                case ScreenType.MonitorSpace:
                                        // A disk screen with an empty DISKSLIST gets no
                                        // MonitorSpace, so it is left out of the screens.
                                        if (!string.IsNullOrEmpty(disksList))
                                        {
                                            // Split keeps entries exactly as written: "C:,D:"
                                            // gives two disks, but "C:, D:" gives "C:" and " D:"
                                            // with a leading space.
                                            listDisks = disksList.Split(',').ToList();
                                            if (listDisks.Count > 0)
                                                screen.MonitorSpace = InitMonitorSpace(refreshRateSec.Value, listDisks);
                                        }
                                        else
                                            continue;
                                        break;
                                case ScreenType.MonitorSpeedFan:
                                    // Each MEASURE child becomes one SpeedFanMeasure in document
                                    // order. Attributes absent from a MEASURE leave the new
                                    // instance's values as they are, and SKIPIDENTICVALUES is true
                                    // only for a case-insensitive "true".
                                    List<SpeedFanMeasure> measures = new List<SpeedFanMeasure>();
                                    foreach (XmlNode nodeItem in node.ChildNodes)
                                    {
                                        if (nodeItem.Name.ToUpper() == "MEASURE")
                                        {
                                            SpeedFanMeasure measure = new SpeedFanMeasure();
                                            foreach (XmlAttribute attr in nodeItem.Attributes)
                                            {
                                                switch (attr.Name.ToUpper())
                                                {
                                                    case "ID":
                                                        measure.Id = attr.Value; break;
                                                    case "LABEL":
                                                        measure.Label = attr.Value; break;
                                                    case "UNITLABEL":
                                                        measure.UnitLabel = attr.Value; break;
                                                    case "LOGID":
                                                        measure.LogId = attr.Value; break;
                                                    case "LINECOLOR":
                                                        measure.GraphColor = GetColor(attr.Value); break;
                                                    case "SKIPIDENTICVALUES":
                                                        measure.SkipIdenticValues = attr.Value.ToUpper() == "TRUE"; break;
                                                }
                                            }

                                            measures.Add(measure);
                                        }
                                    }

                                    // The SpeedFan monitor gets its settings through properties
                                    // after InitMonitorSpeedFan returns, and its own Init runs
                                    // last so it sees every interval, the measures, the title and
                                    // the log folder. A missing DATAINTERVALSEC or BREAKLIMITSEC,
                                    // or any skin attribute failure inside InitMonitorSpeedFan,
                                    // lands in the catch, which shows a dialog and rethrows, so
                                    // CF_pluginInit stops.
                                    try
                                    {
                                        screen.MonitorSpeedFan = InitMonitorSpeedFan();
                                        screen.MonitorSpeedFan.IntervalShowMin = intervalShowMin.Value;
                                        screen.MonitorSpeedFan.IntervalCheckSec = refreshRateSec.Value;
                                        screen.MonitorSpeedFan.DataIntervalSec = dataIntervalSec.Value;
                                        screen.MonitorSpeedFan.BreakLimitSec = breakLimitSec.Value;
                                        screen.MonitorSpeedFan.Measures = measures;
                                        screen.MonitorSpeedFan.Title = title;
                                        screen.MonitorSpeedFan.LogReader.LogFolderPath = logFolder;
                                        screen.MonitorSpeedFan.Init();
                                    }
                                    catch (Exception ex)
                                    {
                                        ShowOkDialog("MonitorSpeedFan init error! " + ex.Message);
                                        throw ex;
                                    }
                                    break;
                            }

                            ListScreens.Add(screen);
                        }
                    }
                }
        }

        /// <summary>
        /// Builds a disk-space monitor sized to the shared chart area and styled from the skin
        /// attributes of control MonitorSpace, then calls its Init. Any attribute that cannot be
        /// read or parsed makes a helper throw; the catch shows the message in a dialog and
        /// rethrows, so no half-built monitor is returned.
        /// </summary>
        public MonitorSpace InitMonitorSpace(int RefreshRateSec, List<string> listDisks)
        {
            var monSpace = new MonitorSpace();

            string controlId = "MonitorSpace";

            try
            {
                monSpace.ChartWidth = GraphWidth;
                monSpace.ChartHeight = GraphHeight;

                monSpace.IntervalCheckSec = RefreshRateSec;
                monSpace.ListDisks = listDisks;

                // Each font is built from two attributes, a family and an integer size; a size of
                // 10 gives new Font(family, 10), measured in points.
                int fontSize;
                string fontFamily;

                fontSize = GetAttributeInt(controlId, "AxisXLabelsFontSize");
                fontFamily = GetAttributeString(controlId, "AxisXLabelsFont");
                monSpace.AxisXLabelFont = new Font(fontFamily, fontSize);

                fontSize = GetAttributeInt(controlId, "AxisYLabelsFontSize");
                fontFamily = GetAttributeString(controlId, "AxisYLabelsFont");
                monSpace.AxisYLabelFont = new Font(fontFamily, fontSize);

                fontSize = GetAttributeInt(controlId, "BarLabelFontSize");
                fontFamily = GetAttributeString(controlId, "BarLabelFont");
                monSpace.BarLabelFont = new Font(fontFamily, fontSize);

                monSpace.FreeColor = GetAttributeColor(controlId, "FreeColor");
                monSpace.UsedColor = GetAttributeColor(controlId, "UsedColor");
                monSpace.FreeSecondColor = GetAttributeColor(controlId, "FreeSecondColor");
                monSpace.UsedSecondColor = GetAttributeColor(controlId, "UsedSecondColor");
                monSpace.BarBorderColor = GetAttributeColor(controlId, "BarBorderColor");
                monSpace.BarBorderWidth = GetAttributeInt(controlId, "BarBorderWidth");
                monSpace.BarLabelColor = GetAttributeColor(controlId, "BarLabelColor");

                // The gradient is optional: an empty string leaves the monitor's own value
                // unchanged, and any other text goes through StringToGradientStyle.
                var gradientStyleStr = GetAttributeString(controlId, "BarGradientStyle");
                if (!string.IsNullOrEmpty(gradientStyleStr))
                    monSpace.BarGradientStyle = StringToGradientStyle(gradientStyleStr);

                monSpace.AxisXLabelColor = GetAttributeColor(controlId, "AxisXLabelsColor");
                monSpace.AxisYLabelColor = GetAttributeColor(controlId, "AxisYLabelsColor");
                monSpace.AxisXMajorLineColor = GetAttributeColor(controlId, "AxisXMajorLineColor");
                monSpace.AxisYMajorLineColor = GetAttributeColor(controlId, "AxisYMajorLineColor");
                monSpace.AxisColor = GetAttributeColor(controlId, "AxisColor");
                monSpace.MainChartAreaBackColor = GetAttributeColor(controlId, "AreaBackColor");
                monSpace.TitleColor = GetAttributeColor(controlId, "TitleColor");

                fontSize = GetAttributeInt(controlId, "TitleFontSize");
                fontFamily = GetAttributeString(controlId, "TitleFont");
                monSpace.TitleFont = new Font(fontFamily, fontSize);

                // Init runs only after every property above has been set.
                monSpace.Init();
            }
            catch (Exception ex)
            {
                ShowOkDialog("MonitorSpace init error! " + ex.Message);
                throw ex;
            }

            return monSpace;
        }

        /// <summary>
        /// Matches the chart gradient names exactly and case-sensitively; any other text, such as
        /// "center", falls back to None.
        /// </summary>
        private GradientStyle StringToGradientStyle(string str)
        {
            switch (str)
            {
                case "Center": return GradientStyle.Center;
                case "DiagonalLeft": return GradientStyle.DiagonalLeft;
                case "DiagonalRight": return GradientStyle.DiagonalRight;
                case "HorizontalCenter": return GradientStyle.HorizontalCenter;
                case "LeftRight": return GradientStyle.LeftRight;
                case "None": return GradientStyle.None;
                case "TopBottom": return GradientStyle.TopBottom;
                case "VerticalCenter": return GradientStyle.VerticalCenter;
            }

            return GradientStyle.None;
        }

        /// <summary>
        /// Follows the same pattern as InitMonitorSpace for control MonitorCPU, adding the history
        /// window IntervalShowMin and a graph gradient.
        /// </summary>
        public MonitorCPU InitMonitorCPU(int RefreshRateSec, int IntervalShowMin)
        {
            var monCPU = new MonitorCPU();

            string controlId = "MonitorCPU";

            try
            {
                monCPU.ChartWidth = GraphWidth;
                monCPU.ChartHeight = GraphHeight;

                monCPU.IntervalShowMin = IntervalShowMin;
                monCPU.IntervalCheckSec = RefreshRateSec;

                int fontSize;
                string fontFamily;

                fontSize = GetAttributeInt(controlId, "AxisXLabelsFontSize");
                fontFamily = GetAttributeString(controlId, "AxisXLabelsFont");
                monCPU.AxisXLabelFont = new Font(fontFamily, fontSize);

                fontSize = GetAttributeInt(controlId, "AxisYLabelsFontSize");
                fontFamily = GetAttributeString(controlId, "AxisYLabelsFont");
                monCPU.AxisYLabelFont = new Font(fontFamily, fontSize);

                monCPU.AxisXLabelColor = GetAttributeColor(controlId, "AxisXLabelsColor");
                monCPU.AxisYLabelColor = GetAttributeColor(controlId, "AxisYLabelsColor");
                monCPU.AxisXMajorLineColor = GetAttributeColor(controlId, "AxisXMajorLineColor");
                monCPU.AxisYMajorLineColor = GetAttributeColor(controlId, "AxisYMajorLineColor");
                monCPU.AxisColor = GetAttributeColor(controlId, "AxisColor");
                monCPU.MainChartAreaBackColor = GetAttributeColor(controlId, "AreaBackColor");
                monCPU.GraphColor = GetAttributeColor(controlId, "GraphColor");
                monCPU.GraphSecondColor = GetAttributeColor(controlId, "GraphSecondColor");
                monCPU.TitleColor = GetAttributeColor(controlId, "TitleColor");

                var gradientStyleStr = GetAttributeString(controlId, "GraphGradientStyle");
                if (!string.IsNullOrEmpty(gradientStyleStr))
                    monCPU.GraphGradientStyle = StringToGradientStyle(gradientStyleStr);

                fontSize = GetAttributeInt(controlId, "TitleFontSize");
                fontFamily = GetAttributeString(controlId, "TitleFont");
                // Only the CPU and SpeedFan titles are bold; the disk-space title uses the regular
                // style.
                monCPU.TitleFont = new Font(fontFamily, fontSize, FontStyle.Bold);

                monCPU.Init();
            }
            catch (Exception ex)
            {
                ShowOkDialog("MonitorCPU init error! " + ex.Message);
                throw ex;
            }

            return monCPU;
        }

        /// <summary>
        /// Unlike the other two builders, this one neither calls Init nor catches errors. The
        /// caller sets the intervals, measures and log folder first and then calls Init, and its
        /// catch also handles failures raised here.
        /// </summary>
        public MonitorSpeedFan InitMonitorSpeedFan()
        {
            var monSpeedFan = new MonitorSpeedFan();

            // Routes the monitor's MessageEvent to MonitorMessage, so any message it raises
            // appears as an OK dialog.
            monSpeedFan.MessageEvent += new Monitor.MessageEventHandler(this.MonitorMessage);

            string controlId = "MonitorSpeedFan";

            monSpeedFan.ChartWidth = GraphWidth;
            monSpeedFan.ChartHeight = GraphHeight;

            int fontSize;
            string fontFamily;

            fontSize = GetAttributeInt(controlId, "AxisXLabelsFontSize");
            fontFamily = GetAttributeString(controlId, "AxisXLabelsFont");
            monSpeedFan.AxisXLabelFont = new Font(fontFamily, fontSize);

            fontSize = GetAttributeInt(controlId, "AxisYLabelsFontSize");
            fontFamily = GetAttributeString(controlId, "AxisYLabelsFont");
            monSpeedFan.AxisYLabelFont = new Font(fontFamily, fontSize);

            monSpeedFan.AxisXLabelColor = GetAttributeColor(controlId, "AxisXLabelsColor");
            monSpeedFan.AxisYLabelColor = GetAttributeColor(controlId, "AxisYLabelsColor");
            monSpeedFan.AxisXMajorLineColor = GetAttributeColor(controlId, "AxisXMajorLineColor");
            monSpeedFan.AxisYMajorLineColor = GetAttributeColor(controlId, "AxisYMajorLineColor");
            monSpeedFan.AxisColor = GetAttributeColor(controlId, "AxisColor");
            // Line width and the two Y-axis bounds are read as integers through GetAttributeInt,
            // so non-numeric skin values throw.
            monSpeedFan.GraphLineWidth = GetAttributeInt(controlId, "GraphLineWidth");
            monSpeedFan.AxisYMin = GetAttributeInt(controlId, "AxisYMin");
            monSpeedFan.AxisYMax = GetAttributeInt(controlId, "AxisYMax");
            monSpeedFan.MainChartAreaBackColor = GetAttributeColor(controlId, "AreaBackColor");
            monSpeedFan.TitleColor = GetAttributeColor(controlId, "TitleColor");

            fontSize = GetAttributeInt(controlId, "TitleFontSize");
            fontFamily = GetAttributeString(controlId, "TitleFont");
            monSpeedFan.TitleFont = new Font(fontFamily, fontSize, FontStyle.Bold);

            return monSpeedFan;
        }

        /// <summary>
        /// Reads a skin attribute and converts it with GetColor. Any failure, including a null
        /// value reaching val.Contains, is rethrown as a plain Exception whose message names the
        /// control and attribute and carries only the inner message, not the inner exception.
        /// </summary>
        public Color GetAttributeColor(string controlId, string attributeName)
        {
            Color color;

            try
            {
                string colorStr = pluginSkinReader.GetControlAttribute(PluginName, controlId, attributeName);
                color = GetColor(colorStr);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка получения Color атрибута " + controlId + "\\" + attributeName + "). " + ex.Message);
            }

            return color;
        }

        /// <summary>
        /// Returns whatever the skin reader gives, which may be empty; only an exception from the
        /// reader is rewrapped.
        /// </summary>
        public string GetAttributeString(string controlId, string attributeName)
        {
            string str = string.Empty;

            try
            {
                str = pluginSkinReader.GetControlAttribute(PluginName, controlId, attributeName);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка получения String атрибута " + controlId + "\\" + attributeName + "). " + ex.Message);
            }

            return str;
        }

        /// <summary>
        /// Int32.Parse is strict: "12" gives 12, while "12px", "" or null throws and is rewrapped
        /// with the control and attribute names.
        /// </summary>
        public int GetAttributeInt(string controlId, string attributeName)
        {
            int val = 0;

            try
            {
                string str = pluginSkinReader.GetControlAttribute(PluginName, controlId, attributeName);
                val = Int32.Parse(str);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка получения Int атрибута " + controlId + "\\" + attributeName + "). " + ex.Message);
            }

            return val;
        }

        /// <summary>
        /// A "#" anywhere in the text selects HTML parsing, so "#FF0000" gives red; otherwise the
        /// text is taken as a color name such as "Red". Color.FromName does not throw on an unknown
        /// name.
        /// </summary>
        public Color GetColor(string val)
        {
            if (val.Contains("#"))
                return ColorTranslator.FromHtml(val);
            else
                return Color.FromName(val);
        }

        public override void CF_localskinsetup()
        {
            CF3_initSection(PluginName);
        }

        public override void CF_pluginClose()
        {
            base.CF_pluginClose();
        }

        /// <summary>
        /// Shows the screen at CurrentScreenId, which after a hide is still the one that was on
        /// show, so coming back to the plugin keeps the user's place.
        /// </summary>
        public override void CF_pluginShow()
        {
            if (ListScreens.Count > 0)
            {
                ActivateScreen(ListScreens[CurrentScreenId]);
            }

            // Pass to base show method
            base.CF_pluginShow();
        }

        /// <summary>
        /// Adds the chart only if it is not already a child, which is the case after a hide,
        /// because CF_pluginHide pauses without removing. The chart is undocked so that its
        /// Location at GraphPosX, GraphPosY applies, and layout is suspended around the add.
        /// Updates are resumed either way.
        /// </summary>
        private void ActivateScreen(Screen screen)
        {
            if (screen.ScreenType == ScreenType.MonitorCPU)
            {
                if (!this.Controls.Contains(screen.MonitorCPU.MainChart))
                {
                    this.SuspendLayout();

                    screen.MonitorCPU.MainChart.Dock = DockStyle.None;
                    screen.MonitorCPU.MainChart.Location = new Point(GraphPosX, GraphPosY);

                    this.Controls.Add(screen.MonitorCPU.MainChart);

                    this.ResumeLayout(false);
                }

                screen.MonitorCPU.ChartUpdateResume();
            }

            if (screen.ScreenType == ScreenType.MonitorSpace)
            {
                if (!this.Controls.Contains(screen.MonitorSpace.MainChart))
                {
                    this.SuspendLayout();

                    screen.MonitorSpace.MainChart.Dock = DockStyle.None;
                    screen.MonitorSpace.MainChart.Location = new Point(GraphPosX, GraphPosY);

                    this.Controls.Add(screen.MonitorSpace.MainChart);

                    this.ResumeLayout(false);
                }

                screen.MonitorSpace.ChartUpdateResume();
            }

            if (screen.ScreenType == ScreenType.MonitorSpeedFan)
            {
                if (!this.Controls.Contains(screen.MonitorSpeedFan.MainChart))
                {
                    this.SuspendLayout();

                    screen.MonitorSpeedFan.MainChart.Dock = DockStyle.None;
                    screen.MonitorSpeedFan.MainChart.Location = new Point(GraphPosX, GraphPosY);

                    this.Controls.Add(screen.MonitorSpeedFan.MainChart);

                    this.ResumeLayout(false);
                }

                screen.MonitorSpeedFan.ChartUpdateResume();
            }
        }
        /// <summary>
        /// Pauses updates before detaching the chart. Controls.Remove does nothing when the chart
        /// is not a child, so calling this for a screen that was never shown does not throw.
        /// </summary>
        private void DeactivateScreen(Screen screen)
        {
            if (screen.ScreenType == ScreenType.MonitorCPU)
            {
                screen.MonitorCPU.ChartUpdatePause();
                this.Controls.Remove(screen.MonitorCPU.MainChart);
            }

            if (screen.ScreenType == ScreenType.MonitorSpace)
            {
                screen.MonitorSpace.ChartUpdatePause();
                this.Controls.Remove(screen.MonitorSpace.MainChart);
            }

            if (screen.ScreenType == ScreenType.MonitorSpeedFan)
            {
                screen.MonitorSpeedFan.ChartUpdatePause();
                this.Controls.Remove(screen.MonitorSpeedFan.MainChart);
            }

        }

        /// <summary>
        /// Only pauses the current chart; it stays in Controls, so the next ActivateScreen just
        /// resumes it.
        /// </summary>
        public override void CF_pluginHide()
        {
            if (ListScreens.Count > 0)
            {
                var scr = ListScreens[CurrentScreenId];

                if (scr.ScreenType == ScreenType.MonitorCPU)
                    scr.MonitorCPU.ChartUpdatePause();

                if (scr.ScreenType == ScreenType.MonitorSpace)
                    scr.MonitorSpace.ChartUpdatePause();

                if (scr.ScreenType == ScreenType.MonitorSpeedFan)
                    scr.MonitorSpeedFan.ChartUpdatePause();
            }


            // Pass to base hide method
            base.CF_pluginHide();
        }


        public override DialogResult CF_pluginShowSetup()
        {
            return DialogResult.Cancel;
        }


        public override void CF_pluginPause()
        {
        }


        public override void CF_pluginResume()
        {
        }


        /// <summary>
        /// Handles only Click presses, and ids are compared after ToUpper, so "sysMonBtnNext" also
        /// matches. Returns true for the three handled ids and false for everything else.
        /// </summary>
        public override bool CF_pluginCMLCommand(string id, string[] strparams, CF_ButtonState state, int zone)
        {
            if (state == CF_ButtonState.Click)
            {
                switch (id.ToUpper())
                {
                    case "SYSMONBTNPREV":
                        this.BtnPrev_Click();
                        return true;
                    case "SYSMONBTNNEXT":
                        this.BtnNext_Click();
                        return true;
                    case "SYSMONBTNOPTIONS":
                        this.BtnOptions_Click();
                        return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Handler that InitMonitorSpeedFan wires to each SpeedFan monitor's MessageEvent; the
        /// sender is not used.
        /// </summary>
        public void MonitorMessage(Monitor sender, string message)
        {
            ShowOkDialog(message);
        }


        /// <summary>
        /// Steps back with wrap-around: with three screens, index 0 becomes 2. The old screen is
        /// deactivated before the new one is activated; with a single screen both are index 0, so
        /// its chart is removed, added again and resumed.
        /// </summary>
        public void BtnPrev_Click()
        {
            if (ListScreens.Count > 0)
            {
                int oldScreen = CurrentScreenId;

                if (CurrentScreenId > 0)
                {
                    CurrentScreenId--;
                }
                else
                {
                    CurrentScreenId = ListScreens.Count - 1;
                }

                //hide old screen
                DeactivateScreen(ListScreens[oldScreen]);

                //activate new screen
                ActivateScreen(ListScreens[CurrentScreenId]);
            }
        }


        /// <summary>
        /// Steps forward with wrap-around: with three screens, index 0 becomes 1 and index 2
        /// becomes 0.
        /// </summary>
        public void BtnNext_Click()
        {
            if (ListScreens.Count > 0)
            {
                int oldScreen = CurrentScreenId;

                if (CurrentScreenId < ListScreens.Count - 1)
                {
                    CurrentScreenId++;
                }
                else
                {
                    CurrentScreenId = 0;
                }

                //hide old screen
                DeactivateScreen(ListScreens[oldScreen]);

                //activate new screen
                ActivateScreen(ListScreens[CurrentScreenId]);
            }
        }


        private void BtnOptions_Click()
        {
        }


        /// <summary>
        /// Writes only when the config field /APPCONFIG/LOGEVENTS parses as a boolean true. A
        /// missing field, text that Boolean.Parse rejects, or a failed write is swallowed, so
        /// logging never throws.
        /// </summary>
        private void WriteLog(string msg)
        {
            try
            {
                if (Boolean.Parse(this.pluginConfig.ReadField("/APPCONFIG/LOGEVENTS")))
                    CFTools.writeModuleLog(msg, LogFilePath);
            }
            catch { }
        }


        /// <summary>
        /// Errors raised while showing the dialog are written through CFTools.writeError rather
        /// than thrown, so the callers' own catch blocks still go on to their rethrow.
        /// </summary>
        private void ShowOkDialog(string message)
        {
            try
            {
                this.CF_systemDisplayDialog(CF_Dialogs.Ok, message);
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.ToString());
            }
        }

        /// <summary>
        /// Accepts only exact, case-sensitive names: "monitorcpu" or an unknown TYPE throws, and
        /// LoadScreensConfig does not catch it.
        /// </summary>
        public ScreenType StringToScreenType(string str)
        {
            switch (str)
            {
                case "MonitorCPU":
                    return ScreenType.MonitorCPU;
                case "MonitorSpace":
                    return ScreenType.MonitorSpace;
                case "MonitorSpeedFan":
                    return ScreenType.MonitorSpeedFan;
            }

            throw new Exception("Can't parse string to ScreenType!");
        }
    }
}
