/*
 * Tests downloading packages from the local marketplace server started by TestEnvironment. The
 * cases are a single fetch-and-download, resuming from a partial .tmp file, an unknown app, and
 * the view model's download queue. Each test builds its package with TestEnvironment.MakeXap under
 * a new Guid, so files from different tests never share a name. The queue test installs its own
 * SynchronizationContext, so completion callbacks run only when the test releases them one at a
 * time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DrateZo.WP7Tools.Properties;
using DrateZo.WP7Tools.RemoteTools;
using DrateZo.WP7Tools.XapTools;
using Elvatec.Deploy.ViewModels;
using Xunit;

namespace Elvatec.Deploy.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Starts an asynchronous fetch and download, then blocks for up to about ten seconds until
        /// the completion event fires, and returns its arguments. The handler is attached before
        /// the call so that a quick completion is not missed. It stays attached to the xap
        /// afterwards.
        /// </summary>
        private static RunFetchAndDownloadCompletedEventArgs Download(EzXap xap, string downloadPath)
        {
            RunFetchAndDownloadCompletedEventArgs result = null;
            xap.RunFetchAndDownloadCompleted += (s, e) => result = e;
            xap.RunFetchAndDownloadAsync(downloadPath);
            TestEnvironment.WaitFor(() => result != null);
            return result;
        }

        [Fact]
        public void DownloadSavesThePackageServed()
        {
            Guid guid = Guid.NewGuid();
            string served = TestEnvironment.MakeXap(guid, "My App", "2.0");
            RemoteEzXap xap = new RemoteEzXap(guid);
            string path = Path.Combine(TestEnvironment.Root, guid + ".xap");

            RunFetchAndDownloadCompletedEventArgs result = Download(xap, path);

            Assert.Null(result.Error);
            Assert.Same(xap, result.DownloadedXap);
            Assert.Same(EzXapOperationStatus.Downloaded, xap.Status);
            Assert.Equal(100, xap.Progress);
            Assert.Equal(path, xap.FilePath);
            Assert.Equal("My App", xap.AppName);
            Assert.Equal("2.0", xap.VersionOnZuneMarket);
            // The saved file must match the served package byte for byte, and the .tmp file must
            // be gone once the download completes.
            Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(path));
            Assert.False(File.Exists(path + ".tmp"));
        }

        [Fact]
        public void PartialDownloadIsResumedOnlyInExtendedMode()
        {
            Guid guid = Guid.NewGuid();
            byte[] served = File.ReadAllBytes(TestEnvironment.MakeXap(guid, "App", "1.0"));
            // The 1000-byte partial content differs from the start of the served package, so the
            // result shows whether the partial bytes were kept or replaced.
            byte[] partial = Enumerable.Repeat((byte)0xAA, 1000).ToArray();
            string path = Path.Combine(TestEnvironment.Root, guid + ".xap");

            File.WriteAllBytes(path + ".tmp", partial);
            RemoteEzXap extended = new RemoteEzXap(guid);
            // After InitiateXapFileDownloadHelper is called, the existing .tmp is kept and the
            // download continues at its length. The result is the 1000 partial bytes followed by
            // the served bytes from offset 1000 on.
            extended.DownloadHelper.InitiateXapFileDownloadHelper();
            Assert.Null(Download(extended, path).Error);
            Assert.Equal(partial.Concat(served.Skip(1000)), File.ReadAllBytes(path));

            // A new xap without that call discards the same partial file and saves the whole
            // package.
            File.WriteAllBytes(path + ".tmp", partial);
            Assert.Null(Download(new RemoteEzXap(guid), path).Error);
            Assert.Equal(served, File.ReadAllBytes(path));
        }

        [Fact]
        public void UnknownAppFailsWithError()
        {
            RemoteEzXap xap = new RemoteEzXap(Guid.NewGuid());

            RunFetchAndDownloadCompletedEventArgs result = Download(xap, Path.Combine(TestEnvironment.Root, "unknown.xap"));

            // The marketplace has no package for this Guid, so the request fails with a
            // WebException and the xap ends as DownloadFailed and no longer downloading.
            Assert.IsType<WebException>(result.Error);
            Assert.Same(EzXapOperationStatus.DownloadFailed, xap.Status);
            Assert.False(xap.IsDownloading);
        }

        [Fact]
        public void QueueRunsTwoDownloadsAtOnceAndTheNextWhenOneEnds()
        {
            XapViewModel viewModel = new XapViewModel();
            RemoteEzXap[] xaps = new RemoteEzXap[3];
            for (int i = 0; i < xaps.Length; i++)
            {
                xaps[i] = new RemoteEzXap(Guid.NewGuid());
                TestEnvironment.MakeXap(xaps[i].AppGuid, "Queued " + i, "1.0");
                // Each package is fetched from the marketplace first, which gives the name and
                // version used in the saved file name, and is then marked WaitingForDownloading.
                xaps[i].FetchHelper.FetchInfoFromMarket();
                xaps[i].SetProgress(0, EzXapOperationStatus.WaitingForDownloading);
                viewModel.DownloadingXapCol.Add(xaps[i]);
            }

            // Completions wait here, as they wait for the UI thread in the program.
            QueueContext context = new QueueContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                // Two downloads start, the third waits, and no download slot is left. Both
                // completions then sit in the context's queue.
                viewModel.DownloadNextAwaiting();

                Assert.True(xaps[0].IsDownloading && xaps[1].IsDownloading);
                Assert.Same(EzXapOperationStatus.WaitingForDownloading, xaps[2].Status);
                Assert.Equal(0, viewModel.AvailableDownloads);

                // Releasing one completion marks exactly one xap Downloaded and starts the waiting
                // third one in its place.
                context.RunNext();
                Assert.Single(xaps, x => x.Status == EzXapOperationStatus.Downloaded);
                Assert.True(xaps[2].IsDownloading);

                context.RunNext();
                context.RunNext();
                Assert.All(xaps, x => Assert.Same(EzXapOperationStatus.Downloaded, x.Status));
                // Saved names follow the download settings: the space in "Queued 0" becomes an
                // underscore, followed by "_v1.0_" and the Guid, as in Queued_0_v1.0_<guid>.xap.
                Assert.All(xaps, x => Assert.True(File.Exists(Settings.Default.DownloadFolder + "Queued_" + Array.IndexOf(xaps, x) + "_v1.0_" + x.AppGuid + ".xap")));
            }
            finally
            {
                // Restored in finally, even when an assertion fails, so the queuing context does
                // not stay installed for code that later runs on this thread.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Holds posted callbacks in a thread-safe queue instead of running them, so the test
        /// decides when each completion reaches the view model.
        /// </summary>
        internal class QueueContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                this.posted.Add(() => d(state));
            }

            public void RunNext()
            {
                Action action;
                // Fails the test if nothing is posted within 10000 ms. Callbacks run one per call,
                // in the order they were posted, on the calling thread.
                Assert.True(this.posted.TryTake(out action, 10000));
                action();
            }
        }
    }
}
