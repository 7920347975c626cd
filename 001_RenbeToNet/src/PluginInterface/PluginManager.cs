using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PluginInterface
{
    /// <summary>
    /// Loads the plug-in assemblies found beside the exe and keeps the plug-in instances.
    /// </summary>
    public static class PluginManager
    {
        private static List<IPlugin> _instances = new List<IPlugin>();

        /// <summary>
        /// Hooks run on a newly created plug-in, before OnLoad, for each key interface the plug-in
        /// implements. The host sets them to configure a plug-in before it builds its menus.
        /// </summary>
        public static Dictionary<Type, Action<object>> PreloadFilters { get; } = new Dictionary<Type, Action<object>>();

        /// <summary>
        /// True after Init until DestroyInstances.
        /// </summary>
        public static bool Initialized { get; private set; }

        /// <summary>
        /// Loads every assembly beside the exe (the program's own assembly; CodeBase, so a
        /// shadow copy still finds the original folder), creates one instance of
        /// each public non-abstract IPlugin class in it, runs the PreloadFilters that match the
        /// instance, and sets its language.
        /// </summary>
        public static void Init(string lang)
        {
            var dir = Path.GetDirectoryName(new Uri(typeof(PluginManager).Assembly.CodeBase).LocalPath);
            foreach (var file in Directory.GetFiles(dir, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (Exception ex)
                {
                    // Native libraries and assemblies whose references are missing are no plug-ins.
                    Util.Log.WriteLine("PluginManager: skipped " + file + ": " + ex.Message);
                    continue;
                }
                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t)))
                {
                    var plugin = (IPlugin)Activator.CreateInstance(type);
                    foreach (var filter in PreloadFilters.Where(f => f.Key.IsAssignableFrom(type)).ToList())
                    {
                        filter.Value(plugin);
                    }
                    plugin.SetLanguage(lang);
                    _instances.Add(plugin);
                }
            }
            Initialized = true;
        }

        /// <summary>
        /// Hands the host's context to every plug-in.
        /// </summary>
        public static void OnLoad(PluginContext context)
        {
            foreach (var plugin in _instances)
            {
                plugin.OnLoad(context);
            }
        }

        /// <summary>
        /// Switches every plug-in to the given culture name.
        /// </summary>
        public static void SetLanguage(string lang)
        {
            foreach (var plugin in _instances)
            {
                plugin.SetLanguage(lang);
            }
        }

        /// <summary>
        /// Disposes the plug-ins that are disposable and forgets all of them.
        /// </summary>
        public static void DestroyInstances()
        {
            foreach (var plugin in _instances.OfType<IDisposable>())
            {
                plugin.Dispose();
            }
            _instances.Clear();
            Initialized = false;
        }
    }
}
