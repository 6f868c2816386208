namespace Elvatec.Deploy
{
    using System;
    using System.Windows;

    public partial class MainWindow : Window
    {
        private static MainWindow current;

        public MainWindow()
        {
            this.InitializeComponent();
            current = this;
        }

        /// <summary>
        /// Shows the busy text over the window; callable from any thread.
        /// </summary>
        public static void StartLongOperation(string message)
        {
            current.Dispatcher.BeginInvoke(new Action(() =>
            {
                current.BusyText.Text = message;
                current.BusyPanel.Visibility = Visibility.Visible;
            }));
        }

        public static void StopLongOperation()
        {
            current.Dispatcher.BeginInvoke(new Action(() => current.BusyPanel.Visibility = Visibility.Collapsed));
        }
    }
}
