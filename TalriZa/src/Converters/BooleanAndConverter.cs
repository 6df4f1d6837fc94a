/*
 * Combines several bound values with a logical AND for a multi-value binding, giving false as soon
 * as any value is a boolean false.
 */
#region Using Directives

using System;


using System.Globalization;




using Galtadex.Mobile;

#endregion



namespace TalriZa.Converters
{
    public class BooleanAndConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Implementation

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var v in values)
            {
                // Values that are not bool, null included, are skipped, so an empty array or one
                // with no bools yields true.
                if (v is bool && !(bool)v)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
