/*
 * Tests PhoneInterface on a device store laid out in a temporary folder. SMARTDEVICE_DATASTORE
 * points the interface at that folder. Each platform is a folder and each device a folder within
 * it. An installed package is expected as the product's GUID plus .xap in the device folder, and
 * each launch adds a line to launch.log. Platform and device are chosen by name, and empty names
 * choose defaults, before RunApplication is called.
 */
using System;
using System.IO;
using Phone40Library;
using Xunit;

namespace NetLibrary.Tests
{
    /// <summary>
    /// PhoneInterface on a device folder laid out here: platform "A" has a phone and an emulator,
    /// platform "B" only phones.
    /// </summary>
    public class PhoneInterfaceTests : IDisposable
    {
        /// <summary>
        /// Must parse as a GUID; RunApplication throws FormatException otherwise.
        /// </summary>
        private const string ProductId = "8ab5c2d4-3e5f-4f62-9d1a-4b0e6e9c8a11";
        private readonly string root = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One instance per test, because xUnit creates a new class instance for each test.
        /// </summary>
        private readonly PhoneInterface phone = new PhoneInterface();

        public PhoneInterfaceTests()
        {
            foreach (string device in new[] { "A/Device", "A/Phone Emulator", "B/Phone 1", "B/Phone 2" })
                Directory.CreateDirectory(Path.Combine(root, device));
            File.WriteAllText(Path.Combine(root, "app.xap"), "first");
            // This sets a process-wide variable; each test instance sets it again to its own
            // folder.
            Environment.SetEnvironmentVariable("SMARTDEVICE_DATASTORE", root);
            phone.SetLocale(1033);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string Installed(string device)
        {
            // Null means nothing is installed on that device.
            string file = Path.Combine(root, device, ProductId + ".xap");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        [Fact]
        public void RunApplicationInstallsAndLaunchesOnTheDefaultDevice()
        {
            // With empty names platform A is taken, and in it the emulator rather than the first
            // device.
            phone.SetPlatform("");
            phone.SetDevice("");

            // An empty string means success; failures come back as message text.
            Assert.Equal("", phone.RunApplication(ProductId, Path.Combine(root, "app.xap"), "NormalApp"));
            Assert.Equal("first", Installed("A/Phone Emulator"));
            Assert.Null(Installed("A/Device"));
            // One line, the product id, for each launch.
            Assert.Equal(new[] { ProductId }, File.ReadAllLines(Path.Combine(root, "A/Phone Emulator/launch.log")));

            // An installed copy is removed and the new package installed in its place.
            File.WriteAllText(Path.Combine(root, "app.xap"), "second");
            Assert.Equal("", phone.RunApplication(ProductId, Path.Combine(root, "app.xap"), "NormalApp"));
            Assert.Equal("second", Installed("A/Phone Emulator"));
            // The reinstall launched again, adding a second line.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(root, "A/Phone Emulator/launch.log")).Length);
        }

        [Fact]
        public void PlatformsAndDevicesAreListedAndChosenByName()
        {
            // Platforms are indexed from zero, so index 1 is B.
            Assert.Equal(2, phone.GetPlatformCount());
            Assert.Equal("B", phone.GetPlatform(1));

            phone.SetPlatform("B");
            Assert.Equal(2, phone.GetDeviceCount());
            Assert.Equal("Phone 2", phone.GetDevice(1));

            // Without an emulator the first device is taken.
            phone.SetDevice("");
            Assert.Equal("", phone.RunApplication(ProductId, Path.Combine(root, "app.xap"), ""));
            Assert.Equal("first", Installed("B/Phone 1"));

            phone.SetDevice("Phone 2");
            Assert.Equal("", phone.RunApplication(ProductId, Path.Combine(root, "app.xap"), ""));
            Assert.Equal("first", Installed("B/Phone 2"));

            // An unknown platform throws rather than returning a message.
            Assert.Throws<InvalidOperationException>(() => phone.SetPlatform("C"));
        }

        [Fact]
        public void RunApplicationReportsFailures()
        {
            phone.SetPlatform("A");
            phone.SetDevice("Device");

            string missing = Path.Combine(root, "missing.xap");
            // A missing package is reported by name, and the device is left without an install.
            Assert.Contains("missing.xap", phone.RunApplication(ProductId, missing, ""));
            Assert.Null(Installed("A/Device"));

            // A product id that is not a GUID throws instead of being reported as text.
            Assert.Throws<FormatException>(() => phone.RunApplication("not a guid", Path.Combine(root, "app.xap"), ""));
        }
    }
}
