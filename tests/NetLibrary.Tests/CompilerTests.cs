/*
 * Runs the compile task of NetLibrary's entry point against a temporary folder holding a
 * .resources file and a plain file. The built satellite is checked for its name, culture, version
 * and embedded resources. Its SatelliteContractVersion is read through a separately compiled
 * helper program run under mono. Bad arguments are checked for the usage text and the error
 * messages.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using Xunit;

namespace NetLibrary.Tests
{
    public class CompilerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "compiler-" + Guid.NewGuid().ToString("N"));

        public CompilerTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "images"));
            // ResourceWriter writes the binary .resources format with one string entry; disposing
            // it flushes the file.
            using (var writer = new ResourceWriter(Path.Combine(dir, "App.fi.resources")))
                writer.AddResource("Hello", "Hei");
            File.WriteAllText(Path.Combine(dir, "images", "logo.txt"), "logo");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The satellite is named after its assembly name plus .dll.
        /// </summary>
        private string Output => Path.Combine(dir, "App.resources.dll");

        [Fact]
        public void CompileBuildsSatelliteWithResourcesAndFiles()
        {
            // Arguments in order: task, assembly name, output file, culture, version, source
            // folder, and files relative to that folder, separated by semicolons.
            int result = ProgramTests.Run(out _, out string error, "compile", "App.resources", Output, "fi", "1.2.3.4", dir, "App.fi.resources;images/logo.txt");

            Assert.Equal("", error);
            Assert.Equal(0, result);
            AssemblyName name = AssemblyName.GetAssemblyName(Output);
            Assert.Equal("App.resources", name.Name);
            Assert.Equal("fi", name.CultureInfo.Name);
            Assert.Equal(new Version(1, 2, 3, 4), name.Version);

            // LoadFile loads the file itself, so its resources can be read without probing for
            // satellites.
            Assembly satellite = Assembly.LoadFile(Output);
            using (var reader = new ResourceReader(satellite.GetManifestResourceStream("App.fi.resources")))
            {
                var entry = reader.GetEnumerator();
                Assert.True(entry.MoveNext());
                Assert.Equal("Hello", entry.Key);
                Assert.Equal("Hei", entry.Value);
            }
            // The file listed as images/logo.txt is embedded under its name alone, logo.txt.
            using (var reader = new StreamReader(satellite.GetManifestResourceStream("logo.txt")))
                Assert.Equal("logo", reader.ReadToEnd());

            // The first line is empty because the satellite has no SatelliteContractVersion; the
            // second is the helper's own attribute. Trim drops the final newline.
            Assert.Equal("[]" + Environment.NewLine + "[2.0.0.0]", RunContractVersionCheck(Output).Trim());
            // No key file was given, so the output is expected to be unsigned.
            Assert.False(new Compiler().HasDigitalSignature(Output));
        }

        /// <summary>
        /// GetSatelliteContractVersion reads the attribute in a new application domain, which
        /// must find NetLibrary in its base folder as it does in the host's process. A small
        /// program beside a copy of NetLibrary, with its own SatelliteContractVersion, prints the
        /// version of the given file and then its own.
        /// </summary>
        private string RunContractVersionCheck(string fileName)
        {
            // The copy sits beside check.exe, in the base folder of the application domain that
            // GetSatelliteContractVersion creates. The name keeps the .exe extension of the
            // assembly it copies.
            string library = Path.Combine(dir, "NetLibrary.exe");
            File.Copy(typeof(Compiler).Assembly.Location, library);
            // The copied library is the only reference, so the source names its types in full.
            var parameters = new CompilerParameters(new[] { library }, Path.Combine(dir, "check.exe")) { GenerateExecutable = true };
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[assembly: System.Resources.SatelliteContractVersion(\"2.0.0.0\")]\n" +
                "class Check { static void Main(string[] args) {\n" +
                "  var compiler = new NetLibrary.Compiler();\n" +
                "  System.Console.WriteLine(\"[\" + compiler.GetSatelliteContractVersion(args[0]) + \"]\");\n" +
                "  System.Console.WriteLine(\"[\" + compiler.GetSatelliteContractVersion(typeof(Check).Assembly.Location) + \"]\"); } }");
            Assert.Empty(results.Errors);
            // Runs the helper under mono with the satellite's path as args[0]; quotes keep paths
            // with spaces whole.
            var start = new ProcessStartInfo("mono", "\"" + parameters.OutputAssembly + "\" \"" + fileName + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // The output is read to the end before WaitForExit; otherwise a full pipe could
                // block the child while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void CompileReportsUsageAndErrors()
        {
            // Too few arguments give exit code 1 and the usage line on standard output.
            Assert.Equal(1, ProgramTests.Run(out string output, out _, "compile", "App.resources", Output));
            Assert.StartsWith("compile assemblyname outputfile culture version dir files", output);

            Assert.Equal(1, ProgramTests.Run(out _, out string error, "compile", "App.resources", Output, "fi", "1.x", dir, "App.fi.resources"));
            string message = "";
            // The expected text is taken from Version itself, so the test follows the runtime's
            // wording in any language.
            try { new Version("1.x"); } catch (Exception ex) { message = ex.Message; }
            Assert.Equal(message, error.Trim());

            // A seventh argument names a key file; a missing one fails before any output is
            // written.
            Assert.Equal(1, ProgramTests.Run(out _, out error, "compile", "App.resources", Output, "fi", "1.0.0.0", dir, "App.fi.resources", Path.Combine(dir, "missing.snk")));
            Assert.Equal("Key file not found file", error.Trim());
            Assert.False(File.Exists(Output));

            // A missing listed file fails the compile and leaves the current folder as it was.
            string current = Directory.GetCurrentDirectory();
            Assert.Equal(1, ProgramTests.Run(out _, out error, "compile", "App.resources", Output, "fi", "1.0.0.0", dir, "App.fi.resources;missing.txt"));
            Assert.Contains("missing.txt", error);
            // The compile changes the current folder while it works; this checks that it is
            // restored on failure as well.
            Assert.Equal(current, Directory.GetCurrentDirectory());
        }
    }
}
