namespace DrateZo.WP7Tools.RemoteTools
{
    using System;

    using DrateZo.WP7Tools.XapTools;
    using Microsoft.SmartDevice.Connectivity;

    /// <summary>
    /// A package known by its GUID: an app installed on a device, or one on the marketplace.
    /// </summary>
    public class RemoteEzXap : EzXap
    {
        public RemoteEzXap(RemoteApplication application)
            : this(application.ProductID)
        {
            this.Application = application;
        }

        public RemoteEzXap(Guid appGuid)
            : base(null)
        {
            this.AppGuid = appGuid;
        }

        public RemoteApplication Application { get; private set; }

        public new string FilePath
        {
            get { return base.FilePath; }
            set { base.FilePath = value; }
        }

        public string VersionOnZuneMarket { get; set; }
    }
}
