/*
 * Turns a run of fixed-size ADPCM blocks into 16-bit little-endian PCM. decode cuts the input into
 * blocks and joins what decodeBlock returns for each. Every block holds a 4-byte header with the
 * first sample, the starting step index and one skipped byte, then packed 4-bit codes that each
 * adjust the previous sample.
 */
namespace AiBallAPI
{
    class ADPCMDecoder
    {
        public static int BLOCKSAMPLES = 505;
        public static int SAMPLERATE = 8000;
        /// <summary>
        /// This is 256 bytes: 4 header bytes plus 504 codes at two per byte. Each block yields 505
        /// samples, or 1010 output bytes.
        /// </summary>
        public static int BLOCKBYTES = (BLOCKSAMPLES-1) / 2 + 4;
        public static sbyte [] decodeBlock(sbyte[] adpcm, int offset) {
            sbyte[] pcm = new sbyte[BLOCKSAMPLES*2];
			int pcmOffset = 0;
			int adpcmOffset = offset;
			pcm[pcmOffset++] = adpcm[adpcmOffset++];
			pcm[pcmOffset++] = adpcm[adpcmOffset++];
            int lastsample = ((pcm[0] & 255) | (pcm[1] << 8));
            int stepTableIndex = adpcm[adpcmOffset++];
            adpcmOffset++;
            bool topNibble = false;
            for (int i = 1; i < BLOCKSAMPLES; i++)
            {
                int code;
                if (topNibble)
                {
                    // Moving the nibble to the top of the int and shifting back arithmetically
                    // sign-extends it, so nibble 0xA gives -6, whose low three bits are 2.
                    code = ((adpcm[adpcmOffset++] & 240) << 24 >> 28);
                    topNibble = false;
                }
                else
                {
                    // The offset is not advanced, so the next pass reads the high nibble of this
                    // same byte.
                    code = ((adpcm[adpcmOffset] & 15) << 28 >> 28);
                    topNibble = true;
                }
                //Generate new prediction error based on returned code
                int step = ADPCM.STEPSIZE[stepTableIndex];
                // The sum is step, step/2 and step/4 for each set bit, plus step/8. With step 16
                // and bits 5 this gives 16 + 4 + 2 = 22.
                int bits = code & 7; int diffq = 0;
                if ((bits & 4) != 0) diffq += step;
                step >>= 1;
                if ((bits & 2) != 0) diffq += step;
                step >>= 1;
                if ((bits & 1) != 0) diffq += step;
                step >>= 1;
                diffq += step;
                //Add or subtract magnitude of the prediction error
                if (bits != code)
                {
                    // Only a negative code, with its sign bit set, differs from its low three
                    // bits. Both directions are clamped to the 16-bit range.
                    lastsample -= diffq;
                    if (lastsample < -32768) lastsample = -32768;
                }
                else
                {
                    lastsample += diffq;
                    if (lastsample > 32767) lastsample = 32767;
                }
                stepTableIndex += ADPCM.STEPINCREMENT_MAGNITUDE[bits];
                if (stepTableIndex < 0) stepTableIndex = 0;
                else if (stepTableIndex >= ADPCM.STEPSIZE.Length) stepTableIndex = ADPCM.STEPSIZE.Length - 1;
                pcm[pcmOffset++] = ((sbyte)(lastsample & 0xFF));
                pcm[pcmOffset++] = ((sbyte)(lastsample >> 8 & 0xFF));
            }
            return pcm;
        }
        public static sbyte[] decode(sbyte[] adpcm) {
            // Integer division drops a trailing partial block, and input shorter than 256 bytes
            // gives an empty result.
            int blocks = adpcm.Length / BLOCKBYTES;
            sbyte[] pcm = new sbyte[blocks * BLOCKSAMPLES * 2];
            for (int i = 0; i < blocks; i++)
            {
                sbyte[] pcmb = ADPCMDecoder.decodeBlock(adpcm, i * BLOCKBYTES);
                for (int j = 0; j < pcmb.Length; j++) pcm[i * BLOCKSAMPLES * 2 + j] = pcmb[j];
            }
            return pcm;
        }
    }
}
