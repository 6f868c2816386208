/*
 * Formats a byte count as text, scaled to the largest binary unit it exceeds and shown with two
 * decimals.
 */
namespace Elvatec.Deploy.LocalTools
{
    using System;
    using System.Windows;

    public class ByteConverter_Func
    {
        public static string ConvertByte(long value)
        {
            try
            {
                var length = float.Parse(value.ToString());
                // Thresholds are powers of 1024 and strict. Exactly 1024 stays in Bytes, while
                // 1536 gives 1536 / 1024 = 1.50 KB.
                if (length > 1099511627776)
                {
                    var targetValue = length / 1099511627776;
                    return targetValue.ToString("0.00") + " TB";
                }

                if (length > 1073741824)
                {
                    var targetValue = length / 1073741824;
                    return targetValue.ToString("0.00") + " GB";
                }

                if (length > 1048576)
                {
                    var targetValue = length / 1048576;
                    return targetValue.ToString("0.00") + " MB";
                }

                if (length > 1024)
                {
                    var targetValue = length / 1024;
                    return targetValue.ToString("0.00") + " KB";
                }

                // Counts up to 1024 are printed as the plain float with no fixed decimals, e.g.
                // 512 Bytes.
                return length + " Bytes";
            }
            catch
            {
                // Fallback if parsing the text form fails; it prints the raw long value.
                return value + " Byte";
            }
        }
    }
}
