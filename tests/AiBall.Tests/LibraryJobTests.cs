using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using AiBallAPI;
using Xunit;

namespace AiBall.Tests
{
    /// <summary>
    /// The jobs the library offers its callers, run against the stand-in cameras.
    /// </summary>
    [Collection("cameras")]
    public class LibraryJobTests
    {
        readonly Cameras _cameras;

        public LibraryJobTests(Cameras cameras)
        {
            _cameras = cameras;
        }

        /// <summary>
        /// Logs callbacks; each list is locked while written, and Count locks Events while reading,
        /// since callbacks can come from threads other than the test's.
        /// </summary>
        class Observer : IAiBallObserver
        {
            public readonly List<string> Events = new List<string>();
            public readonly List<byte[]> Frames = new List<byte[]>();
            public readonly List<byte[]> Pcm = new List<byte[]>();
            public readonly List<int> Progress = new List<int>();
            /// <summary>
            /// When set, the observer removes itself from inside its own OnDisconnect, while the
            /// library is still notifying.
            /// </summary>
            public bool LeaveOnDisconnect;

            void Add(string e) { lock (Events) Events.Add(e); }
            public int Count(string e) { lock (Events) return Events.Count(x => x == e); }
            public void OnConnectionError(AiBallConnection conn) { Add("error"); }
            public void OnConnectionSuccessful(AiBallConnection conn) { Add("success"); }
            public void OnFrame(AiBallConnection conn, byte[] frame) { lock (Frames) Frames.Add(frame); }
            public void OnPCM(AiBallConnection conn, byte[] pcm) { lock (Pcm) Pcm.Add(pcm); }
            public void OnDisconnect(AiBallConnection conn)
            {
                Add("disconnect");
                if (LeaveOnDisconnect) conn.RemoveObserver(this);
            }
            public void OnRecordProgress(AiBallConnection conn, int bytesWritten) { lock (Progress) Progress.Add(bytesWritten); }
        }

        /// <summary>
        /// The observer is added before Connect so the success event cannot be missed; the wait
        /// passes only on exactly one success within five seconds.
        /// </summary>
        static AiBallConnection Open(AiBallEngine engine, string ip, Observer observer)
        {
            AiBallConnection conn = engine.AddAiBallConnection(ip);
            conn.AddObserver(observer);
            conn.Connect();
            Cameras.WaitFor(() => observer.Count("success") == 1, 5000, "connected");
            return conn;
        }

        [Fact]
        public void StreamDeliversJpegFramesAndToneAndOneDisconnect()
        {
            Observer observer = new Observer();
            AiBallConnection conn = Open(new AiBallEngine(), "127.0.0.2", observer);
            Cameras.WaitFor(() => observer.Frames.Count >= 3, 5000, "three frames");
            Assert.Equal(ConnectionStatus.Streaming, conn.Status);
            conn.Disconnect();
            Cameras.WaitFor(() => observer.Count("disconnect") == 1, 5000, "disconnected");

            byte[] frame = observer.Frames[1];
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, frame.Take(2).ToArray());
            using (Image image = Image.FromStream(new MemoryStream(frame)))
            {
                Assert.Equal(640, image.Width);
            }
            byte[] pcm = observer.Pcm[1];
            // Two ADPCM blocks of 505 samples decode to 1010 16-bit samples, so 2 × 505 × 2 = 2020
            // bytes a part.
            Assert.Equal(2 * 505 * 2, pcm.Length);
            short[] samples = Enumerable.Range(0, pcm.Length / 2).Select(i => BitConverter.ToInt16(pcm, 2 * i)).ToArray();
            // A 500 Hz tone at 8 kHz: 16 samples a cycle, peaks near the tone's 8000.
            Assert.InRange(samples.Max(), 7000, 9000);
            Assert.InRange(samples.Min(), -9000, -7000);
            // Counts negative-to-non-negative steps: 1010 samples at 16 a cycle hold about 63
            // cycles, hence 60 to 66.
            int rising = Enumerable.Range(1, samples.Length - 1).Count(i => samples[i - 1] < 0 && samples[i] >= 0);
            Assert.InRange(rising, 60, 66);
            Assert.Equal(ConnectionStatus.Disconnected, conn.Status);
            Assert.Equal(0, observer.Count("error"));
        }

