namespace DrateZo.WP7Tools.DeviceTools
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using DrateZo.WP7Tools.XapTools;
    using Microsoft.SmartDevice.Connectivity;

    public delegate void ConnectCompletedEventHandler(object sender, ConnectCompletedEventArgs e);

    /// <summary>
    /// A phone or an emulator that packages are deployed to.
    /// </summary>
    public class EzDevice
    {
        public EzDevice()
        {
            this.ConnectionManager = new ConnectionManager();
        }

        public ConnectionManager ConnectionManager { get; private set; }

        /// <summary>
        /// Adds each package to deployCol at once as Deploying, then connects and installs each in
        /// the background, replacing an app with the same GUID: Deployed or DeployFailed each.
        /// </summary>
        public void RunDeployAsync(IEnumerable<EzXap> xaps, Collection<EzXap> deployCol)
        {
            List<EzXap> deployList = new List<EzXap>(xaps);
            foreach (EzXap xap in deployList)
            {
                if (!deployCol.Contains(xap))
                {
                    deployCol.Add(xap);
                }

                xap.SetProgress(EzXapOperationStatus.Deploying);
            }

            Device device = this.ConnectionManager.CurrentDevice;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                bool connected = this.ConnectionManager.TryConnect();
                foreach (EzXap xap in deployList)
                {
                    try
                    {
                        if (!connected)
                        {
                            throw new InvalidOperationException("设备连接失败");
                        }

                        if (device.IsApplicationInstalled(xap.AppGuid))
                        {
                            device.GetApplication(xap.AppGuid).Uninstall();
                        }

                        device.InstallApplication(xap.AppGuid, xap.FilePath);
                        xap.SetProgress(100, EzXapOperationStatus.Deployed);
                    }
                    catch (Exception)
                    {
                        xap.SetProgress(EzXapOperationStatus.DeployFailed);
                    }
                }
            };
            worker.RunWorkerAsync();
        }
    }

    public class ConnectionManager
    {
        public ConnectionManager()
        {
            this.Devices = Device.GetDevices();
        }

        public event ConnectCompletedEventHandler RunConnectCompleted;

        /// <summary>
        /// The phone first, the emulator second.
        /// </summary>
        public Collection<Device> Devices { get; private set; }

        public Device CurrentDevice { get; set; }

        /// <summary>
        /// Connects in the background; RunConnectCompleted runs where this was started.
        /// </summary>
        public void RunConnectAsync()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = this.TryConnect();
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (this.RunConnectCompleted != null)
                {
                    this.RunConnectCompleted(this, new ConnectCompletedEventArgs(!(bool)e.Result));
                }
            };
            worker.RunWorkerAsync();
        }

        internal bool TryConnect()
        {
            try
            {
                this.CurrentDevice.Connect();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class ConnectCompletedEventArgs : EventArgs
    {
        public ConnectCompletedEventArgs(bool isError)
        {
            this.IsError = isError;
        }

        public bool IsError { get; private set; }
    }
}
