// Stand-in for the TtUI kit: a confirmation that answers OK or Cancel.
using System.Windows;

namespace TtUI
{
    public static class Choose
    {
        public static MessageBoxResult Show(string text)
        {
            return MessageBox.Show(text, "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK
                ? MessageBoxResult.OK
                : MessageBoxResult.Cancel;
        }
    }
}
