using System;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// Spin box that shows DisplayText (for example "1/250 s") instead of its formatted Value.
    /// Text the user types is not parsed here: when the edit is committed it becomes DisplayText
    /// and TextInput is raised, so the owner can parse it.
    /// </summary>
    public class CustomNumericUpDown : NumericUpDown
    {
        private string _displayText = string.Empty;

        /// <summary>
        /// Set while UpdateEditText writes Text. Under Mono writing Text runs ValidateEditText, and
        /// so UpdateEditText again, which would recurse without end and take the write for a typed
        /// text.
        /// </summary>
        private bool _updatingText;

        /// <summary>
        /// Raised when the user has typed a text and committed it (Enter or leaving the box);
        /// DisplayText then holds the typed text.
        /// </summary>
        public event EventHandler TextInput;

        /// <summary>
        /// The text the box shows. Setting it shows it at once.
        /// </summary>
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                _displayText = value;
                UpdateEditText();
            }
        }

        /// <summary>
        /// Shows DisplayText, never the formatted Value. The write is no user edit, although Mono
        /// flags it as one. A pending user edit (the box losing focus calls this) is committed
        /// first.
        /// </summary>
        protected override void UpdateEditText()
        {
            if (_updatingText)
                return;
            if (UserEdit)
            {
                ValidateEditText();
                return;
            }
            _updatingText = true;
            try
            {
                Text = _displayText;
                UserEdit = false;
            }
            finally
            {
                _updatingText = false;
            }
        }

        /// <summary>
        /// Lets every key through as a user edit: the typed text is the owner's to parse ("1/250"
        /// needs the slash, which NumericUpDown would drop).
        /// </summary>
        protected override void OnTextBoxKeyPress(object source, KeyPressEventArgs e)
        {
            UserEdit = true;
        }

        /// <summary>
        /// A typed text is handed to the owner through TextInput instead of being parsed as a
        /// number; without a user edit the box just shows DisplayText again.
        /// </summary>
        protected override void ValidateEditText()
        {
            if (_updatingText)
                return;
            if (UserEdit)
            {
                UserEdit = false;
                _displayText = Text;
                if (TextInput != null)
                    TextInput(this, EventArgs.Empty);
            }
            UpdateEditText();
        }
    }
}
