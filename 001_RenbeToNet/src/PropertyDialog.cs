/*
 * Builds a tabbed editor for the properties of MainViewModel.Instance.Device and keeps its
 * controls in step with the device. Reset rebuilds everything: a property's category picks or
 * creates a tab through GetPage, its friendly name picks a panel through GetGroup, and AddElement
 * and AddElements create controls for the element interfaces, with each interface stored in its
 * control's Tag. Control event handlers write the new value into the interface, and most then call
 * UpdateProperty so sibling controls re-read their interfaces through UpdateControl. The _groups
 * dictionary is the shared index that UpdateControls and UpdateProperty(PropertyID) walk, so they
 * act only on panels Reset has built.
 */
using ImageSource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Util;

namespace RenbeTo.Net
{
	public partial class PropertyDialog : Form
	{
		/// <summary>
		/// Maps a friendly property name to its panel, so two properties with the same friendly
		/// name share one panel; emptied at the start of each Reset.
		/// </summary>
		private Dictionary<string, Panel> _groups = new Dictionary<string, Panel>();
		/// <summary>
		/// Unscaled gap added to the right of a panel's widest child when Reset sizes the panel.
		/// </summary>
		private int paddingLeft = 30;

		public PropertyDialog()
		{
			InitializeComponent();
			// The resource manager must be assigned before UpdateControl translates the form's
			// texts.
			LocalizationManager.Resource = Localization.ResourceManager;
			LocalizationManager.UpdateControl(this);
		}

		private void PropertyDialog_Load(object sender, EventArgs e)
		{
			// Centres the dialog over its owner; an owner at X 100 and 800 wide with a 452-wide
			// dialog gives X = 100 + 400 - 226 = 274.
			if(Owner != null) {
				Location = new System.Drawing.Point(Owner.Location.X + Owner.Width / 2 - Width / 2, Owner.Location.Y + Owner.Height / 2 - Height / 2);
			}
			Reset();
		}

		private void PropertyDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
		}

		#region Click Handler

		/// <summary>
		/// Values reach the device as each control changes, so OK only closes.
		/// </summary>
		private void cmdOK_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void cmdDefault_Click(object sender, EventArgs e)
		{
			SetDefaultValues();
		}

		private void cmdUpdate_Click(object sender, EventArgs e)
		{
			UpdateControls();
		}

		#endregion

		#region Services

