// Stand-in for the Windows WLAN wrapper that WifiCard uses; the WLAN service is a host and is not
// rebuilt. Only the members WifiCard calls, with profiles kept in memory.
using System;
using System.Collections.Generic;
using System.Text;

namespace Wifi
{
    public static class Wlan
    {
        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            Connected = 1,
            HasProfile = 2
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public bool securityEnabled;
            public WlanAvailableNetworkFlags flags;
        }
    }

    public class WlanClient
    {
        public class WlanInterface
        {
            /// <summary>
            /// Saved profiles: name and key.
            /// </summary>
            internal Dictionary<string, string> Profiles = new Dictionary<string, string>();

            internal string Connected;

            public void DeleteProfile(string profileName)
            {
                Profiles.Remove(profileName ?? "");
            }
        }
    }

    public static class WlanHelper
    {
        private static readonly HashSet<string> mAutoConnect = new HashSet<string>();

        public static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            if (ssid.SSID == null)
            {
                return "";
            }
            return Encoding.UTF8.GetString(ssid.SSID, 0, (int)Math.Min(ssid.SSIDLength, (uint)ssid.SSID.Length));
        }

        public static bool HasProfile(WlanClient.WlanInterface face, string name)
        {
            return face.Profiles.ContainsKey(name);
        }

        public static void SetAutoConnect(string name)
        {
            mAutoConnect.Add(name);
        }

        /// <summary>
        /// Saves the network's profile (with the key when one is given) and marks it connected.
        /// </summary>
        public static void ConnetWifi(WlanClient.WlanInterface face, Wlan.WlanAvailableNetwork network, string key = null)
        {
            string name = GetStringForSSID(network.dot11Ssid);
            if (key != null || !face.Profiles.ContainsKey(name))
            {
                face.Profiles[name] = key ?? "";
            }
            face.Connected = name;
        }
    }
}