        [Fact]
        public void AnObserverMayLeaveFromItsOwnDisconnect()
        {
            // Leaving is attached first through Open; staying must still hear the disconnect after
            // leaving drops out mid-notification, and leaving must hear it once.
            Observer leaving = new Observer { LeaveOnDisconnect = true }, staying = new Observer();
            AiBallConnection conn = Open(new AiBallEngine(), "127.0.0.1", leaving);
            conn.AddObserver(staying);
            conn.Disconnect();
            Cameras.WaitFor(() => staying.Count("disconnect") == 1, 5000, "every observer told");
            Assert.Equal(1, leaving.Count("disconnect"));
            Assert.Equal(ConnectionStatus.Disconnected, conn.Status);
        }

        [Fact]
        public void UnreachableCameraRaisesConnectionErrorThenDisconnect()
        {
            Observer observer = new Observer();
            AiBallConnection conn = new AiBallEngine().AddAiBallConnection("127.0.0.9");
            conn.AddObserver(observer);
            conn.Connect();
            Cameras.WaitFor(() => observer.Count("disconnect") == 1, 5000, "disconnected");
            Assert.Equal(new[] { "error", "disconnect" }, observer.Events);
        }

        [Fact]
        public void SnapshotWritesTheNextJpeg()
        {
            Observer observer = new Observer();
            AiBallConnection conn = Open(new AiBallEngine(), "127.0.0.2", observer);
            string dir = Cameras.TempDir(), file = Path.Combine(dir, "snap.jpg");
            // A snapshot that cannot be written is dropped; the stream goes on.
            conn.SaveSnapshot(Path.Combine(dir, "missing", "snap.jpg"));
            int frames = observer.Frames.Count;
            Cameras.WaitFor(() => observer.Frames.Count > frames + 2, 5000, "frames after a failed snapshot");
            conn.SaveSnapshot(file);
            Cameras.WaitFor(() => File.Exists(file) && new FileInfo(file).Length > 0, 5000, "snapshot written");
            Assert.Equal(0, observer.Count("disconnect"));
            conn.Disconnect();
            byte[] jpeg = File.ReadAllBytes(file);
            // The file must hold the bare JPEG, with no multipart boundary text around it, and
            // decode to the camera's 480-pixel height.
            Assert.DoesNotContain("boundary", System.Text.Encoding.ASCII.GetString(jpeg));
            using (Image image = Image.FromStream(new MemoryStream(jpeg)))
            {
                Assert.Equal(480, image.Height);
            }
        }

        [Fact]
        public void RecordingWritesAWholeAvi()
        {
            Observer observer = new Observer();
            AiBallConnection conn = Open(new AiBallEngine(), "127.0.0.3", observer);
            string file = Path.Combine(Cameras.TempDir(), "rec.avi");
            // StartRecording reports success by its return value, and the status must switch to
            // Recording at once.
            Assert.True(conn.StartRecording(file));
            Assert.Equal(ConnectionStatus.Recording, conn.Status);
            Cameras.WaitFor(() => observer.Progress.Count >= 20, 8000, "record progress");
            conn.StopRecording();
            Assert.Equal(ConnectionStatus.Streaming, conn.Status);
            conn.Disconnect();
            Assert.True(observer.Progress.Last() > observer.Progress.First());

            Avi avi = new Avi(file);
            int frames = avi.Count("00db");
            Assert.True(frames >= 10);
            // With avih first in the header list, offset 32 is microseconds per frame, 48 the
            // total frames and 140 the video stream header's length; both counts must equal the
            // 00db chunks.
            Assert.Equal(frames, avi.Int(48));
            Assert.Equal(frames, avi.Int(140));
            // The field at 400 must equal 505 times the 01wb chunk count, that is 505 samples for
            // each audio chunk.
            Assert.Equal(505 * avi.Count("01wb"), avi.Int(400));
            // About 8 frames a second, so near 125000 microseconds a frame.
            Assert.InRange(avi.Int(32), 60000, 250000);
            // Read as thousandths of a frame a second, the video rate at 132 must match the frame
            // time: 125000 µs gives 8, so a rate near 8000.
            Assert.Equal(1000000.0 / avi.Int(32), avi.Int(132) / 1000.0, 1);
        }

