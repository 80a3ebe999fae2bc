/*
 * Byte-order helpers: big-endian conversion of 32-bit ints both ways, little-endian writes of ints
 * and shorts into a caller's buffer, and an array fill.
 */
namespace AiBallAPI
{
    class Util
    {
        public static byte[] intToByteArray_MSB(int value)
        {
            byte[] b = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                int offset = (4 - 1 - i) * 8;
                b[i] = (byte)((value >> offset) & 255);
            }
            return b;
        }
        /// <summary>
        /// Reads four bytes from offset with the most significant first, so 00 00 01 02 gives 258.
        /// A first byte of 0x80 or more makes the result negative.
        /// </summary>
        public static int byteArrayToInt_MSB(byte[] b, int offset)
        {
            int value = 0;
            for (int i = 0; i < 4; i++)
            {
                int shift = (4 - 1 - i) * 8;
                value += (b[i + offset] & 255) << shift;
            }
            return value;
        }
        /// <summary>
        /// Peels off bytes by division, lowest into buf[0], so 0x01020304 fills buf with 04 03 02
        /// 01. buf needs at least four elements.
        /// </summary>
        public static void intToByteArray_LSB(int value, byte[] buf)
        {
            buf[3] = ((byte)(value / 0x1000000));
            value %= 0x1000000;
            buf[2] = ((byte)(value / 65536));
            value %= 65536;
            buf[1] = ((byte)(value / 256));
            value %= 256;
            buf[0] = ((byte)value);
        }

        public static void shortToByteArray_LSB(short word, byte[] buf)
        {
            buf[1] = (byte)(word >> 8);
            buf[0] = (byte)(word & 0xFF);
        }

        /// <summary>
        /// Sets the first len elements. A len past the array's end throws.
        /// </summary>
        public static void memSet(byte[] arr, int len, byte value)
        {
            for (int i = 0; i < len; i++)
            {
                arr[i] = value;
            }
        }

    }
}
