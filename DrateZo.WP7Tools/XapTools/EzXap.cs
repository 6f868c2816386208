namespace DrateZo.WP7Tools.XapTools
{
    using System;
    using System.ComponentModel;

    public delegate void RunFetchAndDownloadCompletedEventHandler(object sender, RunFetchAndDownloadCompletedEventArgs e);

    /// <summary>
    /// A package, local or from the marketplace, with the state of its current operation.
    /// </summary>
    public class EzXap : INotifyPropertyChanged
    {
        private string filePath;

        private Guid appGuid;

        private string appName;

        private string version;

        private long packageSize;

        private EzXapOperationStatus status = EzXapOperationStatus.Ready;

        private int progress;

        private long downloadSpeed;

        public EzXap(string filePath)
        {
            this.filePath = filePath;
            this.FetchHelper = new FetchHelper(this);
            this.DownloadHelper = new DownloadHelper(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event RunFetchAndDownloadCompletedEventHandler RunFetchAndDownloadCompleted;

        public FetchHelper FetchHelper { get; private set; }

        public DownloadHelper DownloadHelper { get; private set; }

        public bool DeployAfterDownload { get; set; }

        public string FilePath
        {
            get { return this.filePath; }
            protected set { this.SetField(ref this.filePath, value, "FilePath"); }
        }

        public Guid AppGuid
        {
            get { return this.appGuid; }
            set { this.SetField(ref this.appGuid, value, "AppGuid"); }
        }

        public string AppName
        {
            get { return this.appName; }
            set { this.SetField(ref this.appName, value, "AppName"); }
        }

        public string Version
        {
            get { return this.version; }
            set { this.SetField(ref this.version, value, "Version"); }
        }

        public long PackageSize
        {
            get { return this.packageSize; }
            set { this.SetField(ref this.packageSize, value, "PackageSize"); }
        }

        public EzXapOperationStatus Status
        {
            get { return this.status; }
            private set { this.SetField(ref this.status, value, "Status"); }
        }

        public int Progress
        {
            get { return this.progress; }
            private set { this.SetField(ref this.progress, value, "Progress"); }
        }

        /// <summary>
        /// Bytes per second, measured about once a second while downloading.
        /// </summary>
        public long DownloadSpeed
        {
            get { return this.downloadSpeed; }
            internal set { this.SetField(ref this.downloadSpeed, value, "DownloadSpeed"); }
        }

        /// <summary>
        /// True while the package takes a download slot.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return this.Status == EzXapOperationStatus.Downloading
                    || this.Status == EzXapOperationStatus.DownloadSlowly
                    || this.Status == EzXapOperationStatus.ReConnectWaitingForDownloading;
            }
        }

        public void SetProgress(EzXapOperationStatus status)
        {
            this.Status = status;
        }

        public void SetProgress(int progress, EzXapOperationStatus status)
        {
            this.Progress = progress;
            this.Status = status;
        }

        /// <summary>
        /// Takes a slot at once, then fetches the market info and downloads the package to
        /// downloadPath in the background. The completion events run where this was started.
        /// </summary>
        public void RunFetchAndDownloadAsync(string downloadPath)
        {
            this.SetProgress(EzXapOperationStatus.Downloading);
            this.DownloadHelper.XapFileSavePath = downloadPath;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                this.FetchHelper.FetchInfoFromMarket();
                this.DownloadHelper.Download();
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error == null)
                {
                    this.FilePath = downloadPath;
                    this.SetProgress(100, EzXapOperationStatus.Downloaded);
                }
                else
                {
                    this.SetProgress(EzXapOperationStatus.DownloadFailed);
                }

                this.DownloadHelper.NotifyXapFileDownloadCompleted();
                if (this.RunFetchAndDownloadCompleted != null)
                {
                    this.RunFetchAndDownloadCompleted(this, new RunFetchAndDownloadCompletedEventArgs(this, e.Error));
                }
            };
            worker.RunWorkerAsync();
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }

    public class RunFetchAndDownloadCompletedEventArgs : EventArgs
    {
        public RunFetchAndDownloadCompletedEventArgs(EzXap downloadedXap, Exception error)
        {
            this.DownloadedXap = downloadedXap;
            this.Error = error;
        }

        public EzXap DownloadedXap { get; private set; }

        public Exception Error { get; private set; }
    }
}
