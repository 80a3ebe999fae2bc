// A plain stand-in for the Wi-Fi adapter API (NativeWifi) that the recorder calls. There is one
// interface; the profiles given to SetProfile are kept in memory for the life of the process,
// and Connect and GetAvailableNetworkList answer from them. No radio is touched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace NativeWifi
{
    /// <summary>
    /// Only None exists here; the real enum also has WEP, TKIP and CCMP values.
    /// </summary>
    public static class Wlan
    {
        public enum WlanProfileFlags
        {
            AllUser = 0,
            GroupPolicy = 1,
            User = 2
        }

        public enum WlanConnectionMode
        {
            Profile = 0,
            TemporaryProfile,
            DiscoverySecure,
            DiscoveryUnsecure,
            Auto,
            Invalid
        }

        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 1,
            IncludeAllManualHiddenProfiles = 2
        }

        public enum Dot11CipherAlgorithm
        {
            None = 0
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            /// <summary>
            /// A real Dot11Ssid holds a fixed 32-byte buffer; here it holds just the SSID's bytes.
            /// </summary>
            public byte[] SSID;
        }

        public struct WlanProfileInfo
        {
            public string profileName;
        }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
        }
    }

    public class WlanClient
    {
        private static readonly WlanInterface Adapter = new WlanInterface();

        public WlanInterface[] Interfaces
        {
            // Every client shares one static adapter; the real list holds the machine's adapters,
            // possibly none.
            get { return new[] { Adapter }; }
        }

        public class WlanInterface
        {
            private readonly Dictionary<string, string> _profiles = new Dictionary<string, string>();

            public string ConnectedProfile { get; private set; }

            /// <summary>
            /// Flags are ignored here; the real call also has the system validate the XML and
            /// returns a reason code.
            /// </summary>
            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                string name = Read(profileXml, "/*[local-name()='WLANProfile']/*[local-name()='name']");
                lock (_profiles)
                {
                    if (_profiles.ContainsKey(name) && !overwrite)
                    {
                        throw new InvalidOperationException("The profile " + name + " already exists.");
                    }
                    _profiles[name] = profileXml;
                }
            }

            public Wlan.WlanProfileInfo[] GetProfiles()
            {
                lock (_profiles)
                {
                    return _profiles.Keys.Select(name => new Wlan.WlanProfileInfo { profileName = name }).ToArray();
                }
            }

            public string GetProfileXml(string profileName)
            {
                lock (_profiles)
                {
                    string xml;
                    if (!_profiles.TryGetValue(profileName, out xml))
                    {
                        throw new KeyNotFoundException("No profile named " + profileName + ".");
                    }
                    return xml;
                }
            }

            public void DeleteProfile(string profileName)
            {
                lock (_profiles)
                {
                    if (!_profiles.Remove(profileName))
                    {
                        throw new KeyNotFoundException("No profile named " + profileName + ".");
                    }
                    if (ConnectedProfile == profileName)
                    {
                        ConnectedProfile = null;
                    }
                }
            }

            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                // Connects at once, ignoring mode and BSS type; the real call only starts the
                // connection and returns before it is made.
                GetProfileXml(profile);
                ConnectedProfile = profile;
            }

            /// <summary>
            /// One network for each stored profile, named by the SSID in its XML.
            /// </summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                lock (_profiles)
                {
                    return _profiles.Select(p =>
                    {
                        byte[] ssid = Encoding.ASCII.GetBytes(Read(p.Value, "//*[local-name()='SSID']/*[local-name()='name']"));
                        return new Wlan.WlanAvailableNetwork
                        {
                            profileName = p.Key,
                            dot11Ssid = new Wlan.Dot11Ssid { SSID = ssid, SSIDLength = (uint)ssid.Length },
                            dot11DefaultCipherAlgorithm = Wlan.Dot11CipherAlgorithm.None
                        };
                    }).ToArray();
                }
            }

            private static string Read(string xml, string path)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc.SelectSingleNode(path).InnerText;
            }
        }
    }
}
