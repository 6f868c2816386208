/*
 * Turns a bound size value into a display string for WPF data binding.
 */
namespace Elvatec.Deploy.Converters
{
    using System;
    using System.Windows.Data;

    using Elvatec.Deploy.LocalTools;

    /// <summary>
    /// Shows a byte count through ByteConverter_Func.ConvertByte. The conversion is one-way.
    /// </summary>
    public class ByteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // System.Convert.ToInt64 accepts any IConvertible number or numeric string, so the
            // bound source need not be a long. A null value gives 0, and a non-numeric string
            // throws FormatException.
            return ByteConverter_Func.ConvertByte(System.Convert.ToInt64(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
