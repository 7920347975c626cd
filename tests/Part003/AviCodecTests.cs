/*
 * Checks the bitrate and the hardware-encoding flag of AviCodec before and after its settings
 * dialog, working the dialog from code. ShowDialog blocks the test thread in a modal loop, so
 * RunDialog starts a Windows Forms timer first. The timer ticks inside that loop, finds the
 * dialog, sets its controls and then closes it. ShowDialog returns true after OK and false after
 * the window is closed, and only OK keeps the new settings.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MedFoundVideo;
using Xunit;

namespace Tests.Part003
{
    public class AviCodecTests
    {
        // Shows the codec's settings dialog; once it is up, sets quality and the hardware flag
        // as a user would and then clicks OK (ok) or closes the window (cancel).
        static bool RunDialog(AviCodec codec, int quality, bool hardware, bool ok)
        {
            // A Windows Forms timer raises Tick on the thread that runs the message loop, here the
            // dialog's modal loop, so the handler can touch the controls directly.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Matched by type name. Until the dialog exists and is visible, the tick just
                // returns and the timer tries again 50 ms later.
                var dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "SettingsDialog");
                if (dlg == null || !dlg.Visible)
                {
                    return;
                }
                // Stopped first, so no further tick runs while the dialog is being filled and
                // closed.
                timer.Stop();
                var bar = dlg.Controls.OfType<TrackBar>().Single();
                bar.Value = quality;
                // Setting Value in code does not raise Scroll, so OnScroll is invoked by
                // reflection to raise it as a user's drag would.
                typeof(TrackBar).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bar, new object[] { EventArgs.Empty });
                dlg.Controls.OfType<CheckBox>().Single().Checked = hardware;
                if (ok)
                {
                    // Single requires exactly one button on the dialog, and clicking it is the OK
                    // path.
                    dlg.Controls.OfType<Button>().Single().PerformClick();
                }
                else
                {
                    dlg.Close();
                }
            };
            timer.Start();
            try
            {
                return codec.ShowDialog(IntPtr.Zero);
            }
            finally
            {
                timer.Dispose();
            }
        }

        [Fact]
        public void GetBitrate_FullHd30fps()
        {
            var codec = new AviCodec();
            // 625000 is the bitrate for 1920x1080 at 30 frames per second with the default
            // settings.
            Assert.Equal(625000, codec.GetBitrate(1920, 1080, 30));
            Assert.True(RunDialog(codec, 50, true, true));
            Assert.Equal(3749999, codec.GetBitrate(1920, 1080, 30));
            Assert.True(codec.HardwareEncoding());
        }

        [Fact]
        public void ShowDialog_CancelKeepsOldValues()
        {
            var codec = new AviCodec();
            // Closing the window returns false, and neither quality 80 nor the hardware flag is
            // kept.
            Assert.False(RunDialog(codec, 80, true, false));
            Assert.Equal(625000, codec.GetBitrate(1920, 1080, 30));
            Assert.False(codec.HardwareEncoding());
        }
    }
}
