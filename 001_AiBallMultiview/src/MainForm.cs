using System;
using AiBallAPI;

namespace AiBallMultiview
{
    /// <summary>
    /// One tile of the four-way view. It observes its own connection and keeps the newest frame
    /// for the form's timer to draw. Callbacks from an earlier connection are ignored.
    /// </summary>
    public class MainForm : IAiBallObserver
    {
        private readonly object _lock = new object();
        private AiBallConnection _conn;

        /// <summary>
        /// The newest JPEG frame of the tile's connection; null until one arrives.
        /// </summary>
        public byte[] bData { get; private set; }

        /// <summary>
        /// True from connect until that connection ends.
        /// </summary>
        public bool IsConnected { get; private set; }

        public void connect(String ip)
        {
            AiBallConnection conn = new AiBallConnection(ip);
            conn.AddObserver(this);
            lock (_lock)
            {
                disconnect();
                _conn = conn;
                IsConnected = true;
            }
            conn.Connect();
        }

        public void disconnect()
        {
            lock (_lock)
            {
                if (_conn != null)
                {
                    _conn.Disconnect();
                }
                _conn = null;
                bData = null;
                IsConnected = false;
            }
        }

        /// <summary>
        /// The address of the tile's connection, or null when it has none.
        /// </summary>
        public String alive()
        {
            AiBallConnection conn = _conn;
            return conn == null ? null : conn.IP;
        }

        public void OnFrame(AiBallConnection conn, byte[] frame)
        {
            lock (_lock)
            {
                if (conn == _conn)
                {
                    bData = frame;
                }
            }
        }

        public void OnDisconnect(AiBallConnection conn)
        {
            lock (_lock)
            {
                if (conn == _conn)
                {
                    IsConnected = false;
                }
            }
        }

        public void OnConnectionError(AiBallConnection conn)
        {
        }

        public void OnConnectionSuccessful(AiBallConnection conn)
        {
        }

        public void OnPCM(AiBallConnection conn, byte[] pcm)
        {
        }

        public void OnRecordProgress(AiBallConnection conn, int bytesWritten)
        {
        }
    }
}
