/*
 * Selects a platform and device from the SmartDevice Connectivity datastore by name, then installs
 * and launches a packaged application on that device. Calls must run in order: SetLocale creates
 * the manager, SetPlatform and SetDevice store selections in the fields, and RunApplication uses
 * the stored device. Deployment failures come back as a message string rather than an exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.SmartDevice.Connectivity;

namespace Phone40Library
{
    [Guid("1d3f2fd7-a758-4bb3-818e-3b8c31f6d057")]
    public class PhoneInterface
    {
        private DatastoreManager manager = null;
        private Platform platform = null;
        private Device device = null;

        public void SetLocale(int value)
        {
            manager = new DatastoreManager(value);
        }

        public int GetPlatformCount()
        {
            return manager.GetPlatforms().Count;
        }

        public string GetPlatform(int index)
        {
            return manager.GetPlatforms()[index].Name;
        }

        public void SetPlatform(string name)
        {
            // A null or empty name picks the first platform; otherwise Single throws unless
            // exactly one platform has that name.
            if ((name == null) || (name == ""))
                platform = manager.GetPlatforms()[0];
            else
                platform = manager.GetPlatforms().Single(p => p.Name == name);
        }

        public int GetDeviceCount()
        {
            return platform.GetDevices().Count;
        }

        public string GetDevice(int index)
        {
            return platform.GetDevices()[index].Name;
        }

        public void SetDevice(string name)
        {
            if ((name == null) || (name == ""))
            {
                var devices = platform.GetDevices();
                foreach (var d in devices)
                {
                    // With no name given, the first device whose name contains "Emulator" wins,
                    // falling back to the first device.
                    if (d.Name.IndexOf("Emulator") >= 0)
                    {
                        device = d;
                        return;
                    }
                }

                device = devices[0];
            }
            else
            {
                device = platform.GetDevices().Single(d => d.Name == name);
            }
        }

        public string RunApplication(string guid, string xapFile, string genre)
        {
            // Parsing sits outside the try, so a malformed guid throws instead of returning a
            // message.
            var productId = new Guid(guid);

            try
            {
                device.Connect();

                RemoteApplication app;
                // Any existing install under this product id is removed, so each run installs the
                // given file fresh.
                if (device.IsApplicationInstalled(productId))
                {
                    app = device.GetApplication(productId);
                    app.Uninstall();
                }
                // The same id is passed as both product and instance id.
                app = device.InstallApplication(productId, productId, genre, "", xapFile);
                app.Launch();

                // An empty string signals success; any other value is an error message.
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
