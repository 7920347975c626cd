/*
 * Builds an array of the names of each public static property declared directly on Color, once, in
 * the static constructor.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace FontDialog
{
    internal static class ColorList
    {
        public static string[] Data { get; private set; }
        static ColorList()
        {
            var items = new System.Collections.Generic.List<string>();
            // DeclaredOnly keeps out static members inherited from base types.
            foreach (PropertyInfo info in typeof(Color).GetProperties(BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.Public))
            {
                items.Add(info.Name);
            }
            Data = items.ToArray();
        }
    }
}
