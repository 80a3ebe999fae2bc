/*
 * Parses a recorded AVI once, failing the test through xUnit asserts if its RIFF sizes, the movi
 * list or the idx1 index disagree, and keeps each index entry's tag so Count and Int can answer
 * the tests' questions.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace AiBall.Tests
{
    /// <summary>
    /// Reads back what the tests need of a recorded AVI file.
    /// </summary>
    public sealed class Avi
    {
        public readonly byte[] Bytes;
        public readonly List<string> IndexTags = new List<string>();

        public Avi(string file)
        {
            Bytes = File.ReadAllBytes(file);
            Assert.Equal("RIFF", Tag(0));
            Assert.Equal(Bytes.Length - 8, Int(4));
            Assert.Equal("AVI ", Tag(8));
            Assert.Equal("movi", Tag(0x2f8));
            // The movi list's size sits at 0x2f4 and counts from the movi tag, so the sum points
            // at idx1, which must run exactly to the end of the file.
            int idx1 = 0x2f8 + Int(0x2f4);
            Assert.Equal("idx1", Tag(idx1));
            Assert.Equal(Bytes.Length, idx1 + 8 + Int(idx1 + 4));
            for (int entry = idx1 + 8; entry < Bytes.Length; entry += 16)
            {
                string tag = Tag(entry);
                Assert.Equal(0, Int(entry + 8) % 2);
                // Entry offsets count from the movi tag: offset 4 names the chunk at 0x2fc, whose
                // tag and size must match the entry's.
                Assert.Equal(tag, Tag(0x2f8 + Int(entry + 8)));
                Assert.Equal(Int(entry + 12), Int(0x2f8 + Int(entry + 8) + 4));
                IndexTags.Add(tag);
            }
        }

        public int Int(int offset)
        {
            return Bytes[offset] | Bytes[offset + 1] << 8 | Bytes[offset + 2] << 16 | Bytes[offset + 3] << 24;
        }

        public string Tag(int offset)
        {
            return Encoding.ASCII.GetString(Bytes, offset, 4);
        }

        public int Count(string tag)
        {
            return IndexTags.FindAll(t => t == tag).Count;
        }
    }
}
