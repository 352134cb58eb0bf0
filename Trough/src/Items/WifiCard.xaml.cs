/*
 * A card control that shows one available Wi-Fi network on a wireless interface and lets the user
 * connect to it or delete its saved profile. SetData must run before UpdateView or either click
 * handler, since all of them read the stored interface and network. UpdateView sets which buttons
 * are visible from the network's flags and profile state, and the handlers call the Wifi helpers
 * and show any exception as a toast.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TtUI;
using static Wifi.Wlan;
using static Wifi.WlanClient;

namespace Trough.Items
{
    /// <summary>
    /// WifiCard.xaml 的交互逻辑
    /// </summary>
    public partial class WifiCard : UserControl
    {
        WlanAvailableNetwork mNetWork = new WlanAvailableNetwork();
        WlanInterface mWlanIface;
        public WifiCard()
        {
            InitializeComponent();
        }
        public void SetData(WlanInterface face, WlanAvailableNetwork network) {
            mWlanIface = face;
            mNetWork = network;
        }
        public void UpdateView() {
            string wifiname = Wifi.WlanHelper.GetStringForSSID(mNetWork.dot11Ssid);
            vName.Text = wifiname;
            // The connected marker and the connect button are shown alternately, so exactly one of
            // them is visible.
            if (mNetWork.flags.HasFlag(WlanAvailableNetworkFlags.Connected))
            {
                vHas.Visibility = Visibility.Visible;
                vConnect.Visibility = Visibility.Collapsed;
            }
            else
            {
                vHas.Visibility = Visibility.Collapsed;
                vConnect.Visibility = Visibility.Visible;
            }
            // The delete button appears only for secured networks that already have a profile
            // matching the SSID text, so open networks never show it.
            if (mNetWork.securityEnabled && Wifi.WlanHelper.HasProfile(mWlanIface, wifiname))
            {
                vDisconnect.Visibility = Visibility.Visible;
            }
            else
            {
                vDisconnect.Visibility = Visibility.Collapsed;
            }
        }
        private void vConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string wifiname = Wifi.WlanHelper.GetStringForSSID(mNetWork.dot11Ssid);
                // A password is asked for only when the network is secured and has no saved
                // profile; otherwise it connects without one.
                if (mNetWork.securityEnabled != false && Wifi.WlanHelper.HasProfile(mWlanIface, wifiname) == false)
                {
                    string pwd = string.Empty;
                    Dialogs.WifiPwd wp = new Dialogs.WifiPwd();
                    wp.OK += (w) =>
                    {
                        pwd = w;
                    };
                    // ShowDialog blocks until the dialog closes, so pwd holds whatever the OK
                    // handler set. If OK never fired or the password was empty, nothing is
                    // connected.
                    wp.ShowDialog();
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        Wifi.WlanHelper.SetAutoConnect(wifiname);
                        Wifi.WlanHelper.ConnetWifi(mWlanIface, mNetWork, pwd);
                    }
                }
                else
                {
                    Wifi.WlanHelper.SetAutoConnect(wifiname);
                    Wifi.WlanHelper.ConnetWifi(mWlanIface, mNetWork);
                }
            }
            catch (Exception ex)
            {
                Toast.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes by the network's profile name, not the SSID text. A failure is shown as a toast.
        /// </summary>
        private void vDisconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mWlanIface.DeleteProfile(mNetWork.profileName);
            }
            catch (Exception ex)
            {
                Toast.Show(ex.Message);
            }
        }
    }
}
