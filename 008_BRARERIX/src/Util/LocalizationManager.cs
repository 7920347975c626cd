using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace Util
{
    /// <summary>
    /// Looks up localised strings in the resource set last given and applies them to controls.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// The resources strings are looked up in.
        /// </summary>
        public static ResourceManager Resource { get; set; }

        /// <summary>
        /// Makes the given culture name (e.g. "de-DE") the UI culture of the calling thread.
        /// </summary>
        public static void SelectLanguage(string language)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
        }

        /// <summary>
        /// The string for key in the current UI culture, or null when there is none.
        /// </summary>
        public static string GetString(string key)
        {
            if (Resource == null)
            {
                return null;
            }

            try
            {
                return Resource.GetString(key, Thread.CurrentThread.CurrentUICulture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the text of the control and of all controls inside it from the strings named
        /// "&lt;TopName&gt;_&lt;ControlName&gt;", where TopName is the name of the given control.
        /// Controls without such a string keep their text.
        /// </summary>
        public static void UpdateControl(Control control)
        {
            UpdateControl(control.Name, control);
        }

        private static void UpdateControl(string prefix, Control control)
        {
            var text = GetString(prefix + "_" + control.Name);
            if (text != null)
            {
                control.Text = text;
            }

            foreach (Control child in control.Controls)
            {
                UpdateControl(prefix, child);
            }
        }
    }
}
