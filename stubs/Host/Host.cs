// Stand-in for the car-PC front end that loads the plug-in: it does the front end's part and no more.
// It loads plugins/SystemMonitor/SystemMonitor.dll from its own folder, gives the plug-in 800x480 in a
// window, calls CF_pluginInit and CF_pluginShow, and sends the host's buttons as CML commands.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using centrafuse.Plugins;

namespace Host
{
    public static class Host
    {
        [STAThread]
        public static void Main()
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(CFTools.StartupPath, "plugins", "SystemMonitor", "SystemMonitor.dll"));
            CFPlugin plugin = CreatePlugin(assembly);
            var form = new Form { Text = "SystemMonitor", ClientSize = plugin.Size };

            // The plug-in leaves the left eighth of its area free for the host's buttons.
            string[] commands = { "SYSMONBTNPREV", "SYSMONBTNNEXT", "SYSMONBTNOPTIONS" };
            for (int i = 0; i < commands.Length; i++)
            {
                string id = commands[i];
                var button = new Button { Text = id.Substring(9), Bounds = new Rectangle(5, 5 + 50 * i, 90, 45) };
                button.Click += (s, e) => plugin.CF_pluginCMLCommand(id, new string[0], CF_ButtonState.Click, 0);
                form.Controls.Add(button);
            }
            var toggle = new Button { Text = "HIDE/SHOW", Bounds = new Rectangle(5, 5 + 50 * commands.Length, 90, 45) };
            toggle.Click += (s, e) =>
            {
                if (plugin.Visible)
                    plugin.CF_pluginHide();
                else
                    plugin.CF_pluginShow();
            };
            form.Controls.Add(toggle);
            form.Controls.Add(plugin);
            form.FormClosed += (s, e) => plugin.CF_pluginClose();

            plugin.CF_pluginInit();
            plugin.CF_pluginShow();
            Application.Run(form);
        }

        /// <summary>
        /// Creates the plug-in class, the one CFPlugin subclass in the assembly, and gives it its bounds.
        /// </summary>
        public static CFPlugin CreatePlugin(Assembly assembly)
        {
            Type type = assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(CFPlugin)));
            var plugin = (CFPlugin)Activator.CreateInstance(type);
            plugin.Bounds = new Rectangle(0, 0, 800, 480);
            return plugin;
        }
    }
}
