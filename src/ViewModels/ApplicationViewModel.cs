/*
 * Loads the applications installed on the current device. RefreshRemoteApplications starts a
 * connection. The connect handler unsubscribes itself and starts the application fetch. The fetch
 * handler wraps each result in a RemoteEzXap, replaces RemoteApplications and raises
 * LoadRemoteApplicationCompleted. Connection errors and fetch errors both reach subscribers
 * through that event, with Error set on the arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DrateZo.WP7Tools.RemoteTools;
using DrateZo.WP7Tools.DeviceTools;

namespace Elvatec.Deploy.ViewModels
{
    public class ApplicationViewModel : BaseViewModel
    {
        #region 属性

        /// <summary>
        /// Raised once per completed refresh: with the helper's own arguments on success, or with
        /// Error set and Result null on failure.
        /// </summary>
        public event RunWorkerCompletedEventHandler LoadRemoteApplicationCompleted;

        public const string RemoteApplicationsPropertyName = "RemoteApplications";
        private ObservableCollection<RemoteEzXap> _RemoteApplications = new ObservableCollection<RemoteEzXap>();
        public ObservableCollection<RemoteEzXap> RemoteApplications
        {
            get
            {
                return _RemoteApplications;
            }

            set
            {
                if (_RemoteApplications != value)
                {
                    _RemoteApplications = value;
                    NotifyPropertyChanged(RemoteApplicationsPropertyName);
                }
            }
        }

        public const string SelectedRemoteApplicationPropertyName = "SelectedRemoteApplication";
        private RemoteEzXap _SelectedRemoteApplication = null;
        public RemoteEzXap SelectedRemoteApplication
        {
            get
            {
                // Reading this property writes through the setter, so a read can raise
                // PropertyChanged. When the collection is empty, the last assigned value is kept.
                if (SelectedRemoteApplications.Count > 0)
                {
                    SelectedRemoteApplication = SelectedRemoteApplications[0];
                }
                return _SelectedRemoteApplication;
            }

            set
            {
                if (_SelectedRemoteApplication != value)
                {
                    _SelectedRemoteApplication = value;
                    NotifyPropertyChanged(SelectedRemoteApplicationPropertyName);
                }
            }
        }

        public const string SelectedRemoteApplicationsPropertyName = "SelectedRemoteApplications";
        /// <summary>
        /// Whatever is first in this collection becomes SelectedRemoteApplication on the next read
        /// of that property.
        /// </summary>
        private Collection<RemoteEzXap> _SelectedRemoteApplications = new Collection<RemoteEzXap>();
        public Collection<RemoteEzXap> SelectedRemoteApplications
        {
            get
            {
                return _SelectedRemoteApplications;
            }

            set
            {
                if (_SelectedRemoteApplications != value)
                {
                    _SelectedRemoteApplications = value;
                    NotifyPropertyChanged(SelectedRemoteApplicationsPropertyName);
                }
            }
        }
        #endregion 属性

        #region 变量
        /// <summary>
        /// The helper is subscribed once in the constructor, so every fetch it completes reaches
        /// the handler below.
        /// </summary>
        RemoteApplicationHelper remoteAppHelper = new RemoteApplicationHelper();
        #endregion 变量

        public ApplicationViewModel()
        {
            remoteAppHelper.RunGetRemoteApplicationsCompletedEvent += new RunWorkerCompletedEventHandler(remoteAppHelper_RunGetRemoteApplicationsCompletedEvent);
        }

        void ConnectionManager_RunConnectCompleted(object sender, ConnectCompletedEventArgs e)
        {
            // Unsubscribing first means each RefreshRemoteApplications call continues the chain
            // exactly once, and repeated refreshes do not stack handlers.
            App.DeviceViewModelDataContext.CurrentOperatingEzDevice.ConnectionManager.RunConnectCompleted -= ConnectionManager_RunConnectCompleted;
            if (e.IsError)
            {
                // A failed connection ends the chain here with a connection-failure exception, and
                // no fetch is started.
                NotifyLoadRemoteApplicationCompleted(sender, new RunWorkerCompletedEventArgs(null, new Exception("设备连接失败"), false));
                return;
            }
            
            // The fetch targets the device held by the connection manager that just connected.
            remoteAppHelper.RunGetRemoteApplicationsAsync(App.DeviceViewModelDataContext.CurrentOperatingEzDevice.ConnectionManager.CurrentDevice);
        }

        private void NotifyLoadRemoteApplicationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (LoadRemoteApplicationCompleted != null)
            {
                LoadRemoteApplicationCompleted(sender, e);
            }
        }

        /// <summary>
        /// 刷新远控应用程序列表
        /// </summary>
        public void RefreshRemoteApplications()
        {
            try
            {
                // Starts the connection and attaches the completion handler that continues to the
                // application fetch. The catch rethrows unchanged, so connection-start exceptions
                // reach the caller.
                App.DeviceViewModelDataContext.CurrentOperatingEzDevice.ConnectionManager.RunConnectAsync();
                App.DeviceViewModelDataContext.CurrentOperatingEzDevice.ConnectionManager.RunConnectCompleted += new ConnectCompletedEventHandler(ConnectionManager_RunConnectCompleted);
            }
            catch
            {                
                throw;
            }
        }

        void remoteAppHelper_RunGetRemoteApplicationsCompletedEvent(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If the worker failed, reading Result throws, and a missing or non-list Result
                // makes the foreach throw. Either way control passes to the catch below.
                List<Microsoft.SmartDevice.Connectivity.RemoteApplication> list = e.Result as List<Microsoft.SmartDevice.Connectivity.RemoteApplication>;
                ObservableCollection<RemoteEzXap> appVMList = new ObservableCollection<RemoteEzXap>();
                foreach (Microsoft.SmartDevice.Connectivity.RemoteApplication app in list)
                {
                    RemoteEzXap appVM = new RemoteEzXap(app);
                    appVMList.Add(appVM);
                }

                // The whole collection is replaced, so bindings get one property notification
                // rather than per-item changes.
                RemoteApplications = appVMList;
            }
            catch (Exception excep)
            {
                // On failure both properties are cleared and the completion event carries the
                // error instead of the list.
                RemoteApplications = null;
                SelectedRemoteApplication = null;
                // The worker's own Error is preferred over the local exception, so the root cause
                // reaches subscribers.
                NotifyLoadRemoteApplicationCompleted(sender, new RunWorkerCompletedEventArgs(null, e.Error ?? excep, e.Cancelled));
                return;
            }
            // On success the helper's arguments, including its Result list, are passed through
            // unchanged.
            NotifyLoadRemoteApplicationCompleted(sender, e);
        }
    }
}
