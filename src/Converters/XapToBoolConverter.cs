/*
 * WPF value converters for one-way bindings. The first yields true only for a xap that has a file
 * path and is not in an operation. The other two map a xap operation status to Visible or
 * Collapsed. All three throw from ConvertBack.
 */
using System;
using System.Windows.Data;
using DrateZo.WP7Tools.XapTools;
using System.Windows;
using IsoStoreSpy.Plugins.Shared;

namespace Elvatec.Deploy.Converters
{
    public class XapToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            EzXap ezXap = value as EzXap;
            if (ezXap == null)
            {
                return false;
            }

            if (ezXap.FilePath == null)
            {
                return false;
            }

            // A xap that is busy is reported as false even when its file path is set.
            if (ezXap.Status.IsInOperation)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported, so a two-way binding that writes back through this
            // converter throws.
            throw new NotImplementedException();
        }
    }

    public class StatusToBoolConverterForCancelDownload : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a status, including null, collapses the control rather than
            // failing.
            EzXapOperationStatus operationStatus = value as EzXapOperationStatus;
            if (operationStatus == null)
            {
                return Visibility.Collapsed;
            }

            // Only the four download-related statuses (active, waiting, waiting after a reconnect,
            // and slow) show the cancel control; every other status collapses it.
            if (operationStatus != EzXapOperationStatus.Downloading &&
                operationStatus != EzXapOperationStatus.WaitingForDownloading &&
                operationStatus != EzXapOperationStatus.ReConnectWaitingForDownloading &&
                operationStatus != EzXapOperationStatus.DownloadSlowly)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class StatusToBoolConverterForDownloadSpeed : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            EzXapOperationStatus operationStatus = value as EzXapOperationStatus;
            if (operationStatus == null)
            {
                return Visibility.Collapsed;
            }

            // Narrower than the cancel converter: the speed is shown only while data is actually
            // moving, not while waiting or reconnecting.
            if (operationStatus != EzXapOperationStatus.Downloading &&
                operationStatus != EzXapOperationStatus.DownloadSlowly)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
