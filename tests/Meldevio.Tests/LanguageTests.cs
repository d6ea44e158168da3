/*
 * Tests Language against a temporary folder laid out like an application with satellite
 * assemblies. GetAvailableLanguages is given the main assembly's path. It is expected to return
 * the cultures of the subfolders that hold that assembly's resources, in name order. SetInitial is
 * checked for its effect on the current thread and on threads started afterwards. The UI cultures
 * are process state, so they are restored afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Meldevio.Tests
{
    public class LanguageTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, since xUnit makes a new instance for each test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "languages-" + Guid.NewGuid().ToString("N"));

        public LanguageTests()
        {
            // Satellites of App.dll for fi, de and fr-CA; images holds one but is no culture, and
            // sv has none.
            foreach (string satellite in new[] { "fi/App.resources.dll", "de/App.resources.dll", "fr-CA/App.resources.dll", "images/App.resources.dll", "sv/Other.resources.dll" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, satellite)));
                File.WriteAllText(Path.Combine(dir, satellite), "");
            }
            // The files are empty; only the file names and folders are present.
            File.WriteAllText(Path.Combine(dir, "App.dll"), "");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AvailableLanguagesAreTheSatellitesCultures()
        {
            // images is not a culture, and sv holds only another assembly's satellite, so neither
            // is listed; the expected order is by name.
            Assert.Equal(new[] { "de", "fi", "fr-CA" }, Language.GetAvailableLanguages(Path.Combine(dir, "App.dll")).Select(culture => culture.Name));
        }

        [Fact]
        public void SetInitialSetsTheUiLanguageOfThisAndNewThreads()
        {
            // Both values outlive the test: DefaultThreadCurrentUICulture is per process, so they
            // are put back in finally even when an assertion fails.
            CultureInfo oldUiCulture = CultureInfo.CurrentUICulture, oldDefault = CultureInfo.DefaultThreadCurrentUICulture;
            try
            {
                Language.SetInitial("fi");
                string newThreadCulture = null;
                // A thread started after SetInitial takes its UI culture from
                // DefaultThreadCurrentUICulture, so this checks that default as well.
                var thread = new Thread(() => newThreadCulture = CultureInfo.CurrentUICulture.Name);
                thread.Start();
                thread.Join();
                Assert.Equal("fi", CultureInfo.CurrentUICulture.Name);
                Assert.Equal("fi", newThreadCulture);

                // With null the UI language follows the current (formatting) culture on both this
                // thread and new ones.
                Language.SetInitial(null);
                Assert.Equal(CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
                Assert.Equal(CultureInfo.CurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
            }
            finally
            {
                CultureInfo.CurrentUICulture = oldUiCulture;
                CultureInfo.DefaultThreadCurrentUICulture = oldDefault;
            }
        }
    }
}
