namespace PluginInterface
{
    /// <summary>
    /// A plug-in class: PluginManager creates every public class implementing this in the
    /// plug-in assemblies beside the exe, then hands each the host's context.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Called once after creation with the host's context; the plug-in builds its menus and
        /// subscribes to the context's events here.
        /// </summary>
        void OnLoad(PluginContext context);

        /// <summary>
        /// Switches the plug-in's texts to the culture name given (e.g. "de-DE").
        /// </summary>
        void SetLanguage(string lang);
    }
}
