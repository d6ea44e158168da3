// Stand-in for the phone SDK's device layer (Microsoft.SmartDevice.Connectivity), with only what
// Phone40Library calls. The devices are folders: the environment variable SMARTDEVICE_DATASTORE
// names a root folder whose subfolders are the platforms and whose sub-subfolders are their
// devices. An installed application is the package copied into the device folder under its
// product id; each launch adds the product id as a line to launch.log in the device folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SmartDevice.Connectivity
{
    public class DatastoreManager
    {
        public const string RootVariable = "SMARTDEVICE_DATASTORE";

        private readonly string root;

        /// <summary>
        /// This stub ignores the locale argument, whereas the SDK uses it to pick the language of
        /// the platform and device data it returns.
        /// </summary>
        public DatastoreManager(int locale)
        {
            root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                throw new DirectoryNotFoundException("The device datastore " + RootVariable + " (" + root + ") does not exist");
        }

        public List<Platform> GetPlatforms()
        {
            return SubFolders(root, folder => new Platform(folder));
        }

        internal static List<T> SubFolders<T>(string folder, Func<string, T> create)
        {
            string[] folders = Directory.GetDirectories(folder);
            Array.Sort(folders, StringComparer.Ordinal);
            return new List<string>(folders).ConvertAll(f => create(f));
        }
    }

    public class Platform
    {
        private readonly string folder;

        internal Platform(string folder)
        {
            this.folder = folder;
        }

        public string Name
        {
            get { return Path.GetFileName(folder); }
        }

        public List<Device> GetDevices()
        {
            return DatastoreManager.SubFolders(folder, f => new Device(f));
        }
    }

    public class Device
    {
        private readonly string folder;

        internal Device(string folder)
        {
            this.folder = folder;
        }

        public string Name
        {
            get { return Path.GetFileName(folder); }
        }

        /// <summary>
        /// This stub only checks that the device folder exists, while the SDK opens a connection to
        /// the phone or emulator.
        /// </summary>
        public void Connect()
        {
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("Device " + Name + " is not available");
        }

        private string PackageFile(Guid productId)
        {
            return Path.Combine(folder, productId.ToString() + ".xap");
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            return File.Exists(PackageFile(productId));
        }

        public RemoteApplication GetApplication(Guid productId)
        {
            if (!IsApplicationInstalled(productId))
                throw new InvalidOperationException("Application " + productId + " is not installed");
            return new RemoteApplication(folder, PackageFile(productId), productId);
        }

        /// <summary>
        /// This stub ignores instanceId, genre and iconPath and only copies the package, unlike the
        /// SDK, which passes them to the device.
        /// </summary>
        public RemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPackage)
        {
            if (IsApplicationInstalled(productId))
                throw new InvalidOperationException("Application " + productId + " is already installed");
            File.Copy(xapPackage, PackageFile(productId));
            return new RemoteApplication(folder, PackageFile(productId), productId);
        }
    }

    public class RemoteApplication
    {
        private readonly string deviceFolder;
        private readonly string packageFile;
        private readonly Guid productId;

        internal RemoteApplication(string deviceFolder, string packageFile, Guid productId)
        {
            this.deviceFolder = deviceFolder;
            this.packageFile = packageFile;
            this.productId = productId;
        }

        public void Uninstall()
        {
            File.Delete(packageFile);
        }

        public void Launch()
        {
            if (!File.Exists(packageFile))
                throw new InvalidOperationException("Application " + productId + " is not installed");
            File.AppendAllText(Path.Combine(deviceFolder, "launch.log"), productId + Environment.NewLine);
        }
    }
}
