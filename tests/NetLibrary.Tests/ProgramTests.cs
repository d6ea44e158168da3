/*
 * Calls NetLibrary's entry point in process and captures what it prints. Run swaps the console
 * writers for string writers and puts them back afterwards, including when the call throws. The
 * compile tests also call it, as do the editor tests to make a .resources file. The tests here
 * cover the usage text, an unknown task, and the generate task on a .resx file.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using Xunit;

// Run swaps the process's console writers and Compiler changes its current folder, so the test
// classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetLibrary.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Runs NetLibrary's own entry point and returns its exit code with what it printed.
        /// </summary>
        internal static int Run(out string output, out string error, params string[] args)
        {
            // Each call gets new writers, so output never carries over from an earlier run.
            var outWriter = new StringWriter();
            var errorWriter = new StringWriter();
            // Saved so the real console is restored; without this, xUnit's output would go into a
            // dropped writer.
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            Console.SetOut(outWriter);
            Console.SetError(errorWriter);
            try
            {
                // The argument array is wrapped in object[] because Invoke takes Main's parameters
                // as an array; Main's return value is the exit code. An exception from Main
                // reaches the caller wrapped in TargetInvocationException.
                return (int)typeof(Compiler).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // The out values are set in finally, so they hold what was printed before a throw
                // as well.
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                output = outWriter.ToString();
                error = errorWriter.ToString();
            }
        }

        [Fact]
        public void NoArgumentsPrintUsageAndUnknownTaskIsRejected()
        {
            // No arguments: exit code 1 and the usage line on standard output, not on standard
            // error.
            Assert.Equal(1, Run(out string output, out _));
            Assert.Equal("Usage: baml|compile|generate", output.Trim());

            Assert.Equal(1, Run(out output, out _, "Translate"));
            // The task is echoed in lower case, so task names are matched after lowering.
            Assert.Equal("Invalid task: translate", output.Trim());
        }

        [Fact]
        public void GenerateCompilesResxBesideItAndRejectsInvalidResx()
        {
            string dir = Path.Combine(Path.GetTempPath(), "generate-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "texts"));
            try
            {
                File.WriteAllText(Path.Combine(dir, "texts", "note.txt"), "Huom");
                string resx = Path.Combine(dir, "Form1.fi.resx");
                // The data entries use the three resheader lines; the ResXFileRef path is relative
                // to the .resx file's folder.
                File.WriteAllText(resx, "<root>" +
                    "<resheader name=\"resmimetype\"><value>text/microsoft-resx</value></resheader>" +
                    "<resheader name=\"reader\"><value>System.Resources.ResXResourceReader, System.Windows.Forms</value></resheader>" +
                    "<resheader name=\"writer\"><value>System.Resources.ResXResourceWriter, System.Windows.Forms</value></resheader>" +
                    "<data name=\"label1.Text\"><value>Hei</value></data>" +
                    "<data name=\"Note\" type=\"System.Resources.ResXFileRef, System.Windows.Forms\"><value>texts/note.txt;System.String, mscorlib;utf-8</value></data>" +
                    "</root>");

                Assert.Equal(0, Run(out _, out string error, "generate", resx));
                Assert.Equal("", error);
                var entries = new Hashtable();
                // generate writes Form1.fi.resources beside its input.
                using (var reader = new ResourceReader(Path.Combine(dir, "Form1.fi.resources")))
                    foreach (DictionaryEntry entry in reader)
                        entries.Add(entry.Key, entry.Value);
                Assert.Equal(2, entries.Count);
                Assert.Equal("Hei", entries["label1.Text"]);
                // The file reference was read as a UTF-8 string from texts/note.txt.
                Assert.Equal("Huom", entries["Note"]);

                string invalid = Path.Combine(dir, "Broken.resx");
                // Unclosed XML: exit code 1 and some text on standard error; the message itself is
                // not checked.
                File.WriteAllText(invalid, "<root><data name=\"x\">");
                Assert.Equal(1, Run(out _, out error, "generate", invalid));
                Assert.NotEqual("", error.Trim());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
