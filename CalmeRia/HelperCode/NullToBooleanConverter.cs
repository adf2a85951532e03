/*
 * Two WPF value converters for bindings. NullToBooleanConverter reports whether a value is
 * "present": a non-null object counts as true, an object with a Count property is true only when
 * Count is positive, and a bool is always false; a true parameter inverts the result.
 * EnumBooleanConverter is true when an enum value equals the member named by the parameter, and
 * converts a true back to that member.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Reflection;

namespace CalmeRia.HelperCode
{
    // This solves the problem:   How to return true if something is NOT null in XAML

    /// <summary>
    /// This class takes a NULL value and passes false
    /// </summary>
    public class NullToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            bool result = false;

            if (value != null)
            {
                PropertyInfo pi = value.GetType().GetProperty("Count");
                if (pi != null)
                {
                    // The cast assumes Count is an int. For example, an empty List gives 0, so the
                    // result is false.
                    int count = (int)pi.GetValue(value, null);
                    result = count > 0;
                }

                else if (!(value is bool) && !(value is bool?))
                {
                    result = true;
                }
            }

            // With the parameter "True", a null value gives true. A parameter string that is not a
            // boolean makes ToBoolean throw.
            if (parameter != null && System.Convert.ToBoolean(parameter))
                return !result;               // invert
            else
                return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Passes the value through unchanged, with no inverse conversion.
            return value;
        }
    }

    [ValueConversion(typeof(object), typeof(bool))]
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // Values with no single named member, such as combined flags, give UnsetValue.
            if (Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            object parameterValue = Enum.Parse(value.GetType(), parameterString);

            // For example, a Day.Mon value with the parameter "Mon" gives true.
            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // A false value, such as an unchecked control, returns DoNothing, which leaves the
            // source unchanged. Only a true value writes the named member back.
            if (value is bool && !(bool)value)
                return Binding.DoNothing;

            return Enum.Parse(targetType, parameterString);
        }
    }

}
