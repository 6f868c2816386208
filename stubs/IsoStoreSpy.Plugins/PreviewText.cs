// Replacement of the outside preview plug-in library: previews text files as their text.
namespace IsoStoreSpy.Plugins
{
    using System.IO;
    using System.Linq;

    using IsoStoreSpy.Plugins.Shared;
    using Microsoft.SmartDevice.Connectivity;

    public class PreviewText : IPreviewPlugin
    {
        private static readonly string[] Extensions = { ".txt", ".xml", ".ini", ".log", ".json", ".config", ".csv" };

        public bool CheckFileInfoIsSupported(RemoteFileInfo fileInfo)
        {
            return Extensions.Contains(Path.GetExtension(fileInfo.Name).ToLowerInvariant());
        }

        /// <summary>
        /// Reads any file as text, so it also serves as the fallback for unknown files.
        /// </summary>
        public object Initialize(RemoteFileInfoManager manager)
        {
            return File.ReadAllText(manager.LocalFilePath);
        }
    }
}
