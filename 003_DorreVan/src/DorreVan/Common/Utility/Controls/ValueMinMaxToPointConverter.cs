/*
 * Maps a value in a min..max range to a point on a circle of radius 10 centred at (10, 10). The
 * angle starts at the top and moves clockwise, so 25 of 0..100 gives 90°, which becomes (20, 10)
 * after the -90° shift.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace DorreVan.Common.Utility.Controls
{
    public class ValueMinMaxToPointConverter: IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double value = (double)values[0];
            double min = (double)values[1];
            double max = (double)values[2];

            double angle = value / (max - min) * 360;
            // Keeps a full range just short of the start point (10, 0), so the end point does not
            // coincide with it.
            if(angle == 360) angle = 359.999;

            angle-=90;
            angle *= Math.PI / 180;

            double x = 10 + 10 * Math.Cos(angle);
            double y = 10 + 10 * Math.Sin(angle);
            return new Point(x,y);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
