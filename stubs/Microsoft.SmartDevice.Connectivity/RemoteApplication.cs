// Stand-in for the Windows Phone SDK device library: an installed app is its folder on the device.
namespace Microsoft.SmartDevice.Connectivity
{
    using System;
    using System.IO;

    public class RemoteApplication
    {
        internal RemoteApplication(Guid productId, string folder)
        {
            this.ProductID = productId;
            this.Folder = folder;
        }

        public Guid ProductID { get; private set; }

        internal string Folder { get; private set; }

        public RemoteIsolatedStorageFile GetIsolatedStore()
        {
            return new RemoteIsolatedStorageFile(Path.Combine(this.Folder, "IsolatedStore"));
        }

        public void Uninstall()
        {
            Directory.Delete(this.Folder, true);
        }
    }
}
