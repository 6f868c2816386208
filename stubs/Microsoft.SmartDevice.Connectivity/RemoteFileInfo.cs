// Stand-in for the Windows Phone SDK device library: one entry of an isolated store listing.
namespace Microsoft.SmartDevice.Connectivity
{
    using System.IO;

    public class RemoteFileInfo
    {
        private readonly FileSystemInfo info;

        internal RemoteFileInfo(string path, FileSystemInfo info)
        {
            this.Path = path;
            this.info = info;
        }

        public string Name
        {
            get { return this.info.Name; }
        }

        /// <summary>
        /// The device path, such as \folder\file.txt.
        /// </summary>
        public string Path { get; private set; }

        public long Length
        {
            get { return this.IsDirectory() ? 0 : ((FileInfo)this.info).Length; }
        }

        public bool IsDirectory()
        {
            return this.info is DirectoryInfo;
        }
    }
}
