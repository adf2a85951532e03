/*
 * Converts between WPF Visibility and bool for data binding. Visible maps to true, and any other
 * value or null maps to false. Going back, true gives Visible and false gives Hidden.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Mapper.HelperCode
{
    public class VisibilityToBooleanConverter : IValueConverter
    {
     
        public object Convert(object value, 
                         Type targetType, 
                         object parameter, 
                         System.Globalization.CultureInfo culture) 
        {
            bool result = false;
            if (value != null)
            {
                // A non-null value that is not a Visibility throws an invalid cast here.
                Visibility val = (Visibility)value;

                switch (val)
                {
                    case Visibility.Visible:
                        result = true;
                        break;
                    case Visibility.Hidden:
                        break;
                    case Visibility.Collapsed:
                        break;
                    default:
                        break;
                }
            }
            return result;
        } 


        public object ConvertBack(object value, 
                                Type targetType, 
                                object parameter, 
                                System.Globalization.CultureInfo culture) 
        {
            if (value != null)
            {
                bool bValue = (bool)value;
                if (bValue)
                {
                    return Visibility.Visible;
                }
                else
                {
                    // False always maps to Hidden, never Collapsed, so a round trip that starts
                    // from Collapsed comes back as Hidden.
                    return Visibility.Hidden;
                }
            }
            else
            {
                // A null value yields Visible.
                return Visibility.Visible;
            }

        }

    }

}
