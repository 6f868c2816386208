// Stand-in for the Windows Phone SDK device library, which can't be had here. The phone and the
// emulator are folders under WP7_DEVICE_ROOT (default: wp7-devices in the temp folder); an
// installed app is a folder named by its GUID holding the package and IsolatedStore.
namespace Microsoft.SmartDevice.Connectivity
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;

    public class Device
    {
        private readonly string folder;

        private readonly string name;

        private readonly bool isEmulator;

        private Device(string name, bool isEmulator)
        {
            this.name = name;
            this.isEmulator = isEmulator;
            this.folder = Path.Combine(Environment.GetEnvironmentVariable("WP7_DEVICE_ROOT") ?? Path.Combine(Path.GetTempPath(), "wp7-devices"), name);
        }

        /// <summary>
        /// The phone first, the emulator second.
        /// </summary>
        public static Collection<Device> GetDevices()
        {
            return new Collection<Device> { new Device("Windows Phone Device", false), new Device("Windows Phone Emulator", true) };
        }

        /// <summary>
        /// The emulator starts on demand; the phone is attached only when its folder exists.
        /// </summary>
        public void Connect()
        {
            if (this.isEmulator)
            {
                Directory.CreateDirectory(this.folder);
            }
            else if (!Directory.Exists(this.folder))
            {
                throw new IOException(this.name + " is not attached");
            }
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            return Directory.Exists(Path.Combine(this.folder, productId.ToString()));
        }

        public RemoteApplication GetApplication(Guid productId)
        {
            return new RemoteApplication(productId, Path.Combine(this.folder, productId.ToString()));
        }

        public RemoteApplication InstallApplication(Guid productId, string xapPath)
        {
            if (!File.Exists(xapPath))
            {
                throw new FileNotFoundException("No package to install", xapPath);
            }

            RemoteApplication app = this.GetApplication(productId);
            Directory.CreateDirectory(Path.Combine(app.Folder, "IsolatedStore"));
            File.Copy(xapPath, Path.Combine(app.Folder, "Application.xap"), true);
            return app;
        }

        public Collection<RemoteApplication> GetInstalledApplications()
        {
            return new Collection<RemoteApplication>(Directory.GetDirectories(this.folder)
                .Select(d => new RemoteApplication(new Guid(Path.GetFileName(d)), d)).ToList());
        }
    }
}
