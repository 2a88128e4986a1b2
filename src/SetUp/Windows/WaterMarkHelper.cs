/*
 * WPF multi-value converter for a watermark that expects two bool bindings. It collapses the
 * watermark when the first value is false and keeps it visible otherwise, including when either
 * value is not a bool. Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SetUp.Windows
{
    class WaterMarkHelper : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is bool && values[1] is bool)
            {
                bool hasText = !(bool)values[0];
                bool hasFocus = (bool)values[1];

                if (hasText)
                    return System.Windows.Visibility.Collapsed;
            }

            return System.Windows.Visibility.Visible;

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
    
}
