/*
 * Builds an editor form for one IImageTransform by reflection. Each public property carrying an
 * ImageTransformParamater attribute gets a control chosen by the attribute's subtype. The control
 * is filled from the property's current value and writes every change straight back into the
 * filter. An Enabled property is placed first, and its switch also raises FilterEnabled. Init must
 * run before SelectedFilterEnabled is used, since only Init assigns _ctrlEnabled.
 */
namespace RenbeTo.Net
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Reflection;
	using System.Linq;

	public class FilterDialog : Form
	{
		public FilterDialog()
		{
			InitializeComponent();
		}

		public void Init(IImageTransform filter)
		{
			// Clearing first lets one dialog be initialised again for another filter without
			// stacking the old controls.
			Controls.Clear();

			string name = Localization.ResourceManager.GetString(filter.GetType().Name + "_Name");
			
			if(string.IsNullOrEmpty(name))
				name = filter.Name;

			this.Text = name;

			PropertyInfo[] pi = filter.GetType().GetProperties();

			// px is the running vertical offset (AddParameterControl's y) and py the accumulated
			// height; e.g. two 40-pixel controls land at y 10 and 50, leaving px at 80 and py at
			// 90.
			int px = 0;
			int py = 10;
			int width =0;

			var enabledProp = filter.GetType().GetProperty("Enabled");
			
			if(enabledProp != null) {
				// The switch is kept only if Enabled carries the check attribute; the extra 10 on
				// both counters leaves a gap below it.
				var c = AddParameterControl(filter, enabledProp, ref px, ref width, ref py) as SwitchControl;
				if(c != null)
				{
					// This handler is added after CreateSwitchControl's write-back handler, so the
					// filter's Enabled property is already updated when FilterEnabled fires.
					c.CheckedChanged += (s,e)=>OnFilterEnabled();
					px += 10;
					py += 10;
					_ctrlEnabled = c;
				}
			}
				

			foreach(PropertyInfo p in pi)
			{
				if(p.Name == "Enabled") continue;

				AddParameterControl(filter, p, ref px, ref width, ref py);
			}

			this.Size = new Size(width, py + 50);
		}


		SwitchControl _ctrlEnabled;

		public bool SelectedFilterEnabled
		{
			get
			{
				return _ctrlEnabled.Checked;
			}
			set
			{
				_ctrlEnabled.Checked = value;
			}
		}

		private Control AddParameterControl(IImageTransform filter, PropertyInfo p, 
			ref int y,ref int width, ref int height)
		{
			Control control = null;

			// Attributes of derived types are returned too; the first of the four known kinds
			// decides the control, and a property with none of them gets no control and null is
			// returned.
			object[] oParams = p.GetCustomAttributes(typeof(ImageTransformParamater), false);

			if(oParams != null)
			{
				string parameterName = filter.GetType().Name + "_" + p.Name;
				// A localized string under the key TypeName_PropertyName overrides the attribute's
				// DisplayName.
				string name = Localization.ResourceManager.GetString(parameterName);


				foreach(object obj in oParams)
				{
					if(obj is ImageTransformRangeParamater)
					{
						var inst = (ImageTransformRangeParamater)obj;
						control = CreateRangeControl(filter, p, string.IsNullOrEmpty(name) ? inst.DisplayName : name, inst.Minimum, inst.Maximum);
						break;
					}
					else if(obj is ImageTransformAbsValueParamater)
					{
						var inst = (ImageTransformAbsValueParamater)obj;
						control = CreateAbsValueControl(filter, p, string.IsNullOrEmpty(name) ? inst.DisplayName : name, inst.Minimum, inst.Maximum);
						break;
					}
					else if(obj is ImageTransformCheckParamater)
					{
						var inst = (ImageTransformCheckParamater)obj;
						control = CreateSwitchControl(filter, p, string.IsNullOrEmpty(name) ? inst.DisplayName : name);
						break;
					}
					else if(obj is ImageTransformEnumParamater)
					{
						var inst = (ImageTransformEnumParamater)obj;
						control = CreateEnumControl(filter, p, string.IsNullOrEmpty(name) ? inst.DisplayName : name);
						break;
					}
				}

				if(control != null)
				{
					control.Location = new Point(10, 10 + y);
					control.Parent = this;
					y = y  + control.Height;
					height += control.Height;
					width = Math.Max(width,control.Width + 40);
				}
			}
			return control;
		}
		RangeControl CreateRangeControl(IImageTransform context, PropertyInfo pi, string name, int min, int max)
		{
			RangeControl ctrl = new RangeControl();
			ctrl.Minimum = min;
			ctrl.Maximum = max;
			ctrl.Text = name;
			// Unboxing cast, so the property must be an int or this throws.
			ctrl.Value = (int)pi.GetValue(context, null);
			ctrl.ValueChanged += (s, e)=>
			{
				pi.SetValue(context, ctrl.Value, null);
			};

			return ctrl;
		}

		AbsoluteValueControl CreateAbsValueControl(IImageTransform context, PropertyInfo pi, string name, float min, float max)
		{
			AbsoluteValueControl ctrl = new AbsoluteValueControl();
			ctrl.Minimum = min;
			ctrl.Maximum = max;
			ctrl.Text = name;
			ctrl.Unit = string.Empty;
			ctrl.DimFunction = ImageSource.AbsoluteValueDimFunction.Linear;
			// Reading accepts any convertible number, but the write-back passes a float, so the
			// property must be of type float; slider and numeric box start equal.
			ctrl.SliderValue = Convert.ToSingle(pi.GetValue(context, null));
			ctrl.NumericUpDownValue = ctrl.SliderValue;

			ctrl.ValueChanged += (s, e) => 
			{
				pi.SetValue(context, Convert.ToSingle(ctrl.SliderValue),null);
			};

			return ctrl;
		}

		SwitchControl CreateSwitchControl(IImageTransform context, PropertyInfo pi, string name)
		{
			SwitchControl ctrl = new SwitchControl();
			ctrl.Text = name;
			ctrl.Checked = (bool)pi.GetValue(context, null);

			ctrl.CheckedChanged += (s, e) => 
			{
				pi.SetValue(context,ctrl.Checked, null);
			};

			return ctrl;
		}

		public static T ParseEnum<T>(string value)
		{
			return (T) Enum.Parse(typeof (T), value, true);
		}

		MapStringsControl CreateEnumControl(IImageTransform context, PropertyInfo pi, string name)
		{
			MapStringsControl ctrl = new MapStringsControl();
			ctrl.Text = name;
			// Items are the enum's member names in declaration order; each selection change is
			// mapped back by a case-insensitive Enum.Parse.
			ctrl.Items = Enum.GetNames(pi.PropertyType).ToList();
			ctrl.Value = Enum.GetName(pi.PropertyType, pi.GetValue(context, null));

			ctrl.SelectedItemChanged += (s, e) =>
			{
				pi.SetValue(context, Enum.Parse(pi.PropertyType, ctrl.Value, true), null);
			};

			return ctrl;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FilterDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(388, 276);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilterDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FilterDialog";
			this.ResumeLayout(false);
		}

		public event EventHandler FilterEnabled;
		protected void OnFilterEnabled()
		{
			if(FilterEnabled != null)
				FilterEnabled(this, EventArgs.Empty);
		}
		private System.ComponentModel.IContainer components;
	}
}
