using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RenbeTo.Net;
using Tests.Part007props;
using Xunit;

namespace Tests.Part009filters
{
    /// <summary>
    /// The Filter tab's list and the filter dialog keep the filter's Enabled state in step, in the
    /// running view behind the licence check with a simulated camera open.
    /// </summary>
    [Collection("RenbeTo.Net static state")]
    public class FilterTabTests
    {
        [Fact]
        public void ListCheckAndDialogSwitch_FollowEachOther()
        {
            using (var v = new OpenCamera())
            {
                var states = v.H.Invoke(() =>
                {
                    var list = v.H.GetField<CheckedListBox>("checkedListBox1");
                    int i = list.Items.Cast<IImageTransform>().ToList().FindIndex(f => f.GetType().Name == "Sobel");
                    var filter = (IImageTransform)list.Items[i];
                    list.SelectedIndex = i;
                    v.H.Call("cmdFilterDlgShow_Click");
                    var util = v.H.GetField<object>("_util");
                    var dialog = (FilterDialog)util.GetType().GetField("_filterDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(util);
                    var enabledSwitch = dialog.Controls.OfType<SwitchControl>().First();

                    // Checking the list switches the filter on and the dialog's switch follows.
                    list.SetItemChecked(i, true);
                    bool switchAfterCheck = enabledSwitch.Checked;
                    bool filterAfterCheck = filter.Enabled;

                    // Switching off in the dialog switches the filter off and unchecks the list.
                    enabledSwitch.Checked = false;
                    return new[] { switchAfterCheck, filterAfterCheck, filter.Enabled, list.GetItemChecked(i) };
                });
                Assert.Equal(new[] { true, true, false, false }, states);
            }
        }
    }
}
