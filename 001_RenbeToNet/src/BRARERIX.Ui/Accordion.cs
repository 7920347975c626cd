using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BRARERIX.Ui
{
    /// <summary>
    /// One page of an accordion: a title bar and the Content panel below it.
    /// </summary>
    public class AccordionPage : UserControl
    {
        private Label _title = new Label();

        /// <summary>
        /// Creates an empty page.
        /// </summary>
        public AccordionPage()
        {
            Content = new Panel();
            Content.AutoSize = true;
            Content.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Content.Dock = DockStyle.Top;
            Content.Parent = this;
            _title.Dock = DockStyle.Top;
            _title.Height = (int)(20 * WinnFormsUtil.DpiScaling);
            _title.BackColor = SystemColors.ControlDark;
            _title.ForeColor = SystemColors.ControlLightLight;
            _title.TextAlign = ContentAlignment.MiddleLeft;
            _title.Parent = this;
        }

        /// <summary>
        /// The panel holding the page's controls.
        /// </summary>
        public Panel Content { get; private set; }

        /// <summary>
        /// Whether the page may be folded; the pages here are never folded.
        /// </summary>
        public bool Expandable { get; set; }

        /// <summary>
        /// The page's title.
        /// </summary>
        public override string Text
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        /// <summary>
        /// Title height plus the content's height.
        /// </summary>
        public int PreferredHeight
        {
            get { return _title.Height + Content.PreferredSize.Height; }
        }
    }

    /// <summary>
    /// A column of AccordionPages, stacked from the top in the order they were added.
    /// </summary>
    public class AccordionControl : Panel
    {
        /// <summary>
        /// Creates an empty accordion that scrolls when the pages do not fit.
        /// </summary>
        public AccordionControl()
        {
            Pages = new List<AccordionPage>();
            AutoScroll = true;
        }

        /// <summary>
        /// The pages, top to bottom.
        /// </summary>
        public List<AccordionPage> Pages { get; private set; }

        /// <summary>
        /// Adds a page at the bottom.
        /// </summary>
        public void AddPage(AccordionPage page)
        {
            Pages.Add(page);
            page.Parent = this;
            UpdateLayout();
        }

        /// <summary>
        /// Sizes every page to its content and stacks the pages.
        /// </summary>
        public void UpdateLayout()
        {
            int top = 0;
            foreach (var page in Pages)
            {
                page.SetBounds(0, top, ClientSize.Width, page.PreferredHeight);
                top += page.Height;
            }
        }
    }

    /// <summary>
    /// Shows the public properties of an object for editing, in one accordion page.
    /// </summary>
    public class ParameterContainer : UserControl
    {
        private object _selectedObject;

        /// <summary>
        /// Creates an empty container.
        /// </summary>
        public ParameterContainer()
        {
            AccordionControl = new AccordionControl();
            AccordionControl.Dock = DockStyle.Fill;
            AccordionControl.Parent = this;
        }

        /// <summary>
        /// The accordion holding the pages.
        /// </summary>
        public AccordionControl AccordionControl { get; private set; }

        /// <summary>
        /// The object edited. Setting it adds a page, titled with the object's type name, holding a
        /// property grid for it.
        /// </summary>
        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                _selectedObject = value;
                var page = new AccordionPage();
                page.Text = value.GetType().Name;
                var grid = new PropertyGrid();
                grid.Size = new Size((int)(400 * WinnFormsUtil.DpiScaling), (int)(300 * WinnFormsUtil.DpiScaling));
                grid.SelectedObject = value;
                grid.Parent = page.Content;
                AccordionControl.AddPage(page);
            }
        }
    }
}
