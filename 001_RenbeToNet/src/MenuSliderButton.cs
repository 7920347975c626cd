using System;
using DevComponents.DotNetBar;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon button that drops down an integer slider.
    /// </summary>
    public class MenuSliderButton : MenuButton
    {
        private SliderItem _slider = new SliderItem();

        /// <summary>
        /// Creates the button with its slider (0 to 100).
        /// </summary>
        public MenuSliderButton(string name)
            : base(name)
        {
            _slider.ValueChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
            AutoExpandOnClick = true;
            ShowSubItems = true;
            SubItems.Add(_slider);
        }

        /// <summary>
        /// Raised when the slider moves.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Lower bound of the slider.
        /// </summary>
        public int Minimum
        {
            get { return _slider.Minimum; }
            set { _slider.Minimum = value; }
        }

        /// <summary>
        /// Upper bound of the slider.
        /// </summary>
        public int Maximum
        {
            get { return _slider.Maximum; }
            set { _slider.Maximum = value; }
        }

        /// <summary>
        /// Slider position.
        /// </summary>
        public int Value
        {
            get { return _slider.Value; }
            set { _slider.Value = value; }
        }
    }
}
