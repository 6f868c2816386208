// Stand-in for the Windows Phone SDK device library: an app's isolated store is a folder; device
// paths use '\' and map onto it on any OS.
namespace Microsoft.SmartDevice.Connectivity
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class RemoteIsolatedStorageFile
    {
        private readonly string folder;

        internal RemoteIsolatedStorageFile(string folder)
        {
            this.folder = folder;
        }

        public List<RemoteFileInfo> GetDirectoryListing(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(this.Local(path));
            return dir.GetFileSystemInfos().Select(i => new RemoteFileInfo(path.TrimEnd('\\') + "\\" + i.Name, i)).ToList();
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(this.Local(path));
        }

        public void DeleteDirectory(string path)
        {
            Directory.Delete(this.Local(path), true);
        }

        public void DeleteFile(string path)
        {
            File.Delete(this.Local(path));
        }

        public void ReceiveFile(string devicePath, string desktopPath)
        {
            File.Copy(this.Local(devicePath), desktopPath, true);
        }

        public void SendFile(string desktopPath, string devicePath)
        {
            File.Copy(desktopPath, this.Local(devicePath), true);
        }

        private string Local(string path)
        {
            return Path.Combine(this.folder, path.Trim('\\').Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
