/*
 * Supplies two one-way WPF binding converters: one turns a bool into Visible or Collapsed, and the
 * other negates a bool. Each checks the binding's target type first and throws if it does not
 * match.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Bravevex.EMS.ImageCaptureTestClient.Converters
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }
            // False yields Collapsed, so the element also gives up its layout space; a null or
            // non-bool value fails the unboxing cast.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Guards against use on a non-bool property, such as Visibility.
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
