using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImageSource;
using RenbeTo.Net;
using Xunit;

namespace Tests.Part007props
{
    /// <summary>
    /// The main view behind the licence check with the first simulated camera open: the serial
    /// message box is dismissed and the view is put in the state a successful check leaves.
    /// </summary>
    public sealed class OpenCameraView : IDisposable
    {
        public ZalnevikMainView View { get; private set; }
        public MainViewModel Model { get; private set; }
        public VideoCaptureDevice Device { get { return Model.Device; } }

        public OpenCameraView()
        {
            var dismiss = new Timer { Interval = 100 };
            dismiss.Tick += (s, e) =>
            {
                foreach (var f in Application.OpenForms.OfType<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    f.Close();
            };
            dismiss.Start();
            try
            {
                View = new ZalnevikMainView();
            }
            finally
            {
                dismiss.Stop();
                dismiss.Dispose();
            }
            typeof(ZalnevikMainView).GetField("_validDeviceIsConnected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(View, true);
            Model = MainViewModel.Instance;
            // The controller is internal: the device is chosen as the device menu does it.
            var controller = typeof(ZalnevikMainView).GetField("_controller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View);
            controller.GetType().GetMethod("OnDeviceChange").Invoke(controller, new object[] { VideoCaptureDevice.UniqueDeviceList.First() });
        }

        public void Dispose()
        {
            foreach (var f in Application.OpenForms.OfType<Form>().Where(f => f != View).ToList())
                f.Close();
            Model.CloseDevice();
            View.Dispose();
        }

        /// <summary>
        /// Every control below the root, depth first.
        /// </summary>
        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (var child in All(c))
                    yield return child;
            }
        }

        /// <summary>
        /// A ribbon name of MainViewController.MenuIDs (an internal class).
        /// </summary>
        public static string MenuID(string name)
        {
            return (string)typeof(ZalnevikMainView).Assembly.GetType("RenbeTo.Net.MainViewController+MenuIDs").GetField(name).GetValue(null);
        }

        /// <summary>
        /// The property dialog as the Device properties button opens it.
        /// </summary>
        public PropertyDialog OpenPropertyDialog()
        {
            View.ShowpropertyDialog();
            Application.DoEvents();
            return Application.OpenForms.OfType<PropertyDialog>().Single();
        }

        /// <summary>
        /// The dialog control whose interface belongs to the given property element.
        /// </summary>
        public static T ControlOf<T>(Control root, PropertyID property, PropertyElementID element) where T : Control
        {
            return All(root).OfType<T>().First(c =>
            {
                var itf = c.Tag as PropertyInterface;
                return itf != null && itf.Element.Property.ID == property && itf.Element.ID == element;
            });
        }
    }

    [Collection("RenbeTo.Net static state")]
    public class PropertyDialogTests
    {
        [Fact]
        public void RangeControl_MovedByTheUser_WritesTheBrightness()
        {
            using (var v = new OpenCameraView())
            {
                var dlg = v.OpenPropertyDialog();
                var ctrl = OpenCameraView.ControlOf<RangeControl>(dlg, PropertyID.Brightness, PropertyElementID.Value);
                ctrl.Controls.OfType<TrackBar>().Single().Value = 100;
                Assert.Equal(100, v.Device.FindInterface<RangeInterface>(PropertyID.Brightness, PropertyElementID.Value).Value);
            }
        }

        [Fact]
        public void DefaultButton_RestoresTheBrightnessAndTheControl()
        {
            using (var v = new OpenCameraView())
            {
                var dlg = v.OpenPropertyDialog();
                var itf = v.Device.FindInterface<RangeInterface>(PropertyID.Brightness, PropertyElementID.Value);
                var ctrl = OpenCameraView.ControlOf<RangeControl>(dlg, PropertyID.Brightness, PropertyElementID.Value);
                ctrl.Controls.OfType<TrackBar>().Single().Value = itf.Default + 50;
                OpenCameraView.All(dlg).OfType<Button>().Single(b => b.Name == "cmdDefault").PerformClick();
                Assert.Equal(itf.Default, itf.Value);
                Assert.Equal(itf.Default, ctrl.Value);
            }
        }

        [Fact]
        public void SwitchControl_Toggled_TogglesAutoExposure()
        {
            using (var v = new OpenCameraView())
            {
                var dlg = v.OpenPropertyDialog();
                var itf = v.Device.FindInterface<SwitchInterface>(PropertyID.Exposure, PropertyElementID.Auto);
                bool before = itf.Switch;
                var ctrl = OpenCameraView.ControlOf<SwitchControl>(dlg, PropertyID.Exposure, PropertyElementID.Auto);
                ctrl.Checked = !ctrl.Checked;
                Assert.Equal(!before, itf.Switch);
            }
        }

        [Fact]
        public void MapStringsControl_Selected_SetsTheListValue()
        {
            using (var v = new OpenCameraView())
            {
                var dlg = v.OpenPropertyDialog();
                var ctrl = OpenCameraView.All(dlg).OfType<MapStringsControl>().First();
                var itf = (ListValueInterface)ctrl.Tag;
                var other = itf.Values.First(s => s != itf.Value);
                ctrl.Controls.OfType<ComboBox>().Single().SelectedItem = other;
                Assert.Equal(other, itf.Value);
            }
        }

        [Fact]
        public void ExposureControl_Typed1By250_Sets4Milliseconds()
        {
            using (var v = new OpenCameraView())
            {
                var dlg = v.OpenPropertyDialog();
                var ctrl = OpenCameraView.ControlOf<AbsoluteValueControl>(dlg, PropertyID.Exposure, PropertyElementID.Value);
                var box = ctrl.Controls.OfType<CustomNumericUpDown>().Single();
                // Typing goes into the box's text field; leaving the field commits it.
                box.Controls.OfType<TextBox>().Single().Text = "1/250";
                typeof(UpDownBase).GetMethod("ValidateEditText", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, null);
                Assert.Equal(0.004, v.Device.FindInterface<AbsoluetValueInterface>(PropertyID.Exposure, PropertyElementID.Value).Value, 6);
                Assert.Equal("1/250 s", box.DisplayText);
            }
        }

        [Fact]
        public void PropertyDialog_ChangeMadeElsewhere_RefreshesTheRow()
        {
            using (var v = new OpenCameraView())
            {
                var dlg = v.OpenPropertyDialog();
                var itf = v.Device.FindInterface<RangeInterface>(PropertyID.Brightness, PropertyElementID.Value);
                itf.Value = 77;
                v.View.UpdatePropertyDialog(PropertyID.Brightness);
                Assert.Equal(77, OpenCameraView.ControlOf<RangeControl>(dlg, PropertyID.Brightness, PropertyElementID.Value).Value);
            }
        }

        [Fact]
        public void RibbonPropertyMenu_Slider_WritesItsProperty()
        {
            using (var v = new OpenCameraView())
            {
                // The device tab's property menu of the "Image" category; its row view holds the
                // interface, the slider is inside it.
                var button = v.View.GetMenuControl<MenuPropertyPageButton>(OpenCameraView.MenuID("Tab_Device"), OpenCameraView.MenuID("Group_Properties"), "Image");
                var row = OpenCameraView.ControlOf<Control>(button.PanelContainer, PropertyID.Brightness, PropertyElementID.Value);
                var ctrl = OpenCameraView.All(row).OfType<RangeControl>().Single();
                ctrl.Controls.OfType<TrackBar>().Single().Value = 120;
                Assert.Equal(120, v.Device.FindInterface<RangeInterface>(PropertyID.Brightness, PropertyElementID.Value).Value);
            }
        }
    }
}
