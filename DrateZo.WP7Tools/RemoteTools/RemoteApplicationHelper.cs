namespace DrateZo.WP7Tools.RemoteTools
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using Microsoft.SmartDevice.Connectivity;

    public class RemoteApplicationHelper
    {
        /// <summary>
        /// Its Result is a List of the installed RemoteApplication.
        /// </summary>
        public event RunWorkerCompletedEventHandler RunGetRemoteApplicationsCompletedEvent;

        public void RunGetRemoteApplicationsAsync(Device device)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = new List<RemoteApplication>(device.GetInstalledApplications());
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (this.RunGetRemoteApplicationsCompletedEvent != null)
                {
                    this.RunGetRemoteApplicationsCompletedEvent(this, e);
                }
            };
            worker.RunWorkerAsync();
        }
    }
}
