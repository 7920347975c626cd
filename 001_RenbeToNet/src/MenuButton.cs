using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon button handed to the controller and the plug-ins.
    /// </summary>
    public class MenuButton : ButtonItem, IMenuButton
    {
        /// <summary>
        /// Creates a button whose name and text are the given name, shown like the ribbon's own
        /// buttons: the image above the text.
        /// </summary>
        public MenuButton(string name)
            : base(name)
        {
            Text = name;
            ButtonStyle = eButtonStyle.ImageAndText;
            ImagePosition = eImagePosition.Top;
        }

        /// <summary>
        /// Where the image sits relative to the text (the ribbon's ImagePosition).
        /// </summary>
        public ImagePosition ButtonImagePosition
        {
            get { return ImagePosition == eImagePosition.Top ? PluginInterface.ImagePosition.Top : PluginInterface.ImagePosition.Left; }
            set { ImagePosition = value == PluginInterface.ImagePosition.Top ? eImagePosition.Top : eImagePosition.Left; }
        }
    }
}
