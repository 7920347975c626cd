namespace PluginInterface
{
    /// <summary>
    /// A measurement tool; the plug-in keeps one instance per ToolType.
    /// </summary>
    public interface ITool
    {
        /// <summary>
        /// The tool type this tool stands for.
        /// </summary>
        ToolType ToolType { get; }
    }
}
