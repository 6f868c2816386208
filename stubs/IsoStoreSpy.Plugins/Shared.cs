// Replacement of the outside preview plug-in library: the plug-in contract and the manager that
// copies a device file into a temporary folder for a plug-in to read.
namespace IsoStoreSpy.Plugins.Shared
{
    using System.IO;

    using Microsoft.SmartDevice.Connectivity;

    public interface IPreviewPlugin
    {
        bool CheckFileInfoIsSupported(RemoteFileInfo fileInfo);

        object Initialize(RemoteFileInfoManager manager);
    }

    public class RemoteFileInfoManager
    {
        public RemoteFileInfoManager(RemoteApplication application, RemoteFileInfo fileInfo, string tempDirectory)
        {
            this.LocalFilePath = Path.Combine(tempDirectory, fileInfo.Name);
            application.GetIsolatedStore().ReceiveFile(fileInfo.Path, this.LocalFilePath);
        }

        public string LocalFilePath { get; private set; }
    }
}
