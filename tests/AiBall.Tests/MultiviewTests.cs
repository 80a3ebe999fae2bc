/*
 * Drives the multiview window on its UI thread through Ui, clicking named controls and waiting for
 * tiles, labels and message boxes to change, against the cameras of the shared Cameras fixture.
 * Tests that need stored cameras or a folder write the settings file first, and several read it
 * again once the window has closed to check what was saved. Search is the usual first step: it
 * waits for the found count and for every tile to show a full frame. From there the tests page,
 * open a single view, record, rename or exit. Tests that stop a camera start it again in finally,
 * so later tests in the collection still find it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AiBallAPI;
using AiBallMultiview;
using NAudio.Wave;
using Xunit;

namespace AiBall.Tests
{
    /// <summary>
    /// 001_AiBallMultiview's jobs, through its window as a user drives it.
    /// </summary>
    [Collection("cameras")]
    public class MultiviewTests
    {
        readonly Cameras _cameras;
        /// <summary>
        /// A fresh folder, used as the save path in settings that the tests write.
        /// </summary>
        readonly string _home = Cameras.TempDir();
        /// <summary>
        /// The settings file the window reads at start and writes when it saves.
        /// </summary>
        readonly string _ini = Cameras.SettingsFile("Ai-Ball Multiview");
        /// <summary>
        /// Control names of the four tiles and of their name labels, in tile order, so index i in
        /// one array matches index i in the other.
        /// </summary>
        static readonly string[] Tiles = { "PbAiball", "PbAiball1", "PbAiball2", "PbAiball3" };
        static readonly string[] Names = { "label_cam", "label_cam1", "label_cam2", "label_cam3" };

        public MultiviewTests(Cameras cameras)
        {
            _cameras = cameras;
        }

        /// <summary>
        /// A camera frame is 640 wide and an empty tile shows an image of another width, so this
        /// tells a live tile from an empty one.
        /// </summary>
        static bool ShowsFrame(PictureBox picture)
        {
            return picture.Image != null && picture.Image.Width == 640;
        }

        /// <summary>
        /// Five cameras must answer. The 8 s waits cover the search itself and the first frame on
        /// each of the four tiles.
        /// </summary>
        static void Search(Ui ui)
        {
            ui.Click("Bt_Search");
            ui.WaitFor(() => ui.Find<Label>("lblSearchStatus").Text == "5 Ai-Balls found", 8000, "search finished");
            ui.WaitFor(() => Tiles.All(t => ShowsFrame(ui.Find<PictureBox>(t))), 8000, "live tiles");
        }

        static string[] TileNames(Ui ui)
        {
            return Names.Select(n => ui.Find<Label>(n).Text).ToArray();
        }

        /// <summary>
        /// Clicking a live tile switches to the single view. The second wait makes sure the large
        /// picture holds a real frame, not just that the panel became visible.
        /// </summary>
        void OpenSingleView(Ui ui, int tile)
        {
            ui.Click(Tiles[tile]);
            ui.WaitFor(() => ui.Find<Panel>("Connect_Panel").Visible, 3000, "single view");
            ui.WaitFor(() => ShowsFrame(ui.Find<PictureBox>("PbAiball_Conn")), 5000, "large picture");
        }

        [Fact]
        public void SearchShowsFourNamedLiveTilesAndStoresNewCameras()
        {
            // CAM0 is stored as .3 with the name Door. The tiles show it third, and the cameras
            // found new take the next free slots with default names. .5 becomes CAM4, and the file
            // then counts five cameras.
            File.WriteAllText(_ini, "[PREFERENCE]\nPATH=" + _home + "\nNO_OF_CAM=1\nCAM0_IP=127.0.0.3\nCAM0_NAME=Door\n");
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Search(ui);
                Assert.Equal(new[] { "CAM1", "CAM2", "Door", "CAM3" }, TileNames(ui));
            });
            string ini = File.ReadAllText(_ini);
            Assert.Contains("NO_OF_CAM=5", ini);
            Assert.Contains("CAM0_IP=127.0.0.3\nCAM0_NAME=Door", ini);
            Assert.Contains("CAM4_IP=127.0.0.5\nCAM4_NAME=CAM4", ini);
        }

        [Fact]
        public void PagesMoveByFourAndStopAtTheEnds()
        {
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Search(ui);
                // Page two holds only the fifth camera. The other three tiles get an image that is
                // not a frame, and the wait checks for exactly that.
                ui.Click("Bt_Next");
                ui.WaitFor(() => ShowsFrame(ui.Find<PictureBox>("PbAiball")), 5000, "page 2");
                ui.WaitFor(() => ui.Find<PictureBox>("PbAiball1").Image != null && !ShowsFrame(ui.Find<PictureBox>("PbAiball1")), 3000, "empty tile");
                Assert.Equal(new[] { "CAM4", "", "", "" }, TileNames(ui));
                // An empty tile must not open the single view.
                ui.Click("PbAiball1");
                Assert.False(ui.Find<Panel>("Connect_Panel").Visible);
                // A tile without a camera takes a name, which no tile shows.
                ui.Click("label_cam1");
                ui.Find<TextBox>("text_name").Text = "Porch";
                ui.PressKey("text_name", Keys.Return);
                ui.WaitForMessage("Save Success", 3000);
                // Past the last page the window shows a message instead of moving.
                ui.Click("Bt_Next");
                ui.WaitForMessage("no more Aiball", 3000);
                // Back on page one, all four tiles must be live again under their default names.
                ui.Click("Bt_Pre");
                ui.WaitFor(() => Tiles.All(t => ShowsFrame(ui.Find<PictureBox>(t))), 8000, "page 1");
                Assert.Equal(new[] { "CAM0", "CAM1", "CAM2", "CAM3" }, TileNames(ui));
                // On the first page, Previous only shows a message.
                ui.Click("Bt_Pre");
                ui.WaitForMessage("This is first page", 3000);
            });
        }

        [Fact]
        public void TileOpensLargeWithSoundAndGoesBack()
        {
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Search(ui);
                // Tile 2 holds the camera named CAM2 by default. Opening it starts playback and
                // fills the buffer that WaveOut reads from.
                OpenSingleView(ui, 2);
                Assert.Equal("CAM2", ui.Find<Label>("label_name").Text);
                Assert.Equal(PlaybackState.Playing, Ui.Field<WaveOut>(form, "_waveOut").PlaybackState);
                ui.WaitFor(() => Ui.Field<MemoryStream>(form, "_ms").Length > 0, 3000, "sound queued for WaveOut");
                // Clicking the large picture returns to the tiles, which must go live again.
                // Bt_Multi does the same once it is enabled.
                ui.Click("PbAiball_Conn");
                Assert.True(ui.Find<Panel>("Search_Panel").Visible);
                ui.WaitFor(() => Tiles.All(t => ShowsFrame(ui.Find<PictureBox>(t))), 8000, "tiles again");
                OpenSingleView(ui, 1);
                ui.WaitFor(() => ui.Find<Button>("Bt_Multi").Enabled, 3000, "four-way button");
                ui.Click("Bt_Multi");
                Assert.True(ui.Find<Panel>("Search_Panel").Visible);
                // No message box may have appeared during any of these steps.
                Assert.Empty(ui.Messages);
            });
        }

        [Fact]
        public void RecordButtonRecordsTheSingleView()
        {
            // Only PATH is set, so no cameras are stored and the recording goes to _home.
            File.WriteAllText(_ini, "[PREFERENCE]\nPATH=" + _home + "\n");
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Search(ui);
                OpenSingleView(ui, 3);
                ui.WaitFor(() => ui.Find<Button>("Bt_Record").Enabled, 3000, "record button");
                // The file name carries the minute. Both the start and the end time are accepted
                // in case the minute turns during the 1.5 s recording.
                DateTime start = DateTime.Now;
                ui.Click("Bt_Record");
                ui.Pump(1500);
                ui.Click("Bt_Record");
                Assert.Equal("Recorded", ui.Find<Label>("lblSearchStatus").Text);
                string[] expected = new[] { start, DateTime.Now }.Select(t => "CAM3_" + t.ToString("ddMMyy_HHmm") + ".avi").ToArray();
                string file = Directory.GetFiles(_home, "*.avi").Single();
                Assert.Contains(Path.GetFileName(file), expected);
                // 1.5 s of recording should hold at least five video chunks.
                Assert.True(new Avi(file).Count("00db") >= 5);
            }, threadChecks: true);
        }

        [Fact]
        public void RenamingATileStoresTheNameAndRefusesAnEmptyOne()
        {
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Search(ui);
                // With no names stored, the second tile is CAM1. Clicking its label opens an
                // editor that already holds that name.
                ui.Click("label_cam1");
                TextBox edit = ui.Find<TextBox>("text_name");
                Assert.True(edit.Visible);
                Assert.Equal("CAM1", edit.Text);
                // An empty name is refused with a message and nothing is saved.
                edit.Text = "";
                ui.PressKey("text_name", Keys.Return);
                ui.WaitForMessage("Please type correctly", 3000);
                edit.Text = "Garage";
                ui.PressKey("text_name", Keys.Return);
                ui.WaitForMessage("Save Success", 3000);
                Assert.Equal("Garage", ui.Find<Label>("label_cam1").Text);
                Assert.False(edit.Visible);
            });
            // The second tile's camera is .2, kept in slot 1 under its new name.
            Assert.Contains("CAM1_IP=127.0.0.2\nCAM1_NAME=Garage", File.ReadAllText(_ini));
        }

        [Fact]
        public void SaveFolderIsStoredAsSavePathAndPath()
        {
            string folder = Cameras.TempDir();
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                // The folder dialog opened by File_Save returns this folder.
                ui.FolderToChoose = folder;
                ui.ClickMenu("File_Save");
                ui.WaitForMessage("Settings saved successfully", 3000);
            });
            string ini = File.ReadAllText(_ini);
            Assert.Contains("SAVEPATH=" + folder, ini);
            // The leading newline keeps this check from matching inside SAVEPATH=.
            Assert.Contains("\nPATH=" + folder, ini);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LostSignalShowsTheMainPanel(bool threadChecks)
        {
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Search(ui);
                OpenSingleView(ui, 0);
                // Stops the camera behind the open single view. Losing its stream must bring the
                // window back to the main panel.
                _cameras[1].Stop();
                try
                {
                    // Under thread checks Mono's message box on the worker thread fails.
                    if (!threadChecks) ui.WaitForMessage("We lost the signal", 5000);
                    ui.WaitFor(() => ui.Find<Panel>("Main_Panel").Visible, 5000, "main panel");
                    // The worker shows the main panel and hides the single view in two calls.
                    ui.WaitFor(() => !ui.Find<Panel>("Connect_Panel").Visible, 1000, "single view hidden");
                }
                finally
                {
                    // The camera is started again even when the test fails, so the next test still
                    // finds it.
                    _cameras[1].Start();
                }
            }, threadChecks);
        }

        [Fact]
        public void ExitEndsEveryConnection()
        {
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Search(ui);
                OpenSingleView(ui, 0);
                // Taken from the form before exit, so it can still be checked after the window is
                // gone.
                AiBallConnection single = Ui.Field<AiBallConnection>(form, "_conn");
                ui.Click("PbAiball_Conn");
                ui.WaitFor(() => Tiles.All(t => ShowsFrame(ui.Find<PictureBox>(t))), 8000, "tiles again");
                // The viewers behind the four tiles. After exit, each must report no address
                // through alive().
                MainForm[] tiles = new[] { "multi", "multi1", "multi2", "multi3" }.Select(f => Ui.Field<MainForm>(form, f)).ToArray();
                ui.ClickMenu("File_Exit");
                ui.WaitFor(() => form.IsDisposed || !form.Visible, 3000, "window closed");
                Assert.All(tiles, t => Assert.Null(t.alive()));
                // Exit must also leave the single view's connection disconnected.
                Cameras.WaitFor(() => single.Status == ConnectionStatus.Disconnected, 3000, "single view disconnected");
            });
        }

        [Fact]
        public void FirstStartWritesTheVideosFolderAndLaterStartsReadTheSettings()
        {
            // The first run starts without stored settings. The window fills in the Videos folder
            // and writes a file holding only that path.
            string videos = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Assert.Equal(videos, ui.Find<TextBox>("txtPath").Text);
            });
            Assert.Equal("[PREFERENCE]\nPATH=" + videos + "\n", File.ReadAllText(_ini));

            // The second run must read the path, the camera count and the names from the file.
            File.WriteAllText(_ini, "[PREFERENCE]\nPATH=/data/videos\nNO_OF_CAM=2\nCAM0_IP=127.0.0.7\nCAM0_NAME=Door\nCAM1_IP=127.0.0.8\nCAM1_NAME=Yard\n");
            Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
            {
                Assert.Equal("/data/videos", ui.Find<TextBox>("txtPath").Text);
                Assert.Equal(2, Ui.Field<int>(form, "cam_num"));
                Assert.Equal(new[] { "Door", "Yard" }, Ui.Field<string[]>(form, "cam_name").Take(2).ToArray());
            });
        }

        [Theory]
        [InlineData(typeof(AiBallDemoForm))]
        [InlineData(typeof(AiBallRecorderDemo.AiBallDemoForm))]
        public void SoundQueuedWhileWaveOutReadsIsKeptWhole(Type program)
        {
            // Runs for both programs' windows, which share one sound path: OnPCM queues bytes and
            // the IWaveProvider Read takes them out.
            using (Form form = (Form)Activator.CreateInstance(program))
            {
                // Every queued byte is 1, so played bytes can be counted in the read buffer. 5000
                // pushes of 1010 bytes race a reader that takes 3200 at a time.
                byte[] pcm = Enumerable.Repeat((byte)1, 1010).ToArray(), buffer = new byte[3200];
                Thread camera = new Thread(() =>
                {
                    for (int i = 0; i < 5000; i++) ((IAiBallObserver)form).OnPCM(null, pcm);
                });
                camera.Start();
                long played = 0;
                while (camera.IsAlive)
                {
                    ((IWaveProvider)form).Read(buffer, 0, buffer.Length);
                    played += buffer.Count(b => b == 1);
                }
                // Each byte pushed must be either played or still queued in _ms. A write lost or
                // doubled in the race would break the sum.
                Assert.Equal(5000L * pcm.Length, played + Ui.Field<MemoryStream>(form, "_ms").Length);
                // The recorder opens its sound device with the window; it is closed with it.
                if (Ui.Field<IWavePlayer>(form, "_waveOut") != null) Ui.Field<IWavePlayer>(form, "_waveOut").Dispose();
            }
        }

        [Fact]
        public void TileFollowsOnlyItsOwnConnection()
        {
            // alive() gives the address the tile follows. It is null before any connect.
            MainForm tile = new MainForm();
            Assert.Null(tile.alive());
            tile.connect("127.0.0.2");
            Assert.Equal("127.0.0.2", tile.alive());
            Assert.True(tile.IsConnected);
            Cameras.WaitFor(() => tile.bData != null, 5000, "a frame");

            // The camera at .9 cannot be reached; the earlier stream's frames no longer count.
            tile.connect("127.0.0.9");
            // Connecting to a new address drops the last frame at once.
            Assert.Null(tile.bData);
            Cameras.WaitFor(() => !tile.IsConnected, 5000, "dropped");
            // By now a late frame from the old stream would have arrived, and it must not be kept.
            Thread.Sleep(300);
            Assert.Null(tile.bData);
            // The address is still reported after the connection has dropped.
            Assert.Equal("127.0.0.9", tile.alive());

            tile.connect("127.0.0.3");
            Cameras.WaitFor(() => tile.bData != null, 5000, "a frame again");
            tile.disconnect();
            // Same wait after disconnect, so a late frame would show up in bData.
            Thread.Sleep(300);
            Assert.Null(tile.alive());
            Assert.Null(tile.bData);
            Assert.False(tile.IsConnected);
        }

        [Fact]
        public void PagingIsOfferedOnlyForMoreThanFourCameras()
        {
            // With the fifth camera stopped, only four are found, which fills exactly one page.
            _cameras[5].Stop();
            try
            {
                Ui.Run(() => new AiBallDemoForm(), (form, ui) =>
                {
                    ui.Click("Bt_Search");
                    ui.WaitFor(() => ui.Find<Label>("lblSearchStatus").Text == "4 Ai-Balls found", 8000, "search finished");
                    // Waiting for Search to be enabled again gives the window time to set the
                    // paging buttons.
                    ui.WaitFor(() => ui.Find<Button>("Bt_Search").Enabled, 3000, "buttons set");
                    Assert.False(ui.Find<Button>("Bt_Next").Enabled);
                    Assert.False(ui.Find<Button>("Bt_Pre").Enabled);
                });
            }
            finally
            {
                _cameras[5].Start();
            }
        }
    }
}
