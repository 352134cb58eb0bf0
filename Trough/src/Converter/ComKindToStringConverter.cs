/*
 * WPF converter that shows an int communication kind as text through ViewHelper.GetComKind;
 * converting back always gives 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Trough.Converter
{
    /// <summary>
    /// 通讯类型转换器
    /// </summary>
    public class ComKindToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // value must be a boxed int, or the cast throws.
            return ViewHelper.GetComKind((int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return 0;
        }
    }
}
