/*
 * WPF binding converters that rescale numbers between units for display: byte counts to megabytes,
 * meters to feet, inches to and from millimeters, and per-meter values to whatever length unit
 * GlobalProperties.Instance.LengthType currently holds. A multi-value converter combines several
 * bound numbers by multiplying or dividing them, then passes the result to
 * Units.SquareMeters2ChosenAreaUnits. The converters keep no state of their own. The per-length
 * converter reads the shared global setting on every call, so its output follows the unit set at
 * that moment. Many input cases that cannot be read fall back to 0, but some conversions throw
 * instead.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;

namespace CommonLib.HelperCode
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ByteToMegabyteConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The value goes through ToString and then Int64, so a null value throws, and text
            // with a fraction such as "1.5" throws a FormatException instead of returning 0.
            long convertedValue = System.Convert.ToInt64(value.ToString());
            // Dividing by 1048576.0 (2^20) in floating point keeps the fraction. For example,
            // 1500000 bytes gives 1.430511…, which rounds to 1.43.
            return Math.Round(System.Convert.ToDouble(convertedValue / 1048576.0), 2);
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            double convertedValue = 0;
            // TryParse here uses the current thread culture, not the culture argument, so the
            // accepted decimal separator depends on the machine.
            if (double.TryParse(value.ToString(), out convertedValue))
            {
                double backConvertedValue = System.Convert.ToDouble(value.ToString());
                // Going back multiplies by 2^20 and rounds to a whole number but still returns a
                // double. For example, 1.43 becomes 1499463.68, which rounds to 1499464, not the
                // original 1500000.
                return Math.Round(backConvertedValue * 1048576.0);
            }
            else
            {
                return 0;
            }
        }
    }

    public class MultiplicationOf2LengthsInMeters2ChosenAreaUnits : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length > 0)
            {
                double[] convertedValues = new double[values.Length];
                
                for (int x = 0; x < values.Length; x++)
                {
                    double value;
                    // A null entry in values throws at ToString. Text that cannot be parsed
                    // becomes 0, which zeroes a product.
                    if (double.TryParse(values[x].ToString(), out value))
                    {
                        convertedValues[x] = value;
                    }
                    else
                    {
                        convertedValues[x] = 0;
                    }
                }

                // The first value is the starting operand, and every later value is applied to it
                // in order.
                double result = System.Convert.ToDouble(convertedValues[0]);

                if (convertedValues.Length > 1)
                {
                    bool multiplication = true;

                    if (parameter != null)
                    {
                        // Only the exact string "/" switches to division; a null or any other
                        // parameter multiplies. For example, 2.5 and 4 give 10 when multiplied and
                        // 0.625 when divided. Dividing by a zero entry gives Infinity or NaN
                        // rather than an exception.
                        if(parameter.ToString() == "/")
                        {
                            multiplication = false;
                        }
                    } 

                    if (multiplication)
                    {
                        for (int x = 1; x < convertedValues.Length; x++)
                        {
                            result = result * convertedValues[x];
                        }
                    }
                    else
                    {
                        for (int x = 1; x < convertedValues.Length; x++)
                        {
                            result = result / convertedValues[x];
                        }
                    }
                }
                // A single value skips both loops but is still passed through the area-unit
                // conversion.
                return CommonLib.HelperCode.Units.SquareMeters2ChosenAreaUnits(result);
            }
            else
            {
                // An empty values array returns the integer 0 without any unit conversion.
                return 0;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way, so bindings that push values back through it throw.
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class Meters2Feet : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only a boxed double passes this check; an int or a string shows 0.
            if (value is double)
            {
                // For example, 1 meter becomes 3.2808399 feet.
                return System.Convert.ToDouble(value) * 3.2808399;
            }
            else
            {
                return 0;
            }
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            double result;
            // ConvertBack parses the value's text, so edited text input works even though Convert
            // accepts only doubles.
            if (double.TryParse(value.ToString(), out result))
            {
                return result / 3.2808399;
            }
            else
            {
                return 0;
            }
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class Inches2Mm : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                // For example, 2 inches becomes 50.8 millimeters.
                return System.Convert.ToDouble(value) * 25.4;
            }
            else
            {
                return 0;
            }
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            double result;
            if (double.TryParse(value.ToString(), out result))
            {
                return result / 25.4;
            }
            else
            {
                return 0;
            }
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class Mm2Inches : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                // This is the exact inverse of Inches2Mm.Convert, so chaining the two returns the
                // starting value.
                return System.Convert.ToDouble(value) / 25.4;
            }
            else
            {
                return 0;
            }
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            double result;
            if (double.TryParse(value.ToString(), out result))
            {
                return result * 25.4;
            }
            else
            {
                return 0;
            }
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class PerMeter2PerChosenLengthUnits : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The result starts as the raw value, so any LengthType not listed in the switch
            // passes through unchanged.
            double result = System.Convert.ToDouble(value);
            switch (CommonLib.HelperCode.GlobalProperties.Instance.LengthType)
            {
                case HelperCode.LengthTypes.Meters:
                    result = System.Convert.ToDouble(value);
                    break;
                case HelperCode.LengthTypes.Feet:
                    // A quantity per meter becomes a quantity per foot by dividing by
                    // feet-per-meter. For example, 10 per meter becomes about 3.048 per foot.
                    result = System.Convert.ToDouble(value) / 3.2808399;
                    break;
                case HelperCode.LengthTypes.Inches:
                    result = System.Convert.ToDouble(value) / 39.3700787;
                    break;
                case HelperCode.LengthTypes.Millimeters:
                    result = System.Convert.ToDouble(value) / 1000.0;
                    break;
            }
            return result;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            double result = System.Convert.ToDouble(value);
            switch (CommonLib.HelperCode.GlobalProperties.Instance.LengthType)
            {
                case HelperCode.LengthTypes.Meters:
                    result = System.Convert.ToDouble(value);
                    break;
                case HelperCode.LengthTypes.Feet:
                    result = System.Convert.ToDouble(value) * 3.2808399;
                    break;
                case HelperCode.LengthTypes.Inches:
                    // ConvertBack multiplies by the same factor that Convert divides by, so a
                    // round trip under an unchanged LengthType gives back the original value.
                    result = System.Convert.ToDouble(value) * 39.3700787;
                    break;
                case HelperCode.LengthTypes.Millimeters:
                    result = System.Convert.ToDouble(value) * 1000.0;
                    break;
            }
            return result;
        }
    }
}
