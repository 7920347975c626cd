/*
 * Drives the real main window through MainViewHarness to check how the program starts: a normal
 * start that runs the licence check, a start with the measurement plugin removed, and starts
 * behind the check for the ribbon and live view, the language switch with its restart question,
 * and the help button. Window placement and the maximized state are checked across two harnesses
 * that share one application-data folder, so the second reads what the first saved on close.
 * Behind-check tests compare message texts against Messages, which is cleared when loading
 * finishes, so only boxes raised by the test remain.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using DevComponents.DotNetBar;
using RenbeTo.Net;
using Xunit;

namespace Tests.Part001
{
    /// <summary>
    /// The program starts: the licence check, the main window, settings kept between runs,
    /// language and help.
    /// </summary>
    [Collection("WinForms")]
    public class MainViewTests
    {
        /// <summary>
        /// Reads settings.xml from the program's folder under the harness's application-data
        /// folder; the file only holds a test's values after that harness's window has closed.
        /// </summary>
        private static MainViewModel.Settings ReadSettings(string appDataDir)
        {
            using (var stream = File.OpenRead(Path.Combine(appDataDir, MainViewModel.ApplicationName, "settings.xml")))
            {
                return (MainViewModel.Settings)new XmlSerializer(typeof(MainViewModel.Settings)).Deserialize(stream);
            }
        }

        [Fact]
        public void WithoutLicensedDevice_ShowsSerialMessageAndCloses()
        {
            using (var h = MainViewHarness.Start())
            {
                // A fresh folder carries no licence, so the check fails and the view closes
                // itself; WaitClosed gives false if that has not happened within 20 seconds.
                Assert.True(h.WaitClosed(), "the window stays open");
                // The localized serial error contains placeholders, so only the fixed text before
                // the first '{' is compared; for a resource "A {0} B" the prefix is "A ".
                string serialText = RenbeTo.Net.Localization.String_SerialError.Split('{')[0];
                Assert.Contains(h.Messages, m => m.StartsWith(serialText));
            }
        }

        [Fact]
        public void WithoutMeasurementPlugin_SaysSoAndCloses()
        {
            var plugin = Path.Combine(Path.GetDirectoryName(typeof(ZalnevikMainView).Assembly.Location), "PluginMeasurement.dll");
            // Renaming the DLL beside the program's assembly hides the plugin from the view; the
            // finally block moves it back even when an assertion fails, so later tests find it.
            File.Move(plugin, plugin + ".off");
            try
            {
                using (var h = MainViewHarness.Start())
                {
                    Assert.True(h.WaitClosed(), "the window stays open");
                    Assert.Contains("Measurement Plugin not available.", h.Messages);
                    // The closed window runs no licence check after it.
                    string serialText = RenbeTo.Net.Localization.String_SerialError.Split('{')[0];
                    Assert.DoesNotContain(h.Messages, m => m.StartsWith(serialText));
                }
            }
            finally
            {
                File.Move(plugin + ".off", plugin);
            }
        }

        [Fact]
        public void MainWindow_ShowsRibbonAndLiveView()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                h.Invoke(() =>
                {
                    Assert.True(h.View.Visible);
                    var ribbon = h.GetField<RibbonControl>("ribbonControl1");
                    Assert.True(ribbon.Visible && ribbon.Height > 0);
                    var tabs = ribbon.Items.OfType<RibbonTabItem>().Where(t => t.Visible).Select(t => t.Text).ToList();
                    Assert.Contains("View", tabs);
                    Assert.Contains("Filter", tabs);
                    // The selected tab shows its panel with its bars and buttons.
                    var selected = ribbon.Items.OfType<RibbonTabItem>().FirstOrDefault(t => t.Checked);
                    Assert.NotNull(selected);
                    Assert.True(selected.Panel.Visible);
                    Assert.NotNull(h.GetField<ButtonItem>("cmdZoomIn").Image);

                    var live = h.View.LiveView;
                    Assert.IsType<ScrollZoomWindow.ScrollZoomWindow>(live);
                    Assert.True(live.Visible && live.Width > 100 && live.Height > 100);
                    // Maps the live view's client area to screen coordinates and back into the
                    // form's client coordinates, so its Top can be compared with the ribbon's
                    // Bottom.
                    var liveOnForm = h.View.RectangleToClient(live.RectangleToScreen(live.ClientRectangle));
                    Assert.True(liveOnForm.Top >= ribbon.Bottom, "the live view lies below the ribbon");
                });
                // Messages were cleared once loading ended, so any text here would come from
                // showing the window.
                Assert.Empty(h.Messages);
            }
        }

        [Fact]
        public void PositionAndSize_ComeBackAtNextStart()
        {
            string dir;
            // Disposing closes the view, which writes location and size into the settings under
            // dir.
            using (var h = MainViewHarness.StartBehindCheck())
            {
                dir = h.AppDataDir;
                h.Invoke(() =>
                {
                    h.View.Location = new Point(40, 30);
                    h.View.Size = new Size(900, 700);
                });
            }
            Rectangle restored = Rectangle.Empty;
            FormWindowState state = FormWindowState.Minimized;
            // The callback runs right after construction and before the form is shown, so it
            // captures what the view restored from settings before Load or layout could move it.
            using (var h = MainViewHarness.StartBehindCheck(dir, v =>
            {
                restored = new Rectangle(v.Location, v.Size);
                state = v.WindowState;
            }))
            {
                Assert.Equal(new Rectangle(40, 30, 900, 700), restored);
                Assert.Equal(FormWindowState.Normal, state);
                // Checks that the restored location also survives loading and showing.
                Assert.Equal(new Point(40, 30), h.Invoke(() => h.View.Location));
            }
        }

        [Fact]
        public void MaximizedState_ComesBackAtNextStart()
        {
            // Without a window manager (Xvfb) a window cannot be maximized, so the stored state
            // of a maximized window is written as closing one would write it.
            string dir;
            using (var h = MainViewHarness.StartBehindCheck())
            {
                dir = h.AppDataDir;
            }
            var file = Path.Combine(dir, MainViewModel.ApplicationName, "settings.xml");
            // Sets Maximized in the stored settings and rewrites the file, since the window itself
            // could not be maximized here.
            var settings = ReadSettings(dir);
            settings.Maximized = true;
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(MainViewModel.Settings)).Serialize(stream, settings);
            }
            FormWindowState state = FormWindowState.Normal;
            using (var h = MainViewHarness.StartBehindCheck(dir, v => state = v.WindowState))
            {
                Assert.Equal(FormWindowState.Maximized, state);
            }
        }

        [Fact]
        public void LanguageButton_AsksToRestart_NoKeepsLanguage()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                // Answering No to the restart question must leave the view open and the language
                // unchanged.
                h.Answer = text => DialogResult.No;
                h.Invoke(() => h.Call("cmdLangGerman_Click"));
                Assert.Equal(new[] { RenbeTo.Net.Localization.String_RestartForLanguage }, h.Messages);
                Assert.False(h.Closed);
                Assert.Equal("en-US", MainViewModel.Instance.SelectedLanguage);
            }
        }

        [Fact]
        public void LanguageButton_OnYes_StoresLanguageAndRestarts()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                // With no Answer set, the Yes/No restart question is answered Yes.
                h.Invoke(() => h.Call("cmdLangGerman_Click"));
                Assert.Equal(new[] { RenbeTo.Net.Localization.String_RestartForLanguage }, h.Messages);
                // The window closes for the restart, and the stored language is the new one.
                Assert.True(h.WaitClosed());
                // Read only after the window closed, because closing is what writes the settings.
                Assert.Equal("de-DE", ReadSettings(h.AppDataDir).SelectedLanguage);
            }
        }

        [Fact]
        public void Help_WithoutHelpFile_SaysThereIsNone()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                // A fresh start has no file at the help path the model reports.
                Assert.False(File.Exists(MainViewModel.Instance.HelpFile));
                h.Invoke(() => h.Call("buttonItem1_Click"));
                Assert.Equal(new[] { RenbeTo.Net.Localization.String_NoHelpFile }, h.Messages);
            }
        }

        [Fact]
        public void Help_OpensHelpFile()
        {
            // A stand-in for the desktop's file opener records what it is asked to open.
            var bin = Path.Combine(Path.GetTempPath(), "RenbeToOpener_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            var record = Path.Combine(bin, "opened.txt");
            // Writes an xdg-open script that records its first argument in opened.txt, made
            // executable and placed first on PATH so the program's file opener resolves to it.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + record + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            using (var h = MainViewHarness.StartBehindCheck())
            {
                var help = MainViewModel.Instance.HelpFile;
                // A minimal PDF header makes the help file exist; the finally block deletes it
                // again.
                File.WriteAllText(help, "%PDF-1.4");
                try
                {
                    h.Invoke(() => h.Call("buttonItem1_Click"));
                    // The opener runs as a separate process, so the test polls for its record
                    // instead of checking at once.
                    Assert.True(MainViewHarness.WaitFor(() => File.Exists(record)), "the help file was not opened");
                    // Trim drops the newline that echo appends.
                    Assert.Equal(help, File.ReadAllText(record).Trim());
                    Assert.Empty(h.Messages);
                }
                finally
                {
                    File.Delete(help);
                }
            }
        }
    }
}