		/// <summary>
		/// Rebuilds all tabs, panels and controls from the current device, then sizes the dialog to
		/// fit; with no device it leaves an empty tab control.
		/// </summary>
		public void Reset()
		{
			// Disposing the tab pages also removes and disposes the panels on them, so the
			// dictionary is emptied in step and no stale panels are kept.
			_groups.Clear();
			foreach(var oldPage in tabControl1.TabPages.OfType<TabPage>().ToList()) {
				oldPage.Dispose();
			}
			tabControl1.TabPages.Clear();

			// With no device the title is left as it was.
			if(MainViewModel.Instance.Device == null) {
				return;
			}

			Text = LocalizationManager.GetString("PropertyDialog_PropertyDialog") + " - " + MainViewModel.Instance.Device.ToString();

			foreach(Property property in MainViewModel.Instance.Device.Properties) {
				var category = property.Category;

				// Properties in the "Virtual" category get no page or panel.
				if(category == "Virtual") {
					continue;
				}

				// A property without a category goes on an "Unknown" page, as in the accordion
				// editor (PropertyDialogController.GetCategoryName).
				var page = GetPage((category ?? "Unknown").ToString());

				var name = property.ID.ToFriendlyString();
				var group = GetGroup(page, name);
				// The property ID in the panel's Tag is what UpdateProperty(PropertyID) matches
				// on.
				group.Tag = property.ID;

				int height = 0;
				// Height of the header row, at least 30 scaled pixels and raised to the tallest
				// white-balance, on or auto control placed on it.
				int padding = (int)(30 * DPI.ScalingFactor);
				int x = 0;
				List<PropertyElementID> ignore = new List<PropertyElementID>();

				// A white-balance element takes the label's place at the left, so the on and auto
				// controls follow it instead of starting at the 128-pixel column.
				if(property.Elements.Any(element => element.ID == PropertyElementID.WhiteBalance)) {
					ignore.Add(PropertyElementID.WhiteBalance);
					var awb = AddElement(property.FindElement(PropertyElementID.WhiteBalance), group, false, x, 0);
					x += awb.Size.Width;
					padding = Math.Max(awb.Height, padding);
				} else {
					// Add Label
					x = (int)(128 * DPI.ScalingFactor);
					Label label = new Label();
					label.Location = new System.Drawing.Point((int)(9 * DPI.ScalingFactor), (int)(5 * DPI.ScalingFactor));
					label.AutoSize = true;
					label.Text = property.ID.ToFriendlyString();
					label.Parent = group;
					label.BackColor = System.Drawing.SystemColors.ControlLightLight;
				}

				if(property.Elements.Any(element => element.ID == PropertyElementID.On)) {
					ignore.Add(PropertyElementID.On);
					// The on switch is nudged 13 scaled pixels left and 2 down to sit on the
					// header row, and x moves past it so the auto control lands to its right.
					var onSwitch = AddElement(property.FindElement(PropertyElementID.On), group, true, x - (int)(13 * DPI.ScalingFactor), (int)(2 * DPI.ScalingFactor));
					x += onSwitch.Size.Width;
					padding = Math.Max(onSwitch.Height, padding);
				}

				if(property.Elements.Any(element => element.ID == PropertyElementID.Auto)) {
					ignore.Add(PropertyElementID.Auto);
					var auto = AddElement(property.FindElement(PropertyElementID.Auto), group, true, x - (int)(10 * DPI.ScalingFactor), 0);
					padding = Math.Max(auto.Height, padding);
				}

				// Elements already on the header row are passed as ignore; the rest are stacked
				// below, starting at the header height.
				height += AddElements(property, group, true, padding, ignore.ToArray());

				// Panel width is the widest child's right edge plus paddingLeft; with controls
				// ending at 400 in a panel at X 5 that is 5 + 400 + 30 = 435.
				int maximumControlWidth = group.Controls.OfType<Control>().Select(c => c.Location.X + c.Size.Width).Max();
				group.Size = new System.Drawing.Size(group.Location.X + maximumControlWidth + paddingLeft, height + (int)(8 * DPI.ScalingFactor));
				// This panel's height just changed, so every panel on the page is restacked.
				UpdateLayout(page);
			}
			// Reads current values into the controls once they all exist.
			UpdateControls();

			try {
				if(MainViewModel.Instance.Device.Properties.Count() > 0) {
					// Height is the tallest tab's summed panel heights and width is the widest
					// panel on any tab, plus margins for the tab headers and buttons; any
					// exception, such as Max over no tabs when every property was skipped, leaves
					// the size unchanged.
					int height = tabControl1.Controls.OfType<Control>().Select(ctrl => ctrl.Controls.OfType<Control>().Sum(c => c.Size.Height)).Max();
					int width = tabControl1.Controls.OfType<Control>().SelectMany(ctrl => ctrl.Controls.OfType<Control>().Select(c => c.Size.Width)).Max();
					Size = new System.Drawing.Size(width + (int)(32 * DPI.ScalingFactor), height + (int)(120 * DPI.ScalingFactor));
				}
			} catch {
			}
		}

		/// <summary>
		/// Stacks controls for the property's elements down the panel and returns the y below the
		/// last; with subGroup set and height 30, elements 25 and 30 high give 30 + 25 + 30 = 85.
		/// </summary>
		private int AddElements(Property property, Panel group, bool subGroup, int height, params PropertyElementID[] ignore)
		{
			int y = subGroup ? height : 0;

			// A width minimum/maximum pair shares one row, the maximum 330 scaled pixels to the
			// right, and is added to ignore so the loop skips it; y advances by height, not by the
			// controls' heights.
			if(property.Elements.Any(element => element.ID == PropertyElementID.WidthMinimum) ) {
				if(property.Elements.Any(element => element.ID == PropertyElementID.WidthMaximum)) {
					var w = AddElement(property.FindElement(PropertyElementID.WidthMinimum), group, subGroup, 0, y);
					var h = AddElement(property.FindElement(PropertyElementID.WidthMaximum), group, subGroup, (int)(330 * DPI.ScalingFactor), y + (int)(2 * DPI.ScalingFactor));
					var ignoreList = ignore.ToList();
					ignoreList.Add(PropertyElementID.WidthMinimum);
					ignoreList.Add(PropertyElementID.WidthMaximum);
					ignore = ignoreList.ToArray();
					y += height;
				}
			}

			// Captures y and subGroup, so each call uses their current values.
			Control AddPropertyControl(PropertyElement element)
			{
				var control = AddElement(element, group, subGroup, 0, y);
				return control;
			}

			foreach(var element in property.Elements) {
				if(ignore != null && ignore.Any(e => e == element.ID)) {
					continue;
				}
				var ctrl = AddPropertyControl(element);
				y += ctrl.Height;
				// From the second element on, controls are indented and captioned with the element
				// name.
				subGroup = true;
			}

			return y;
		}

