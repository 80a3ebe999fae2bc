using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.IO;

namespace AiBallAPI
{
    internal static class StaticExtension {
        /// <summary>
        /// Copies length elements from index; throws if the range exceeds the array.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }  
    }

    /// <summary>
    /// This class connects to a specific aiBall device and captures its data.
    /// </summary>
    public class AiBallConnection
    {
        /// <summary>
        /// IP Address of the aiBall this connection is meant for
        /// </summary>
        private String _ip;
        
        /// <summary>
        /// The current connection status
        /// </summary>
        private ConnectionStatus _status;

        /// <summary>
        /// Only stores the address; Connect starts the stream.
        /// </summary>
        public AiBallConnection(string ip)
        {
            _ip = ip;
            _status = ConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Thread used for data acquisition
        /// </summary>
        private Thread _clientThread;

        /// <summary>
        /// While true, the agent keeps reading data from the aiBall.
        /// </summary>
        private bool _collecting;
        
        /// <summary>
        /// If true, the current connection will be terminated
        /// </summary>
        private bool _isDefunct;
        
        /// <summary>
        /// List of observers on the current connection events
        /// </summary>
        private List<IAiBallObserver> _observers = new List<IAiBallObserver>();

        //FPS counter
        private int _imgidx;
        /// <summary>
        /// Holds only the millisecond part (0..999) of the clock, so it is not a full timestamp.
        /// </summary>
        private int _startTime;

        int _resolutionJpeg = 0;
        int _resetFlag = 0;

        int _resetAudioBufferCount = 0;

        int _imgCurrentIndex = 0;

        private AviRecord _aviRecord;

        /// <summary>
        /// Held while the recorder is stopped or written, so a stop from another thread never
        /// closes the file under a write.
        /// </summary>
        private readonly object _recordLock = new object();

        private Uri StreamingURL
        {
			get { return new Uri("http://" + IP + GlobalConfig.AIBALL_GET_REQUEST); }
        }

        public string IP
        {
            get { return _ip; }
        }

        /// <summary>
        /// The current connection status
        /// </summary>
        public ConnectionStatus Status
        {
            get { return _status; }
        }


       /// <summary>
       /// Starts recording in AVI format
       /// </summary>
       /// <param name="filename">Filename</param>
       /// <returns>True if it worked, false otherwise</returns>
        public bool StartRecording(String filename)
        {
            // Only a streaming connection records: starting again while recording is refused so the
            // open file is not reinitialised, and before the first frame Connect and its success
            // report still need the status as it is.
            if (_status != ConnectionStatus.Streaming)
            {
                return false;
            }

            if (_aviRecord == null)
            {
                _aviRecord = new AviRecord();
            }
            // The recorder instance is reused across recordings and reinitialised with each file.
            try
            {
                _aviRecord.init(filename);
            }
            catch (Exception)
            {
                // The file could not be created.
                return false;
            }
            _status = ConnectionStatus.Recording;
            return true;
        }

        /// <summary>
        /// Stops the AVI recording
        /// </summary>
        public void StopRecording()
        {
            // Status returns to Streaming so later frames are no longer written to the file.
            lock (_recordLock)
            {
                if (_status == ConnectionStatus.Recording)
                {
                    _aviRecord.Close();
                    _status = ConnectionStatus.Streaming;
                }
            }
        }

        /// <summary>
        /// Connects to an aiBall. The connection needs to be explicitly established for ip addresses retrieved
        /// from an aiBall search. The connection process is executed asynchronously.
        /// </summary>
        public void Connect()
        {
            // A connection runs only one worker; calls in any other state are ignored.
            if (_status != ConnectionStatus.Disconnected)
            {
                return;
            }
            _status = ConnectionStatus.Connecting;
            _isDefunct = false;
            _clientThread = new Thread(ClientWorker);
            _clientThread.Start();
        }

        /// <summary>
        /// Main background processor for the aiBall data acquisition
        /// </summary>
        private void ClientWorker()
        {
            BinaryReader imgstream = null;
            try
            {
                StreamSplit split = null;

                HttpWebRequest http = (HttpWebRequest)(WebRequest.CreateDefault(StreamingURL));

                http.Timeout = GlobalConfig.AIBALL_CONNECTION_TIMEOUT_MS;
                http.ReadWriteTimeout = GlobalConfig.AIBALL_READ_TIMEOUT_MS;
                HttpWebResponse response = (HttpWebResponse)http.GetResponse();

                string contentType = response.GetResponseHeader("content-type");
                // Buffered, since the splitter reads one byte at a time.
                imgstream = new BinaryReader(new BufferedStream(response.GetResponseStream()));
                split = new StreamSplit(imgstream);

                _collecting = true;

                // The boundary parameter is stripped from the content type and prefixed with the
                // marker the splitter expects; surrounding quotes are removed.
                int markIdx = contentType.IndexOf("boundary=");
                string boundary = StreamSplit.BOUNDARY_MARKER_PREFIX;
                if (markIdx != -1)
                {
                    // 9 is the length of "boundary=".
                    boundary = contentType.Substring(markIdx + 9);
                    contentType = contentType.Substring(0, markIdx);
                    if (boundary.StartsWith("\"") && boundary.EndsWith("\"") && boundary.Length >= 2)
                    {
                        boundary = boundary.Substring(1, boundary.Length - 2);
                    }
                    if (!boundary.StartsWith(StreamSplit.BOUNDARY_MARKER_PREFIX))
                    {
                        boundary = StreamSplit.BOUNDARY_MARKER_PREFIX + boundary;
                    }
                }

                if (contentType.StartsWith("multipart/x-mixed-replace"))
                {
                    // Skips the preamble so the loop starts at a part header.
                    split.skipToBoundary(boundary);
                }

                // Disconnect only sets _isDefunct; it takes effect once the current part is read
                // or the read times out.
                while (!_isDefunct)
                {
                    if (_collecting)
                    {
                        // we're at the start of a new segment, read its headers
                        if (boundary != null)
                        {
                            Dictionary<string, string> headers = split.readHeaders();
                            if (split.isAtStreamEnd())
                            {
                                // at end of stream - we're probably done, so get out of here
                                break;
                            }
                            // A part without a content-type header throws KeyNotFoundException;
                            // any exception ends the worker.
                            contentType = headers["content-type"];
                            if (contentType == null)
                            {
                                throw new Exception("No part content type");
                            }
                        }

                        if (contentType.StartsWith("multipart/x-mixed-replace"))
                        {
                            // this is a weird type
                            markIdx = contentType.IndexOf("boundary=");
                            boundary = contentType.Substring(markIdx + 9);
                            if (!boundary.StartsWith(StreamSplit.BOUNDARY_MARKER_PREFIX))
                            {
                                boundary = StreamSplit.BOUNDARY_MARKER_PREFIX + boundary;
                            }
                            split.skipToBoundary(boundary);
                        }
                        else
                        {
                            // this should be an image, read until the boundary
                            byte[] img = split.readToBoundary(boundary);
                            if (img.Length == 0)
                            {
                                // done!
                                break;
                            }
                            // The frame counter starts after the first IMG_FLUFF_FACTOR frames so
                            // start-up frames are excluded.
                            if (_imgidx > IMG_FLUFF_FACTOR)
                            {
                                if (_startTime == 0)
                                {
                                    _startTime = DateTime.Now.Millisecond;
                                }
                            }

                            // Part header: byte 0 reset flag, bytes 1..4 audio length
                            // (big-endian), 5..8 frame index, 9 flags, 10 audio buffer reset
                            // count.
                            _resetFlag = img[0];
                            int imgsize = Util.byteArrayToInt_MSB(img, 1);

                            // get image count for AVI recording
                            _imgCurrentIndex = Util.byteArrayToInt_MSB(img, 5);
                            int imgFlags = img[9]; // not currently used
                            _resetAudioBufferCount = img[10];

                            sbyte[] audio = null;
                            if (imgsize > 0)
                            {
                                // Audio is copied to sbyte so the decoder's sign-extending
                                // arithmetic applies.
                                sbyte[] adpcm = new sbyte[imgsize];

                                System.Buffer.BlockCopy(img, 11, adpcm, 0, imgsize);

                                // Audio is handed on before its frame, so listeners get the sound
                                // ahead of the image in each part.
                                audio = ADPCMDecoder.decode(adpcm);
                                updateAudio(audio);

                                // if you have an image, with audio
                                int newImgSize = img.Length - (11 + imgsize);
                                byte[] newImg = new byte[newImgSize];
                                System.Array.Copy(img, (11 + imgsize), newImg, 0, newImg.Length);

                                updateImage(newImg);
                            }
                            else
                            {
                                // if you don't have an audio stream
                                int newImgSize = img.Length - 11;
                                byte[] newImg = new byte[newImgSize];

                                System.Array.Copy(img, 11, newImg, 0, newImg.Length);
                                updateImage(newImg);
                            }

                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // A worker that fails before the first frame could not reach the camera.
                if (_status == ConnectionStatus.Connecting)
                {
                    foreach (IAiBallObserver o in _observers.ToArray())
                    {
                        o.OnConnectionError(this);
                    }
                }
            }
            finally
            {
                try
                {
                    // imgstream is null if the request failed; the throw this causes is swallowed.
                    imgstream.Close();
                }
                catch (Exception e2) { }
                // Closes an open recording so the file is finalised before listeners learn of the
                // disconnect.
                if (_status == ConnectionStatus.Recording)
                {
                    StopRecording();
                }
                
                _status = ConnectionStatus.Disconnected;
                foreach (IAiBallObserver o in _observers.ToArray())
                {
                    o.OnDisconnect(this);
                }
            }
        }

        /// <summary>
        /// Called whenever a new image has been acquired
        /// </summary>
        /// <param name="img">image byte data</param>
        private void updateImage(byte[] img)
        {
            // The first frame, not the HTTP response, marks a successful connection.
            if (_status == ConnectionStatus.Connecting)
            {
                _status = ConnectionStatus.Streaming;
                foreach (IAiBallObserver o in _observers.ToArray())
                {
                    o.OnConnectionSuccessful(this);
                }
            }

            // An exception from any observer stops delivery of this frame to the remaining
            // observers.
            try
            {
                WriteToRecording(() => _aviRecord.getImage(img, _imgCurrentIndex));
                _imgidx++;
                foreach (IAiBallObserver o in _observers.ToArray())
                {
                    o.OnFrame(this, img);
                    if (_status == ConnectionStatus.Recording)
                    {
                        o.OnRecordProgress(this, (int)_aviRecord.getCurrentRecordSize());
                    }

                }
            }
            catch (Exception e) { }

            // The snapshot is written from the worker thread with the next JPEG, replacing any
            // existing file. One that cannot be written is dropped, and the stream goes on.
            if (_snapshotFlag)
            {
                _snapshotFlag = false;
                try
                {
                    using (FileStream fs = new FileStream(_snapshotFile, FileMode.Create))
                    {
                        using (BinaryWriter w = new BinaryWriter(fs))
                        {
                            w.Write(img);
                            w.Close();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Hands the data to the recorder while recording. A recording that can no longer be
        /// written is closed with what it holds, and the status returns to Streaming.
        /// </summary>
        private void WriteToRecording(Action write)
        {
            lock (_recordLock)
            {
                if (_status == ConnectionStatus.Recording)
                {
                    try
                    {
                        write();
                    }
                    catch (Exception)
                    {
                        StopRecording();
                    }
                }
            }
        }

        /// <summary>
        /// Called whenever a small audio chunk is acquired
        /// </summary>
        /// <param name="pcm">PCM data</param>
        private void updateAudio(sbyte[] pcm)
        {
            // Listeners get a byte copy; the recorder receives the sbyte data.
            byte[] bytePcm = new byte[pcm.Length];
            System.Buffer.BlockCopy(pcm, 0, bytePcm, 0, pcm.Length);
            WriteToRecording(() => _aviRecord.getAudio(pcm, _resetAudioBufferCount));

            try
            {
                foreach (IAiBallObserver o in _observers.ToArray())
                {
                    o.OnPCM(this, bytePcm);
                    if (_status == ConnectionStatus.Recording)
                    {
                        o.OnRecordProgress(this, (int)_aviRecord.getCurrentRecordSize());
                    }

                }
            }
            catch (Exception e) { }

        }

        /// <summary>
        /// Disconnects from the current aiBall
        /// </summary>
        public void Disconnect()
        {
            // Only signals the worker; status becomes Disconnected when the worker exits.
            if (_status != ConnectionStatus.Disconnected)
            {
                _isDefunct = true;
            }
        }

        /// <summary>
        /// Adds a new observer
        /// </summary>
        /// <param name="observer"></param>
        public void AddObserver(IAiBallObserver observer)
        {
            // An observer is registered at most once.
            if (!_observers.Contains(observer))
            {
                _observers.Add(observer);
            }
        }

        /// <summary>
        /// Remove an observer
        /// </summary>
        /// <param name="observer"></param>
        public void RemoveObserver(IAiBallObserver observer)
        {
            if (_observers.Contains(observer))
            {
                _observers.Remove(observer);
            }
        }


        //////////// API ////////////
        public void ContrastUp()
        {
            PageRequest(GlobalConfig.AIBALL_URL_CONTRAST_PLUS);
        }

        public void ContrastDown()
        {
            PageRequest(GlobalConfig.AIBALL_URL_CONTRAST_MINUS);
        }

        public void BrightnessUp()
        {
            PageRequest(GlobalConfig.AIBALL_URL_BRIGHTNESS_PLUS);
        }

        public void BrightnessDown()
        {
            PageRequest(GlobalConfig.AIBALL_URL_BRIGHTNESS_MINUS);
        }

        private WebClient _client;
        /// <summary>
        /// The request is synchronous and blocks the caller until the camera replies.
        /// </summary>
        private void PageRequest(string url)
        {
            if (_client == null)
            {
                _client = new WebClient();
            }
            _client.DownloadString("http://" + IP + url);
        }

        //// SnapShot
        private volatile bool _snapshotFlag;
        private String _snapshotFile;

        /// <summary>
        /// Takes effect on the next received frame; a later call before then replaces the file
        /// name.
        /// </summary>
        public void SaveSnapshot(String file)
        {
            // The name is set first, so the worker never sees the flag without it.
            _snapshotFile = file;
            _snapshotFlag = true;
        }

        /* FIELDS */
        private static readonly int IMG_FLUFF_FACTOR = 1;
    }
}
