// A plain stand-in for the Wi-Fi camera, for machines that have none. It is not the camera's
// firmware: it serves no more than the library needs to run for real against it. Each camera
// listens on 127.0.0.n, streams multipart parts (an 11-byte header, IMA ADPCM audio of a steady
// tone, then a JPEG drawn on the spot), takes the brightness and contrast commands, and answers
// the UDP search query.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AiBallAPI;

namespace AiBallCamera
{
    public class Camera
    {
        public const int QueryPort = 10000;
        public const int ResponsePort = 10001;
        const int BlockSamples = 505;
        const int BlocksPerFrame = 2;
        // libgdiplus crashes when several threads draw text at once, so frames are drawn one at a time.
        static readonly object DrawLock = new object();

        public readonly int Number;
        public readonly IPAddress Address;
        public readonly int Port;
        public int Brightness;
        public int Contrast;

        TcpListener _listener;
        readonly List<TcpClient> _clients = new List<TcpClient>();
        int _frameIndex;
        long _sampleCount;

        public Camera(int number, int port)
        {
            Number = number;
            Address = IPAddress.Parse("127.0.0." + number);
            Port = port;
        }

        public bool Running
        {
            get { return _listener != null; }
        }

        public void Start()
        {
            _listener = new TcpListener(Address, Port);
            _listener.Start();
            TcpListener listener = _listener;
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and drops every open stream, as a camera that is switched off.
        /// </summary>
        public void Stop()
        {
            if (_listener == null) return;
            _listener.Stop();
            _listener = null;
            lock (_clients)
            {
                foreach (TcpClient c in _clients) c.Close();
                _clients.Clear();
            }
        }

        void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                string target = ReadRequestTarget(stream);
                string query = target.Contains("?") ? target.Substring(target.IndexOf('?') + 1) : "";
                Dictionary<string, string> args = new Dictionary<string, string>();
                foreach (string pair in query.Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0) args[pair.Substring(0, eq)] = pair.Substring(eq + 1);
                }
                string action, command;
                args.TryGetValue("action", out action);
                args.TryGetValue("command", out command);
                if (action == "appletvastream")
                {
                    Stream(stream);
                }
                else if (action == "command" && RunCommand(command))
                {
                    Reply(stream, "200 OK", "OK");
                }
                else
                {
                    Reply(stream, "404 Not Found", "Not Found");
                }
            }
            catch (Exception) { }
            finally
            {
                lock (_clients) _clients.Remove(client);
                client.Close();
            }
        }

        static string ReadRequestTarget(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                head.Append((char)b);
            }
            string[] requestLine = head.ToString().Split('\r')[0].Split(' ');
            return requestLine.Length > 1 ? requestLine[1] : "";
        }

        static void Reply(Stream stream, string status, string body)
        {
            byte[] bytes = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: "
                + body.Length + "\r\nConnection: close\r\n\r\n" + body);
            stream.Write(bytes, 0, bytes.Length);
        }

        bool RunCommand(string command)
        {
            switch (command)
            {
                case "brightness_plus": Brightness++; return true;
                case "brightness_minus": Brightness--; return true;
                case "contrast_plus": Contrast++; return true;
                case "contrast_minus": Contrast--; return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a part about 8 times a second until the client goes or the camera stops.
        /// </summary>
        void Stream(Stream stream)
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace;boundary=boundarydonotcross\r\n\r\n");
            stream.Write(head, 0, head.Length);
            Stopwatch clock = Stopwatch.StartNew();
            for (long n = 0; ; n++)
            {
                byte[] body = NextPart();
                byte[] partHead = Encoding.ASCII.GetBytes("--boundarydonotcross\r\nContent-Type: image/jpeg\r\nContent-Length: "
                    + body.Length + "\r\n\r\n");
                stream.Write(partHead, 0, partHead.Length);
                stream.Write(body, 0, body.Length);
                stream.Write(new byte[] { 13, 10 }, 0, 2);
                stream.Flush();
                long wait = (n + 1) * 125 - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
            }
        }

        /// <summary>
        /// One part's body: reset flag, audio length and frame index (big-endian), flags, audio
        /// reset count, then the ADPCM audio and the JPEG.
        /// </summary>
        byte[] NextPart()
        {
            MemoryStream part = new MemoryStream();
            byte[] audio = NextAudio();
            int index;
            lock (this)
            {
                index = _frameIndex;
                _frameIndex = (_frameIndex + 1) % 10000;
            }
            part.WriteByte(0);
            part.Write(BigEndian(audio.Length), 0, 4);
            part.Write(BigEndian(index), 0, 4);
            part.WriteByte(0);
            part.WriteByte(0);
            part.Write(audio, 0, audio.Length);
            byte[] jpeg = DrawFrame(index);
            part.Write(jpeg, 0, jpeg.Length);
            return part.ToArray();
        }

        static byte[] BigEndian(int value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        byte[] DrawFrame(int index)
        {
            lock (DrawLock)
            using (Bitmap bitmap = new Bitmap(640, 480))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 28))
            {
                int level = Math.Max(0, Math.Min(255, 96 + 16 * Brightness));
                g.Clear(Color.FromArgb(level, level, level));
                int ink = Math.Max(0, Math.Min(255, level + 96 + 16 * Contrast)) > 160 ? 0 : 255;
                using (Brush brush = new SolidBrush(Color.FromArgb(ink, ink, ink)))
                {
                    g.DrawString("CAM " + Number, font, brush, 10, 10);
                    g.DrawString("frame " + index, font, brush, 10, 60);
                    g.DrawString("brightness " + Brightness + "  contrast " + Contrast, font, brush, 10, 110);
                }
                MemoryStream jpeg = new MemoryStream();
                bitmap.Save(jpeg, ImageFormat.Jpeg);
                return jpeg.ToArray();
            }
        }

        /// <summary>
        /// The next 1010 samples of a 500 Hz tone at 8 kHz, as two 256-byte IMA ADPCM blocks.
        /// </summary>
        byte[] NextAudio()
        {
            byte[] audio = new byte[BlocksPerFrame * 256];
            for (int block = 0; block < BlocksPerFrame; block++)
            {
                short[] samples = new short[BlockSamples];
                for (int i = 0; i < BlockSamples; i++, _sampleCount++)
                {
                    samples[i] = (short)(8000 * Math.Sin(2 * Math.PI * 500 * _sampleCount / 8000.0));
                }
                EncodeBlock(samples, audio, block * 256);
            }
            return audio;
        }

        /// <summary>
        /// IMA ADPCM: the first sample and the step index in a 4-byte header, then 504 4-bit
        /// codes, low nibble first.
        /// </summary>
        static void EncodeBlock(short[] samples, byte[] output, int offset)
        {
            int predicted = samples[0];
            int index = 0;
            output[offset] = (byte)predicted;
            output[offset + 1] = (byte)(predicted >> 8);
            output[offset + 2] = (byte)index;
            output[offset + 3] = 0;
            for (int i = 1; i < samples.Length; i++)
            {
                int step = ADPCM.STEPSIZE[index];
                int diff = samples[i] - predicted;
                int code = 0;
                if (diff < 0)
                {
                    code = 8;
                    diff = -diff;
                }
                int change = step >> 3;
                if (diff >= step) { code |= 4; diff -= step; change += step; }
                step >>= 1;
                if (diff >= step) { code |= 2; diff -= step; change += step; }
                step >>= 1;
                if (diff >= step) { code |= 1; change += step; }
                predicted += (code & 8) != 0 ? -change : change;
                predicted = Math.Max(-32768, Math.Min(32767, predicted));
                index = Math.Max(0, Math.Min(88, index + ADPCM.STEPINCREMENT_MAGNITUDE[code & 7]));
                int at = offset + 4 + (i - 1) / 2;
                output[at] |= (byte)((i - 1) % 2 == 0 ? code : code << 4);
            }
        }
    }

    /// <summary>
    /// Answers the search query on UDP 127.0.0.1:10000 from each running camera's own address.
    /// </summary>
    public class CameraSearch
    {
        readonly UdpClient _socket;
        readonly IList<Camera> _cameras;

        public CameraSearch(IList<Camera> cameras)
        {
            _cameras = cameras;
            _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, Camera.QueryPort));
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _socket.Close();
        }

        void Listen()
        {
            try
            {
                while (true)
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    string query = Encoding.ASCII.GetString(_socket.Receive(ref sender));
                    if (!query.StartsWith("AI-BALL QUERY")) continue;
                    // A device on a network answers after a moment; the searcher listens by then.
                    Thread.Sleep(200);
                    foreach (Camera camera in _cameras)
                    {
                        if (!camera.Running) continue;
                        byte[] reply = Encoding.ASCII.GetBytes(("AI-BALL REPLY".PadRight(16) + "80").PadRight(24) + "CAM" + camera.Number);
                        using (UdpClient from = new UdpClient(new IPEndPoint(camera.Address, 0)))
                        {
                            from.Send(reply, reply.Length, new IPEndPoint(sender.Address, Camera.ResponsePort));
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }

    static class Program
    {
        /// <summary>
        /// AiBallCamera [cameras, default 1] [port, default 80]
        /// </summary>
        static void Main(string[] args)
        {
            int count = args.Length > 0 ? int.Parse(args[0]) : 1;
            int port = args.Length > 1 ? int.Parse(args[1]) : 80;
            List<Camera> cameras = new List<Camera>();
            for (int n = 1; n <= count; n++)
            {
                Camera camera = new Camera(n, port);
                camera.Start();
                cameras.Add(camera);
            }
            new CameraSearch(cameras);
            Console.WriteLine(count + " camera(s) on 127.0.0.1.." + cameras[count - 1].Address + " port " + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
