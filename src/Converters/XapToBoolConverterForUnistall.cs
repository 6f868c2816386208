/*
 * Binding converter that gives true only for a non-null EzXap whose status is not in an operation,
 * and false otherwise; converting back is not supported.
 */
namespace Elvatec.Deploy.Converters
{
    using System;
    using System.Windows.Data;

    using DrateZo.WP7Tools.XapTools;

    public class XapToBoolConverterForUnistall : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not an EzXap, including null, becomes null here and so maps to
            // false.
            var xap = value as EzXap;

            if (xap == null)
                return false;

            if (xap.Status.IsInOperation)
                return false;

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
