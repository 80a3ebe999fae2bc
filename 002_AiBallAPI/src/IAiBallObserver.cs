namespace AiBallAPI
{
    /// <summary>
    /// Interface that needs to be implemented to listen to AiBallConnection events
    /// </summary>
    public interface IAiBallObserver
    {
        /// <summary>
        /// Called whenever the connection to the aiBall device couldn't be established
        /// </summary>
        /// <param name="conn">AiBall connection</param>
        void OnConnectionError(AiBallConnection conn);

        /// <summary>
        /// Called whenever the connection to the aiBall device has been established.
        /// </summary>
        /// <param name="conn">AiBall connection</param>
        void OnConnectionSuccessful(AiBallConnection conn);

        /// <summary>
        /// Called whenever a new image (jpeg) is streamed by the aiBall device.
        /// </summary>
        /// <param name="conn">AiBall connection</param>
        /// <param name="frame">Jpeg image as raw array of bytes</param>
        void OnFrame(AiBallConnection conn, byte[] frame);

        /// <summary>
        /// Called whenever a audio bytes (unsigned 16bit pcm 8kHz) is streamed by the aiBall device.
        /// </summary>
        /// <param name="conn">AiBall connection</param>
        /// <param name="pcm">Audio PCM data as raw array of bytes</param>
        void OnPCM(AiBallConnection conn, byte [] pcm);

        /// <summary>
        /// Raised once when the worker ends, whether after an error, end of stream or Disconnect.
        /// </summary>
        void OnDisconnect(AiBallConnection conn);

        /// <summary>
        /// bytesWritten is the recorder's current file size, raised after every frame and audio
        /// chunk during recording.
        /// </summary>
        void OnRecordProgress(AiBallConnection conn, int bytesWritten);
    }
}
