/*
 * Code-behind for the main window, wiring its local-package, marketplace-download and device
 * controls to the view models. Local and downloaded packages go into collections on the App-wide
 * XapViewModel through XapOpearionHelper. Deployments go to whichever device the phone/emulator
 * toggle last chose. The device controls are bound to a private IsoStorageViewModel, and their
 * handlers run their work through Run, which turns exceptions into error dialogs. The static
 * current field lets code anywhere show or hide the busy overlay of the last constructed window.
 */
namespace Elvatec.Deploy
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Elvatec.Deploy.LocalTools;
    using Elvatec.Deploy.ViewModels;
    using DrateZo.WP7Tools.Properties;
    using DrateZo.WP7Tools.RemoteTools;
    using DrateZo.WP7Tools.XapTools;
    using IsoStoreSpy.Plugins;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by the constructor. The static busy-overlay methods dereference it, so calling them
        /// before a window exists throws NullReferenceException.
        /// </summary>
        private static MainWindow current;

        private readonly AnimationHelper animationHelper;

        private readonly IsoStorageViewModel isoStorageViewModel = new IsoStorageViewModel();

        /// <summary>
        /// Row index where the left button went down on OperateList, or -1 when no drag is pending.
        /// MouseMove starts a drag only when the index is non-negative and resets it once
        /// DoDragDrop returns.
        /// </summary>
        private int dragIndex = -1;

        public MainWindow()
        {
            this.InitializeComponent();
            current = this;
            this.animationHelper = new AnimationHelper(this);
            // The window binds to the shared XapViewModel, but DevicePage gets its own storage
            // view model, so the device page's bindings resolve against isoStorageViewModel
            // instead.
            this.DataContext = App.XapViewModelDataContext;
            this.DevicePage.DataContext = this.isoStorageViewModel;
            this.isoStorageViewModel.Plugins.Add(new PreviewText());
            // Errors from loading the application list appear only as an error dialog; a
            // successful load needs no handling here.
            this.isoStorageViewModel.ApplicationViewModel.LoadRemoteApplicationCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    App.ShowError(e.Error.Message);
                }
            };

            // 载入未完成的下载
            if (Directory.Exists(Settings.Default.DownloadFolder))
            {
                // Only files with the .tmp extension in the download folder are reloaded into
                // DownloadingXapCol. The Exists check skips the scan when the folder has not been
                // created yet.
                XapOpearionHelper.RunStaticSortAsync(Settings.Default.DownloadFolder, App.XapViewModelDataContext.DownloadingXapCol, ".tmp");
            }
        }

        private XapViewModel XapViewModel
        {
            get { return App.XapViewModelDataContext; }
        }

        /// <summary>
        /// Shows the busy text over the window; callable from any thread.
        /// </summary>
        public static void StartLongOperation(string message)
        {
            // BeginInvoke only queues the change, so a UI-thread caller that keeps the thread busy
            // won't see the overlay until it yields. A later StopLongOperation is queued at the
            // same priority, so it runs after this update and show and hide stay in order.
            current.Dispatcher.BeginInvoke(new Action(() =>
            {
                current.BusyText.Text = message;
                current.BusyPanel.Visibility = Visibility.Visible;
            }));
        }

        public static void StopLongOperation()
        {
            current.Dispatcher.BeginInvoke(new Action(() => current.BusyPanel.Visibility = Visibility.Collapsed));
        }

        /// <summary>
        /// Runs the action synchronously on the calling thread and shows any exception's message
        /// instead of letting it reach the dispatcher. Work that the action starts asynchronously
        /// is not covered.
        /// </summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                App.ShowError(ex.Message);
            }
        }

        private void MainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Lists inside the pages raise this event too.
            if (e.Source == this.MainTab && this.animationHelper != null)
            {
                // The slide-in storyboard is retargeted to the newly selected tab's content before
                // it starts. The null check above skips selection events raised before the
                // constructor assigns animationHelper.
                AnimationHelper.SetStoryboardTarget(this.animationHelper.SlideInAnimation, (DependencyObject)((TabItem)this.MainTab.SelectedItem).Content);
                this.animationHelper.SlideInSB.Begin();
            }
        }

        #region 本地程序包

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            XapOpearionHelper.RunStaticSortAsync(this.FolderBox.Text, this.XapViewModel.InputXapCol);
        }

        private void InputList_Drop(object sender, DragEventArgs e)
        {
            // The as cast yields null for drops that carry no file list, such as dragged text, and
            // such drops are ignored.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null)
            {
                XapOpearionHelper.RunStaticSortAsync(new List<string>(files), this.XapViewModel.InputXapCol);
            }
        }

        private void InputList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores both the focused package and a snapshot of every selected one. The snapshot
            // is a new collection, so it changes only when this handler runs again.
            this.XapViewModel.SelectedLocalXap = this.InputList.SelectedItem as EzXap;
            this.XapViewModel.SelectedLocalXaps = new Collection<EzXap>(this.InputList.SelectedItems.Cast<EzXap>().ToList());
        }

        private void DeployButton_Click(object sender, RoutedEventArgs e)
        {
            // Deploys the selection snapshot to the device chosen by the phone/emulator buttons;
            // the deployed packages are listed in DeployXapCol.
            App.DeviceViewModelDataContext.CurrentOperatingEzDevice.RunDeployAsync(this.XapViewModel.SelectedLocalXaps, this.XapViewModel.DeployXapCol);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Iterates the snapshot rather than InputXapCol, so removing from InputXapCol inside
            // the loop does not break the enumeration.
            foreach (EzXap xap in this.XapViewModel.SelectedLocalXaps)
            {
                this.XapViewModel.InputXapCol.Remove(xap);
            }
        }

        #endregion 本地程序包

        #region 市场下载

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            Guid guid;
            // Surrounding spaces are trimmed first. TryParse accepts the usual GUID layouts, such
            // as with or without braces and hyphens; anything else stops here.
            if (!Guid.TryParse(this.GuidBox.Text.Trim(), out guid))
            {
                App.ShowError("GUID格式无效");
                return;
            }

            RemoteEzXap xap = new RemoteEzXap(guid);
            try
            {
                // Runs synchronously on the UI thread, so the window does not respond until the
                // marketplace answers or fails. A failure shows its message and downloads nothing.
                xap.FetchHelper.FetchInfoFromMarket();
            }
            catch (Exception ex)
            {
                App.ShowError("无法从市场获取应用信息\n" + ex.Message);
                return;
            }

            // IsChecked is a bool?, so only a checked box (true) asks for deployment after the
            // download; null counts as unchecked.
            XapOpearionHelper.DownloadXap(xap, this.DeployAfterDownloadBox.IsChecked == true);
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a list row, so its DataContext is that row's package.
            EzXap xap = (EzXap)((FrameworkElement)sender).DataContext;
            // Only a package that was added but never started, or whose download failed, can be
            // started; clicks on packages in other states do nothing.
            if (xap.Status == EzXapOperationStatus.DownloadAdded || xap.Status == EzXapOperationStatus.DownloadFailed)
            {
                XapOpearionHelper.BeginDownloadXap(xap);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            EzXap xap = (EzXap)((FrameworkElement)sender).DataContext;
            // The download is cancelled before its row leaves DownloadingXapCol.
            xap.DownloadHelper.CancelDownload();
            this.XapViewModel.DownloadingXapCol.Remove(xap);
        }

        private void OperateList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dragIndex = ListViewTools.GetCurrentIndex(e.GetPosition, this.OperateList);
        }

        private void OperateList_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this.dragIndex >= 0)
            {
                // DoDragDrop blocks until the drop finishes, so OperateList_Drop runs while
                // dragIndex is still set. The reset afterwards keeps the same press from starting
                // a second drag.
                DragDrop.DoDragDrop(this.OperateList, this.OperateList.Items[this.dragIndex], DragDropEffects.Move);
                this.dragIndex = -1;
            }
        }

        private void OperateList_Drop(object sender, DragEventArgs e)
        {
            // DoDragDrop is still running, so dragIndex holds the dragged row; OperateXapCol
            // follows the move.
            int targetIndex = ListViewTools.GetCurrentIndex(e.GetPosition, this.OperateList);
            // Dropping on the dragged row itself, or outside any row, leaves the order unchanged.
            // For example, dragging row 0 of [A, B, C] onto row 2 gives [B, C, A].
            if (targetIndex >= 0 && this.dragIndex >= 0 && targetIndex != this.dragIndex)
            {
                this.XapViewModel.DownloadingXapCol.Move(this.dragIndex, targetIndex);
            }
        }

        #endregion 市场下载

        #region 设备

        private void PhoneButton_Checked(object sender, RoutedEventArgs e)
        {
            // The two buttons only choose which device object DeployButton_Click will target.
            App.DeviceViewModelDataContext.CurrentOperatingEzDevice = App.DeviceViewModelDataContext.CurrentEzDevice;
        }

        private void EmulatorButton_Checked(object sender, RoutedEventArgs e)
        {
            App.DeviceViewModelDataContext.CurrentOperatingEzDevice = App.DeviceViewModelDataContext.CurrentEzEmulator;
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.isoStorageViewModel.ApplicationViewModel.RefreshRemoteApplications();
        }

        private void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Any uninstall error, including the NullReferenceException when no app is selected,
            // appears as a dialog, and the list is refreshed either way.
            Run(() => this.isoStorageViewModel.ApplicationViewModel.SelectedRemoteApplication.Application.Uninstall());
            this.isoStorageViewModel.ApplicationViewModel.RefreshRemoteApplications();
        }

        private void AppList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplicationViewModel applications = this.isoStorageViewModel.ApplicationViewModel;
            // The view model's selection is rebuilt from scratch to mirror AppList. The isolated
            // store is switched only while at least one app is selected.
            applications.SelectedRemoteApplications.Clear();
            foreach (RemoteEzXap app in this.AppList.SelectedItems)
            {
                applications.SelectedRemoteApplications.Add(app);
            }

            if (applications.SelectedRemoteApplications.Count > 0)
            {
                Run(this.isoStorageViewModel.ChangeIsoStorageApp);
            }
        }

        private void DirectoryTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            RemoteFile directory = e.NewValue as RemoteFile;
            // A file node, or a null value when the tree is cleared, changes nothing; only
            // directories become the current folder and are re-listed.
            if (directory != null && directory.IsDirectory)
            {
                this.isoStorageViewModel.SelectedDirectory = directory;
                Run(this.isoStorageViewModel.RefreshSelectedDirectory);
            }
        }

        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RemoteFile directory = this.isoStorageViewModel.SelectedDirectory;
            // With no directory chosen there is no selected-file list to fill, so the event is
            // ignored.
            if (directory == null)
            {
                return;
            }

            directory.SelectedFiles.Clear();
            foreach (RemoteFile file in this.FileList.SelectedItems)
            {
                directory.SelectedFiles.Add(file);
            }

            this.isoStorageViewModel.SetContentFromSelectedFile();
        }

        private void NewFolderButton_Click(object sender, RoutedEventArgs e)
        {
            Run(() => this.isoStorageViewModel.CreateDirectory(this.DirectoryNameBox.Text));
        }

        private void DeleteFolderButton_Click(object sender, RoutedEventArgs e)
        {
            Run(this.isoStorageViewModel.DeleteSelectedDirectory);
        }

        private void DeleteFilesButton_Click(object sender, RoutedEventArgs e)
        {
            Run(this.isoStorageViewModel.DeleteSelectedFiles);
        }

        private void UploadFilesButton_Click(object sender, RoutedEventArgs e)
        {
            // Several paths can be typed separated by ';', so "a.txt;b.txt" uploads two files. The
            // folder and download handlers use the whole text as one path.
            Run(() => this.isoStorageViewModel.UploadToSelectedFiles(this.DesktopPathBox.Text.Split(';')));
        }

        private void UploadFolderButton_Click(object sender, RoutedEventArgs e)
        {
            Run(() => this.isoStorageViewModel.UploadToSelectedDirectory(this.DesktopPathBox.Text));
        }

        private void DownloadFolderButton_Click(object sender, RoutedEventArgs e)
        {
            Run(() => this.isoStorageViewModel.DownloadFromSelectedDirectory(this.DesktopPathBox.Text));
        }

        private void DownloadFilesButton_Click(object sender, RoutedEventArgs e)
        {
            Run(() => this.isoStorageViewModel.DownloadFromSelectedFiles(this.DesktopPathBox.Text));
        }

        #endregion 设备
    }
}
