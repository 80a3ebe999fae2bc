/*
 * Holds the shared settings for talking to an AiBall as static read-only fields. These cover the
 * request paths for contrast, brightness and the video stream, the multipart boundary, buffer
 * counts and sizes, the discovery ports and query text, and connection and read timeouts in
 * milliseconds.
 */
using System;
namespace AiBallAPI
{
    class GlobalConfig
    {
        /* Commands on AiBall */
        public static readonly string AIBALL_URL_CONTRAST_PLUS = "/?action=command&command=contrast_plus";
        public static readonly string AIBALL_URL_CONTRAST_MINUS = "/?action=command&command=contrast_minus";
        public static readonly string AIBALL_URL_BRIGHTNESS_PLUS = "/?action=command&command=brightness_plus";
        public static readonly string AIBALL_URL_BRIGHTNESS_MINUS = "/?action=command&command=brightness_minus";

        public static readonly string AIBALL_GET_REQUEST = "/?action=appletvastream";
        /// <summary>
        /// Begins with "--", the same prefix StreamSplit looks for, so it can be passed whole to
        /// StreamSplit.readToBoundary.
        /// </summary>
        public static readonly string BOUNDARY_STRING = "--boundarydonotcross";

        /* Setting */
        public static readonly int MAX_IMAGE_BUF_NUMBER = 2;
        public static readonly int MAX_IMAGE_BUF_LEN = 65536;
        public static readonly int MAX_AUDIO_BUF_NUMBER = 2;
        public static readonly int MAX_AUDIO_BUF_LEN = 1010;

        public static readonly int DEFAULT_MAX_RECORD_SIZE = 50;

        public static readonly int AIBALL_QUERY_PORT = 10000;
        /// <summary>
        /// Where the query is sent: the broadcast address unless AIBALL_QUERY_ADDRESS names
        /// another.
        /// </summary>
        public static readonly string AIBALL_QUERY_ADDRESS =
            Environment.GetEnvironmentVariable("AIBALL_QUERY_ADDRESS") ?? "255.255.255.255";
        public static readonly int AIBALL_QUERY_RESPONSE_PORT = 10001;

        public static readonly string AIBALL_QUERY_REQUEST_STRING =
            "AI-BALL QUERY   *               ";

        public static readonly int AIBALL_CONNECTION_TIMEOUT_MS = 3000;
        public static readonly int AIBALL_READ_TIMEOUT_MS = 3000;
    }
}
