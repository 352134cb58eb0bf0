/*
 * Asks for a Wi-Fi password and hands the typed text to the OK callback, then closes; closing
 * through vClose never calls OK.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Trough.Dialogs
{
    /// <summary>
    /// WifiPwd.xaml 的交互逻辑
    /// </summary>
    public partial class WifiPwd : Window
    {
        public Action<string> OK;

        public WifiPwd()
        {
            InitializeComponent();
        }

        private void vClose_Click(object sender, MouseButtonEventArgs e)
        {
            // Marking the click handled stops it from bubbling to parent elements.
            e.Handled = true;
            Close();
        }

        private void vOK_Click(object sender, RoutedEventArgs e)
        {
            OK?.Invoke(vText.Text);
            Close();
        }
    }
}
