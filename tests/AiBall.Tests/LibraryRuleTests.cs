/*
 * Checks the library's decoding and file rules directly, without a window, on inputs built by
 * hand. Block lays out one ADPCM block, and Samples reads the decoder's output back as 16-bit
 * values. Split wraps a string in a StreamSplit for the multipart tests. Record drives an
 * AviRecord through init, frames, audio and Close, then opens the written file with Avi so the
 * tests can check tags and numbers at fixed byte offsets.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AiBallAPI;
using Xunit;

namespace AiBall.Tests
{
    /// <summary>
    /// The rules the library's jobs rest on: ADPCM decoding, splitting the multipart stream and
    /// the AVI layout.
    /// </summary>
    [Collection("cameras")]
    public class LibraryRuleTests
    {
        /// <summary>
        /// Views the decoder's signed bytes as unsigned without copying them, since the runtime
        /// allows this cast between sbyte[] and byte[] through object. It then joins each byte pair
        /// low byte first, so the bytes E8 03 give 1000. An odd last byte is dropped.
        /// </summary>
        static short[] Samples(sbyte[] pcm)
        {
            byte[] bytes = (byte[])(object)pcm;
            return Enumerable.Range(0, bytes.Length / 2).Select(i => (short)(bytes[2 * i] | bytes[2 * i + 1] << 8)).ToArray();
        }

        /// <summary>
        /// Lays out one 256-byte block: the first sample little-endian in bytes 0 and 1, the step
        /// index in byte 2, byte 3 left zero, and the 4-bit codes from byte 4 on. Codes not given
        /// stay 0. The 252 code bytes give 504 samples, and the header sample makes the 505 the
        /// tests expect.
        /// </summary>
        static sbyte[] Block(int first, int index, params byte[] codes)
        {
            sbyte[] block = new sbyte[256];
            block[0] = (sbyte)(first & 0xFF);
            block[1] = (sbyte)(first >> 8);
            block[2] = (sbyte)index;
            for (int i = 0; i < codes.Length; i++) block[4 + i] = (sbyte)codes[i];
            return block;
        }

        [Fact]
        public void AdpcmDecodesLowNibbleFirstWithSignAndStepChanges()
        {
            // 0xF7: +7 then -7; 0x08: the negative zero code, then 0.
            short[] samples = Samples(ADPCMDecoder.decodeBlock(Block(1000, 0, 0xF7, 0x08), 0));
            Assert.Equal(505, samples.Length);
            // Traced with the standard IMA step table. Index 0 has step 7, so code 7 adds 0+7+3+1
            // = 11 (1011) and moves the index to 8 (step 16). Code F subtracts 2+16+8+4 = 30 (981)
            // and moves to index 16 (step 34). Code 8 subtracts only 34>>3 = 4 (977) and drops to
            // index 15 (step 31). Code 0 adds 31>>3 = 3 (980).
            Assert.Equal(new short[] { 1000, 1011, 981, 977, 980 }, samples.Take(5).ToArray());
        }

        [Fact]
        public void AdpcmClampsSamplesAndStepIndex()
        {
            // At index 88 the step is the table's largest, 32767, so code 7 overshoots and the
            // sample stops at 32767. The index, already at the top, stays there for the next code.
            // Code F does the same downward and stops at -32768.
            Assert.Equal(new short[] { 32000, 32767, 32767 }, Samples(ADPCMDecoder.decodeBlock(Block(32000, 88, 0x77), 0)).Take(3).ToArray());
            Assert.Equal(new short[] { -32000, -32768, -32768 }, Samples(ADPCMDecoder.decodeBlock(Block(-32000, 88, 0xFF), 0)).Take(3).ToArray());
            // Index 0 stays 0 on small codes, so the step stays 7 and 7 >> 3 adds nothing.
            Assert.All(Samples(ADPCMDecoder.decodeBlock(Block(5, 0), 0)), s => Assert.Equal(5, s));
        }

        [Fact]
        public void AdpcmDropsATrailingPartBlock()
        {
            // Two whole blocks and a 100-byte remainder decode to 1010 samples, with the remainder
            // dropped. The first block is all zero and the second starts with -7, so that header
            // sample lands at index 505.
            sbyte[] adpcm = new sbyte[2 * 256 + 100];
            Block(-7, 0).CopyTo(adpcm, 256);
            short[] samples = Samples(ADPCMDecoder.decode(adpcm));
            Assert.Equal(2 * 505, samples.Length);
            Assert.Equal(-7, samples[505]);
        }

        static StreamSplit Split(string text)
        {
            return new StreamSplit(new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes(text))));
        }

        [Fact]
        public void SplitReadsHeadersAndPartsUpToTheBoundary()
        {
            // The body holds "--" and line breaks but not the whole boundary, so it must come back
            // intact. The header value " 6 " comes back trimmed, and both headers are found under
            // lower-case names.
            StreamSplit split = Split("preamble\r\n--boundarydonotcross\r\n\r\nContent-Type: image/jpeg\r\nContent-Length:  6 \r\n\r\nA--B\r\nC\r\n--boundarydonotcross\r\n");
            split.skipToBoundary("--boundarydonotcross");
            Dictionary<string, string> headers = split.readHeaders();
            Assert.Equal("image/jpeg", headers["content-type"]);
            Assert.Equal("6", headers["content-length"]);
            Assert.Equal("A--B\r\nC\r\n", Encoding.ASCII.GetString(split.readToBoundary("--boundarydonotcross")));
            // The boundary after the part is an ordinary one, not the closing "--" form, so the
            // stream has not ended.
            Assert.False(split.isAtStreamEnd());
        }

        [Fact]
        public void SplitStopsAtTheClosingBoundaryAndAtTheStreamEnd()
        {
            // A boundary followed by "--" ends the stream. Text that is cut off before any
            // boundary is returned whole and also counts as the end.
            StreamSplit split = Split("last\r\n--boundarydonotcross--\r\n");
            Assert.Equal("last\r\n", Encoding.ASCII.GetString(split.readToBoundary("--boundarydonotcross")));
            Assert.True(split.isAtStreamEnd());

            split = Split("cut off");
            Assert.Equal("cut off", Encoding.ASCII.GetString(split.readToBoundary("--boundarydonotcross")));
            Assert.True(split.isAtStreamEnd());
        }

        /// <summary>
        /// Each frame is a minimal JPEG, with start and end markers around three bytes, tagged with
        /// its frame index. The frames are written 125 ms apart so the header timing comes to about
        /// 8 frames a second. Audio buffers follow the frames, and Close must come before Avi reads
        /// the file, since the header counts are checked only after it.
        /// </summary>
        static Avi Record(int[] frameIndexes, params int[] audioLengths)
        {
            string file = Path.Combine(Cameras.TempDir(), "layout.avi");
            AviRecord record = new AviRecord();
            record.init(file);
            foreach (int index in frameIndexes)
            {
                record.getImage(new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 }, index);
                Thread.Sleep(125);
            }
            foreach (int length in audioLengths) record.getAudio(new sbyte[length], 0);
            record.Close();
            return new Avi(file);
        }

        [Fact]
        public void AviHeaderIsPatchedOnClose()
        {
            // 2030 bytes of 16-bit sound are 1015 samples, expected as three 01wb chunks of 505,
            // 505 and 5 samples. The offsets follow the AVI layout: hdrl sits at 20 with its list
            // size at 16. The main header holds microseconds per frame at 32 and total frames at
            // 48. The video stream header holds its rate at 132 and its length at 140, and the
            // audio strl at 356 holds its length at 400.
            Avi avi = Record(new[] { 1, 2, 3, 4 }, 2 * 1010 + 10);
            Assert.Equal("hdrl", avi.Tag(20));
            Assert.Equal(0x254, avi.Int(16));
            Assert.Equal("strl", avi.Tag(356));
            Assert.Equal(new[] { "00db", "00db", "00db", "00db", "01wb", "01wb", "01wb" }, avi.IndexTags);
            Assert.Equal(4, avi.Int(48));
            Assert.Equal(4, avi.Int(140));
            Assert.Equal(505 + 505 + 5, avi.Int(400));
            // Four frames over about half a second: near 8 fps, 125000 microseconds a frame.
            Assert.InRange(avi.Int(32), 115000, 200000);
            Assert.InRange(avi.Int(132), 5000, 8700);
        }

        [Theory]
        [InlineData(new[] { 5, 8 }, 4)]
        [InlineData(new[] { 9998, 1 }, 4)]
        [InlineData(new[] { 7, 7 }, 2)]
        public void RecorderFillsSkippedFramesByIndex(int[] frameIndexes, int frames)
        {
            // Indexes 5 then 8 fill in 6 and 7, giving four frames. Indexes 9998 then 1 also
            // expect four, so an index after 9998 counts forward across a wrap rather than back. A
            // repeated 7 still writes its frame, giving two.
            Assert.Equal(frames, Record(frameIndexes).Count("00db"));
        }
    }
}
