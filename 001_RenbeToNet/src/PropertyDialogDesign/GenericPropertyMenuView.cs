using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRARERIX.Ui;
using ImageSource;
using RenbeTo.Net;

namespace PropertyDialogDesign
{
    /// <summary>
    /// PropertyDialogView in the ribbon: the rows of a group of properties go into the pop-up page
    /// of a MenuPropertyPageButton, one accordion page per property page. Opening the pop-up reads
    /// the values back from the device.
    /// </summary>
    class GenericPropertyMenuView : PropertyDialogView
    {
        #region Members

        private readonly Func<string, MenuPropertyPageButton> _getButton;
        private readonly Func<List<Property>> _getItems;
        private readonly List<PropertyElementID> _ignore;
        private readonly Dictionary<PropertyID, string> _customGroups;
        private readonly Dictionary<MenuPropertyPageButton, AccordionControl> _accordions = new Dictionary<MenuPropertyPageButton, AccordionControl>();
        private readonly Dictionary<AccordionPage, MenuPropertyPageButton> _pageButtons = new Dictionary<AccordionPage, MenuPropertyPageButton>();
        private readonly List<PropertyElementRow> _rows = new List<PropertyElementRow>();

        #endregion

        #region Constructors

        /// <summary>
        /// Puts the given properties of the device into buttons of a ribbon group: one button per
        /// property page, or per custom group name where customGroups names one for the property.
        /// Elements listed in elementIDs are left out.
        /// </summary>
        public GenericPropertyMenuView(VideoCaptureDevice device,
                                       MainViewController controller,
                                       string tab,
                                       string ribbonGroup,
                                       PropertyID[] propertyIDs,
                                       PropertyElementID[] elementIDs,
                                       Dictionary<PropertyID, string> customGroups)
        {
            _getButton = name => controller.View.GetMenuControl<MenuPropertyPageButton>(tab, ribbonGroup, name);
            _getItems = () => device.Properties.Where(p => propertyIDs.Contains(p.ID)).ToList();
            _ignore = elementIDs.ToList();
            _customGroups = customGroups;
        }

        /// <summary>
        /// Puts the given properties into the pop-up page of one button. Elements listed in ignore
        /// are left out.
        /// </summary>
        public GenericPropertyMenuView(MenuPropertyPageButton button, List<Property> properties, List<PropertyElementID> ignore)
        {
            _getButton = name => button;
            _getItems = () => properties;
            _ignore = ignore;
            _customGroups = new Dictionary<PropertyID, string>();
        }

        #endregion

        #region PropertyDialogView

        public event EventHandler<LoadEventArgs> LoadItems;
        public event EventHandler<PropertyChangedEventArgs> PropertyValueChanged;
        public event EventHandler SetDefaultValuesClicked;
        public event EventHandler UpdateClicked;
        public event EventHandler<PropertyChangedEventArgs> DescriptionUpdate;
        public event EventHandler<SearchEventArgs> SearchTextChanged;

        /// <summary>
        /// The controller that fills this view.
        /// </summary>
        public PropertyDialogController Controller { get; set; }

        /// <summary>
        /// Every row in the buttons' pages.
        /// </summary>
        public IEnumerable<PropertyElementRow> AllElements
        {
            get { return _rows.ToList(); }
        }

        /// <summary>
        /// The menu shows all categories at once; the value is only kept.
        /// </summary>
        public string SelectedCategory { get; set; }

        /// <summary>
        /// Stops the pages' layout while rows change.
        /// </summary>
        public void BeginUpdate()
        {
            foreach (var page in _pageButtons.Keys)
            {
                page.SuspendLayout();
            }
        }

