using System;
using System.IO;
using Xunit;

namespace NetLibrary.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Runs NetLibrary's own entry point and returns its exit code with what it printed.
        /// </summary>
        internal static int Run(out string output, out string error, params string[] args)
        {
            var outWriter = new StringWriter();
            var errorWriter = new StringWriter();
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            Console.SetOut(outWriter);
            Console.SetError(errorWriter);
            try
            {
                return (int)typeof(Compiler).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                output = outWriter.ToString();
                error = errorWriter.ToString();
            }
        }

        [Fact]
        public void NoArgumentsPrintUsageAndUnknownTaskIsRejected()
        {
            Assert.Equal(1, Run(out string output, out _));
            Assert.Equal("Usage: baml|compile|generate", output.Trim());

            Assert.Equal(1, Run(out output, out _, "Translate"));
            Assert.Equal("Invalid task: translate", output.Trim());
        }
    }
}
