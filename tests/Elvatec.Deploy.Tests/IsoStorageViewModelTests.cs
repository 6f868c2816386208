/*
 * Tests the isolated-storage view model against an emulator device. Each test gets an app
 * installed from a TestEnvironment package and a temporary desktop folder holding a small file
 * tree. Uploads, directory creation and deletion, selection, downloads and the text preview plugin
 * are checked through the RemoteFile tree the view model exposes. The first directory in that tree
 * is the app's storage root. xUnit builds a new instance for each test, so every test starts with
 * a freshly installed app under a new Guid and an empty root.
 */
using System;
using System.IO;
using System.Linq;
using DrateZo.Tools;
using DrateZo.WP7Tools.RemoteTools;
using Elvatec.Deploy.ViewModels;
using IsoStoreSpy.Plugins;
using IsoStoreSpy.Plugins.Shared;
using Microsoft.SmartDevice.Connectivity;
using Xunit;

namespace Elvatec.Deploy.Tests
{
    public class IsoStorageViewModelTests
    {
        private readonly IsoStorageViewModel viewModel = new IsoStorageViewModel();

        private readonly RemoteApplication app;

        /// <summary>
        /// Local source tree for uploads, in a new temporary directory for each test instance.
        /// </summary>
        private readonly string desktop = DirectoryOperation.CreateTemporaryDirectory();

        public IsoStorageViewModelTests()
        {
            Guid guid = Guid.NewGuid();
            // The emulator comes from a new DeviceViewModel and is connected before the install.
            // The installed app is then selected as a RemoteEzXap so that ChangeIsoStorageApp has
            // an app to work on.
            Device emulator = new DeviceViewModel().CurrentEzEmulator.ConnectionManager.CurrentDevice;
            emulator.Connect();
            this.app = emulator.InstallApplication(guid, TestEnvironment.MakeXap(guid, "Store", "1.0"));
            this.viewModel.ApplicationViewModel.SelectedRemoteApplications.Add(new RemoteEzXap(this.app));

            // Desktop: a.txt, b.log, folder\sub\c.txt
            File.WriteAllText(Path.Combine(this.desktop, "a.txt"), "text a");
            File.WriteAllText(Path.Combine(this.desktop, "b.log"), "text b");
            Directory.CreateDirectory(Path.Combine(this.desktop, "folder", "sub"));
            File.WriteAllText(Path.Combine(this.desktop, "folder", "sub", "c.txt"), "text c");

            // Runs after the app is selected. From then on the tests expect Directories[0] to be
            // the storage root and also the selected directory.
            this.viewModel.ChangeIsoStorageApp();
        }

        /// <summary>
        /// The storage root as listed by the view model. It is only valid after ChangeIsoStorageApp
        /// has run in the constructor.
        /// </summary>
        private RemoteFile Root
        {
            get { return this.viewModel.Directories[0]; }
        }

        /// <summary>
        /// Single throws when no child, or more than one child, has the name, so a missing entry
        /// fails the test at this call.
        /// </summary>
        private RemoteFile Child(RemoteFile dir, string name)
        {
            return dir.Children.Single(f => f.Name == name);
        }

