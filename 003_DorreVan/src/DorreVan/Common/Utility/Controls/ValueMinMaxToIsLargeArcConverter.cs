/*
 * Tells an arc geometry whether the pie slice spans half the circle or more. The result is true
 * when value * 2 >= max - min, so value 50 in the range 0..100 gives true and 49 gives false.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace DorreVan.Common.Utility.Controls
{
    public class ValueMinMaxToIsLargeArcConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double value = (double)values[0];
            double min = (double)values[1];
            double max = (double)values[2];

            return value * 2 >= (max - min);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