        [Fact]
        public void RecordingStartsOnlyOnAStreamIntoAFileThatCanBeMade()
        {
            Observer observer = new Observer();
            AiBallConnection conn = new AiBallEngine().AddAiBallConnection("127.0.0.4");
            string dir = Cameras.TempDir();
            // Before Connect there is no stream, so StartRecording must refuse and leave no
            // early.avi behind.
            Assert.False(conn.StartRecording(Path.Combine(dir, "early.avi")));
            conn.AddObserver(observer);
            conn.Connect();
            Cameras.WaitFor(() => observer.Count("success") == 1, 5000, "connected after the early start");
            // A path in a folder that does not exist must be refused while the status stays
            // Streaming.
            Assert.False(conn.StartRecording(Path.Combine(dir, "missing", "rec.avi")));
            Assert.Equal(ConnectionStatus.Streaming, conn.Status);
            Assert.False(File.Exists(Path.Combine(dir, "early.avi")));
            conn.Disconnect();
        }

        [Fact]
        public void RecordingThatCannotBeWrittenStopsAndTheStreamGoesOn()
        {
            Observer observer = new Observer();
            AiBallConnection conn = Open(new AiBallEngine(), "127.0.0.4", observer);
            // /dev/full opens but fails every write for lack of space, so the recording starts,
            // then must stop on its own without dropping the connection.
            Assert.True(conn.StartRecording("/dev/full"));
            Cameras.WaitFor(() => conn.Status == ConnectionStatus.Streaming, 5000, "recording stopped");
            int frames = observer.Frames.Count;
            Cameras.WaitFor(() => observer.Frames.Count > frames + 2, 5000, "frames after the failed recording");
            Assert.Equal(0, observer.Count("disconnect"));
            conn.Disconnect();
        }

        [Fact]
        public void CommandsReachTheCamera()
        {
            AiBallConnection conn = new AiBallEngine().AddAiBallConnection("127.0.0.4");
            int brightness = _cameras[4].Brightness, contrast = _cameras[4].Contrast;
            // No Connect and no waits: each command must have reached the camera when its call
            // returns, and counts are compared with values read first because the shared cameras
            // keep them between tests; two ups and one down give brightness + 1.
            conn.BrightnessUp();
            conn.BrightnessUp();
            conn.BrightnessDown();
            conn.ContrastDown();
            Assert.Equal(brightness + 1, _cameras[4].Brightness);
            Assert.Equal(contrast - 1, _cameras[4].Contrast);
            conn.ContrastUp();
            Assert.Equal(contrast, _cameras[4].Contrast);
        }

        [Fact]
        public void SearchFindsEveryRunningCamera()
        {
            string[] found = new AiBallEngine().SearchForAiBalls(3000);
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2", "127.0.0.3", "127.0.0.4", "127.0.0.5" }, found.OrderBy(ip => ip).ToArray());
        }

        [Fact]
        public void RemovingAConnectionStopsItsRecordingAndDisconnects()
        {
            AiBallEngine engine = new AiBallEngine();
            Observer observer = new Observer();
            AiBallConnection conn = Open(engine, "127.0.0.5", observer);
            // A second connection stays in the engine so the removal can be shown to drop only
            // 127.0.0.5.
            engine.AddAiBallConnection("127.0.0.4");
            string file = Path.Combine(Cameras.TempDir(), "removed.avi");
            conn.StartRecording(file);
            Cameras.WaitFor(() => observer.Progress.Count >= 4, 5000, "recording");

            Assert.True(engine.RemoveAiBallConnection("127.0.0.5"));
            Assert.Equal(new[] { "127.0.0.4" }, engine.AllConnections.Select(c => c.IP).ToArray());
            Cameras.WaitFor(() => observer.Count("disconnect") == 1, 5000, "disconnected");
            Assert.True(new Avi(file).Count("00db") > 0);
            Assert.False(engine.RemoveAiBallConnection("127.0.0.5"));
        }
    }
}
