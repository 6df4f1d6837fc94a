/*
 * Value converters for bindings, each mapping a model value to what a view property needs. Only
 * the enum and nullable-number converters convert back; the other three throw
 * NotSupportedException there.
 */
using System;
using System.Globalization;
using Galtadex.Mobile;
using TalriZa.Model;
using Xamarin.Forms;

namespace TalriZa.Converters
{
    public class BooleanToGridLengthConverter : IValueConverter
    {
        public GridLength ValueWhenTrue { get; set; }

        public GridLength ValueWhenFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any non-boolean value give ValueWhenFalse; both lengths are
            // default(GridLength) until they are set.
            return value is bool && (bool)value ? ValueWhenTrue : ValueWhenFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// An enum value as its number, for pickers that bind SelectedIndex.
    /// </summary>
    public class EnumIntegerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null maps to -1, the index a Picker uses for no selection; an enum member whose
            // number is 2 gives 2.
            return value == null ? -1 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A nullable enum target is unwrapped first, so an index of 2 bound to a property of
            // type E? becomes the member of E numbered 2.
            return Enum.ToObject(Nullable.GetUnderlyingType(targetType) ?? targetType, value);
        }
    }

    /// <summary>
    /// A nullable number as entry text: null is empty text, and text that is empty or not a number
    /// gives null.
    /// </summary>
    public class NullableValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            // Whitespace-only text counts as empty too.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                // Parses in the binding's culture into the underlying type of a nullable target:
                // under a culture with a decimal comma, "12,5" gives 12.5 for a double?.
                return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(targetType) ?? targetType, culture);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }
    }

    public class HtmlSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string value shows an empty page.
            return new HtmlWebViewSource { Html = value as string ?? "" };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The way a grid batch fills its cells, as the sheet's direction.
    /// </summary>
    public class DirectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Down maps to Down; any other direction, null, or a value that is not a
            // direction gives Right.
            return value is BatchGridDirections direction && direction == BatchGridDirections.Down ? MycoSheetDirection.Down : MycoSheetDirection.Right;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
