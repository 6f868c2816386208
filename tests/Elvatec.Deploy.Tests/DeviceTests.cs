/*
 * xUnit tests that drive EzDevice deployment, the installed-app list and error reporting against a
 * device library that keeps devices as folders. In that library the emulator's folder is created
 * on connect, while the tests rely on the phone's folder being absent. Each test builds fresh view
 * models, and the Deploy helper starts a deployment and then polls until every package leaves its
 * in-operation status. Local packages are written under TestEnvironment.Root and have their
 * metadata read back before use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DrateZo.WP7Tools.DeviceTools;
using DrateZo.WP7Tools.RemoteTools;
using DrateZo.WP7Tools.XapTools;
using Elvatec.Deploy.ViewModels;
using Microsoft.SmartDevice.Connectivity;
using Xunit;

namespace Elvatec.Deploy.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so this runs per test; CreateDirectory
        /// just returns the folder when it already exists.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "local")).FullName;

        private static void Deploy(EzDevice device, params EzXap[] xaps)
        {
            device.RunDeployAsync(new Collection<EzXap>(xaps), new ObservableCollection<EzXap>());
            // RunDeployAsync returns before deploying, so the helper polls statuses until none is
            // in operation. A fresh collection is passed because no test here inspects the deploy
            // list through this helper.
            TestEnvironment.WaitFor(() => xaps.All(x => !x.Status.IsInOperation));
        }

        private EzXap LocalXap(Guid guid)
        {
            // Reads the written package's metadata back, so AppGuid and the other fields are
            // filled before any deploy.
            EzXap xap = new EzXap(TestEnvironment.MakeXap(guid, "App", "1.0", this.folder));
            xap.FetchHelper.FetchInfoFromLocalPath();
            return xap;
        }

        [Fact]
        public void DeployedPackagesAreInstalledAndListed()
        {
            DeviceViewModel devices = new DeviceViewModel();
            EzDevice emulator = devices.CurrentOperatingEzDevice;
            // A fresh DeviceViewModel targets the emulator, which lets these tests deploy without
            // a phone folder.
            Assert.Same(devices.CurrentEzEmulator, emulator);
            EzXap first = this.LocalXap(Guid.NewGuid());
            EzXap second = this.LocalXap(Guid.NewGuid());
            ObservableCollection<EzXap> deployCol = new ObservableCollection<EzXap>();

            emulator.RunDeployAsync(new Collection<EzXap> { first, second }, deployCol);

            // Both packages are in the deploy list, in the given order, as soon as RunDeployAsync
            // returns and before either finishes.
            Assert.Equal(new[] { first, second }, deployCol);
            TestEnvironment.WaitFor(() => !first.Status.IsInOperation && !second.Status.IsInOperation);
            Assert.Same(EzXapOperationStatus.Deployed, first.Status);
            Assert.Same(EzXapOperationStatus.Deployed, second.Status);

            emulator.RunDeployAsync(new Collection<EzXap> { first }, deployCol);
            // Redeploying a package that is already listed does not add it to the deploy list a
            // second time.
            Assert.Equal(2, deployCol.Count);
            TestEnvironment.WaitFor(() => !first.Status.IsInOperation);

            List<RemoteApplication> installed = null;
            RemoteApplicationHelper helper = new RemoteApplicationHelper();
            // The completion event's Result is cast to List<RemoteApplication>, and the test waits
            // until the handler has set it.
            helper.RunGetRemoteApplicationsCompletedEvent += (s, e) => installed = (List<RemoteApplication>)e.Result;
            helper.RunGetRemoteApplicationsAsync(emulator.ConnectionManager.CurrentDevice);
            TestEnvironment.WaitFor(() => installed != null);
            Assert.Contains(installed, a => a.ProductID == first.AppGuid);
            Assert.Contains(installed, a => a.ProductID == second.AppGuid);
        }

        [Fact]
        public void DeployingAgainReplacesTheApp()
        {
            EzDevice emulator = new DeviceViewModel().CurrentEzEmulator;
            Guid guid = Guid.NewGuid();
            EzXap first = this.LocalXap(guid);
            Deploy(emulator, first);
            Device device = emulator.ConnectionManager.CurrentDevice;
            RemoteApplication app = device.GetApplication(guid);
            string old = Path.Combine(TestEnvironment.Root, "old.txt");
            File.WriteAllText(old, "old");
            // Puts a file into the installed app's isolated store, so the redeploy below can be
            // checked for resetting the store.
            app.GetIsolatedStore().SendFile(old, @"\old.txt");

            // A new EzXap for the same file with AppGuid set by hand is deployed. The empty
            // listing afterwards shows that the app was replaced rather than keeping its old
            // store.
            Deploy(emulator, new EzXap(first.FilePath) { AppGuid = guid });

            Assert.Empty(app.GetIsolatedStore().GetDirectoryListing(""));
        }

        [Fact]
        public void PackageWithNoFileFailsToDeploy()
        {
            // A RemoteEzXap built from a GUID alone has no package file, so the deploy must fail
            // and install nothing.
            EzXap missing = new RemoteEzXap(Guid.NewGuid());

            Deploy(new DeviceViewModel().CurrentEzEmulator, missing);

            Assert.Same(EzXapOperationStatus.DeployFailed, missing.Status);
            // A second DeviceViewModel maps to the same emulator folder, so this check reads the
            // actual device state.
            Assert.False(new DeviceViewModel().CurrentEzEmulator.ConnectionManager.CurrentDevice.IsApplicationInstalled(missing.AppGuid));
        }

        [Fact]
        public void PhoneWithoutItsFolderConnectsWithError()
        {
            EzDevice phone = new DeviceViewModel().CurrentEzDevice;
            EzXap xap = this.LocalXap(Guid.NewGuid());
            ConnectCompletedEventArgs result = null;
            phone.ConnectionManager.RunConnectCompleted += (s, e) => result = e;

            // Connecting the missing phone reports failure through IsError in the completed event
            // rather than throwing, and a later deploy to it ends as DeployFailed.
            phone.ConnectionManager.RunConnectAsync();

            TestEnvironment.WaitFor(() => result != null);
            Assert.True(result.IsError);
            Deploy(phone, xap);
            Assert.Same(EzXapOperationStatus.DeployFailed, xap.Status);
        }

        [Fact]
        public void FailedAppListReachesSubscribersWithItsError()
        {
            ApplicationViewModel applications = new ApplicationViewModel();
            RunWorkerCompletedEventArgs result = null;
            applications.LoadRemoteApplicationCompleted += (s, e) => result = e;
            // Reaches the view model's private helper by reflection, so the test can start the
            // listing itself and watch the view model's subscribed handler.
            RemoteApplicationHelper helper = (RemoteApplicationHelper)typeof(ApplicationViewModel)
                .GetField("remoteAppHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(applications);
            DownloadTests.QueueContext context = new DownloadTests.QueueContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            // Installs the test's QueueContext and calls RunNext before the finally block restores
            // the previous context, so the change does not leak into other tests.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                // The phone's folder doesn't exist, so listing its apps fails.
                helper.RunGetRemoteApplicationsAsync(new DeviceViewModel().CurrentEzDevice.ConnectionManager.CurrentDevice);
                context.RunNext();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            // The listing failure reaches the subscriber as e.Error, and RemoteApplications stays
            // null.
            Assert.IsType<DirectoryNotFoundException>(result.Error);
            Assert.Null(applications.RemoteApplications);
        }
    }
}
