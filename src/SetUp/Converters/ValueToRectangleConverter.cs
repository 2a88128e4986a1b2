using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SetUp.Converters
{
    /// <summary>
    /// Assists with converting double values into a type of Rectangle required by the clip property
    /// System bindings can only identify properties, thus, to work around this behavior we must
    /// utilize this value multi-binding converter
    /// </summary>
    class ValueToRectangleConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        /// <summary>
        /// values[0] is the width and values[1] the height, and both must be boxed doubles or the
        /// cast throws. The rectangle starts at (1,1), so 100 by 50 clips x from 1 to 101 and y
        /// from 1 to 51.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var rect = new Rect(1, 1, (double)values[0], (double)values[1]);
            return rect;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; the clip is never pushed back to the sources.
            throw new NotSupportedException();
        }

        #endregion
    }
}
