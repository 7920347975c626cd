/*
 * Opens the program's main view with a simulated camera and checks that the property dialog, its
 * controls and the ribbon property menus write camera properties and show their values. OpenCamera
 * starts the view, opens the first device of the list through the internal controller, and offers
 * helpers that reach internal members by reflection. Its helpers find controls by the property
 * interface held in their Tag. Each test does its UI work inside H.Invoke on the view's thread,
 * then checks the device's interfaces from the test thread. The two SliderCtrl tests use that
 * control alone, with no view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImageSource;
using RenbeTo.Net;
using Tests.Part001;
using Xunit;

namespace Tests.Part007props
{
    /// <summary>
    /// The main view behind the licence check (Part001's harness) with a simulated camera open,
    /// chosen as the device menu chooses it.
    /// </summary>
    public sealed class OpenCamera : IDisposable
    {
        public MainViewHarness H { get; private set; }

        public OpenCamera()
        {
            H = MainViewHarness.StartBehindCheck();
            // The controller is called inside Invoke, on the view's thread.
            H.Invoke(() =>
            {
                // The controller class is internal to the program.
                var controller = H.GetField<object>("_controller");
                // OnDeviceChange takes a device name, here the first entry of UniqueDeviceList.
                controller.GetType().GetMethod("OnDeviceChange").Invoke(controller, new object[] { VideoCaptureDevice.UniqueDeviceList.First() });
            });
            // Fails the setup at once if no valid device resulted, before any test body runs.
            Assert.True(Device != null && Device.DeviceValid, "a simulated camera is open");
        }

        /// <summary>
        /// Read from the static model instance, so tests that share it must not run at the same
        /// time.
        /// </summary>
        public VideoCaptureDevice Device { get { return MainViewModel.Instance.Device; } }

        public void Dispose()
        {
            H.Dispose();
        }

        /// <summary>
        /// Every control below the root, depth first.
        /// </summary>
        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                // Each control comes before its own children.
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
            // Reflection names nested types with '+'. GetField finds the public static field, and
            // GetValue(null) reads it.
            return (string)typeof(ZalnevikMainView).Assembly.GetType("RenbeTo.Net.MainViewController+MenuIDs").GetField(name).GetValue(null);
        }

        /// <summary>
        /// The property dialog as the Device properties button opens it (call on the view's thread).
        /// </summary>
        public PropertyDialog OpenPropertyDialog()
        {
            H.View.ShowpropertyDialog();
            var util = H.GetField<object>("_util");
            // The dialog instance lives in a private field of the private _util object.
            return (PropertyDialog)util.GetType().GetField("_propertyDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(util);
        }

        /// <summary>
        /// The pop-up page of the device tab's property menu of a category (call on the view's
        /// thread). ZalnevikMainView switches these menus off; they are built here as the
        /// controller builds them with the switch on.
        /// </summary>
        public Control PropertyMenu(string category)
        {
            var controller = H.GetField<object>("_controller");
            // The switch is turned on first, so that the private UpdatePropertiesMenu call below
            // builds the menus.
            controller.GetType().GetProperty("PropertyMenuControlsEnabled").SetValue(controller, true, null);
            controller.GetType().GetMethod("UpdatePropertiesMenu", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controller, null);
            // The category button is found under the device tab and its properties group; its
            // PanelContainer is the pop-up page.
            return H.View.GetMenuControl<MenuPropertyPageButton>(MenuID("Tab_Device"), MenuID("Group_Properties"), category).PanelContainer;
        }

        /// <summary>
        /// The control whose Tag is the interface of the given property element.
        /// </summary>
        public static T ControlOf<T>(Control root, PropertyID property, PropertyElementID element) where T : Control
        {
            // First throws if no control of type T carries a matching interface in its Tag.
            return All(root).OfType<T>().First(c =>
            {
                var itf = c.Tag as PropertyInterface;
                return itf != null && itf.Element.Property.ID == property && itf.Element.ID == element;
            });
        }
    }

    /// <summary>
    /// Tests in this collection do not run in parallel, because they share MainViewModel.Instance
    /// and other static state.
    /// </summary>
    [Collection("RenbeTo.Net static state")]
    public class PropertyDialogTests
    {
        [Fact]
        public void RangeControl_MovedByTheUser_WritesTheGain()
        {
            using (var v = new OpenCamera())
            {
                v.H.Invoke(() =>
                {
                    var ctrl = OpenCamera.ControlOf<RangeControl>(v.OpenPropertyDialog(), PropertyID.Gain, PropertyElementID.Value);
                    // Setting Value in code raises ValueChanged but not Scroll, so the write to
                    // the device has to come from ValueChanged.
                    ctrl.Controls.OfType<TrackBar>().Single().Value = 100;
                });
                // Read after Invoke has returned, from the test thread, straight from the device's
                // interface.
                Assert.Equal(100, v.Device.FindInterface<RangeInterface>(PropertyID.Gain, PropertyElementID.Value).Value);
            }
        }

        [Fact]
        public void DefaultButton_RestoresTheGainAndTheControl()
        {
            using (var v = new OpenCamera())
            {
                var itf = v.Device.FindInterface<RangeInterface>(PropertyID.Gain, PropertyElementID.Value);
                int shown = v.H.Invoke(() =>
                {
                    var dlg = v.OpenPropertyDialog();
                    var ctrl = OpenCamera.ControlOf<RangeControl>(dlg, PropertyID.Gain, PropertyElementID.Value);
                    // Default + 50 moves the slider off the default first, so the button has
                    // something to restore.
                    ctrl.Controls.OfType<TrackBar>().Single().Value = itf.Default + 50;
                    // Single requires exactly one button named cmdDefault in the dialog.
                    OpenCamera.All(dlg).OfType<Button>().Single(b => b.Name == "cmdDefault").PerformClick();
                    return ctrl.Value;
                });
                Assert.Equal(itf.Default, itf.Value);
                // The control's own value must follow too, not only the device's.
                Assert.Equal(itf.Default, shown);
            }
        }

        [Fact]
        public void SwitchControl_Toggled_TogglesAutoExposure()
        {
            using (var v = new OpenCamera())
            {
                var itf = v.Device.FindInterface<SwitchInterface>(PropertyID.Exposure, PropertyElementID.Auto);
                bool before = itf.Switch;
                v.H.Invoke(() =>
                {
                    var ctrl = OpenCamera.ControlOf<SwitchControl>(v.OpenPropertyDialog(), PropertyID.Exposure, PropertyElementID.Auto);
                    ctrl.Checked = !ctrl.Checked;
                });
                Assert.Equal(!before, itf.Switch);
            }
        }

        [Fact]
        public void MapStringsControl_Selected_SetsTheListValue()
        {
            using (var v = new OpenCamera())
            {
                ListValueInterface itf = null;
                string other = null;
                v.H.Invoke(() =>
                {
                    // Takes the first map-strings control in the dialog, whichever property it
                    // belongs to; its Tag is cast to a list interface.
                    var ctrl = OpenCamera.All(v.OpenPropertyDialog()).OfType<MapStringsControl>().First();
                    itf = (ListValueInterface)ctrl.Tag;
                    // Any value other than the current one, so the selection is a real change.
                    // First throws if the list has no second value.
                    other = itf.Values.First(s => s != itf.Value);
                    ctrl.Controls.OfType<ComboBox>().Single().SelectedItem = other;
                });
                Assert.Equal(other, itf.Value);
            }
        }

        [Fact]
        public void ExposureControl_Typed1By250_Sets4Milliseconds()
        {
            using (var v = new OpenCamera())
            {
                string shown = v.H.Invoke(() =>
                {
                    var ctrl = OpenCamera.ControlOf<AbsoluteValueControl>(v.OpenPropertyDialog(), PropertyID.Exposure, PropertyElementID.Value);
                    var box = OpenCamera.All(ctrl).OfType<CustomNumericUpDown>().Single();
                    // Typed key by key through the box's key filter; leaving the box commits it.
                    var text = box.Controls.OfType<TextBox>().Single();
                    text.Text = "";
                    foreach (char c in "1/250")
                    {
                        var press = new KeyPressEventArgs(c);
                        // OnTextBoxKeyPress is the filter the box applies to typed keys. A key it
                        // marks Handled is rejected; an accepted key is appended by hand, because
                        // invoking the filter does not insert text.
                        typeof(UpDownBase).GetMethod("OnTextBoxKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { text, press });
                        if (!press.Handled)
                            text.Text += c;
                    }
                    // OnLostFocus commits the typed text, as leaving the box would.
                    typeof(Control).GetMethod("OnLostFocus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
                    return box.DisplayText;
                });
                // 1/250 s is 0.004 s, compared to six decimals.
                Assert.Equal(0.004, v.Device.FindInterface<AbsoluetValueInterface>(PropertyID.Exposure, PropertyElementID.Value).Value, 6);
                // The box shows the committed value back as a fraction with its unit.
                Assert.Equal("1/250 s", shown);
            }
        }

        [Fact]
        public void UpdatePropertyDialog_ChangeMadeElsewhere_RefreshesTheRow()
        {
            using (var v = new OpenCamera())
            {
                int shown = v.H.Invoke(() =>
                {
                    var dlg = v.OpenPropertyDialog();
                    // Written on the interface directly, outside the dialog; the dialog is then
                    // told which property changed.
                    v.Device.FindInterface<RangeInterface>(PropertyID.Gain, PropertyElementID.Value).Value = 77;
                    v.H.View.UpdatePropertyDialog(PropertyID.Gain);
                    return OpenCamera.ControlOf<RangeControl>(dlg, PropertyID.Gain, PropertyElementID.Value).Value;
                });
                Assert.Equal(77, shown);
            }
        }

        [Fact]
        public void SliderButton_ValueSetFromCode_RaisesNoValueChanged()
        {
            using (var ctrl = new MenuAbsoluteSliderButton.SliderCtrl())
            {
                ctrl.Minimum = 0;
                ctrl.Maximum = 100;
                int raised = 0;
                ctrl.ValueChanged += delegate { raised++; };
                // A value set from code must stay silent, so raised stays 0.
                ctrl.Value = 50;
                Assert.Equal(0, raised);
                Assert.Equal(50m, ctrl.Controls.OfType<NumericUpDown>().Single().Value);
            }
        }

        [Fact]
        public void SliderButton_ValueSetToTheShownValue_NextSliderMoveIsReported()
        {
            using (var ctrl = new MenuAbsoluteSliderButton.SliderCtrl())
            {
                ctrl.Minimum = 0;
                ctrl.Maximum = 100;
                // 50 is set before subscribing, so this first set is not counted.
                ctrl.Value = 50;
                int raised = 0;
                ctrl.ValueChanged += delegate { raised++; };
                // Neither the slider nor the field changes.
                ctrl.Value = 50;
                // The user moves the slider to 20.
                ctrl.Controls.OfType<TrackBar>().Single().Value = 2000000;
                // The TrackBar works in finer units: 2000000 on it is 20 in the 0 to 100 range,
                // and the field follows. The move is reported once, even though the set just
                // before changed nothing.
                Assert.Equal(1, raised);
                Assert.Equal(20m, ctrl.Controls.OfType<NumericUpDown>().Single().Value);
            }
        }

        [Fact]
        public void RibbonPropertyMenu_Slider_WritesItsProperty()
        {
            using (var v = new OpenCamera())
            {
                v.H.Invoke(() =>
                {
                    var menu = v.PropertyMenu("Color");
                    // The pop-up's accordion is as tall as its pages, so no row is hidden.
                    var accordion = OpenCamera.All(menu).OfType<BRARERIX.Ui.AccordionControl>().Single();
                    Assert.Equal(accordion.Pages.Sum(p => p.Height), accordion.Height);
                    // The row view holds the interface, the slider is inside it.
                    var row = OpenCamera.ControlOf<Control>(menu, PropertyID.WhiteBalance, PropertyElementID.WhiteBalanceRed);
                    // 120 is set on the TrackBar inside the row's RangeControl, a set from code,
                    // as in the dialog tests.
                    OpenCamera.All(row).OfType<RangeControl>().Single().Controls.OfType<TrackBar>().Single().Value = 120;
                });
                // Read after Invoke has returned, straight from the device's white-balance red
                // interface.
                Assert.Equal(120, v.Device.FindInterface<RangeInterface>(PropertyID.WhiteBalance, PropertyElementID.WhiteBalanceRed).Value);
            }
        }
    }
}
