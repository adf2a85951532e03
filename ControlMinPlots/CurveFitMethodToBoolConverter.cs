using System;
using System.Globalization;
using System.Windows.Data;

namespace ControlMinPlots
{
	/// <summary>
	/// Checks a radio button when the bound curve fit method equals the converter parameter.
	/// </summary>
	public class CurveFitMethodToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value != null && value.Equals(parameter);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool && (bool)value)
				return parameter;

			// Unchecking a radio button leaves the source unchanged; only the newly checked button
			// writes its parameter back.
			return Binding.DoNothing;
		}
	}
}
