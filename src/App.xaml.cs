/*
 * Keeps the file view model and the device view model as application-wide static properties, set
 * once at startup, and offers one modal error dialog that any part of the program can call.
 */
namespace Elvatec.Deploy
{
    using System.Windows;

    using Elvatec.Deploy.ViewModels;

    public partial class App : Application
    {
        public static XapViewModel XapViewModelDataContext { get; private set; }

        public static DeviceViewModel DeviceViewModelDataContext { get; private set; }

        /// <summary>
        /// Blocks the calling thread until the user closes the box; the caption and error icon are
        /// fixed, so callers pass only the text.
        /// </summary>
        public static void ShowError(string message)
        {
            MessageBox.Show(message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Created once, before the window binds to them.
            XapViewModelDataContext = new XapViewModel();
            DeviceViewModelDataContext = new DeviceViewModel();
            base.OnStartup(e);
        }
    }
}
