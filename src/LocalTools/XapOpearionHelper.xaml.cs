/*
 * Static helpers queue packages for download through the shared XapViewModel. They attach a
 * completion handler that frees a download slot, moves finished packages from DownloadingXapCol to
 * DownloadXapCol and may start a deploy. Loading files runs as a chain of BackgroundWorker runs:
 * each run handles the head of a path list, and its completion handler removes that head and
 * restarts the worker until the list is empty. SortFilePath does the per-file work by posting
 * package creation and insertion onto the UI dispatcher. The folder overload first scans a
 * directory on a worker, then feeds the found paths into the list overload.
 */
namespace Elvatec.Deploy.LocalTools
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;

    using Ionic.Zip;

    using Elvatec.Deploy;
    using DrateZo.Tools;
    using DrateZo.WP7Tools.RemoteTools;
    using DrateZo.WP7Tools.XapTools;

    public class XapOpearionHelper
    {
        /// <summary>
        /// Raised with null sender and args by the folder overload of RunStaticSortAsync once its
        /// scan succeeds, even when nothing was found. It fires right after the per-file loading is
        /// started, not after that loading ends.
        /// </summary>
        public static event EventHandler OnSortCompleted;

        /// <summary>
        /// Instance event raised by RunSortAsync once every path in its list has been handled.
        /// </summary>
        public event EventHandler RunSortCompleted;

        /// <summary>
        /// Marks the package as waiting with zero progress, then lets the view model start as many
        /// waiting downloads as there are free slots.
        /// </summary>
        public static void BeginDownloadXap(EzXap xap)
        {
            xap.SetProgress(0, EzXapOperationStatus.WaitingForDownloading);
            App.XapViewModelDataContext.DownloadNextAwaiting();
        }

        /// <summary>
        /// TryAddXapItem rejects a package already in DownloadingXapCol by app GUID or file path;
        /// such duplicates are ignored without preparing or starting anything.
        /// </summary>
        public static void DownloadXap(EzXap xap, bool deployAfterDownload)
        {
            if (App.XapViewModelDataContext.TryAddXapItem(xap, App.XapViewModelDataContext.DownloadingXapCol))
            {
                PrepareForDownloading(xap, deployAfterDownload);

                BeginDownloadXap(xap);
            }
        }

        /// <summary>
        /// Builds the save path from the download folder setting plus a name produced from the
        /// naming settings. It also stores the deploy flag and subscribes the shared completion
        /// handler.
        /// </summary>
        public static void PrepareForDownloading(EzXap xap, bool deployAfterDownload)
        {
            string downloadPath =
                FileOperation.GetCorrectFilePath(
                    DrateZo.WP7Tools.Properties.Settings.Default.DownloadFolder
                    + XapTools.GetRenamedXapFileName(
                        xap, 
                        DrateZo.WP7Tools.Properties.Settings.Default.XapNameFormat,
                        DrateZo.WP7Tools.Properties.Settings.Default.NameWithGuid,
                        DrateZo.WP7Tools.Properties.Settings.Default.NameAd));

            // Both branches assign the same path; the extended setting only adds initialising the
            // helper first.
            if (DrateZo.WP7Tools.Properties.Settings.Default.UseExtendedDownloadHelper)
            {
                xap.DownloadHelper.InitiateXapFileDownloadHelper();
                xap.DownloadHelper.XapFileSavePath = downloadPath;
            }
            else
            {
                xap.DownloadHelper.XapFileSavePath = downloadPath;
            }
            xap.DeployAfterDownload = deployAfterDownload;

            // Removing before adding leaves exactly one subscription when the same package is
            // prepared more than once.
            xap.RunFetchAndDownloadCompleted -= new RunFetchAndDownloadCompletedEventHandler(xap_RunFetchAndDownloadCompleted);
            xap.RunFetchAndDownloadCompleted += new RunFetchAndDownloadCompletedEventHandler(xap_RunFetchAndDownloadCompleted);
        }



        /// <summary>
        /// Consumes filePathList. The worker handles only its head, and the completion handler
        /// removes that head and restarts the same worker, so paths run one after another in list
        /// order.
        /// </summary>
        public void RunSortAsync(List<string> filePathList, Collection<EzXap> outPutCol)
        {
            BackgroundWorker sortWorker = new BackgroundWorker();

            sortWorker.DoWork += new DoWorkEventHandler((s, e) =>
            {
                if (filePathList == null)
                {
                    throw new Exception("输入列表无效");
                }

                string filePath = filePathList[0];

                SortFilePath(filePath, outPutCol);
            });

            sortWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
            {
                BackgroundWorker bg = s as BackgroundWorker;
                // The head is removed only after its work has finished, so each path is handled
                // once and in order.
                filePathList.RemoveAt(0);
                if (filePathList.Count == 0)
                {
                    NotifyRunSortCompleted();
                }
                else if (filePathList.Count != 0)
                {
                    // The argument is not read by DoWork, which rereads the head of the captured
                    // list.
                    bg.RunWorkerAsync(filePathList);
                }
            });

            sortWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Same one-at-a-time chaining as RunSortAsync, but it shows the long-operation indicator
        /// and stops it when the list empties. The extension argument decides which files are
        /// accepted.
        /// </summary>
        public static void RunStaticSortAsync(List<string> filePathList, Collection<EzXap> targetCol, string extension=".xap")
        {
            MainWindow.StartLongOperation("正在载入...");
            BackgroundWorker sortWorker = new BackgroundWorker();

            sortWorker.DoWork += new DoWorkEventHandler((s, e) =>
                {
                    // An empty or null list makes DoWork throw, so the worker reports an error
                    // instead of reading index 0.
                    if (filePathList == null || filePathList.Count < 1)
                    {
                        throw new Exception("输入列表无效");
                    }

                    string filePath = filePathList[0];

                    SortFilePath(filePath, targetCol, extension);
                });

            sortWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
                {
                    BackgroundWorker bg = s as BackgroundWorker;
                    filePathList.RemoveAt(0);
                    if (filePathList.Count == 0)
                    {
                        MainWindow.StopLongOperation();
                    }
                    else if (filePathList.Count != 0)
                    {
                        bg.RunWorkerAsync(filePathList);
                    }
                });

            sortWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Collects matching files under folderPath on a worker into a fresh list. It then starts
        /// the list overload with them, which starts its own long operation.
        /// </summary>
        public static void RunStaticSortAsync(string folderPath, Collection<EzXap> targetCol, string extension = ".xap")
        {
            MainWindow.StartLongOperation("正在扫描目录中的XAP文件...");
            List<string> InputFileList = new List<string>();

            BackgroundWorker sortWorker = new BackgroundWorker();

            sortWorker.DoWork += new DoWorkEventHandler((s, e) =>
            {
                if (string.IsNullOrWhiteSpace(folderPath))
                {
                    throw new Exception("输入列表无效");
                }
                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                // InputFileList is filled here on the worker thread and read only in the
                // completion handler after the worker ends.
                XapTools.ListFiles(dirInfo, InputFileList);
            });

            sortWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
            {
                // Any scan failure, including the blank-path exception above, shows one error,
                // ends the long operation and skips OnSortCompleted.
                if (e.Error != null)
                {
                    App.ShowError("输入的文件夹无效");
                    MainWindow.StopLongOperation();
                    return;
                }

                if (InputFileList.Count > 0)
                {
                    RunStaticSortAsync(InputFileList, targetCol, extension);
                }
                else
                {
                    MainWindow.StopLongOperation();
                }

                // RunStaticSortAsync above returns at once, so listeners are told before the
                // per-file loading finishes.
                if (OnSortCompleted != null)
                {
                    OnSortCompleted(null, null);
                }
            });

            sortWorker.RunWorkerAsync();
        }

        //在传入列表后对文件做简单检查，如果合格则丢进去做xap文件初始化
        public static void SortFilePath(string filePath, Collection<EzXap> storeCol, string extension = ".xap")
        {
            // Missing files, and files whose lowercased extension differs from extension, are
            // skipped without any message.
            FileInfo fi = new FileInfo(filePath);
            if (fi.Exists)
            {
                if (fi.Extension.ToLower() == extension)
                {
                    // BeginInvoke does not wait, so the worker that called this can finish before
                    // the package is created and added on the UI thread.
                    App.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        try
                        {
                            EzXap xap = null;

                            // Any other extension is read as a partial download. Dropping the last
                            // eight characters must leave a name ending in _v<version>_<guid>. For
                            // …\Foo_Bar_v1.2_<guid>, info's last entry is the GUID text and the
                            // one before it "v1.2" becomes "1.2".
                            if (extension != ".xap")
                            {

                                string name = filePath.Remove(filePath.Length - 8);
                                string[] info = name.Split(new char[] { '_' });
                                string guidStr = info[info.Length - 1];
                                string version = info[info.Length - 2].Replace("v", "");

                                // A malformed last segment makes the Guid constructor throw, which
                                // ends in the catch below and shows a message box.
                                xap = new RemoteEzXap(new Guid(guidStr));
                                ((RemoteEzXap)xap).FilePath = filePath;
                                ((RemoteEzXap)xap).VersionOnZuneMarket = version;
                                if (xap != null)
                                {
                                    if (xap.AppName == null)
                                    {
                                        // The name is taken from the text between the last
                                        // backslash and the version segment. For
                                        // D:\dl\Foo_Bar_v1.2_<guid> the start is 5 + 1 = 6 and the
                                        // length is 14 - 5 - 2 = 7, giving "Foo_Bar", then "Foo
                                        // Bar".
                                        xap.AppName = name.Substring(
                                            name.LastIndexOf(@"\") + 1
                                            , name.IndexOf(info[info.Length - 2]) - name.LastIndexOf(@"\") - 2).Replace('_', ' ');
                                    }
                                    if (xap.PackageSize > 0)
                                    {
                                        // Progress is the share of the package already on disk,
                                        // computed in long before the cast. For example, 300 of
                                        // 1200 bytes gives 30000 / 1200 = 25.
                                        xap.SetProgress((int)(fi.Length * 100 / xap.PackageSize), EzXapOperationStatus.DownloadAdded);
                                    }
                                    else
                                    {
                                        xap.SetProgress(EzXapOperationStatus.DownloadAdded);
                                    }
                                    // Prepared with deploy off, so picking it up later only
                                    // downloads it.
                                    PrepareForDownloading(xap, false);
                                }
                            }
                            else
                            {
                                // A real .xap is opened from disk and its package information is
                                // read from the file.
                                xap = new EzXap(filePath);
                                xap.FetchHelper.FetchInfoFromLocalPath();
                            }

                            if (xap != null)
                            {
                                App.XapViewModelDataContext.TryAddXapItem(xap, storeCol);
                            }
                        }
                        catch (Exception excep)
                        {
                            // ZipException is dropped without a message, so unreadable archives
                            // are skipped. Other errors show a dialog naming the file.
                            if (!(excep is Ionic.Zip.ZipException))
                            {
                                MessageBox.Show("文件读取错误\n" + fi.Name + "\n" + excep.Message, "注意", MessageBoxButton.OKCancel);
                            }

                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Runs for every prepared package on completion and first frees a slot by rechecking the
        /// queue. Only on success is the package unsubscribed and moved from DownloadingXapCol to
        /// DownloadXapCol. A failed one stays in the downloading list and stays subscribed.
        /// </summary>
        static void xap_RunFetchAndDownloadCompleted(object sender, RunFetchAndDownloadCompletedEventArgs e)
        {
            App.XapViewModelDataContext.DownloadNextAwaiting();

            // Invoke waits for the UI thread, so the collection moves are done before any deploy
            // below starts.
            App.Current.Dispatcher.Invoke(new ThreadStart(() =>
            {
                if (e.Error == null)
                {
                    ((EzXap)sender).RunFetchAndDownloadCompleted -= new RunFetchAndDownloadCompletedEventHandler(xap_RunFetchAndDownloadCompleted);
                    App.XapViewModelDataContext.DownloadingXapCol.Remove(e.DownloadedXap);
                    App.XapViewModelDataContext.TryAddXapItem(e.DownloadedXap, App.XapViewModelDataContext.DownloadXapCol);
                }
            }));

            // Deploys a package that downloaded to CurrentOperatingEzDevice, which is the emulator
            // unless changed.
            if (e.Error == null && e.DownloadedXap.DeployAfterDownload)
            {
                // The deploy call takes a collection, so the single downloaded package is wrapped
                // in a one-item list.
                Collection<EzXap> ezXaps = new Collection<EzXap>() { e.DownloadedXap };
                App.DeviceViewModelDataContext.CurrentOperatingEzDevice.RunDeployAsync(ezXaps, App.XapViewModelDataContext.DeployXapCol);
            }
        }


        /// <summary>
        /// Raises RunSortCompleted with this helper as the sender, if anyone is subscribed.
        /// </summary>
        private void NotifyRunSortCompleted()
        {
            if (RunSortCompleted != null)
            {
                RunSortCompleted(this, new EventArgs());
            }
        }
    }
}