		/// <summary>
		/// Returns a control for the first interface whose ID matches a case below and ignores the
		/// rest; null when none matches. subGroup picks a 30 or 9 scaled-pixel indent and whether
		/// the caption is the element's or the panel's name.
		/// </summary>
		private Control AddElement(PropertyElement element, Panel group, bool subGroup, int x, int y)
		{
			foreach(var itf in element.Interfaces) {
				var location = new System.Drawing.Point(x + (subGroup ? (int)(30 * DPI.ScalingFactor) : (int)(9 * DPI.ScalingFactor)), y);
				var name = subGroup ? itf.Element.Name : group.Name;

				switch(itf.ID) {
					case PropertyInterfaceID.AbsoluetValue: {
							var control = AddAbsoluteValueControl((AbsoluetValueInterface)itf, location, group);
							control.Text = name;
							return control;
						}
					case PropertyInterfaceID.Range: {
							var control = AddRangeControl((RangeInterface)itf, location, group);
							control.Text = name;
							return control;
						}
					case PropertyInterfaceID.ListValue: {
							var control = AddMapStringsControl((ListValueInterface)itf, location, group);
							control.Text = name;
							return control;
						}
					case PropertyInterfaceID.Switch: {
							var control = AddSwitchControl((SwitchInterface)itf, location, group);
							control.Text = name;
							control.AutoSize = false;
							// Switches and buttons get a fixed 25 scaled-pixel height so rows line
							// up.
							control.Size = new System.Drawing.Size(control.Size.Width, (int)(25 * DPI.ScalingFactor));
							return control;
						}
					case PropertyInterfaceID.Button: {
							var ctrl = AddPushControl((ButtonInterface)itf, location, group);
							ctrl.AutoSize = false;
							ctrl.Size = new System.Drawing.Size(ctrl.Size.Width, (int)(25 * DPI.ScalingFactor));
							return ctrl;
						}
				}
			}
			return null;
		}

		/// <summary>
		/// Range, absolute and list values get their Default; a switch turns on only for the On
		/// element and off for any other. Read-only or unavailable interfaces are skipped, then
		/// every control is refreshed.
		/// </summary>
		public void SetDefaultValues()
		{
			foreach(Property property in MainViewModel.Instance.Device.Properties) {
				if(property.ID == PropertyID.Virtual_Index || property.ID == PropertyID.Virtual_System) {
					continue;
				}

				foreach(PropertyElement element in property.Elements) {
					foreach(PropertyInterface itf in element.Interfaces) {

						if(!itf.Available || itf.ReadOnly) {
							continue;
						}

						if(itf is RangeInterface) {
							var rangeItf = (RangeInterface)itf;
							rangeItf.Value = rangeItf.Default;
						} else if(itf is AbsoluetValueInterface) {
							var absItf = (AbsoluetValueInterface)itf;
							absItf.Value = absItf.Default;
						} else if(itf is SwitchInterface) {
							var switchItf = (SwitchInterface)itf;
							switchItf.Switch = element.ID == PropertyElementID.On;
						} else if(itf is ListValueInterface) {
							var listItf = (ListValueInterface)itf;
							listItf.Value = listItf.Default;
						}
					}
				}
			}
			UpdateControls();
		}

		#endregion

		#region Helper subs/funcs

		/// <summary>
		/// The name is both the tab's key and its text; tabs appear in the order categories are
		/// first met.
		/// </summary>
		private TabPage GetPage(string name)
		{
			var page = tabControl1.TabPages
						.OfType<TabPage>()
						.FirstOrDefault(p => p.Name == name);

			if(page == null) {
				tabControl1.TabPages.Add(name, name);
				page = tabControl1.TabPages
						.OfType<TabPage>()
						.FirstOrDefault(p => p.Name == name);
				page.BackColor = System.Drawing.SystemColors.ControlLightLight;
			}
			return page;
		}

		/// <summary>
		/// A name already in _groups returns that panel, even one on another page; a new panel is
		/// placed below the page's panels with a 25-pixel height that Reset later replaces.
		/// </summary>
		private Panel GetGroup(TabPage p, string name)
		{
			Panel list = null;
			if(_groups.ContainsKey(name)) {
				list = _groups[name];
			} else {
				list = new Panel();
				list.Location = new System.Drawing.Point(0, p.Controls.OfType<Panel>().Sum(c => c.Size.Height));
				list.Parent = p;
				list.BorderStyle = System.Windows.Forms.BorderStyle.None;
				list.Size = new System.Drawing.Size(p.Size.Width - (int)(6 * DPI.ScalingFactor), (int)(25 * DPI.ScalingFactor));
				list.BackColor = System.Drawing.SystemColors.ControlLightLight;
				list.Name = name;

				_groups.Add(name, list);
			}
			return list;
		}