        /// <summary>
        /// Lays the pages out again.
        /// </summary>
        public void EndUpdate()
        {
            foreach (var page in _pageButtons.Keys)
            {
                page.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Loads the rows into the buttons' pages.
        /// </summary>
        public void Reset()
        {
            if (LoadItems != null)
                LoadItems(this, new LoadEventArgs(_getItems(), _ignore));
        }

        /// <summary>
        /// Sizes each button's pop-up to its pages.
        /// </summary>
        public void Updatelayout(IEnumerable<string> categories)
        {
            foreach (var page in _pageButtons.Keys.ToList())
            {
                UpdateTableLayout(page);
            }
        }

        /// <summary>
        /// The menu has no search, so no category is removed.
        /// </summary>
        public void RemoveCategory(string category)
        {
        }

        /// <summary>
        /// Sizes the page to its table and the button's pop-up to all its pages.
        /// </summary>
        public void UpdateTableLayout(AccordionPage page)
        {
            var button = _pageButtons[page];
            var accordion = (AccordionControl)page.Parent;
            var table = (TableLayoutPanel)page.Content.Controls[0];
            table.PerformLayout();
            int width = Math.Max(table.PreferredSize.Width, accordion.Pages.Max(p => p.Content.PreferredSize.Width));
            int height = accordion.Pages.Sum(p => p.PreferredHeight);
            accordion.Size = new Size(width, height);
            accordion.UpdateLayout();
            button.Resize(new Size(width, height + 2));
        }

        public void AddAbsValueCtrl(string category, string page, string name, AbsoluetValueInterface itf, bool enabled, bool visible)
        {
            AddRow(category, page, name, new AbsoluteValueView(itf), itf, enabled, visible);
        }

        public void AddRangeCtrl(string category, string page, string name, RangeInterface itf, bool enabled, bool visible)
        {
            AddRow(category, page, name, new RangeValueView(itf), itf, enabled, visible);
        }

        public void AddMapStringCtrl(string category, string page, string name, ListValueInterface itf, bool enabled, bool visible)
        {
            AddRow(category, page, name, new MapStringView(itf.Values), itf, enabled, visible);
        }

        public void AddSwitchCtrl(string category, string page, string name, SwitchInterface itf, bool enabled, bool visible)
        {
            AddRow(category, page, name, new SwitchView(), itf, enabled, visible);
        }

        public void AddButtonCtrl(string category, string page, string name, ButtonInterface itf, bool enabled, bool visible)
        {
            AddRow(category, page, name, new ButtonView(), itf, enabled, visible);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Appends a row to the page's table and has the controller read its value in, so the row
        /// starts from the device's state.
        /// </summary>
        private void AddRow(string category, string pageName, string name, PropertyInterfaceView view, PropertyInterface itf, bool enabled, bool visible)
        {
            string group;
            if (!_customGroups.TryGetValue(itf.Element.Property.ID, out group))
            {
                group = pageName;
            }

            var page = GetPage(group, pageName);
            var table = (TableLayoutPanel)page.Content.Controls[0];

            var label = new PropertyLabel();
            label.Text = name;
            view.Tag = itf;
            view.Enabled = enabled;
            label.Enabled = enabled;
            label.Visible2 = visible;
            view.Visible = visible;

            int rowIndex = table.RowCount;
            table.RowCount = rowIndex + 1;
            table.Controls.Add(label, 0, rowIndex);
            table.Controls.Add(view, 1, rowIndex);

            var row = new PropertyElementRow(view, label, page, rowIndex);
            _rows.Add(row);

            view.ValueChanged += (s, e) =>
            {
                if (PropertyValueChanged != null)
                    PropertyValueChanged(view, new PropertyChangedEventArgs(itf));
            };

            Controller.UpdateControlValue(view, null);
        }

        /// <summary>
        /// Finds or makes the accordion page of a page name in the button of a group, emptying the
        /// button's pop-up the first time this view uses it (several groups may share a button).
        /// </summary>
        private AccordionPage GetPage(string group, string pageName)
        {
            AccordionControl accordion;
            MenuPropertyPageButton button = _getButton(group);
            if (!_accordions.TryGetValue(button, out accordion))
            {
                foreach (Control old in button.PanelContainer.Controls.OfType<Control>().ToList())
                {
                    old.Dispose();
                }
                accordion = new AccordionControl();
                accordion.Location = new Point(0, 0);
                accordion.Parent = button.PanelContainer;
                _accordions.Add(button, accordion);
                // The pop-up reads the rows back each time it opens, for as long as this view's
                // accordion is in it.
                EventHandler update = (s, e) =>
                {
                    if (UpdateClicked != null)
                        UpdateClicked(this, EventArgs.Empty);
                };
                button.UpdateItems += update;
                accordion.Disposed += (s, e) => button.UpdateItems -= update;
            }

            var page = accordion.Pages.FirstOrDefault(p => p.Text == pageName);
            if (page == null)
            {
                page = new AccordionPage();
                page.Text = pageName;
                page.Expandable = false;
                var table = new TableLayoutPanel();
                table.AutoSize = true;
                table.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                table.ColumnCount = 2;
                table.RowCount = 0;
                table.BackColor = SystemColors.ControlLightLight;
                table.Parent = page.Content;
                accordion.AddPage(page);
                _pageButtons.Add(page, button);
            }
            return page;
        }

        #endregion
    }
}
