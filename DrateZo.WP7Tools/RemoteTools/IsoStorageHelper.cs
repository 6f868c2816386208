namespace DrateZo.WP7Tools.RemoteTools
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using DrateZo.WP7Tools.XapTools;
    using Microsoft.SmartDevice.Connectivity;

    /// <summary>
    /// Browses and edits an installed app's isolated store and keeps the RemoteFile tree in step.
    /// </summary>
    public static class IsoStorageHelper
    {
        /// <summary>
        /// Fills dir.Children from the device, depth levels down (1: the directory's own entries).
        /// </summary>
        public static void RefreshDirectory(RemoteFile dir, RemoteEzXap app, int depth, bool directoriesOnly)
        {
            dir.Children.Clear();
            if (depth < 1)
            {
                return;
            }

            foreach (RemoteFileInfo info in app.Application.GetIsolatedStore().GetDirectoryListing(dir.Path))
            {
                if (directoriesOnly && !info.IsDirectory())
                {
                    continue;
                }

                RemoteFile child = new RemoteFile(info) { Parent = dir };
                dir.Children.Add(child);
                if (child.IsDirectory)
                {
                    RefreshDirectory(child, app, depth - 1, directoriesOnly);
                }
            }
        }

        public static RemoteFile CreateDirectory(string newDirectoryName, RemoteEzXap app, RemoteFile dir)
        {
            RemoteIsolatedStorageFile store = app.Application.GetIsolatedStore();
            store.CreateDirectory(dir.Path + "\\" + newDirectoryName);
            RemoteFile newDirectory = new RemoteFile(store.GetDirectoryListing(dir.Path).First(i => i.Name == newDirectoryName)) { Parent = dir };
            dir.Children.Add(newDirectory);
            return newDirectory;
        }

        /// <summary>
        /// Deletes the directory with all it holds.
        /// </summary>
        public static void DeleteSelectedDirectory(RemoteEzXap app, RemoteFile dir)
        {
            app.Application.GetIsolatedStore().DeleteDirectory(dir.Path);
            if (dir.Parent != null)
            {
                dir.Parent.Children.Remove(dir);
            }
        }

        public static void DeleteSelectedFiles(RemoteEzXap app, List<RemoteFile> files, RemoteFile dir)
        {
            RemoteIsolatedStorageFile store = app.Application.GetIsolatedStore();
            foreach (RemoteFile file in files)
            {
                store.DeleteFile(file.Path);
                dir.Children.Remove(file);
            }
        }

        /// <summary>
        /// Copies the directory, under its own name, into the desktop folder.
        /// </summary>
        public static void DownloadFromSelectedDirectory(string desktopPath, RemoteEzXap app, RemoteFile dir)
        {
            Receive(app.Application.GetIsolatedStore(), dir.Path, dir.Name, true, desktopPath);
        }

        public static void DownloadFromSelectedFiles(string desktopPath, RemoteEzXap app, IEnumerable<RemoteFile> files)
        {
            RemoteIsolatedStorageFile store = app.Application.GetIsolatedStore();
            foreach (RemoteFile file in files)
            {
                Receive(store, file.Path, file.Name, file.IsDirectory, desktopPath);
            }
        }

        /// <summary>
        /// Puts a file in dir; a folder goes with all it holds under its own name or, without its
        /// root, its contents straight into dir.
        /// </summary>
        public static void UploadToSelectedDirectory(RemoteEzXap app, RemoteFile dir, string desktopFileOrDirectory, bool includeRootDirectory)
        {
            Send(app.Application.GetIsolatedStore(), desktopFileOrDirectory, dir.Path, includeRootDirectory);
        }

        public static void UploadToSelectedFiles(RemoteEzXap app, RemoteFile dir, string[] desktopFilenames)
        {
            RemoteIsolatedStorageFile store = app.Application.GetIsolatedStore();
            foreach (string desktopFilename in desktopFilenames)
            {
                Send(store, desktopFilename, dir.Path, true);
            }
        }

        private static void Receive(RemoteIsolatedStorageFile store, string devicePath, string name, bool isDirectory, string desktopFolder)
        {
            string target = Path.Combine(desktopFolder, name);
            if (!isDirectory)
            {
                store.ReceiveFile(devicePath, target);
                return;
            }

            Directory.CreateDirectory(target);
            foreach (RemoteFileInfo info in store.GetDirectoryListing(devicePath))
            {
                Receive(store, info.Path, info.Name, info.IsDirectory(), target);
            }
        }

        private static void Send(RemoteIsolatedStorageFile store, string desktopPath, string deviceFolder, bool includeRoot)
        {
            string devicePath = deviceFolder + "\\" + Path.GetFileName(desktopPath.TrimEnd(Path.DirectorySeparatorChar));
            if (File.Exists(desktopPath))
            {
                store.SendFile(desktopPath, devicePath);
                return;
            }

            string target = includeRoot ? devicePath : deviceFolder;
            store.CreateDirectory(target);
            foreach (string entry in Directory.GetFileSystemEntries(desktopPath))
            {
                Send(store, entry, target, true);
            }
        }
    }
}
