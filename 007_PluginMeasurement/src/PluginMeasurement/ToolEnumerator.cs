/*
 * Builds, once in its static constructor, a lookup from ToolType to a single shared instance of
 * each concrete ITool class in this assembly, and hands those instances out by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PluginInterface;

namespace PluginMeasurement
{
    public static class ToolEnumerator
    {
        static private Dictionary<ToolType, ITool> _tools;

        static ToolEnumerator()
        {
            _tools = new Dictionary<ToolType, ITool>();

            // Interfaces and abstract classes such as BaseTool are skipped because they cannot be
            // instantiated. Every other match needs a parameterless constructor, and a repeated
            // ToolType makes Add throw inside the type initializer.
            var ts = Assembly.GetExecutingAssembly().GetTypes().Where(p => typeof(ITool).IsAssignableFrom(p));
            foreach (var t in ts)
            {
                if (t.IsInterface) continue;
                if (t.IsAbstract) continue;
                ITool tool = Activator.CreateInstance(t) as ITool;
                if (tool != null)
                    _tools.Add(tool.ToolType, tool);
            }
        }

        /// <summary>
        /// Returns the same instance on every call, so per-tool state such as the polygon tool's
        /// close flag is shared; a type with no registered tool gives null.
        /// </summary>
        public static ITool GetTool(ToolType t)
        {
            if (_tools.ContainsKey(t))
                return _tools[t];
            else
                return null;
        }
    }
}
