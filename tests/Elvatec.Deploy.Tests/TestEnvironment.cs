/*
 * Sets up, once per test run, the shared environment the tests use. It creates a temp root, a
 * device folder named through an environment variable, and a marketplace server on a free loopback
 * port, and points the download settings into the root. MakeXap writes minimal packages into the
 * served folder, and WaitFor polls for asynchronous results.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DrateZo.Tools;
using DrateZo.WP7Tools.Properties;
using Ionic.Zip;
using Marketplace;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elvatec.Deploy.Tests
{
    /// <summary>
    /// One temp folder per run: the device stand-in's root, the marketplace's packages on a free
    /// loopback port, and the download folder.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Root = DirectoryOperation.CreateTemporaryDirectory();

        public static readonly string MarketFolder = Directory.CreateDirectory(Path.Combine(Root, "market")).FullName;

        /// <summary>
        /// Runs before any member is first used, so the environment variable, server and settings
        /// are in place before a test touches them.
        /// </summary>
        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("WP7_DEVICE_ROOT", Path.Combine(Root, "devices"));
            // Port 0 lets the OS choose a free port. The listener is then stopped so that the
            // marketplace server can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            new MarketplaceServer(MarketFolder, prefix).Start();
            Settings.Default.MarketplaceUrl = prefix;
            // Ends with a separator because tests append file names to it directly.
            Settings.Default.DownloadFolder = Path.Combine(Root, "download") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// A package with its manifest and 64 KiB of random content.
        /// </summary>
        public static string MakeXap(Guid guid, string title, string version, string folder = null)
        {
            // Defaults to the marketplace folder, so the package is served under its Guid.
            string path = Path.Combine(folder ?? MarketFolder, guid + ".xap");
            byte[] payload = new byte[65536];
            // Random content gives each package different bytes, so byte-for-byte comparisons
            // catch a wrong file.
            new Random().NextBytes(payload);
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("WMAppManifest.xml", "<Deployment xmlns=\"http://schemas.microsoft.com/windowsphone/2009/deployment\"><App xmlns=\"\" ProductID=\"{"
                    + guid + "}\" Title=\"" + title + "\" Version=\"" + version + "\" /></Deployment>");
                zip.AddEntry("App.dll", payload);
                zip.Save(path);
            }

            return path;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times, 50 ms apart, which is about ten seconds, then fails the test
            // if the condition is still false.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }

            Assert.True(condition());
        }
    }
}
