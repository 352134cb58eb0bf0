/*
 * WPF binding converter that shows a minute count as hh:mm, e.g. 125 gives "02:05"; ConvertBack
 * always returns 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Trough.Converter
{
    /// <summary>
    /// 开始时间转换器
    /// </summary>
    public class StartTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            int startTime = (int)value;
            // Hours are not wrapped at 24, so 1500 gives "25:00".
            int hour = startTime / 60;
            int minute = startTime % 60;
            return $"{hour:00}" + ":" + $"{minute:00}";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return 0;
        }


    }
}
