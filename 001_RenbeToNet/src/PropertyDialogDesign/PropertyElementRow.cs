using System.Windows.Forms;
using BRARERIX.Ui;

namespace PropertyDialogDesign
{
    /// <summary>
    /// One row of a property view: the label in column 0 and the value view in column 1 of the
    /// page's table.
    /// </summary>
    class PropertyElementRow
    {
        /// <summary>
        /// Creates a row.
        /// </summary>
        public PropertyElementRow(PropertyInterfaceView view, PropertyLabel label, AccordionPage page, int rowIndex)
        {
            View = view;
            Label = label;
            Page = page;
            RowIndex = rowIndex;
        }

        /// <summary>
        /// The value view; its Tag holds the interface.
        /// </summary>
        public PropertyInterfaceView View { get; private set; }

        /// <summary>
        /// The row's caption.
        /// </summary>
        public PropertyLabel Label { get; private set; }

        /// <summary>
        /// The page whose content table holds the row.
        /// </summary>
        public AccordionPage Page { get; private set; }

        /// <summary>
        /// The row's index in the page's table.
        /// </summary>
        public int RowIndex { get; private set; }
    }

    /// <summary>
    /// Caption of a row.
    /// </summary>
    class PropertyLabel : Label
    {
        /// <summary>
        /// Creates a caption sized to its text.
        /// </summary>
        public PropertyLabel()
        {
            AutoSize = true;
            Anchor = AnchorStyles.Left;
        }

        /// <summary>
        /// Shows or hides the caption.
        /// </summary>
        public bool Visible2
        {
            set { Visible = value; }
        }
    }
}
