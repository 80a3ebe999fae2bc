/*
 * Drives the recorder window through Ui against the fixture's cameras: first start, saving and
 * reloading settings, live view with sound, recording, an unreachable camera and a dropped one.
 * Settings writes the settings file before a run, so the window starts in a known mode, address
 * and folder, and some tests read the file back after the window closes. The window keeps its
 * connection in a static field, reached here by reflection through Connection. WaitForStream waits
 * until that connection streams from the expected address and a fresh frame is drawn. Tests that
 * stop a camera start it again in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AiBallAPI;
using AiBallRecorderDemo;
using NAudio.Wave;
using Xunit;

namespace AiBall.Tests
{
    /// <summary>
    /// 003_AiBallRecorderDemo's jobs, through its window as a user drives it.
    /// </summary>
    [Collection("cameras")]
    public class RecorderTests
    {
        readonly Cameras _cameras;
        readonly string _home = Cameras.TempDir();
        readonly string _ini = Cameras.SettingsFile("Ai-Ball AV Recorder");

        public RecorderTests(Cameras cameras)
        {
            _cameras = cameras;
        }

        void Settings(string mode, string address, string path)
        {
            File.WriteAllText(_ini, "[PREFERENCE]\nINFRAIP=" + address + "\nPATH=" + path + "\nMODE=" + mode + "\n");
        }

        static AiBallConnection Connection
        {
            // The field is private and static on the form, so it is read by reflection. The window
            // puts a new object there when it reconnects, so each read can give a different
            // connection.
            get { return (AiBallConnection)typeof(AiBallDemoForm).GetField("_conn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null); }
        }

        static void WaitForStream(Ui ui, AiBallDemoForm form, string address)
        {
            ui.WaitFor(() => Connection != null && Connection.IP == address && Connection.Status == ConnectionStatus.Streaming, 8000, "streaming from " + address);
            PictureBox picture = ui.Find<PictureBox>("pbAiBall");
            // Clearing the picture means only a frame drawn after this point ends the wait.
            picture.Image = null;
            ui.WaitFor(() => picture.Image != null, 5000, "a frame shown");
        }

        [Fact]
        public void FirstStartAsksForSettings()
        {
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                // Without a settings file, the window asks for settings and opens the settings
                // panel on the rbtnuAP choice with the Videos folder filled in.
                ui.WaitForMessage("Please save the settings", 3000);
                Assert.True(ui.Find<Panel>("panel4").Visible);
                Assert.True(ui.Find<RadioButton>("rbtnuAP").Checked);
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), ui.Find<TextBox>("txtPath").Text);
            });
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            string folder = Cameras.TempDir();
            Settings("INFRA", "127.0.0.2", _home);
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                WaitForStream(ui, form, "127.0.0.2");
                // vistaButton5 opens the settings. The ad hoc choice hides the address box, and
                // the other choice brings it back.
                ui.Click("vistaButton5");
                Assert.True(ui.Find<Panel>("panel4").Visible);
                ui.Click("rbtnAdhoc");
                Assert.False(ui.Find<TextBox>("INFRAIP").Visible);
                ui.Click("rbtnuAP");
                Assert.True(ui.Find<TextBox>("INFRAIP").Visible);
                ui.FolderToChoose = folder;
                ui.Click("btnBrowse");
                ui.WaitFor(() => ui.Find<TextBox>("txtPath").Text == folder, 3000, "folder chosen");
                ui.Find<TextBox>("INFRAIP").Text = "127.0.0.4";
                // Taken before saving, so the old connection can be watched after the save
                // replaces it.
                AiBallConnection before = Connection;
                ui.Click("vistaButton3");
                ui.WaitForMessage("Settings saved successfully", 3000);
                ui.WaitFor(() => before.Status == ConnectionStatus.Disconnected, 3000, "old camera disconnected");
            });
            string ini = File.ReadAllText(_ini);
            // Saving writes the chosen folder under both SAVEPATH and PATH.
            Assert.Contains("SAVEPATH=" + folder, ini);
            Assert.Contains("INFRAIP=127.0.0.4", ini);
            Assert.Contains("PATH=" + folder, ini);
            Assert.Contains("MODE=INFRA", ini);

            // A new window must show the saved values and connect to the new address.
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Assert.Equal("127.0.0.4", ui.Find<TextBox>("INFRAIP").Text);
                Assert.Equal(folder, ui.Find<TextBox>("txtPath").Text);
                Assert.True(ui.Find<RadioButton>("rbtnuAP").Checked);
                WaitForStream(ui, form, "127.0.0.4");
            });
        }

        [Fact]
        public void AdHocModeIsReadBackAndUsesTheAdHocAddress()
        {
            // INFRAIP is .4, but ad hoc mode ignores it and streams from 127.0.0.1.
            Settings("AP", "127.0.0.4", _home);
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Assert.True(ui.Find<RadioButton>("rbtnAdhoc").Checked);
                WaitForStream(ui, form, "127.0.0.1");
            });
        }

        [Fact]
        public void LiveViewShowsFramesAndQueuesSound()
        {
            Settings("INFRA", "127.0.0.3", _home);
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                WaitForStream(ui, form, "127.0.0.3");
                // vistaButton4 switches to the live view panel. The second WaitForStream checks
                // that frames keep coming there.
                ui.Click("vistaButton4");
                Assert.True(ui.Find<Panel>("panel2").Visible);
                WaitForStream(ui, form, "127.0.0.3");
                Assert.Equal(PlaybackState.Playing, Ui.Field<WaveOut>(form, "_waveOut").PlaybackState);
                ui.WaitFor(() => Ui.Field<MemoryStream>(form, "_ms").Length > 0, 3000, "sound queued for WaveOut");
                Assert.Empty(ui.Messages);
            }, threadChecks: true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RecordButtonRecordsAWholeAvi(bool noFolderSet)
        {
            string folder = Cameras.TempDir();
            // With no folder set, the recording goes to the Videos folder.
            Environment.SetEnvironmentVariable("XDG_VIDEOS_DIR", noFolderSet ? folder : null);
            // An empty PATH means no folder is set.
            Settings("INFRA", "127.0.0.5", noFolderSet ? "" : folder);
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                WaitForStream(ui, form, "127.0.0.5");
                ui.Click("vistaButton1");
                // Recording is a status of the connection, and stopping returns it to Streaming.
                ui.WaitFor(() => Connection.Status == ConnectionStatus.Recording, 5000, "recording");
                ui.Pump(1500);
                ui.Click("vistaButton1");
                Assert.Equal(ConnectionStatus.Streaming, Connection.Status);
            });
            // Cleared, so later tests resolve the Videos folder as before.
            Environment.SetEnvironmentVariable("XDG_VIDEOS_DIR", null);
            string file = Directory.GetFiles(folder).Single();
            // The file is named yyyyMMdd_HHmmss after its start, and that time must fall within
            // the last minute.
            Assert.Matches(new Regex(@"^\d{8}_\d{6}\.avi$"), Path.GetFileName(file));
            DateTime stamp = DateTime.ParseExact(Path.GetFileNameWithoutExtension(file), "yyyyMMdd_HHmmss", null);
            Assert.InRange(DateTime.Now - stamp, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.True(new Avi(file).Count("00db") >= 5);
        }

        [Fact]
        public void UnreachableCameraIsSilentOnceThenReported()
        {
            // No camera answers at .9.
            Settings("INFRA", "127.0.0.9", _home);
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                // The first attempt fails at once; the second comes after half a second.
                ui.Pump(300);
                Assert.Empty(ui.Messages);
                ui.WaitForMessage("Error connecting to AiBall", 5000);
            });
        }

        [Fact]
        public void DroppedCameraIsReconnectedWhenItIsBack()
        {
            Settings("INFRA", "127.0.0.3", _home);
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                WaitForStream(ui, form, "127.0.0.3");
                // The camera drops once the start's display thread has ended its connect loop, as
                // after a while of live view; one that is still looping would go on forever.
                System.Threading.Thread display = Ui.Field<System.Threading.Thread>(form, "th");
                ui.WaitFor(() => !display.IsAlive, 3000, "the display thread done");
                // Kept so the wait below can tell when the window has put a new connection in
                // place.
                AiBallConnection dropped = Connection;
                _cameras[3].Stop();
                try
                {
                    ui.WaitFor(() => Connection != dropped, 5000, "a new connection");
                    ui.WaitForMessage("Error connecting to AiBall", 5000);
                }
                finally
                {
                    _cameras[3].Start();
                }
                // Once the camera is back, the same window must stream from it again.
                WaitForStream(ui, form, "127.0.0.3");
            });
        }
    }
}
