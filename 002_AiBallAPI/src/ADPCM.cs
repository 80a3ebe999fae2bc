/*
 * Holds the fixed tables the block decoder reads for each 4-bit code: step sizes, and how far each
 * code's magnitude moves the index into them.
 */
namespace AiBallAPI
{
    class ADPCM
    {
        public static int[] STEPINCREMENT = {
            8, 6, 4, 2, -1, -1, -1, -1, -1,-1,-1,-1,2,4,6,8
        };
        /// <summary>
        /// Indexed by magnitude 0-7: magnitudes 0-3 lower the step index by one, and 4-7 raise it
        /// by 2, 4, 6 or 8.
        /// </summary>
        public static int[] STEPINCREMENT_MAGNITUDE = {
            -1,-1,-1,-1,2,4,6,8
        };
        /// <summary>
        /// There are 89 rising entries, so the decoder clamps its index to 0-88.
        /// </summary>
        public static int[] STEPSIZE = {
            7, 8, 9, 10,   11, 12, 13, 14,   16, 17,
            19, 21, 23,   25, 28, 31,   34, 37, 41, 45,  
            50, 55, 60, 66,   73, 80, 88, 97, 107,118,
            130, 143, 157, 173, 190, 209, 230, 253, 279,307,
            337, 371, 408, 449, 494, 544, 598, 658, 724, 796,
            876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
            2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358,
            5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487,12635,13899,
            15289,16818,18500,20350,22385,24623,27086,29794, 32767
        };
    }
}
