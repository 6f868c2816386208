namespace DrateZo.WP7Tools.XapTools
{
    /// <summary>
    /// The state of a package, shown by its text.
    /// </summary>
    public class EzXapOperationStatus
    {
        public static readonly EzXapOperationStatus Ready = new EzXapOperationStatus("就绪", false);

        public static readonly EzXapOperationStatus DownloadAdded = new EzXapOperationStatus("已添加下载", false);

        public static readonly EzXapOperationStatus WaitingForDownloading = new EzXapOperationStatus("等待下载", true);

        public static readonly EzXapOperationStatus Downloading = new EzXapOperationStatus("正在下载", true);

        public static readonly EzXapOperationStatus DownloadSlowly = new EzXapOperationStatus("下载缓慢", true);

        public static readonly EzXapOperationStatus ReConnectWaitingForDownloading = new EzXapOperationStatus("等待重新连接", true);

        public static readonly EzXapOperationStatus Downloaded = new EzXapOperationStatus("下载完成", false);

        public static readonly EzXapOperationStatus DownloadFailed = new EzXapOperationStatus("下载失败", false);

        public static readonly EzXapOperationStatus Deploying = new EzXapOperationStatus("正在部署", true);

        public static readonly EzXapOperationStatus Deployed = new EzXapOperationStatus("部署完成", false);

        public static readonly EzXapOperationStatus DeployFailed = new EzXapOperationStatus("部署失败", false);

        private readonly string text;

        private EzXapOperationStatus(string text, bool isInOperation)
        {
            this.text = text;
            this.IsInOperation = isInOperation;
        }

        public bool IsInOperation { get; private set; }

        public override string ToString()
        {
            return this.text;
        }
    }
}
