// Stand-in for the car-PC front end's plug-in SDK, namespace centrafuse.Plugins. Not the real SDK:
// only the members SystemMonitor calls, enough for the plug-in to run in stubs/Host and the tests.
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace centrafuse.Plugins
{
    public enum CF_Dialogs { Ok }

    public enum CF_ButtonState { Click }

    public static class CFTools
    {
        /// <summary>The host's folder; plug-ins live in its plugins subfolder.</summary>
        public static string StartupPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        public static string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public static void writeModuleLog(string msg, string path)
        {
            File.AppendAllText(path, DateTime.Now + " " + msg + Environment.NewLine);
        }

        public static void writeError(string msg)
        {
            Console.Error.WriteLine(msg);
        }
    }

    /// <summary>
    /// One of the plug-in's XML files: config.xml, read by XPath, or the skin, read by section, control and
    /// attribute. A missing file reads as empty, and a missing field throws.
    /// </summary>
    public class CFXmlFile
    {
        private readonly XmlDocument doc = new XmlDocument();

        public CFXmlFile(string path)
        {
            if (File.Exists(path))
                doc.Load(path);
        }

        public string ReadField(string xpath)
        {
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node == null)
                throw new Exception(xpath + " not found");
            return node.InnerText;
        }

        public string GetControlAttribute(string section, string controlId, string attributeName)
        {
            return ReadField("/SKIN/SECTION[@id='" + section + "']/CONTROL[@id='" + controlId + "']/@" + attributeName);
        }
    }

    /// <summary>
    /// Base of a plug-in: a control that the host places in its window and drives through the CF_ calls.
    /// </summary>
    public abstract class CFPlugin : UserControl
    {
        protected CFXmlFile pluginConfig;
        protected CFXmlFile pluginSkinReader;
        private string pluginFolder;

        /// <summary>Loads StartupPath/plugins/pluginName/config.xml.</summary>
        public void CF3_initPlugin(string pluginName, bool pluginIsVisible)
        {
            pluginFolder = Path.Combine(CFTools.StartupPath, "plugins", pluginName);
            pluginConfig = new CFXmlFile(Path.Combine(pluginFolder, "config.xml"));
        }

        /// <summary>Loads the plug-in's skin, Skins/skin.xml, whose SECTION elements are named by id.</summary>
        public void CF3_initSection(string section)
        {
            pluginSkinReader = new CFXmlFile(Path.Combine(pluginFolder, "Skins", "skin.xml"));
        }

        /// <summary>Writes the message to standard output, so that nothing modal blocks a run or a test.</summary>
        public DialogResult CF_systemDisplayDialog(CF_Dialogs dialogType, string message)
        {
            Console.WriteLine(message);
            return DialogResult.OK;
        }

        public abstract void CF_pluginInit();

        public abstract void CF_localskinsetup();

        public virtual void CF_pluginClose() { }

        public virtual void CF_pluginShow()
        {
            Show();
        }

        public virtual void CF_pluginHide()
        {
            Hide();
        }

        public abstract DialogResult CF_pluginShowSetup();

        public abstract void CF_pluginPause();

        public abstract void CF_pluginResume();

        public abstract bool CF_pluginCMLCommand(string id, string[] strparams, CF_ButtonState state, int zone);
    }
}