        [Fact]
        public void UploadedFilesAndFoldersAreListed()
        {
            Assert.Same(this.Root, this.viewModel.SelectedDirectory);
            Assert.Empty(this.Root.Children);

            this.viewModel.UploadToSelectedFiles(new[] { Path.Combine(this.desktop, "a.txt"), Path.Combine(this.desktop, "b.log") });
            // With false, the folder's contents go into the selected directory without the folder
            // itself. As a result "sub" appears directly under the root, with c.txt inside.
            this.viewModel.UploadToSelectedDirectory(Path.Combine(this.desktop, "folder"), false);
            Assert.Equal(new[] { "a.txt", "b.log", "sub" }, this.Root.Children.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal("c.txt", this.Child(this.Child(this.Root, "sub"), "c.txt").Name);

            // With the default, the folder itself is uploaded under the root, and the listing of
            // its nested "sub" holds no children until it is refreshed.
            this.viewModel.UploadToSelectedDirectory(Path.Combine(this.desktop, "folder"));
            RemoteFile folder = this.Child(this.Root, "folder");
            Assert.True(folder.IsDirectory);
            Assert.Equal(@"\folder\sub", this.Child(folder, "sub").Path);
            Assert.Empty(this.Child(folder, "sub").Children);

            this.viewModel.RefreshSelectedDirectory(folder);
            // After the folder is refreshed, c.txt is listed with its size: "text c" written by
            // File.WriteAllText is 6 bytes.
            Assert.Equal(6, this.Child(this.Child(folder, "sub"), "c.txt").Size);
        }

        [Fact]
        public void DirectoriesAreCreatedAndDeletedWithWhatTheyHold()
        {
            // Created under the selected directory, which at this point is the root.
            RemoteFile created = this.viewModel.CreateDirectory("new");
            Assert.Contains(created, this.Root.Children);
            this.viewModel.SelectedDirectory = created;
            this.viewModel.UploadToSelectedDirectory(Path.Combine(this.desktop, "folder"));
            this.viewModel.UploadToSelectedFiles(new[] { Path.Combine(this.desktop, "a.txt"), Path.Combine(this.desktop, "b.log") });
            // Selecting a file in the selected directory's list makes it the view model's
            // SelectedFile.
            created.SelectedFiles.Add(this.Child(created, "a.txt"));
            Assert.Same(this.Child(created, "a.txt"), this.viewModel.SelectedFile);

            // Only the selected a.txt is removed; b.log and the uploaded folder remain.
            this.viewModel.DeleteSelectedFiles();
            Assert.Equal(new[] { "b.log", "folder" }, created.Children.Select(f => f.Name).OrderBy(n => n));

            // Deletes the selected directory with everything in it. Refreshing the root afterwards
            // checks that the device no longer has it either.
            this.viewModel.DeleteSelectedDirectory();
            Assert.Empty(this.Root.Children);
            this.viewModel.SelectedDirectory = this.Root;
            this.viewModel.RefreshSelectedDirectory();
            Assert.Empty(this.Root.Children);
        }

        [Fact]
        public void ClearedDirectorySelectionIgnoresItsFiles()
        {
            this.viewModel.UploadToSelectedFiles(new[] { Path.Combine(this.desktop, "a.txt") });
            this.viewModel.SelectedDirectory = null;

            // With no directory selected, a selection made in the root's file list is not taken up
            // as SelectedFile.
            this.Root.SelectedFiles.Add(this.Child(this.Root, "a.txt"));

            Assert.Null(this.viewModel.SelectedFile);
        }

        [Fact]
        public void FilesAndDirectoriesAreDownloaded()
        {
            this.viewModel.UploadToSelectedDirectory(Path.Combine(this.desktop, "folder"));
            this.viewModel.UploadToSelectedFiles(new[] { Path.Combine(this.desktop, "a.txt") });
            string target = DirectoryOperation.CreateTemporaryDirectory();

            this.Root.SelectedFiles.Add(this.Child(this.Root, "a.txt"));
            // The file download writes the selected a.txt straight into target. The directory
            // download recreates the selected folder by name, with its whole subtree.
            this.viewModel.DownloadFromSelectedFiles(target);
            this.viewModel.SelectedDirectory = this.Child(this.Root, "folder");
            this.viewModel.DownloadFromSelectedDirectory(target);

            Assert.Equal("text a", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("text c", File.ReadAllText(Path.Combine(target, "folder", "sub", "c.txt")));
        }

        [Fact]
        public void PreviewTextShowsTextFiles()
        {
            this.viewModel.UploadToSelectedFiles(new[] { Path.Combine(this.desktop, "a.txt") });
            File.WriteAllText(Path.Combine(this.desktop, "data.bin"), "raw");
            this.viewModel.UploadToSelectedFiles(new[] { Path.Combine(this.desktop, "data.bin") });
            PreviewText plugin = new PreviewText();
            RemoteFile text = this.Child(this.Root, "a.txt");

            // Support is decided from the file's RemoteFileInfo: the .txt file is accepted and the
            // .bin file is not, although both hold plain text.
            Assert.True(plugin.CheckFileInfoIsSupported(text.RemoteFileInfo));
            Assert.False(plugin.CheckFileInfoIsSupported(this.Child(this.Root, "data.bin").RemoteFileInfo));
            // The manager works over the installed app and a temporary folder, and Initialize
            // returns the file's text through it.
            RemoteFileInfoManager manager = new RemoteFileInfoManager(this.app, text.RemoteFileInfo, DirectoryOperation.CreateTemporaryDirectory());
            Assert.Equal("text a", plugin.Initialize(manager));
        }
    }
}
