/*
 * Browses and edits the isolated storage of the application selected in its own
 * ApplicationViewModel. ChangeIsoStorageApp resets the tree to a single entry, selects it and
 * loads it. The SelectedDirectory setter keeps a subscription on that directory's file selection,
 * so SelectedFiles, SelectedFile and HaveSelectedFile notify whenever that selection changes.
 * Create, delete, download, upload and refresh all hand the selected application plus the selected
 * directory or files to IsoStorageHelper, and uploads reload the directory afterwards.
 * SetContentFromSelectedFile picks a preview plugin for the first selected file and caches its
 * content.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DrateZo.WP7Tools.RemoteTools;
using Microsoft.SmartDevice.Connectivity;
using System.Collections.Specialized;
using DrateZo.Tools;
using IsoStoreSpy.Plugins;
using IsoStoreSpy.Plugins.Shared;

namespace Elvatec.Deploy.ViewModels
{
    public class IsoStorageViewModel : BaseViewModel
    {
        #region 属性

        public const string ApplicationViewModelPropertyName = "ApplicationViewModel";
        private ApplicationViewModel _ApplicationViewModel = null;
        public ApplicationViewModel ApplicationViewModel
        {
            get
            {
                return _ApplicationViewModel;
            }

            set
            {
                if (_ApplicationViewModel != value)
                {
                    _ApplicationViewModel = value;
                    NotifyPropertyChanged(ApplicationViewModelPropertyName);
                }
            }
        }

        public const string DirectoriesPropertyName = "Directories";
        /// <summary>
        /// Stays null until ChangeIsoStorageApp builds the tree.
        /// </summary>
        private ObservableCollection<RemoteFile> _Directories = null;
        public ObservableCollection<RemoteFile> Directories
        {
            get
            {
                return _Directories;
            }

            set
            {
                if (_Directories != value)
                {
                    _Directories = value;
                    NotifyPropertyChanged(DirectoriesPropertyName);
                }
            }
        }

        public const string HaveSelectedDirectoryPropertyName = "HaveSelectedDirectory";
        /// <summary>
        /// Derived on each read. The SelectedDirectory setter raises its notification.
        /// </summary>
        public bool HaveSelectedDirectory
        {
            get
            {
                return SelectedDirectory != null;
            }
        }

        public const string HaveSelectedFilePropertyName = "HaveSelectedFile";
        public bool HaveSelectedFile
        {
            get
            {
                // False both when SelectedFiles is null and when it is empty.
                return SelectedFiles != null && SelectedFiles.Count > 0;
            }
        }

        public const string PluginsPropertyName = "Plugins";
        private ObservableCollection<IPreviewPlugin> _Plugins = new ObservableCollection<IPreviewPlugin>();
        public ObservableCollection<IPreviewPlugin> Plugins
        {
            get
            {
                return _Plugins;
            }

            set
            {
                if (_Plugins != value)
                {
                    _Plugins = value;
                    NotifyPropertyChanged(PluginsPropertyName);
                }
            }
        }

        public const string SelectedDirectoryPropertyName = "SelectedDirectory";
        private RemoteFile _SelectedDirectory = null;
        public RemoteFile SelectedDirectory
        {
            get
            {
                return _SelectedDirectory;
            }

            // Moves the subscription from the old directory's selection to the new one's, so that
            // SelectedFiles follows it. A null directory subscribes to nothing.
            set
            {
                // Checks for a real change first, so reassigning the same directory neither
                // resubscribes nor notifies.
                if (_SelectedDirectory != value)
                {
                    if (_SelectedDirectory != null)
                    {
                        _SelectedDirectory.SelectedFiles.CollectionChanged -= new NotifyCollectionChangedEventHandler(SelectedFiles_CollectionChanged);
                    }
                    _SelectedDirectory = value;
                    if (value != null)
                    {
                        _SelectedDirectory.SelectedFiles.CollectionChanged += new NotifyCollectionChangedEventHandler(SelectedFiles_CollectionChanged);
                    }
                    NotifyPropertyChanged(SelectedDirectoryPropertyName);
                    NotifyPropertyChanged(HaveSelectedDirectoryPropertyName);
                }
            }
        }

        private void _SelectedDirectory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SelectedFilesPropertyName)
            {
                SelectedFiles = SelectedDirectory.SelectedFiles;
            }
        }

        /// <summary>
        /// Always the head of SelectedFiles. Its notification is raised by the SelectedFiles
        /// setter, not here.
        /// </summary>
        public RemoteFile SelectedFile
        {
            get
            {
                if (SelectedFiles != null && SelectedFiles.Count > 0)
                {
                    return SelectedFiles[0];
                }
                else
                {
                    return null;
                }
            }
        }

        public const string SelectedFilePropertyName = "SelectedFile";
        public const string SelectedFilesPropertyName = "SelectedFiles";
        private ObservableCollection<RemoteFile> _SelectedFiles = null;
        public ObservableCollection<RemoteFile> SelectedFiles
        {
            get
            {
                return _SelectedFiles;
            }

            // Has no equality check, so assigning even the same collection raises all three
            // notifications.
            set
            {
                _SelectedFiles = value;
                NotifyPropertyChanged(SelectedFilesPropertyName);
                NotifyPropertyChanged(HaveSelectedFilePropertyName);
                NotifyPropertyChanged(SelectedFilePropertyName);
            }
        }

        private RemoteIsolatedStorageFile SelectedIsolatedStore
        {
            get
            {
                if (ApplicationViewModel != null && ApplicationViewModel.SelectedRemoteApplication != null)
                {
                    return ApplicationViewModel.SelectedRemoteApplication.Application.GetIsolatedStore();
                }
                return null;
            }
        }

        private static string tempDirectory = null;
        /// <summary>
        /// Created on first read and cached in a static field, so every instance shares one
        /// directory for the life of the process.
        /// </summary>
        public static string TempDirectory
        {
            get
            {
                if (tempDirectory == null)
                {
                    tempDirectory = DirectoryOperation.CreateTemporaryDirectory();
                }
                return tempDirectory;
            }
        }

        #endregion 属性

        public IsoStorageViewModel()
        {
            // Each instance owns its own ApplicationViewModel, and every storage call below
            // depends on that object's SelectedRemoteApplication.
            ApplicationViewModel = new ApplicationViewModel();
        }

        public void ChangeIsoStorageApp()
        {
            // Starts a fresh tree with one entry built from null. Selecting it moves the
            // file-selection subscription onto that entry.
            Directories = new ObservableCollection<RemoteFile>() { new RemoteFile(null) };
            SelectedDirectory = Directories[0];

            // Starts as a separate empty collection. It becomes the directory's own collection on
            // that collection's next change.
            SelectedFiles = new ObservableCollection<RemoteFile>();

            // Loads the new root right away, so the view shows content after switching apps.
            RefreshSelectedDirectory();
        }

        public RemoteFile CreateDirectory(string newDirectoryName)
        {
            return IsoStorageHelper.CreateDirectory(newDirectoryName,
                ApplicationViewModel.SelectedRemoteApplication,
                SelectedDirectory
                );
        }

        public void DeleteSelectedDirectory()
        {
            IsoStorageHelper.DeleteSelectedDirectory(ApplicationViewModel.SelectedRemoteApplication, SelectedDirectory);
        }

        public void DeleteSelectedFiles()
        {
            // ToList hands the helper a copy, so later changes to SelectedFiles do not alter the
            // list being deleted.
            IsoStorageHelper.DeleteSelectedFiles(ApplicationViewModel.SelectedRemoteApplication, SelectedFiles.ToList(), SelectedDirectory);
        }

        public void DownloadFromSelectedDirectory(string path)
        {
            IsoStorageHelper.DownloadFromSelectedDirectory(path,
                ApplicationViewModel.SelectedRemoteApplication,
                SelectedDirectory
                );
        }

        public void DownloadFromSelectedFiles(string path)
        {
            IsoStorageHelper.DownloadFromSelectedFiles(path,
                ApplicationViewModel.SelectedRemoteApplication,
                SelectedFiles);
        }

        private void RefreshDirectory(RemoteFile directory)
        {
            // The load depth comes from application settings, so how many levels one refresh
            // fetches is configured outside this class.
            IsoStorageHelper.RefreshDirectory(
                directory,
                ApplicationViewModel.SelectedRemoteApplication,
                DrateZo.WP7Tools.Properties.Settings.Default.IsoStorageLoadDepth,
                false
                );
        }

        public void RefreshSelectedDirectory()
        {
            RefreshDirectory(SelectedDirectory);
        }

        /// <summary>
        /// 刷新指定的目录
        /// </summary>
        /// <param name="dir"></param>
        public void RefreshSelectedDirectory(RemoteFile dir)
        {
            RefreshDirectory(dir);
        }

        private void SelectedFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The SelectedFiles setter already raises these three names, so each notification is
            // raised twice per change.
            SelectedFiles = SelectedDirectory.SelectedFiles;
            NotifyPropertyChanged(SelectedFilesPropertyName);
            NotifyPropertyChanged(HaveSelectedFilePropertyName);
            NotifyPropertyChanged(SelectedFilePropertyName);
        }

        public void SetContentFromSelectedFile()
        {
            // Taken once so that every check below works on the same file.
            RemoteFile selectedfile = SelectedFile;
            // Content is loaded once per file and reused until IsContentLoaded is cleared. Files
            // of 1048576 bytes or more are never previewed.
            if (selectedfile != null && !selectedfile.IsContentLoaded)
            {
                selectedfile.Content = null;
                if (selectedfile.RemoteFileInfo.Length < 1048576L)
                {
                    // Plugin order matters: the first plugin that supports the file, or the text
                    // previewer, is the only one tried.
                    foreach (IPreviewPlugin plugin in Plugins)
                    {
                        if (plugin.CheckFileInfoIsSupported(selectedfile.RemoteFileInfo) || plugin is PreviewText)
                        {
                            // The text previewer works as a fallback for unsupported files up to
                            // 5120 bytes, and handles no file above 102400 bytes. For example, a
                            // 20000-byte unsupported file reaches the text previewer, exceeds
                            // 5120, and the loop stops with Content still null.
                            if (
                                (plugin is PreviewText && selectedfile.Size > 5120L && !plugin.CheckFileInfoIsSupported(selectedfile.RemoteFileInfo))
                                || (plugin is PreviewText && selectedfile.Size > 102400L)
                                || SelectedFile == null
                                )
                            {
                                break;
                            }

                            // Each preview attempt gets its own new temporary directory rather
                            // than the shared TempDirectory.
                            RemoteFileInfoManager manager = new RemoteFileInfoManager(
                                ApplicationViewModel.SelectedRemoteApplication.Application,
                                selectedfile.RemoteFileInfo,
                                DirectoryOperation.CreateTemporaryDirectory());
                            try
                            {
                                selectedfile.Content = plugin.Initialize(manager);
                                selectedfile.IsContentLoaded = true;
                            }
                            catch (Exception ex)
                            {
                                // A failed load leaves the file unmarked, so the next call tries
                                // again.
                                selectedfile.IsContentLoaded = false;
                                selectedfile.Content = null;
                                App.ShowError(ex.Message);
                            }
                            // Only one plugin is ever tried, whether it succeeds or fails.
                            break;
                        }
                    }
                }
            }
        }

        // 上传
        public void UploadToSelectedDirectory(string desktopFileOrDirectory, bool includeRootDirectory=true)
        {
            IsoStorageHelper.UploadToSelectedDirectory(
                ApplicationViewModel.SelectedRemoteApplication,
                SelectedDirectory,
                desktopFileOrDirectory,
                includeRootDirectory);

            // Reloads after the upload so the new entries appear in the selected directory.
            RefreshSelectedDirectory();
        }

        public void UploadToSelectedFiles(string[] desktopFilenames)
        {
            IsoStorageHelper.UploadToSelectedFiles(
                ApplicationViewModel.SelectedRemoteApplication,
                SelectedDirectory,
                desktopFilenames);

            // Reloads after the upload so the new files appear in the selected directory.
            RefreshSelectedDirectory();
        }
    }
}
