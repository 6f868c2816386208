namespace DrateZo.WP7Tools.XapTools
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using DrateZo.WP7Tools.RemoteTools;

    public static class XapTools
    {
        /// <summary>
        /// nameAd + format(name with '_' for spaces, version) + "_" + guid when nameWithGuid +
        /// ".xap". A marketplace package is named by its marketplace version.
        /// </summary>
        public static string GetRenamedXapFileName(EzXap xap, string format, bool nameWithGuid, string nameAd)
        {
            RemoteEzXap remoteXap = xap as RemoteEzXap;
            string version = remoteXap != null ? remoteXap.VersionOnZuneMarket : xap.Version;
            string name = nameAd + string.Format(format, xap.AppName.Replace(' ', '_'), version);
            if (nameWithGuid)
            {
                name += "_" + xap.AppGuid;
            }

            return name + ".xap";
        }

        /// <summary>
        /// Adds every file under dir, subfolders included.
        /// </summary>
        public static void ListFiles(DirectoryInfo dir, List<string> list)
        {
            list.AddRange(dir.GetFiles("*", SearchOption.AllDirectories).Select(f => f.FullName));
        }
    }
}
