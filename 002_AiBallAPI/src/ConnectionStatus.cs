namespace AiBallAPI
{
    /// <summary>
    /// The current connection status of an AiBallConnection instance
    /// </summary>
    public enum ConnectionStatus
    {
        /** The aiBall device is not responding */
        Disconnected,
        /** Connecting to the aiBall device, but no image/audio is being produced */
        Connecting,
        /** The aiBall device is streaming image and audio  */
        Streaming,
        /** The aiBall device is streaming and at the same time saving the streamed data to an AVI file */
        Recording
        
    }
}
