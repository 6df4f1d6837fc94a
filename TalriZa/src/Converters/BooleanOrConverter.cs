/*
 * Returns true once any value is a boxed true; nulls, non-booleans and an empty array all give
 * false.
 */
using System;
using System.Globalization;
using Galtadex.Mobile;

namespace TalriZa.Converters
{
    public class BooleanOrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var v in values)
            {
                if (v is bool && (bool)v)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
