using System;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// Push button of the property dialog; a click raises Pushed.
    /// </summary>
    public class PushControl : Button, IPropertyControl
    {
        /// <summary>
        /// Raised when the user clicks the button.
        /// </summary>
        public event EventHandler Pushed;

        /// <summary>
        /// Raises Pushed after the normal click handling.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Pushed != null)
            {
                Pushed(this, EventArgs.Empty);
            }
        }
    }
}
