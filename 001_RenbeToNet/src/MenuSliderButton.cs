using DevComponents.DotNetBar;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon button that drops down an integer slider.
    /// </summary>
    public class MenuSliderButton : MenuButton
    {
        /// <summary>
        /// Creates the button with its slider (0 to 100).
        /// </summary>
        public MenuSliderButton(string name)
            : base(name)
        {
            AutoExpandOnClick = true;
            ShowSubItems = true;
            SubItems.Add(new SliderItem());
        }
    }
}