		/// <summary>
		/// Stacks the page's children from 10 scaled pixels down in child order; panels 60 and 40
		/// high at scale 1 land at 10 and 70.
		/// </summary>
		private void UpdateLayout(TabPage p)
		{
			int top = (int)(10 * DPI.ScalingFactor);

			for(int i = 0; i < p.Controls.Count; i++) {
				var c = (Panel)p.Controls[i];
				if(c == null) {
					continue;
				}

				c.Location = new System.Drawing.Point((int)(5 * DPI.ScalingFactor), top);
				top += c.Size.Height;
			}
		}

		public RangeControl AddRangeControl(RangeInterface rangeItf, System.Drawing.Point location, Panel group)
		{
			var rangeCtrl = new RangeControl();
			rangeCtrl.Location = location;
			rangeCtrl.Parent = group;
			rangeCtrl.Text = group.Name;
			rangeCtrl.Minimum = rangeItf.Minimum;
			rangeCtrl.Maximum = rangeItf.Maximum;
			rangeCtrl.Value = rangeItf.Value;
			rangeCtrl.Tag = rangeItf;
			// The handler re-reads the interface from Tag and writes only while it is available
			// and writable.
			rangeCtrl.ValueChanged += delegate
			{
				var itf = (RangeInterface)rangeCtrl.Tag;
				if(itf.Available && !itf.ReadOnly) {
					itf.Value = rangeCtrl.Value;
				}
			};
			return rangeCtrl;
		}

		public AbsoluteValueControl AddAbsoluteValueControl(AbsoluetValueInterface absItf, System.Drawing.Point location, Panel group)
		{
			AbsoluteValueControl absCtrl = null;
			if(absItf.Element.Property.ID == PropertyID.Exposure) {
				absCtrl = new AbsoluteValueControlExposureCtrl();
			} else {
				absCtrl = new AbsoluteValueControl();
			}

			absCtrl.Location = location;
			absCtrl.Parent = group;
			absCtrl.Text = group.Name;
			absCtrl.Tag = absItf;
			absCtrl.Unit = absItf.Unit;
			absCtrl.DimFunction = absItf.DimFunction;
			absCtrl.Minimum = absItf.Minimum;
			absCtrl.Maximum = absItf.Maximum;
			absCtrl.SliderValue = absItf.Value;
			// The slider gets the raw value, while the numeric field is clamped; minimum 1,
			// maximum 100 and value 150 give 100.
			absCtrl.NumericUpDownValue = Math.Min(absItf.Maximum, Math.Max(absItf.Minimum, absItf.Value));
			absCtrl.ValueChanged += delegate
			{
				var itf = (AbsoluetValueInterface)absCtrl.Tag;
				if(itf.Available && !itf.ReadOnly) {
					itf.Value = absCtrl.Value;
				}
			};
			return absCtrl;
		}

		public MapStringsControl AddMapStringsControl(ListValueInterface mapItf, System.Drawing.Point location, Panel group)
		{
			var mapStringsCtrl = new MapStringsControl();
			mapStringsCtrl.Location = location;
			mapStringsCtrl.Parent = group;
			mapStringsCtrl.Text = mapItf.Element.Name;
			mapStringsCtrl.Items = mapItf.Values;
			mapStringsCtrl.Value = mapItf.Value;
			mapStringsCtrl.Tag = mapItf;
			mapStringsCtrl.Enabled = mapItf.Available && !mapItf.ReadOnly;
			mapStringsCtrl.SelectedItemChanged += delegate
			{
				var itf = (ListValueInterface)mapStringsCtrl.Tag;
				if(itf.Available && !itf.ReadOnly) {
					itf.Value = mapStringsCtrl.Value;
					// A new list value can change other elements of the property, so the siblings
					// re-read theirs; this control is skipped as sender.
					UpdateProperty(mapStringsCtrl, itf);
				}
			};

			return mapStringsCtrl;
		}

