/*
 * Splits a byte stream read through a BinaryReader into header blocks and bodies separated by
 * boundary lines. Every call reads from the same reader, so each one starts where the previous
 * call stopped. Headers go into dictionaries with lower-cased names. A shared flag records when
 * the final boundary or a failed read has been reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using AiBallAPI;

namespace AiBallAPI
{
    class StreamSplit
    {
        public static readonly string BOUNDARY_MARKER_PREFIX = "--";
        /// <summary>
        /// A boundary line followed by this same "--" marks the last part.
        /// </summary>
        public static readonly string BOUNDARY_MARKER_TERM = BOUNDARY_MARKER_PREFIX;

        protected BinaryReader m_dis;
        private bool m_streamEnd;

        public StreamSplit(BinaryReader dis)
        {
            m_dis = dis;
            m_streamEnd = false;
        }

        /// <summary>
        /// Reads raw bytes up to LF or CR and decodes them as UTF-8. After a CR, one more byte is
        /// read without being checked, which takes in the LF of a CRLF pair.
        /// </summary>
        public string ReadLine()
        {
            MemoryStream response = new MemoryStream();

            byte c = 0;
            while (true)
            {
                c = m_dis.ReadByte();
                if (c == 0x0A) break;
                if (c == 0x0D) {
                    m_dis.ReadByte();
                    break;
                }
                response.WriteByte(c);
            }

            return Encoding.UTF8.GetString(response.ToArray());
        }

        /// <summary>
        /// Blank lines before the first header are skipped. A blank line after at least one header
        /// ends the block.
        /// </summary>
        public Dictionary<string, string> readHeaders()
        {
            Dictionary<string, string> ht = new Dictionary<string, string>();
            string response;

            bool hadAtLeastOne = false;
            while (true)
            {
                response = ReadLine();
                if (response == null)
                {
                    m_streamEnd = true;
                    break;
                }
                if (response == "")
                {
                    if (hadAtLeastOne) break;
                    continue;
                }
                hadAtLeastOne = true;
                addPropValue(response, ht);
            }
            return ht;
        }

        /// <summary>
        /// Splits at the first colon and ignores lines that have none. For example,
        /// "Content-Length: 1234" becomes "content-length" → "1234". Dictionary.Add throws if the
        /// same name appears twice.
        /// </summary>
        protected static void addPropValue(string response, Dictionary<string, string> ht)
        {
            int seppos = response.IndexOf(":");
            if (seppos == -1) return;
            string prop = response.Substring(0, seppos);
            string val = response.Substring(seppos + 1).Trim();
            ht.Add(prop.ToLowerInvariant(), val);
        }

        /// <summary>
        /// Copies the response headers into a new dictionary with lower-cased keys.
        /// </summary>
        public static Dictionary<string, string> readHeaders(HttpWebResponse wr) 
        {
            Dictionary<string, string> dump = new Dictionary<string, string>();
            for (int i = 0; i < wr.Headers.Count; i++)
            {
                string key = wr.Headers.GetKey(i);
                string value = wr.Headers[key];
                dump.Add(key.ToLowerInvariant(), value);
            }
            return dump;
        }

        public void skipToBoundary(string boundary)
        {
            readToBoundary(boundary);
        }

        /// <summary>
        /// The returned data stops where the boundary starts, so it never contains the boundary
        /// line. It does keep the line break just before it.
        /// </summary>
        public byte[] readToBoundary(string boundary)
        {
            MemoryStream data = new MemoryStream();

            StringBuilder curLine = new StringBuilder();
            
            int curlinebegin = 0;
            int curpos = 0;
            int c;
            while (true)
            {
                try
                {
                    c = m_dis.ReadByte();
                }
                catch (Exception)
                {
                    // A failed read ends the part. curpos then equals the number of bytes written,
                    // so everything read so far is kept.
                    m_streamEnd = true;
                    break;
                }
                if (c == 0x0A || c==0x0D)
                {
                    string curLineString = curLine.ToString();
                    // Only the text from the first "--" onward is compared, so text before the
                    // boundary on the same line is cut off.
                    int boundarypos = curLineString.IndexOf(BOUNDARY_MARKER_PREFIX);
                    if (boundarypos != -1)
                    {
                        curLineString = curLine.ToString().Substring(boundarypos);
                        if (curLineString.StartsWith(boundary))
                        {
                            string tail = curLineString.Substring(boundary.Length);
                            // A final boundary, such as "--b--", sets the end flag.
                            if (tail.Equals(BOUNDARY_MARKER_TERM)) m_streamEnd = true;
                            curpos = curlinebegin + boundarypos;
                            break;
                        }
                    }
                    curLine = new StringBuilder();
                    // In a CRLF pair, the LF ends an empty line, and that line moves curlinebegin
                    // past the LF.
                    curlinebegin = curpos + 1;
                }
                else
                    curLine.Append((char)c);
                curpos++;

                data.WriteByte((byte)c);
            }
            data.SetLength(curpos);
            return data.ToArray();
        }

        public bool isAtStreamEnd()
        {
            return m_streamEnd;
        }
    }
}
