namespace DrateZo.WP7Tools.XapTools
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;

    using DrateZo.WP7Tools.Properties;
    using DrateZo.WP7Tools.RemoteTools;
    using Ionic.Zip;

    /// <summary>
    /// Fills a package's GUID, name, version and size from its manifest or from the marketplace.
    /// </summary>
    public class FetchHelper
    {
        private readonly EzXap xap;

        public FetchHelper(EzXap xap)
        {
            this.xap = xap;
        }

        /// <summary>
        /// Reads the Deployment/App element of WMAppManifest.xml. A file that isn't a zip throws
        /// ZipException.
        /// </summary>
        public void FetchInfoFromLocalPath()
        {
            XElement app;
            using (ZipFile zip = ZipFile.Read(this.xap.FilePath))
            using (Stream manifest = zip["WMAppManifest.xml"].OpenReader())
            {
                app = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "App");
            }

            this.xap.AppGuid = new Guid((string)app.Attribute("ProductID"));
            this.xap.AppName = (string)app.Attribute("Title");
            this.xap.Version = (string)app.Attribute("Version");
            this.xap.PackageSize = new FileInfo(this.xap.FilePath).Length;
        }

        /// <summary>
        /// GET {MarketplaceUrl}apps/{guid}. An unknown app throws WebException.
        /// </summary>
        public void FetchInfoFromMarket()
        {
            XElement app;
            using (WebClient client = new WebClient())
            {
                app = XElement.Parse(client.DownloadString(Settings.Default.MarketplaceUrl + "apps/" + this.xap.AppGuid));
            }

            this.xap.AppName = (string)app.Element("title");
            this.xap.PackageSize = (long)app.Element("size");
            RemoteEzXap remoteXap = this.xap as RemoteEzXap;
            if (remoteXap != null)
            {
                remoteXap.VersionOnZuneMarket = (string)app.Element("version");
            }
            else
            {
                this.xap.Version = (string)app.Element("version");
            }
        }
    }
}