		public SwitchControl AddSwitchControl(SwitchInterface switchItf, System.Drawing.Point location, Panel group)
		{
			var switchCtrl = new SwitchControl();
			switchCtrl.Location = location;
			switchCtrl.Height = (int)(30 * DPI.ScalingFactor);
			switchCtrl.Parent = group;
			switchCtrl.Text = PropertyElementID.On.ToString();
			switchCtrl.Checked = switchItf.Switch;
			switchCtrl.Tag = switchItf;
			switchCtrl.Enabled = switchItf.Available && !switchItf.ReadOnly;
			switchCtrl.CheckedChanged += delegate
			{
				var itf = (SwitchInterface)switchCtrl.Tag;
				if(itf.Available && !itf.ReadOnly) {
					itf.Switch = switchCtrl.Checked;
					UpdateProperty(switchCtrl, itf);
				}
			};

			return switchCtrl;
		}

		public PushControl AddPushControl(ButtonInterface buttonItf, System.Drawing.Point location, Panel group)
		{
			var button = new PushControl();
			button.Location = location;
			button.Parent = group;
			button.Tag = buttonItf;
			button.Enabled = buttonItf.Available && !buttonItf.ReadOnly;
			button.Enabled = buttonItf.Available && !buttonItf.ReadOnly;
			button.Text = buttonItf.Element.Name;
			button.Pushed += delegate
			{
				var itf = (ButtonInterface)button.Tag;
				// Only Available is checked before pushing.
				if(itf.Available) {
					itf.Push();
					UpdateProperty(button, itf);
				}
			};
			return button;
		}

		/// <summary>
		/// Controls without an interface, and the one whose interface is sender, are left alone so
		/// the control that raised the change keeps its value. Otherwise the interface is updated,
		/// Enabled follows Available and ReadOnly, and the value is copied only while available.
		/// </summary>
		public void UpdateControl(Control ctrl, PropertyInterface sender)
		{
			var itf = (PropertyInterface)ctrl.Tag;

			if(itf == null) {
				return;
			} else {
				if(itf == sender) {
					return;
				}
			}

			itf.Update();
			ctrl.Enabled = itf.Available && !itf.ReadOnly;

			if(itf is RangeInterface) {
				var rangeItf = (RangeInterface)itf;
				if(rangeItf.Available) {
					var rangeCtrl = (RangeControl)ctrl;
					rangeCtrl.Value = rangeItf.Value;
				}
			} else if(itf is AbsoluetValueInterface) {
				var absItf = (AbsoluetValueInterface)itf;
				if(absItf.Available) {
					var absCtrl = (AbsoluteValueControl)ctrl;
					var value = absItf.Value;
					absCtrl.SliderValue = value;
					absCtrl.NumericUpDownValue = Math.Min(absItf.Maximum, Math.Max(absItf.Minimum, value));
				}
			} else if(itf is SwitchInterface) {
				var switchItf = (SwitchInterface)itf;
				if(switchItf.Available) {
					var switchCtrl = (SwitchControl)ctrl;
					switchCtrl.Checked = switchItf.Switch;
				}
			} else if(itf is ListValueInterface) {
				var mapItf = (ListValueInterface)itf;
				if(mapItf.Available) {
					var mapCtrl = (MapStringsControl)ctrl;
					mapCtrl.Value = mapItf.Value;
				}
			}
		}

		/// <summary>
		/// Refreshes every control in the panel holding control, except the one bound to sender.
		/// </summary>
		public void UpdateProperty(Control control, PropertyInterface sender)
		{
			var group = control.Parent as Panel;
			foreach(Control ctrl in group.Controls) {
				UpdateControl(ctrl, sender);
			}
		}

		/// <summary>
		/// Refreshes every control in the panels tagged with id; a null sender skips none.
		/// </summary>
		public void UpdateProperty(PropertyID id)
		{
			foreach(var child in _groups.Values) {
				var control = (Panel)child;
				if((PropertyID)control.Tag == id) {
					foreach(Control ctrl in control.Controls) {
						UpdateControl(ctrl, null);
					}
				}
			}
		}

		/// <summary>
		/// Refreshes only controls in the same panel bound to the same element as control, skipping
		/// control's own interface.
		/// </summary>
		public void UpdateElement(Control control)
		{
			var itf = control.Tag as PropertyInterface;
			if(itf != null) {
				var group = control.Parent as Panel;
				foreach(Control ctrl in group.Controls) {
					var valueItf = ctrl.Tag as PropertyInterface;
					if(valueItf != null && valueItf.Element.ID == itf.Element.ID) {
						UpdateControl(ctrl, itf);
					}
				}
			}
		}

		/// <summary>
		/// Refreshes every control in every panel Reset built.
		/// </summary>
		public void UpdateControls()
		{
			foreach(var child in _groups.Values) {
				var control = (Panel)child;
				foreach(Control ctrl in control.Controls) {
					UpdateControl(ctrl, null);
				}
			}
		}

		#endregion

	}
}
