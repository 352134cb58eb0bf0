// Stand-in for the TtUI kit, which can't be had: a number-pad dialog with only the members the
// screens call.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TtUI
{
    /// <summary>
    /// 数字键盘：输入的数在最小值和最大值之间、小数位不超过设定时触发Ok
    /// </summary>
    public class NumKey : Window
    {
        public event Action<NumKey, double> Ok;

        private double mMax = double.MaxValue;
        private double mMin = double.MinValue;
        private int mPlace;
        private readonly TextBlock mText = new TextBlock { FontSize = 28, TextAlignment = TextAlignment.Right, Margin = new Thickness(8) };
        private readonly TextBlock mHint = new TextBlock { Foreground = Brushes.Red, Margin = new Thickness(8, 0, 8, 0) };

        public NumKey()
        {
            Width = 320;
            Height = 420;
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Title = "输入";
            UniformGrid keys = new UniformGrid { Columns = 3 };
            foreach (string key in new[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", "-", "0", ".", "清除", "退格", "确定" })
            {
                Button button = new Button { Content = key, FontSize = 20, Margin = new Thickness(4) };
                button.Click += (s, e) => press(key);
                keys.Children.Add(button);
            }
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(mText, Dock.Top);
            DockPanel.SetDock(mHint, Dock.Top);
            panel.Children.Add(mText);
            panel.Children.Add(mHint);
            panel.Children.Add(keys);
            Content = panel;
        }

        public void SetMax(double max)
        {
            mMax = max;
        }

        public void SetMin(double min)
        {
            mMin = min;
        }

        public void SetPlace(int place)
        {
            mPlace = place;
        }

        public void SetNum(double num)
        {
            mText.Text = num.ToString(CultureInfo.InvariantCulture);
        }

        private void press(string key)
        {
            mHint.Text = "";
            string text = mText.Text == "0" ? "" : mText.Text;
            if (key == "清除")
                mText.Text = "0";
            else if (key == "退格")
                mText.Text = text.Length > 1 ? text.Substring(0, text.Length - 1) : "0";
            else if (key == "确定")
                confirm();
            else if (key == "-")
                mText.Text = text.StartsWith("-") ? text.Substring(1) : "-" + text;
            else if (key != "." || !text.Contains("."))
                mText.Text = text + (key == "." && text.Length == 0 ? "0." : key);
        }

        private void confirm()
        {
            double value;
            if (!double.TryParse(mText.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                mHint.Text = "输入无效";
                return;
            }
            int dot = mText.Text.IndexOf('.');
            int places = dot < 0 ? 0 : mText.Text.Length - dot - 1;
            if (places > mPlace)
            {
                mHint.Text = string.Format("最多{0}位小数", mPlace);
                return;
            }
            if (value < mMin || value > mMax)
            {
                mHint.Text = string.Format("范围{0}~{1}", mMin, mMax);
                return;
            }
            Ok?.Invoke(this, value);
        }
    }
}
