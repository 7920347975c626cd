namespace RenbeTo.Net
{
    partial class ZalnevikMainView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalnevikMainView));
            this.ribbonControl1 = new DevComponents.DotNetBar.RibbonControl();
            this.ribbonPanelMicroscopy = new DevComponents.DotNetBar.RibbonPanel();
            this.ribbonPanel1 = new DevComponents.DotNetBar.RibbonPanel();
            this.ribbonBar4 = new DevComponents.DotNetBar.RibbonBar();
            this.cmdHardnessMeasure = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonPanelConfig = new DevComponents.DotNetBar.RibbonPanel();
            this.ribbonBarDeviceSettings2 = new DevComponents.DotNetBar.RibbonBar();
            this.cmdDevice = new DevComponents.DotNetBar.ButtonItem();
            this.cmdDeviceProperties = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonBarMicroscopyConfig = new DevComponents.DotNetBar.RibbonBar();
            this.ribbonPanelFilter = new DevComponents.DotNetBar.RibbonPanel();
            this.ribbonBar7 = new DevComponents.DotNetBar.RibbonBar();
            this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
            this.itemContainer1 = new DevComponents.DotNetBar.ItemContainer();
            this.controlContainerItem2 = new DevComponents.DotNetBar.ControlContainerItem();
            this.itemContainer2 = new DevComponents.DotNetBar.ItemContainer();
            this.cmdFilterDlgShow = new DevComponents.DotNetBar.ButtonItem();
            this.itemContainer3 = new DevComponents.DotNetBar.ItemContainer();
            this.chkFilterShowDebug = new DevComponents.DotNetBar.CheckBoxItem();
            this.ribbonPanel3 = new DevComponents.DotNetBar.RibbonPanel();
            this.ribbonBar8 = new DevComponents.DotNetBar.RibbonBar();
            this.cmdShowHistogram = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonBar3 = new DevComponents.DotNetBar.RibbonBar();
            this.cmdHFlip = new DevComponents.DotNetBar.ButtonItem();
            this.cmdVFlip = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonBar2 = new DevComponents.DotNetBar.RibbonBar();
            this.cmdRotateLeft = new DevComponents.DotNetBar.ButtonItem();
            this.cmdRotateRight = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonBar1 = new DevComponents.DotNetBar.RibbonBar();
            this.cmdZoomIn = new DevComponents.DotNetBar.ButtonItem();
            this.cmdZoomOut = new DevComponents.DotNetBar.ButtonItem();
            this.cmdFixZoom = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonTabMicroscopy = new DevComponents.DotNetBar.RibbonTabItem();
            this.ribbonTabHardnessMeasure = new DevComponents.DotNetBar.RibbonTabItem();
            this.ribbonTabView = new DevComponents.DotNetBar.RibbonTabItem();
            this.ribbonTabFilter = new DevComponents.DotNetBar.RibbonTabItem();
            this.ribbonTabConfig = new DevComponents.DotNetBar.RibbonTabItem();
            this.buttonItem1 = new DevComponents.DotNetBar.ButtonItem();
            this.cmdLanguage = new DevComponents.DotNetBar.ButtonItem();
            this.cmdLangEnglisch = new DevComponents.DotNetBar.ButtonItem();
            this.cmdLangGerman = new DevComponents.DotNetBar.ButtonItem();
            this.toolDeviceSettings = new DevComponents.DotNetBar.ButtonItem();
            this.cmdSnapTool = new DevComponents.DotNetBar.ButtonItem();
            this.cmdUndo = new DevComponents.DotNetBar.ButtonItem();
            this.cmdRedo = new DevComponents.DotNetBar.ButtonItem();
            this.layoutGroup1 = new DevComponents.DotNetBar.Layout.LayoutGroup();
            this.styleManager1 = new DevComponents.DotNetBar.StyleManager(this.components);
            this.buttonItem3 = new DevComponents.DotNetBar.ButtonItem();
            this.bar1 = new DevComponents.DotNetBar.Bar();
            this.itemContainer4 = new DevComponents.DotNetBar.ItemContainer();
            this.lblDevice = new DevComponents.DotNetBar.LabelItem();
            this.itemContainer5 = new DevComponents.DotNetBar.ItemContainer();
            this.lblVideoformat = new DevComponents.DotNetBar.LabelItem();
            this.itemContainer6 = new DevComponents.DotNetBar.ItemContainer();
            this.lblFramerate = new DevComponents.DotNetBar.LabelItem();
            this.labelItem4 = new DevComponents.DotNetBar.LabelItem();
            this.itemContainer7 = new DevComponents.DotNetBar.ItemContainer();
            this.lblPosition = new DevComponents.DotNetBar.LabelItem();
            this.itemContainer8 = new DevComponents.DotNetBar.ItemContainer();
            this.lblColor = new DevComponents.DotNetBar.LabelItem();
            this.itemContainer13 = new DevComponents.DotNetBar.ItemContainer();
            this.zoomSlider = new DevComponents.DotNetBar.SliderItem();
            this.ZoomPanelZoomLabelValue = new System.Windows.Forms.Label();
            this.ZoomPanelZoomLabel = new System.Windows.Forms.Label();
            this.sldZoomPanel = new System.Windows.Forms.TrackBar();
            this.panel4 = new System.Windows.Forms.Panel();
            this.lblY = new System.Windows.Forms.Label();
            this.lblX = new System.Windows.Forms.Label();
            this.lblHardness = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblMagnification = new System.Windows.Forms.Label();
            this.panelMagnification = new System.Windows.Forms.FlowLayoutPanel();
            this.cmdSaveToSequence = new System.Windows.Forms.Button();
            this.cmdSequenceTimer = new System.Windows.Forms.Button();
            this.cmdSequenceSettings = new System.Windows.Forms.Button();
            this.lblTestLoad = new System.Windows.Forms.Label();
            this.cboTestLoad = new System.Windows.Forms.ComboBox();
            this.lblConfig = new System.Windows.Forms.Label();
            this.cboConfigurations = new System.Windows.Forms.ComboBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel0 = new System.Windows.Forms.SplitContainer();
            this.ribbonControl1.SuspendLayout();
            this.ribbonPanel1.SuspendLayout();
            this.ribbonPanelConfig.SuspendLayout();
            this.ribbonPanelFilter.SuspendLayout();
            this.ribbonBar7.SuspendLayout();
            this.ribbonPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sldZoomPanel)).BeginInit();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panel0)).BeginInit();
            this.panel0.Panel1.SuspendLayout();
            this.panel0.Panel2.SuspendLayout();
            this.panel0.SuspendLayout();
            this.SuspendLayout();
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.ribbonControl1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonControl1.CaptionVisible = true;
            this.ribbonControl1.Controls.Add(this.ribbonPanelMicroscopy);
            this.ribbonControl1.Controls.Add(this.ribbonPanel1);
            this.ribbonControl1.Controls.Add(this.ribbonPanelConfig);
            this.ribbonControl1.Controls.Add(this.ribbonPanelFilter);
            this.ribbonControl1.Controls.Add(this.ribbonPanel3);
            this.ribbonControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.ribbonControl1.Font = new System.Drawing.Font("Segoe UI", 8.5F);
            this.ribbonControl1.ForeColor = System.Drawing.Color.Black;
            this.ribbonControl1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.ribbonTabMicroscopy,
            this.ribbonTabHardnessMeasure,
            this.ribbonTabView,
            this.ribbonTabFilter,
            this.ribbonTabConfig,
            this.buttonItem1});
            this.ribbonControl1.KeyTipsFont = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ribbonControl1.Location = new System.Drawing.Point(5, 1);
            this.ribbonControl1.MdiSystemItemVisible = false;
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.QuickToolbarItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdLanguage,
            this.toolDeviceSettings,
            this.cmdSnapTool,
            this.cmdUndo,
            this.cmdRedo});
            this.ribbonControl1.RibbonStripFont = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ribbonControl1.Size = new System.Drawing.Size(932, 174);
            this.ribbonControl1.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonControl1.SystemText.MaximizeRibbonText = "&Maximize the Ribbon";
            this.ribbonControl1.SystemText.MinimizeRibbonText = "Mi&nimize the Ribbon";
            this.ribbonControl1.SystemText.QatAddItemText = "&Add to Quick Access Toolbar";
            this.ribbonControl1.SystemText.QatCustomizeMenuLabel = "<b>Customize Quick Access Toolbar</b>";
            this.ribbonControl1.SystemText.QatCustomizeText = "&Customize Quick Access Toolbar...";
            this.ribbonControl1.SystemText.QatDialogAddButton = "&Add >>";
            this.ribbonControl1.SystemText.QatDialogCancelButton = "Cancel";
            this.ribbonControl1.SystemText.QatDialogCaption = "Customize Quick Access Toolbar";
            this.ribbonControl1.SystemText.QatDialogCategoriesLabel = "&Choose commands from:";
            this.ribbonControl1.SystemText.QatDialogOkButton = "OK";
            this.ribbonControl1.SystemText.QatDialogPlacementCheckbox = "&Place Quick Access Toolbar below the Ribbon";
            this.ribbonControl1.SystemText.QatDialogRemoveButton = "&Remove";
            this.ribbonControl1.SystemText.QatPlaceAboveRibbonText = "&Place Quick Access Toolbar above the Ribbon";
            this.ribbonControl1.SystemText.QatPlaceBelowRibbonText = "&Place Quick Access Toolbar below the Ribbon";
            this.ribbonControl1.SystemText.QatRemoveItemText = "&Remove from Quick Access Toolbar";
            this.ribbonControl1.TabGroupHeight = 14;
            this.ribbonControl1.TabGroupsVisible = true;
            this.ribbonControl1.TabIndex = 54;
            this.ribbonControl1.ExpandedChanged += new System.EventHandler(this.ribbonControl1_ExpandedChanged);
            // 
            // ribbonPanelMicroscopy
            // 
            this.ribbonPanelMicroscopy.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanelMicroscopy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ribbonPanelMicroscopy.Location = new System.Drawing.Point(0, 64);
            this.ribbonPanelMicroscopy.Name = "ribbonPanelMicroscopy";
            this.ribbonPanelMicroscopy.Padding = new System.Windows.Forms.Padding(3, 0, 3, 2);
            this.ribbonPanelMicroscopy.Size = new System.Drawing.Size(932, 110);
            this.ribbonPanelMicroscopy.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelMicroscopy.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelMicroscopy.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelMicroscopy.TabIndex = 5;
            // 
            // ribbonPanel1
            // 
            this.ribbonPanel1.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel1.Controls.Add(this.ribbonBar4);
            this.ribbonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ribbonPanel1.Location = new System.Drawing.Point(0, 64);
            this.ribbonPanel1.Name = "ribbonPanel1";
            this.ribbonPanel1.Padding = new System.Windows.Forms.Padding(3, 0, 3, 2);
            this.ribbonPanel1.Size = new System.Drawing.Size(932, 110);
            this.ribbonPanel1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel1.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel1.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel1.TabIndex = 7;
            this.ribbonPanel1.Visible = false;
            // 
            // ribbonBar4
            // 
            this.ribbonBar4.AutoOverflowEnabled = true;
            this.ribbonBar4.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar4.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar4.ContainerControlProcessDialogKey = true;
            this.ribbonBar4.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBar4.DragDropSupport = true;
            this.ribbonBar4.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdHardnessMeasure});
            this.ribbonBar4.ItemSpacing = 10;
            this.ribbonBar4.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBar4.Location = new System.Drawing.Point(3, 0);
            this.ribbonBar4.Name = "ribbonBar4";
            this.ribbonBar4.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.ribbonBar4.Size = new System.Drawing.Size(68, 108);
            this.ribbonBar4.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonBar4.TabIndex = 7;
            this.ribbonBar4.Text = "Device Settings";
            this.ribbonBar4.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar4.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar4.TitleVisible = false;
            this.ribbonBar4.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // cmdHardnessMeasure
            // 
            this.cmdHardnessMeasure.AutoCheckOnClick = true;
            this.cmdHardnessMeasure.AutoExpandOnClick = true;
            this.cmdHardnessMeasure.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdHardnessMeasure.CanCustomize = false;
            this.cmdHardnessMeasure.Image = global::RenbeTo.Net.Properties.Resources.hardness;
            this.cmdHardnessMeasure.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdHardnessMeasure.Name = "cmdHardnessMeasure";
            this.cmdHardnessMeasure.RibbonWordWrap = false;
            this.cmdHardnessMeasure.ShowSubItems = false;
            this.cmdHardnessMeasure.SubItemsExpandWidth = 14;
            this.cmdHardnessMeasure.Text = "Hardness";
            this.cmdHardnessMeasure.Click += new System.EventHandler(this.cmdHardnessMeasure_Click);
            // 
            // ribbonPanelConfig
            // 
            this.ribbonPanelConfig.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanelConfig.Controls.Add(this.ribbonBarDeviceSettings2);
            this.ribbonPanelConfig.Controls.Add(this.ribbonBarMicroscopyConfig);
            this.ribbonPanelConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ribbonPanelConfig.Location = new System.Drawing.Point(0, 64);
            this.ribbonPanelConfig.Name = "ribbonPanelConfig";
            this.ribbonPanelConfig.Padding = new System.Windows.Forms.Padding(3, 0, 3, 2);
            this.ribbonPanelConfig.Size = new System.Drawing.Size(932, 110);
            this.ribbonPanelConfig.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelConfig.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelConfig.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelConfig.TabIndex = 6;
            this.ribbonPanelConfig.Visible = false;
            // 
            // ribbonBarDeviceSettings2
            // 
            this.ribbonBarDeviceSettings2.AutoOverflowEnabled = true;
            this.ribbonBarDeviceSettings2.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarDeviceSettings2.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarDeviceSettings2.ContainerControlProcessDialogKey = true;
            this.ribbonBarDeviceSettings2.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBarDeviceSettings2.DragDropSupport = true;
            this.ribbonBarDeviceSettings2.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdDevice,
            this.cmdDeviceProperties});
            this.ribbonBarDeviceSettings2.ItemSpacing = 10;
            this.ribbonBarDeviceSettings2.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBarDeviceSettings2.Location = new System.Drawing.Point(234, 0);
            this.ribbonBarDeviceSettings2.Name = "ribbonBarDeviceSettings2";
            this.ribbonBarDeviceSettings2.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.ribbonBarDeviceSettings2.Size = new System.Drawing.Size(172, 108);
            this.ribbonBarDeviceSettings2.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonBarDeviceSettings2.TabIndex = 4;
            this.ribbonBarDeviceSettings2.Text = "Device Settings";
            this.ribbonBarDeviceSettings2.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarDeviceSettings2.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarDeviceSettings2.TitleVisible = false;
            this.ribbonBarDeviceSettings2.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // cmdDevice
            // 
            this.cmdDevice.AutoExpandOnClick = true;
            this.cmdDevice.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdDevice.CanCustomize = false;
            this.cmdDevice.Image = ((System.Drawing.Image)(resources.GetObject("cmdDevice.Image")));
            this.cmdDevice.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdDevice.Name = "cmdDevice";
            this.cmdDevice.RibbonWordWrap = false;
            this.cmdDevice.SubItemsExpandWidth = 14;
            this.cmdDevice.Text = "Device <expand/>";
            // 
            // cmdDeviceProperties
            // 
            this.cmdDeviceProperties.AutoExpandOnClick = true;
            this.cmdDeviceProperties.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdDeviceProperties.CanCustomize = false;
            this.cmdDeviceProperties.Image = ((System.Drawing.Image)(resources.GetObject("cmdDeviceProperties.Image")));
            this.cmdDeviceProperties.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdDeviceProperties.Name = "cmdDeviceProperties";
            this.cmdDeviceProperties.RibbonWordWrap = false;
            this.cmdDeviceProperties.ShowSubItems = false;
            this.cmdDeviceProperties.SubItemsExpandWidth = 14;
            this.cmdDeviceProperties.Text = "Device Settings";
            this.cmdDeviceProperties.Click += new System.EventHandler(this.cmdDeviceProperties_Click);
            // 
            // ribbonBarMicroscopyConfig
            // 
            this.ribbonBarMicroscopyConfig.AutoOverflowEnabled = true;
            this.ribbonBarMicroscopyConfig.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarMicroscopyConfig.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarMicroscopyConfig.ContainerControlProcessDialogKey = true;
            this.ribbonBarMicroscopyConfig.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBarMicroscopyConfig.DragDropSupport = true;
            this.ribbonBarMicroscopyConfig.ItemSpacing = 10;
            this.ribbonBarMicroscopyConfig.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBarMicroscopyConfig.Location = new System.Drawing.Point(3, 0);
            this.ribbonBarMicroscopyConfig.Name = "ribbonBarMicroscopyConfig";
            this.ribbonBarMicroscopyConfig.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.ribbonBarMicroscopyConfig.Size = new System.Drawing.Size(231, 108);
            this.ribbonBarMicroscopyConfig.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonBarMicroscopyConfig.TabIndex = 3;
            this.ribbonBarMicroscopyConfig.Text = "Device Settings";
            this.ribbonBarMicroscopyConfig.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarMicroscopyConfig.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarMicroscopyConfig.TitleVisible = false;
            this.ribbonBarMicroscopyConfig.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // ribbonPanelFilter
            // 
            this.ribbonPanelFilter.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanelFilter.Controls.Add(this.ribbonBar7);
            this.ribbonPanelFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ribbonPanelFilter.Location = new System.Drawing.Point(0, 64);
            this.ribbonPanelFilter.Name = "ribbonPanelFilter";
            this.ribbonPanelFilter.Padding = new System.Windows.Forms.Padding(3, 0, 3, 2);
            this.ribbonPanelFilter.Size = new System.Drawing.Size(990, 110);
            this.ribbonPanelFilter.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelFilter.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelFilter.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanelFilter.TabIndex = 4;
            this.ribbonPanelFilter.Visible = false;
            // 
            // ribbonBar7
            // 
            this.ribbonBar7.AutoOverflowEnabled = true;
            this.ribbonBar7.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar7.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar7.CanCustomize = false;
            this.ribbonBar7.ContainerControlProcessDialogKey = true;
            this.ribbonBar7.Controls.Add(this.checkedListBox1);
            this.ribbonBar7.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBar7.DragDropSupport = true;
            this.ribbonBar7.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.itemContainer1,
            this.itemContainer2,
            this.itemContainer3});
            this.ribbonBar7.ItemSpacing = 5;
            this.ribbonBar7.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBar7.Location = new System.Drawing.Point(3, 0);
            this.ribbonBar7.Name = "ribbonBar7";
            this.ribbonBar7.Size = new System.Drawing.Size(490, 108);
            this.ribbonBar7.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonBar7.TabIndex = 0;
            this.ribbonBar7.Text = "ribbonBar7";
            this.ribbonBar7.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar7.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar7.TitleVisible = false;
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.FormattingEnabled = true;
            this.checkedListBox1.Location = new System.Drawing.Point(4, 27);
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.Size = new System.Drawing.Size(256, 58);
            this.checkedListBox1.TabIndex = 1;
            this.checkedListBox1.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck_1);
            this.checkedListBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // itemContainer1
            // 
            this.itemContainer1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer1.CanCustomize = false;
            this.itemContainer1.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer1.Name = "itemContainer1";
            this.itemContainer1.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.controlContainerItem2});
            this.itemContainer1.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer1.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // controlContainerItem2
            // 
            this.controlContainerItem2.AllowItemResize = false;
            this.controlContainerItem2.Control = this.checkedListBox1;
            this.controlContainerItem2.MenuVisibility = DevComponents.DotNetBar.eMenuVisibility.VisibleAlways;
            this.controlContainerItem2.Name = "controlContainerItem2";
            // 
            // itemContainer2
            // 
            this.itemContainer2.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer2.CanCustomize = false;
            this.itemContainer2.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer2.Name = "itemContainer2";
            this.itemContainer2.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdFilterDlgShow});
            this.itemContainer2.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer2.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // cmdFilterDlgShow
            // 
            this.cmdFilterDlgShow.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdFilterDlgShow.Image = ((System.Drawing.Image)(resources.GetObject("cmdFilterDlgShow.Image")));
            this.cmdFilterDlgShow.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdFilterDlgShow.Name = "cmdFilterDlgShow";
            this.cmdFilterDlgShow.RibbonWordWrap = false;
            this.cmdFilterDlgShow.Text = "Show Dialog";
            this.cmdFilterDlgShow.Click += new System.EventHandler(this.cmdFilterDlgShow_Click);
            // 
            // itemContainer3
            // 
            this.itemContainer3.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer3.CanCustomize = false;
            this.itemContainer3.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer3.Name = "itemContainer3";
            this.itemContainer3.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.chkFilterShowDebug});
            this.itemContainer3.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer3.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // chkFilterShowDebug
            // 
            this.chkFilterShowDebug.Name = "chkFilterShowDebug";
            this.chkFilterShowDebug.Text = "Show Debug Overlay";
            this.chkFilterShowDebug.Visible = false;
            this.chkFilterShowDebug.CheckedChanged += new DevComponents.DotNetBar.CheckBoxChangeEventHandler(this.chkFilterShowDebug_CheckedChanged);
            // 
            // ribbonPanel3
            // 
            this.ribbonPanel3.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel3.Controls.Add(this.ribbonBar8);
            this.ribbonPanel3.Controls.Add(this.ribbonBar3);
            this.ribbonPanel3.Controls.Add(this.ribbonBar2);
            this.ribbonPanel3.Controls.Add(this.ribbonBar1);
            this.ribbonPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ribbonPanel3.Location = new System.Drawing.Point(0, 64);
            this.ribbonPanel3.Name = "ribbonPanel3";
            this.ribbonPanel3.Padding = new System.Windows.Forms.Padding(3, 0, 3, 2);
            this.ribbonPanel3.Size = new System.Drawing.Size(834, 110);
            this.ribbonPanel3.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel3.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel3.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel3.TabIndex = 3;
            this.ribbonPanel3.Visible = false;
            // 
            // ribbonBar8
            // 
            this.ribbonBar8.AutoOverflowEnabled = true;
            this.ribbonBar8.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar8.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar8.ContainerControlProcessDialogKey = true;
            this.ribbonBar8.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBar8.DragDropSupport = true;
            this.ribbonBar8.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdShowHistogram});
            this.ribbonBar8.ItemSpacing = 10;
            this.ribbonBar8.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBar8.Location = new System.Drawing.Point(493, 0);
            this.ribbonBar8.Name = "ribbonBar8";
            this.ribbonBar8.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.ribbonBar8.Size = new System.Drawing.Size(85, 108);
            this.ribbonBar8.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonBar8.TabIndex = 6;
            this.ribbonBar8.Text = "Device Settings";
            this.ribbonBar8.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar8.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar8.TitleVisible = false;
            this.ribbonBar8.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // cmdShowHistogram
            // 
            this.cmdShowHistogram.AutoExpandOnClick = true;
            this.cmdShowHistogram.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdShowHistogram.CanCustomize = false;
            this.cmdShowHistogram.Image = ((System.Drawing.Image)(resources.GetObject("cmdShowHistogram.Image")));
            this.cmdShowHistogram.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdShowHistogram.Name = "cmdShowHistogram";
            this.cmdShowHistogram.RibbonWordWrap = false;
            this.cmdShowHistogram.ShowSubItems = false;
            this.cmdShowHistogram.SubItemsExpandWidth = 14;
            this.cmdShowHistogram.Text = "Histogram";
            this.cmdShowHistogram.Click += new System.EventHandler(this.cmdShowHistogram_Click_1);
            // 
            // ribbonBar3
            // 
            this.ribbonBar3.AutoOverflowEnabled = true;
            this.ribbonBar3.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar3.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar3.ContainerControlProcessDialogKey = true;
            this.ribbonBar3.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBar3.DragDropSupport = true;
            this.ribbonBar3.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdHFlip,
            this.cmdVFlip});
            this.ribbonBar3.ItemSpacing = 10;
            this.ribbonBar3.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBar3.Location = new System.Drawing.Point(324, 0);
            this.ribbonBar3.Name = "ribbonBar3";
            this.ribbonBar3.Size = new System.Drawing.Size(169, 108);
            this.ribbonBar3.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonBar3.TabIndex = 2;
            this.ribbonBar3.Text = "ribbonBar3";
            this.ribbonBar3.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar3.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar3.TitleVisible = false;
            this.ribbonBar3.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // cmdHFlip
            // 
            this.cmdHFlip.AutoCheckOnClick = true;
            this.cmdHFlip.AutoExpandOnClick = true;
            this.cmdHFlip.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdHFlip.CanCustomize = false;
            this.cmdHFlip.Image = ((System.Drawing.Image)(resources.GetObject("cmdHFlip.Image")));
            this.cmdHFlip.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdHFlip.Name = "cmdHFlip";
            this.cmdHFlip.RibbonWordWrap = false;
            this.cmdHFlip.ShowSubItems = false;
            this.cmdHFlip.SubItemsExpandWidth = 14;
            this.cmdHFlip.Text = "Horizontal flip";
            this.cmdHFlip.Click += new System.EventHandler(this.cmdHFlip_Click);
            // 
            // cmdVFlip
            // 
            this.cmdVFlip.AutoCheckOnClick = true;
            this.cmdVFlip.AutoExpandOnClick = true;
            this.cmdVFlip.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdVFlip.CanCustomize = false;
            this.cmdVFlip.Image = ((System.Drawing.Image)(resources.GetObject("cmdVFlip.Image")));
            this.cmdVFlip.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdVFlip.Name = "cmdVFlip";
            this.cmdVFlip.RibbonWordWrap = false;
            this.cmdVFlip.ShowSubItems = false;
            this.cmdVFlip.SubItemsExpandWidth = 14;
            this.cmdVFlip.Text = "Vertical flip";
            this.cmdVFlip.Click += new System.EventHandler(this.cmdVFlip_Click);
            // 
            // ribbonBar2
            // 
            this.ribbonBar2.AutoOverflowEnabled = true;
            this.ribbonBar2.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar2.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar2.ContainerControlProcessDialogKey = true;
            this.ribbonBar2.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBar2.DragDropSupport = true;
            this.ribbonBar2.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdRotateLeft,
            this.cmdRotateRight});
            this.ribbonBar2.ItemSpacing = 10;
            this.ribbonBar2.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBar2.Location = new System.Drawing.Point(182, 0);
            this.ribbonBar2.Name = "ribbonBar2";
            this.ribbonBar2.Size = new System.Drawing.Size(142, 108);
            this.ribbonBar2.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonBar2.TabIndex = 1;
            this.ribbonBar2.Text = "ribbonBar2";
            this.ribbonBar2.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar2.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar2.TitleVisible = false;
            this.ribbonBar2.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // cmdRotateLeft
            // 
            this.cmdRotateLeft.AutoExpandOnClick = true;
            this.cmdRotateLeft.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdRotateLeft.CanCustomize = false;
            this.cmdRotateLeft.Image = ((System.Drawing.Image)(resources.GetObject("cmdRotateLeft.Image")));
            this.cmdRotateLeft.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdRotateLeft.Name = "cmdRotateLeft";
            this.cmdRotateLeft.RibbonWordWrap = false;
            this.cmdRotateLeft.ShowSubItems = false;
            this.cmdRotateLeft.SubItemsExpandWidth = 14;
            this.cmdRotateLeft.Text = "Rotate left";
            this.cmdRotateLeft.Click += new System.EventHandler(this.cmdRotateLeft_Click);
            // 
            // cmdRotateRight
            // 
            this.cmdRotateRight.AutoExpandOnClick = true;
            this.cmdRotateRight.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdRotateRight.CanCustomize = false;
            this.cmdRotateRight.Image = ((System.Drawing.Image)(resources.GetObject("cmdRotateRight.Image")));
            this.cmdRotateRight.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdRotateRight.Name = "cmdRotateRight";
            this.cmdRotateRight.RibbonWordWrap = false;
            this.cmdRotateRight.ShowSubItems = false;
            this.cmdRotateRight.SubItemsExpandWidth = 14;
            this.cmdRotateRight.Text = "Rotate right";
            this.cmdRotateRight.Click += new System.EventHandler(this.cmdRotateRight_Click);
            // 
            // ribbonBar1
            // 
            this.ribbonBar1.AutoOverflowEnabled = true;
            this.ribbonBar1.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar1.ContainerControlProcessDialogKey = true;
            this.ribbonBar1.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBar1.DragDropSupport = true;
            this.ribbonBar1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdZoomIn,
            this.cmdZoomOut,
            this.cmdFixZoom});
            this.ribbonBar1.ItemSpacing = 7;
            this.ribbonBar1.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBar1.Location = new System.Drawing.Point(3, 0);
            this.ribbonBar1.Name = "ribbonBar1";
            this.ribbonBar1.Padding = new System.Windows.Forms.Padding(3);
            this.ribbonBar1.Size = new System.Drawing.Size(179, 108);
            this.ribbonBar1.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonBar1.TabIndex = 0;
            this.ribbonBar1.Text = "ribbonBar1";
            this.ribbonBar1.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar1.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBar1.TitleVisible = false;
            this.ribbonBar1.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            // 
            // cmdZoomIn
            // 
            this.cmdZoomIn.AutoExpandOnClick = true;
            this.cmdZoomIn.CanCustomize = false;
            this.cmdZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("cmdZoomIn.Image")));
            this.cmdZoomIn.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdZoomIn.Name = "cmdZoomIn";
            this.cmdZoomIn.RibbonWordWrap = false;
            this.cmdZoomIn.ShowSubItems = false;
            this.cmdZoomIn.SubItemsExpandWidth = 14;
            this.cmdZoomIn.Text = "Zoom In";
            this.cmdZoomIn.Click += new System.EventHandler(this.cmdZoomIn_Click);
            // 
            // cmdZoomOut
            // 
            this.cmdZoomOut.AutoExpandOnClick = true;
            this.cmdZoomOut.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdZoomOut.CanCustomize = false;
            this.cmdZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("cmdZoomOut.Image")));
            this.cmdZoomOut.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdZoomOut.Name = "cmdZoomOut";
            this.cmdZoomOut.RibbonWordWrap = false;
            this.cmdZoomOut.ShowSubItems = false;
            this.cmdZoomOut.SubItemsExpandWidth = 14;
            this.cmdZoomOut.Text = "Zoom Out";
            this.cmdZoomOut.Click += new System.EventHandler(this.cmdZoomOut_Click);
            // 
            // cmdFixZoom
            // 
            this.cmdFixZoom.AutoExpandOnClick = true;
            this.cmdFixZoom.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.cmdFixZoom.CanCustomize = false;
            this.cmdFixZoom.Image = ((System.Drawing.Image)(resources.GetObject("cmdFixZoom.Image")));
            this.cmdFixZoom.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cmdFixZoom.Name = "cmdFixZoom";
            this.cmdFixZoom.RibbonWordWrap = false;
            this.cmdFixZoom.ShowSubItems = false;
            this.cmdFixZoom.SubItemsExpandWidth = 14;
            this.cmdFixZoom.Text = "100%";
            this.cmdFixZoom.Click += new System.EventHandler(this.cmdFixZoom_Click);
            // 
            // ribbonTabMicroscopy
            // 
            this.ribbonTabMicroscopy.Checked = true;
            this.ribbonTabMicroscopy.Name = "ribbonTabMicroscopy";
            this.ribbonTabMicroscopy.Panel = this.ribbonPanelMicroscopy;
            this.ribbonTabMicroscopy.Text = "Microskopie";
            // 
            // ribbonTabHardnessMeasure
            // 
            this.ribbonTabHardnessMeasure.Name = "ribbonTabHardnessMeasure";
            this.ribbonTabHardnessMeasure.Panel = this.ribbonPanel1;
            this.ribbonTabHardnessMeasure.Text = "Härtemessung";
            // 
            // ribbonTabView
            // 
            this.ribbonTabView.Name = "ribbonTabView";
            this.ribbonTabView.Panel = this.ribbonPanel3;
            this.ribbonTabView.Text = "View";
            // 
            // ribbonTabFilter
            // 
            this.ribbonTabFilter.Name = "ribbonTabFilter";
            this.ribbonTabFilter.Panel = this.ribbonPanelFilter;
            this.ribbonTabFilter.Text = "Filter";
            // 
            // ribbonTabConfig
            // 
            this.ribbonTabConfig.Name = "ribbonTabConfig";
            this.ribbonTabConfig.Panel = this.ribbonPanelConfig;
            this.ribbonTabConfig.Text = "Konfiguration";
            // 
            // buttonItem1
            // 
            this.buttonItem1.Image = global::RenbeTo.Net.Properties.Resources.help;
            this.buttonItem1.ItemAlignment = DevComponents.DotNetBar.eItemAlignment.Far;
            this.buttonItem1.Name = "buttonItem1";
            this.buttonItem1.Text = "buttonItem1";
            this.buttonItem1.Click += new System.EventHandler(this.buttonItem1_Click);
            // 
            // cmdLanguage
            // 
            this.cmdLanguage.AutoExpandOnClick = true;
            this.cmdLanguage.CanCustomize = false;
            this.cmdLanguage.Image = global::RenbeTo.Net.Properties.Resources.language2;
            this.cmdLanguage.Name = "cmdLanguage";
            this.cmdLanguage.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cmdLangEnglisch,
            this.cmdLangGerman});
            this.cmdLanguage.Text = "Language";
            // 
            // cmdLangEnglisch
            // 
            this.cmdLangEnglisch.Name = "cmdLangEnglisch";
            this.cmdLangEnglisch.Text = "Englisch";
            this.cmdLangEnglisch.Click += new System.EventHandler(this.cmdLangEnglisch_Click);
            // 
            // cmdLangGerman
            // 
            this.cmdLangGerman.Name = "cmdLangGerman";
            this.cmdLangGerman.Text = "German";
            this.cmdLangGerman.Click += new System.EventHandler(this.cmdLangGerman_Click);
            // 
            // toolDeviceSettings
            // 
            this.toolDeviceSettings.Image = ((System.Drawing.Image)(resources.GetObject("toolDeviceSettings.Image")));
            this.toolDeviceSettings.ImageFixedSize = new System.Drawing.Size(16, 16);
            this.toolDeviceSettings.Name = "toolDeviceSettings";
            this.toolDeviceSettings.Text = "Device Settings";
            this.toolDeviceSettings.Click += new System.EventHandler(this.toolDeviceSettings_Click);
            // 
            // cmdSnapTool
            // 
            this.cmdSnapTool.Image = ((System.Drawing.Image)(resources.GetObject("cmdSnapTool.Image")));
            this.cmdSnapTool.Name = "cmdSnapTool";
            this.cmdSnapTool.Text = "buttonItem5";
            this.cmdSnapTool.Click += new System.EventHandler(this.cmdSnapTool_Click);
            // 
            // cmdUndo
            // 
            this.cmdUndo.Enabled = false;
            this.cmdUndo.Image = global::RenbeTo.Net.Properties.Resources.undo;
            this.cmdUndo.Name = "cmdUndo";
            this.cmdUndo.Text = "buttonItem2";
            this.cmdUndo.Click += new System.EventHandler(this.cmdUndo_Click);
            // 
            // cmdRedo
            // 
            this.cmdRedo.Enabled = false;
            this.cmdRedo.Image = global::RenbeTo.Net.Properties.Resources.redo;
            this.cmdRedo.Name = "cmdRedo";
            this.cmdRedo.Text = "buttonItem4";
            this.cmdRedo.Click += new System.EventHandler(this.cmdRedo_Click);
            // 
            // layoutGroup1
            // 
            this.layoutGroup1.Height = 100;
            this.layoutGroup1.HeightType = DevComponents.DotNetBar.Layout.eLayoutSizeType.Percent;
            this.layoutGroup1.MinSize = new System.Drawing.Size(120, 32);
            this.layoutGroup1.Name = "layoutGroup1";
            this.layoutGroup1.TextPosition = DevComponents.DotNetBar.Layout.eLayoutPosition.Top;
            this.layoutGroup1.Width = 50;
            this.layoutGroup1.WidthType = DevComponents.DotNetBar.Layout.eLayoutSizeType.Percent;
            // 
            // styleManager1
            // 
            this.styleManager1.ManagerColorTint = System.Drawing.Color.White;
            this.styleManager1.ManagerStyle = DevComponents.DotNetBar.eStyle.Metro;
            this.styleManager1.MetroColorParameters = new DevComponents.DotNetBar.Metro.ColorTables.MetroColorGeneratorParameters(System.Drawing.Color.White, System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(110)))), ((int)(((byte)(178))))));
            // 
            // buttonItem3
            // 
            this.buttonItem3.AutoExpandOnClick = true;
            this.buttonItem3.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.buttonItem3.CanCustomize = false;
            this.buttonItem3.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem3.Image")));
            this.buttonItem3.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.buttonItem3.Name = "buttonItem3";
            this.buttonItem3.RibbonWordWrap = false;
            this.buttonItem3.ShowSubItems = false;
            this.buttonItem3.SubItemsExpandWidth = 14;
            this.buttonItem3.Text = "Zoom In";
            // 
            // bar1
            // 
            this.bar1.AccessibleDescription = "DotNetBar Bar (bar1)";
            this.bar1.AccessibleName = "DotNetBar Bar";
            this.bar1.AccessibleRole = System.Windows.Forms.AccessibleRole.StatusBar;
            this.bar1.AntiAlias = true;
            this.bar1.BarType = DevComponents.DotNetBar.eBarType.StatusBar;
            this.bar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bar1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bar1.GrabHandleStyle = DevComponents.DotNetBar.eGrabHandleStyle.ResizeHandle;
            this.bar1.IsMaximized = false;
            this.bar1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.itemContainer4,
            this.itemContainer6,
            this.labelItem4,
            this.itemContainer7,
            this.itemContainer8,
            this.itemContainer13});
            this.bar1.ItemSpacing = 2;
            this.bar1.Location = new System.Drawing.Point(5, 706);
            this.bar1.Name = "bar1";
            this.bar1.PaddingBottom = 0;
            this.bar1.PaddingTop = 0;
            this.bar1.Size = new System.Drawing.Size(932, 20);
            this.bar1.Stretch = true;
            this.bar1.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.bar1.TabIndex = 56;
            this.bar1.TabStop = false;
            this.bar1.Text = "barStatus";
            // 
            // itemContainer4
            // 
            this.itemContainer4.BackgroundStyle.Class = "Office2007StatusBarBackground2";
            this.itemContainer4.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer4.Name = "itemContainer4";
            this.itemContainer4.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.lblDevice,
            this.itemContainer5});
            this.itemContainer4.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // lblDevice
            // 
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Text = "labelItem2";
            // 
            // itemContainer5
            // 
            this.itemContainer5.BackgroundStyle.Class = "Office2007StatusBarBackground2";
            this.itemContainer5.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer5.Name = "itemContainer5";
            this.itemContainer5.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.lblVideoformat});
            this.itemContainer5.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // lblVideoformat
            // 
            this.lblVideoformat.Name = "lblVideoformat";
            this.lblVideoformat.Text = "labelItem2";
            // 
            // itemContainer6
            // 
            this.itemContainer6.BackgroundStyle.Class = "Office2007StatusBarBackground2";
            this.itemContainer6.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer6.Name = "itemContainer6";
            this.itemContainer6.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.lblFramerate});
            this.itemContainer6.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // lblFramerate
            // 
            this.lblFramerate.Name = "lblFramerate";
            this.lblFramerate.Text = "labelItem2";
            // 
            // labelItem4
            // 
            this.labelItem4.Name = "labelItem4";
            this.labelItem4.Stretch = true;
            this.labelItem4.Width = 100;
            // 
            // itemContainer7
            // 
            this.itemContainer7.BackgroundStyle.Class = "Office2007StatusBarBackground2";
            this.itemContainer7.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer7.Name = "itemContainer7";
            this.itemContainer7.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.lblPosition});
            this.itemContainer7.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // lblPosition
            // 
            this.lblPosition.Name = "lblPosition";
            this.lblPosition.Text = "X,Y = 320, 640";
            this.lblPosition.Width = 100;
            // 
            // itemContainer8
            // 
            this.itemContainer8.BackgroundStyle.Class = "Office2007StatusBarBackground2";
            this.itemContainer8.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer8.Name = "itemContainer8";
            this.itemContainer8.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.lblColor});
            this.itemContainer8.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // lblColor
            // 
            this.lblColor.Name = "lblColor";
            this.lblColor.Text = "RGB = (255, 255, 255)";
            this.lblColor.Width = 125;
            // 
            // itemContainer13
            // 
            this.itemContainer13.BackgroundStyle.Class = "Office2007StatusBarBackground2";
            this.itemContainer13.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer13.Name = "itemContainer13";
            this.itemContainer13.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.zoomSlider});
            this.itemContainer13.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // zoomSlider
            // 
            this.zoomSlider.Maximum = 250;
            this.zoomSlider.Minimum = 1;
            this.zoomSlider.Name = "zoomSlider";
            this.zoomSlider.Step = 5;
            this.zoomSlider.Text = "100%";
            this.zoomSlider.Value = 100;
            this.zoomSlider.ValueChanged += new System.EventHandler(this.zoomSlider_ValueChanged);
            // 
            // ZoomPanelZoomLabelValue
            // 
            this.ZoomPanelZoomLabelValue.AutoSize = true;
            this.ZoomPanelZoomLabelValue.Location = new System.Drawing.Point(49, 174);
            this.ZoomPanelZoomLabelValue.Name = "ZoomPanelZoomLabelValue";
            this.ZoomPanelZoomLabelValue.Size = new System.Drawing.Size(33, 13);
            this.ZoomPanelZoomLabelValue.TabIndex = 63;
            this.ZoomPanelZoomLabelValue.Text = "125%";
            // 
            // ZoomPanelZoomLabel
            // 
            this.ZoomPanelZoomLabel.AutoSize = true;
            this.ZoomPanelZoomLabel.Location = new System.Drawing.Point(12, 174);
            this.ZoomPanelZoomLabel.Name = "ZoomPanelZoomLabel";
            this.ZoomPanelZoomLabel.Size = new System.Drawing.Size(37, 13);
            this.ZoomPanelZoomLabel.TabIndex = 62;
            this.ZoomPanelZoomLabel.Text = "Zoom:";
            // 
            // sldZoomPanel
            // 
            this.sldZoomPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sldZoomPanel.Location = new System.Drawing.Point(3, 190);
            this.sldZoomPanel.Maximum = 250;
            this.sldZoomPanel.Minimum = 100;
            this.sldZoomPanel.Name = "sldZoomPanel";
            this.sldZoomPanel.Size = new System.Drawing.Size(179, 45);
            this.sldZoomPanel.TabIndex = 61;
            this.sldZoomPanel.TickFrequency = 5;
            this.sldZoomPanel.Value = 125;
            this.sldZoomPanel.Scroll += new System.EventHandler(this.sldZoomPanel_Scroll);
            // 
            // panel4
            // 
            this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel4.BackColor = System.Drawing.Color.White;
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Controls.Add(this.lblY);
            this.panel4.Controls.Add(this.lblX);
            this.panel4.Controls.Add(this.lblHardness);
            this.panel4.Location = new System.Drawing.Point(2, 440);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(179, 77);
            this.panel4.TabIndex = 60;
            // 
            // lblY
            // 
            this.lblY.AutoSize = true;
            this.lblY.Location = new System.Drawing.Point(3, 49);
            this.lblY.Name = "lblY";
            this.lblY.Size = new System.Drawing.Size(65, 13);
            this.lblY.TabIndex = 2;
            this.lblY.Text = "Diagonale Y";
            // 
            // lblX
            // 
            this.lblX.AutoSize = true;
            this.lblX.Location = new System.Drawing.Point(3, 29);
            this.lblX.Name = "lblX";
            this.lblX.Size = new System.Drawing.Size(65, 13);
            this.lblX.TabIndex = 1;
            this.lblX.Text = "Diagonale X";
            // 
            // lblHardness
            // 
            this.lblHardness.AutoSize = true;
            this.lblHardness.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHardness.Location = new System.Drawing.Point(3, 8);
            this.lblHardness.Name = "lblHardness";
            this.lblHardness.Size = new System.Drawing.Size(78, 16);
            this.lblHardness.TabIndex = 0;
            this.lblHardness.Text = "Härtewert:";
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.Controls.Add(this.lblMagnification);
            this.panel3.Controls.Add(this.panelMagnification);
            this.panel3.Controls.Add(this.cmdSaveToSequence);
            this.panel3.Controls.Add(this.cmdSequenceTimer);
            this.panel3.Controls.Add(this.cmdSequenceSettings);
            this.panel3.Controls.Add(this.lblTestLoad);
            this.panel3.Controls.Add(this.cboTestLoad);
            this.panel3.Controls.Add(this.lblConfig);
            this.panel3.Controls.Add(this.cboConfigurations);
            this.panel3.Location = new System.Drawing.Point(564, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(175, 513);
            this.panel3.TabIndex = 60;
            // 
            // lblMagnification
            // 
            this.lblMagnification.AutoSize = true;
            this.lblMagnification.Location = new System.Drawing.Point(3, 105);
            this.lblMagnification.Name = "lblMagnification";
            this.lblMagnification.Size = new System.Drawing.Size(73, 13);
            this.lblMagnification.TabIndex = 18;
            this.lblMagnification.Text = "Magnification:";
            // 
            // panelMagnification
            // 
            this.panelMagnification.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMagnification.AutoScroll = true;
            this.panelMagnification.Location = new System.Drawing.Point(0, 121);
            this.panelMagnification.Name = "panelMagnification";
            this.panelMagnification.Size = new System.Drawing.Size(175, 309);
            this.panelMagnification.TabIndex = 0;
            // 
            // cmdSaveToSequence
            // 
            this.cmdSaveToSequence.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSaveToSequence.Location = new System.Drawing.Point(3, 486);
            this.cmdSaveToSequence.Name = "cmdSaveToSequence";
            this.cmdSaveToSequence.Size = new System.Drawing.Size(169, 23);
            this.cmdSaveToSequence.TabIndex = 17;
            this.cmdSaveToSequence.Text = "Save To Sequence";
            this.cmdSaveToSequence.UseVisualStyleBackColor = true;
            this.cmdSaveToSequence.Click += new System.EventHandler(this.btnSaveToSequence_Click);
            // 
            // cmdSequenceTimer
            // 
            this.cmdSequenceTimer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSequenceTimer.Location = new System.Drawing.Point(3, 461);
            this.cmdSequenceTimer.Name = "cmdSequenceTimer";
            this.cmdSequenceTimer.Size = new System.Drawing.Size(169, 23);
            this.cmdSequenceTimer.TabIndex = 16;
            this.cmdSequenceTimer.Text = "Sequence Timer";
            this.cmdSequenceTimer.UseVisualStyleBackColor = true;
            this.cmdSequenceTimer.Click += new System.EventHandler(this.button11_Click);
            // 
            // cmdSequenceSettings
            // 
            this.cmdSequenceSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSequenceSettings.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdSequenceSettings.Location = new System.Drawing.Point(3, 436);
            this.cmdSequenceSettings.Name = "cmdSequenceSettings";
            this.cmdSequenceSettings.Size = new System.Drawing.Size(169, 23);
            this.cmdSequenceSettings.TabIndex = 5;
            this.cmdSequenceSettings.Text = "Sequence Settings";
            this.cmdSequenceSettings.UseVisualStyleBackColor = true;
            this.cmdSequenceSettings.Click += new System.EventHandler(this.cmdSeuqnce_Click);
            // 
            // lblTestLoad
            // 
            this.lblTestLoad.AutoSize = true;
            this.lblTestLoad.Location = new System.Drawing.Point(3, 53);
            this.lblTestLoad.Name = "lblTestLoad";
            this.lblTestLoad.Size = new System.Drawing.Size(54, 13);
            this.lblTestLoad.TabIndex = 4;
            this.lblTestLoad.Text = "Test load:";
            // 
            // cboTestLoad
            // 
            this.cboTestLoad.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboTestLoad.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTestLoad.FormattingEnabled = true;
            this.cboTestLoad.Items.AddRange(new object[] {
            "1s",
            "2s",
            "3s",
            "4s",
            "5s",
            "6s",
            "7s",
            "8s",
            "9s",
            "10s",
            "11s",
            "12s",
            "13s",
            "14s",
            "15s"});
            this.cboTestLoad.Location = new System.Drawing.Point(3, 69);
            this.cboTestLoad.Name = "cboTestLoad";
            this.cboTestLoad.Size = new System.Drawing.Size(169, 21);
            this.cboTestLoad.TabIndex = 3;
            // 
            // lblConfig
            // 
            this.lblConfig.AutoSize = true;
            this.lblConfig.Location = new System.Drawing.Point(3, 8);
            this.lblConfig.Name = "lblConfig";
            this.lblConfig.Size = new System.Drawing.Size(72, 13);
            this.lblConfig.TabIndex = 2;
            this.lblConfig.Text = "Configuration:";
            // 
            // cboConfigurations
            // 
            this.cboConfigurations.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboConfigurations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboConfigurations.FormattingEnabled = true;
            this.cboConfigurations.Location = new System.Drawing.Point(3, 24);
            this.cboConfigurations.Name = "cboConfigurations";
            this.cboConfigurations.Size = new System.Drawing.Size(169, 21);
            this.cboConfigurations.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Location = new System.Drawing.Point(3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(179, 160);
            this.panel2.TabIndex = 59;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(179, 160);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(3, -1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(558, 523);
            this.panel1.TabIndex = 58;
            // 
            // panel0
            // 
            this.panel0.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel0.Location = new System.Drawing.Point(5, 180);
            this.panel0.Name = "panel0";
            // 
            // panel0.Panel1
            // 
            this.panel0.Panel1.Controls.Add(this.panel4);
            this.panel0.Panel1.Controls.Add(this.panel2);
            this.panel0.Panel1.Controls.Add(this.ZoomPanelZoomLabelValue);
            this.panel0.Panel1.Controls.Add(this.sldZoomPanel);
            this.panel0.Panel1.Controls.Add(this.ZoomPanelZoomLabel);
            this.panel0.Panel1MinSize = 165;
            // 
            // panel0.Panel2
            // 
            this.panel0.Panel2.Controls.Add(this.panel3);
            this.panel0.Panel2.Controls.Add(this.panel1);
            this.panel0.Size = new System.Drawing.Size(932, 521);
            this.panel0.SplitterDistance = 186;
            this.panel0.TabIndex = 58;
            // 
            // ZalnevikMainView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(942, 728);
            this.Controls.Add(this.panel0);
            this.Controls.Add(this.bar1);
            this.Controls.Add(this.ribbonControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "ZalnevikMainView";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainView_FormClosing);
            this.Load += new System.EventHandler(this.MainView_Load);
            this.LocationChanged += new System.EventHandler(this.MainView_LocationChanged);
            this.SizeChanged += new System.EventHandler(this.MainView_SizeChanged);
            this.ribbonControl1.ResumeLayout(false);
            this.ribbonControl1.PerformLayout();
            this.ribbonPanel1.ResumeLayout(false);
            this.ribbonPanelConfig.ResumeLayout(false);
            this.ribbonPanelFilter.ResumeLayout(false);
            this.ribbonBar7.ResumeLayout(false);
            this.ribbonPanel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sldZoomPanel)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel0.Panel1.ResumeLayout(false);
            this.panel0.Panel1.PerformLayout();
            this.panel0.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panel0)).EndInit();
            this.panel0.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevComponents.DotNetBar.RibbonControl ribbonControl1;
        private DevComponents.DotNetBar.StyleManager styleManager1;
        private DevComponents.DotNetBar.RibbonPanel ribbonPanel3;
        private DevComponents.DotNetBar.RibbonTabItem ribbonTabView;
        private DevComponents.DotNetBar.RibbonBar ribbonBar1;
        private DevComponents.DotNetBar.ButtonItem cmdZoomIn;
        private DevComponents.DotNetBar.ButtonItem cmdZoomOut;
        private DevComponents.DotNetBar.ButtonItem cmdFixZoom;
        private DevComponents.DotNetBar.ButtonItem buttonItem3;
        private DevComponents.DotNetBar.RibbonBar ribbonBar3;
        private DevComponents.DotNetBar.ButtonItem cmdHFlip;
        private DevComponents.DotNetBar.ButtonItem cmdVFlip;
        private DevComponents.DotNetBar.RibbonBar ribbonBar2;
        private DevComponents.DotNetBar.ButtonItem cmdRotateLeft;
        private DevComponents.DotNetBar.ButtonItem cmdRotateRight;
        private DevComponents.DotNetBar.RibbonTabItem ribbonTabFilter;
        private DevComponents.DotNetBar.Layout.LayoutGroup layoutGroup1;
        private DevComponents.DotNetBar.RibbonPanel ribbonPanelFilter;
        private DevComponents.DotNetBar.RibbonBar ribbonBar7;
        private DevComponents.DotNetBar.ItemContainer itemContainer2;
        private DevComponents.DotNetBar.RibbonBar ribbonBar8;
        private DevComponents.DotNetBar.ButtonItem cmdShowHistogram;
        private DevComponents.DotNetBar.ItemContainer itemContainer1;
        private DevComponents.DotNetBar.ItemContainer itemContainer3;
        private DevComponents.DotNetBar.CheckBoxItem chkFilterShowDebug;
        private DevComponents.DotNetBar.ButtonItem cmdFilterDlgShow;
        private DevComponents.DotNetBar.Bar bar1;
        private DevComponents.DotNetBar.ItemContainer itemContainer13;
        private DevComponents.DotNetBar.SliderItem zoomSlider;
        private DevComponents.DotNetBar.ItemContainer itemContainer4;
        private DevComponents.DotNetBar.LabelItem lblDevice;
        private DevComponents.DotNetBar.ItemContainer itemContainer5;
        private DevComponents.DotNetBar.LabelItem lblVideoformat;
        private DevComponents.DotNetBar.ItemContainer itemContainer6;
        private DevComponents.DotNetBar.LabelItem lblFramerate;
        private DevComponents.DotNetBar.LabelItem labelItem4;
        private DevComponents.DotNetBar.ItemContainer itemContainer7;
        private DevComponents.DotNetBar.LabelItem lblPosition;
        private DevComponents.DotNetBar.ItemContainer itemContainer8;
        private DevComponents.DotNetBar.LabelItem lblColor;
        private System.Windows.Forms.CheckedListBox checkedListBox1;
        private DevComponents.DotNetBar.ControlContainerItem controlContainerItem2;
        private DevComponents.DotNetBar.ButtonItem toolDeviceSettings;
        private DevComponents.DotNetBar.ButtonItem cmdLanguage;
        private DevComponents.DotNetBar.ButtonItem cmdLangEnglisch;
        private DevComponents.DotNetBar.ButtonItem cmdLangGerman;
        private DevComponents.DotNetBar.ButtonItem cmdSnapTool;
        private DevComponents.DotNetBar.ButtonItem buttonItem1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label lblY;
        private System.Windows.Forms.Label lblX;
        private System.Windows.Forms.Label lblHardness;
        private System.Windows.Forms.Button cmdSequenceSettings;
        private System.Windows.Forms.Label lblTestLoad;
        private System.Windows.Forms.ComboBox cboTestLoad;
        private System.Windows.Forms.Label lblConfig;
        private System.Windows.Forms.ComboBox cboConfigurations;
        private System.Windows.Forms.Button cmdSaveToSequence;
        private System.Windows.Forms.Button cmdSequenceTimer;
        private System.Windows.Forms.FlowLayoutPanel panelMagnification;
        private DevComponents.DotNetBar.RibbonPanel ribbonPanelMicroscopy;
        private DevComponents.DotNetBar.RibbonPanel ribbonPanelConfig;
        private DevComponents.DotNetBar.RibbonTabItem ribbonTabMicroscopy;
        private DevComponents.DotNetBar.RibbonTabItem ribbonTabConfig;
        private DevComponents.DotNetBar.RibbonBar ribbonBarDeviceSettings2;
        private DevComponents.DotNetBar.ButtonItem cmdDevice;
        private DevComponents.DotNetBar.RibbonBar ribbonBarMicroscopyConfig;
        private DevComponents.DotNetBar.RibbonPanel ribbonPanel1;
        private DevComponents.DotNetBar.RibbonTabItem ribbonTabHardnessMeasure;
        private DevComponents.DotNetBar.ButtonItem cmdDeviceProperties;
        private System.Windows.Forms.Label ZoomPanelZoomLabel;
        private System.Windows.Forms.TrackBar sldZoomPanel;
        private System.Windows.Forms.Label ZoomPanelZoomLabelValue;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.SplitContainer panel0;
        private DevComponents.DotNetBar.RibbonBar ribbonBar4;
        private DevComponents.DotNetBar.ButtonItem cmdHardnessMeasure;
        private System.Windows.Forms.Label lblMagnification;
        private DevComponents.DotNetBar.ButtonItem cmdUndo;
        private DevComponents.DotNetBar.ButtonItem cmdRedo;
    }
}
