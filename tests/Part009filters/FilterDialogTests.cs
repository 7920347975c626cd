/*
 * The filter dialog is tested through its child controls. The constructor gives FilterList a fresh
 * source so that SupportedFilters is populated. Each test takes the shared instance of a filter
 * class from that list and calls FilterDialog.Init with it. It then changes a TrackBar, a ComboBox
 * or the enabled switch, and reads the filter's property back by reflection. The instances are
 * static state shared with other tests, which is why the class joins the common collection.
 */
using System.Linq;
using System.Windows.Forms;
using ImageSource;
using RenbeTo.Net;
using Xunit;

namespace Tests.Part009filters
{
    /// <summary>
    /// The filter dialog builds a control per parameter attribute and writes the filter.
    /// </summary>
    [Collection("RenbeTo.Net static state")]
    public class FilterDialogTests
    {
        /// <summary>
        /// Returns the instance FilterList holds for the class name. First throws if no supported
        /// filter has that name.
        /// </summary>
        private static IImageTransform Filter(string className)
        {
            return FilterList.SupportedFilters.First(f => f.GetType().Name == className);
        }

        /// <summary>
        /// Reads a public property by name. The result is boxed, so compare it with a value of the
        /// same type, or with its string.
        /// </summary>
        private static object Get(IImageTransform filter, string name)
        {
            return filter.GetType().GetProperty(name).GetValue(filter, null);
        }

        public FilterDialogTests()
        {
            // The source is disposed as soon as SetNewImageSource returns; these tests only need
            // the filter list it produces.
            using (var src = new BitmapImageSource(BRARERIX.Image.ImageDescriptor.Create(8, 8, BRARERIX.Image.ImageType.Y800), new IgnoringEventContext()))
            {
                FilterList.SetNewImageSource(src);
            }
        }

        [Fact]
        public void RangeSlider_MovedByTheUser_WritesTheParameter()
        {
            var filter = Filter("SharpnessDenoise");
            using (var dlg = new FilterDialog())
            {
                dlg.Init(filter);
                // Init creates one RangeControl per range parameter, and its Text is the
                // parameter's label.
                var sharpness = dlg.Controls.OfType<RangeControl>().Single(c => c.Text == "Sharpness");
                // Moving the inner TrackBar writes the value straight to the filter, with no other
                // step.
                sharpness.Controls.OfType<TrackBar>().Single().Value = 9;
                Assert.Equal(9, Get(filter, "Sharpness"));
            }
        }

        [Fact]
        public void EnumList_Selected_WritesTheParameter()
        {
            var filter = Filter("DeBayerFilter");
            using (var dlg = new FilterDialog())
            {
                dlg.Init(filter);
                // The Bayer pattern enum is shown as a ComboBox in a MapStringsControl labelled
                // "Bayer-Pattern".
                var pattern = dlg.Controls.OfType<MapStringsControl>().Single(c => c.Text == "Bayer-Pattern");
                // Selecting the string "GR" sets the enum property, which reads back as "GR".
                pattern.Controls.OfType<ComboBox>().Single().SelectedItem = "GR";
                Assert.Equal("GR", Get(filter, "BayerPattern").ToString());
            }
        }

        [Fact]
        public void EnabledSwitch_Toggled_SwitchesTheFilterAndRaisesFilterEnabled()
        {
            var filter = Filter("Sobel");
            // Starts from off, so the switch below has a change to report.
            filter.Enabled = false;
            using (var dlg = new FilterDialog())
            {
                int raised = 0;
                dlg.Init(filter);
                // Subscribed after Init, so only the switch below is counted.
                dlg.FilterEnabled += (s, e) => raised++;
                dlg.SelectedFilterEnabled = true;
                Assert.True(filter.Enabled);
                Assert.Equal(1, raised);
                // The filter is shared static state, so it is switched off again for the tests
                // that follow.
                filter.Enabled = false;
            }
        }
    }
}
