/*
 * A button that opens a NumKey keypad dialog on each click, limited by its Min, Max and Place
 * settings, and on confirm puts the entered number in its own Content and raises CustomHandle. The
 * settings are read on every click, so SetConfig or the properties can change them between uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TtUI;

namespace Trough.Custom
{
    public class InputButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// Receives this button and the confirmed number, after Content has already been updated.
        /// </summary>
        public event Action<Button, double> CustomHandle;

        private double mMax;
        private double mMin;
        private int mPlace;
        public InputButton()
        {
            Click += (w, t) =>
            {
                NumKey numKey = new NumKey();
                numKey.SetMax(mMax);
                numKey.SetMin(mMin);
                numKey.SetPlace(mPlace);
                // Each dialog starts at 0, not at the value the button currently shows.
                numKey.SetNum(0);
                InputButton _this = this;
                numKey.Ok += (s, e) =>
                {
                    // Uses the double's default text, e.g. 12 gives "12", which is the text the
                    // debug dialogs later parse with int.Parse.
                    _this.Content = e.ToString();
                    if (null != CustomHandle)
                    {
                        CustomHandle(_this, e);
                    }
                    numKey.Close();
                };
                numKey.ShowDialog();
            };
        }
        /// <summary>
        /// 最小值
        /// </summary>
        public double Min
        {
            set { mMin = value; }
            get { return mMin; }
        }
        /// <summary>
        /// 最大值
        /// </summary>
        public double Max
        {
            set { mMax = value; }
            get { return mMax; }
        }
        /// <summary>
        /// 小数点位数
        /// </summary>
        public int Place
        {
            set { mPlace = value; }
            get { return mPlace; }
        }
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值，</param>
        /// <param name="place">小数点位数</param>
        public void SetConfig(double min, double max, int place)
        {
            mMin = min;
            mMax = max;
            mPlace = place;
        }
    }
}
