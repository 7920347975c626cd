/*
 * Provides a menu button whose drop-down is a panel that holds property editors, hosted through a
 * DotNetBar ItemContainer and ControlContainerItem. The outer panel sits in the pop-up, and an
 * inner panel, exposed as PanelContainer, holds the content; Resize keeps both at the same size.
 * Each time the pop-up opens, UpdateItems is raised before the panel takes focus, so subscribers
 * can rebuild the content first. Update fills the pop-up through a generic property view and
 * controller bound to the current device, while AddTest docks a parameter container for one object
 * and sizes the pop-up to fit its pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace RenbeTo.Net
{
    public class MenuPropertyPageButton : MenuButton,PluginInterface.IMenuPropertyPageButton
    {
        
        /// <summary>
        /// The control placed in the pop-up; it is the parent of _container.
        /// </summary>
        Panel _panel;
        /// <summary>
        /// The child panel that content is added to, through PanelContainer or AddTest.
        /// </summary>
        Panel _container;
        /// <summary>
        /// Width of the AddTest layout in pixels before DPI scaling.
        /// </summary>
        const float PARAM_CONTAINER_WIDTH = 420.0F;

        public MenuPropertyPageButton(string name)
            : base(name)
        {
            //All of these classes comes from the DotNetBar-2 /Ribbon parts and therefore have their own
            //set of containingfunctions different from the elements in a ContextMenuStrip
            //The best what I could find to fit this is ItemContainer...

            ItemContainer itemContainer = new DevComponents.DotNetBar.ItemContainer();
            ControlContainerItem ctrlContainer = new ControlContainerItem();

            _panel = new Panel();
            _container = new Panel();
            _container.BackColor = SystemColors.ControlLightLight;
            _container.Parent = _panel;
            _container.Location = new System.Drawing.Point(0, 0);
            // Uses the panel's default size only until the size is set below.
            _container.Size = new Size(_panel.Size.Width, _panel.Size.Height);
            // Anchored top, bottom and left, so if the outer panel grows, the container stretches
            // vertically but keeps its width.
            _container.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;

            itemContainer.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            itemContainer.SubItems.AddRange(new BaseItem[] { ctrlContainer });
            itemContainer.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;

            ctrlContainer.AllowItemResize = true;
            ctrlContainer.MenuVisibility = DevComponents.DotNetBar.eMenuVisibility.VisibleAlways;
            ctrlContainer.Control = _panel;

            // Default pop-up size of 600 by 300 until Resize or AddTest sets another; the
            // container is matched to it.
            _panel.Size = new Size(600, 300);
            _panel.BackColor = SystemColors.ControlLightLight;
            _container.Size = _panel.Size;

            PopupOpen += (s, e) => {
                OnUpdateItems();
                _panel.Focus(); };
            
            base.AutoExpandOnClick = true;
            this.CanCustomize = false;
            base.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            base.ButtonImagePosition = PluginInterface.ImagePosition.Left;
            base.RibbonWordWrap = false;
            base.ShowSubItems = false;
            base.SubItemsExpandWidth = 14;
            base.SubItems.AddRange(new BaseItem[] { itemContainer });
        }
        public Control PanelContainer { get { return _container; } }
        /// <summary>
        /// Sets both panels together so the container always covers the hosting panel exactly.
        /// </summary>
        public void Resize(Size s)
        {
            _panel.Size = s;
            _container.Size = s;
        }
        /// <summary>
        /// ignore defaults to null and is passed on to the view as given. The shared localization
        /// resource is assigned before the view is built.
        /// </summary>
        public void Update(IMainView view,List<ImageSource.Property> properties,List<ImageSource.PropertyElementID> ignore = null)
        {
             Util.LocalizationManager.Resource = Localization.ResourceManager;
            // The pop-up gets a row per element of the given properties, each writing the device.
            var menuView = new PropertyDialogDesign.GenericPropertyMenuView(this, properties, ignore);
            var controller = new PropertyDialogDesign.PropertyDialogController(menuView, MainViewModel.Instance.Device);
            // The view and controller refer to each other, so the controller is attached once both
            // exist, and Reset runs last, after descriptions are switched off.
            menuView.Controller = controller;
            controller.DescriptionEnabled = false;
            menuView.Reset();
        }

        /// <summary>
        /// Sizes the pop-up to show all pages at once: pages are made non-expandable and their
        /// heights summed. With DpiScaling 1.25 and pages of 100 and 80 pixels, the size becomes
        /// 525 by 182, including the extra 2 pixels.
        /// </summary>
        public void AddTest(object source)
        {
            BRARERIX.Ui.ParameterContainer parameterContainer = new BRARERIX.Ui.ParameterContainer();
            parameterContainer.Parent = _container;
            parameterContainer.Dock = DockStyle.Fill;
            parameterContainer.SelectedObject = source;

            int totalContainerHeight = 0;
            int maxWidth = (int)(BRARERIX.Ui.WinnFormsUtil.DpiScaling * PARAM_CONTAINER_WIDTH);
            
            // Runs layout first so the page heights are current before they are summed.
            parameterContainer.AccordionControl.UpdateLayout();

            foreach (BRARERIX.Ui.AccordionPage page in parameterContainer.AccordionControl.Pages)
            {
                page.Expandable = false; 
                totalContainerHeight += page.Size.Height;
        
            }
            var cSize = new Size(maxWidth, totalContainerHeight + 2);
            
            Resize(cSize);
            // The accordion and its parent are given the same size as the panels.
            parameterContainer.AccordionControl.Parent.Size = cSize;
            parameterContainer.AccordionControl.Size = cSize;

        }
        /// <summary>
        /// Explicit interface members expose the base button's Click and Image to plugin code.
        /// </summary>
        event EventHandler PluginInterface.IMenuButton.Click
        {
            add { base.Click += value; }
            remove { base.Click -= value; }
        }
        Image PluginInterface.IMenuButton.Image
        {
            get { return base.Image; }
            set { base.Image = value; }
        }

        public event EventHandler ValueChanged;
        protected void OnValueChanged()
        {
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }
        public event EventHandler UpdateItems;
        protected void OnUpdateItems()
        {
            if (UpdateItems != null) UpdateItems(this, EventArgs.Empty);
        }

        public event EventHandler AutoChanged;
        protected void OnAutoChanged()
        {
            if (AutoChanged != null) AutoChanged(this, EventArgs.Empty);
        }

    }
}
