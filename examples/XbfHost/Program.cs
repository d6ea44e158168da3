using System;
using System.Collections.Generic;
using System.IO;
using WinRtLibrary;

namespace XbfHost
{
    /// <summary>
    /// The native host's part: compiles the pairs of XAML and XBF paths given on the command line.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length % 2 != 0)
            {
                Console.WriteLine("XbfHost xamlfile xbffile [xamlfile xbffile ...]");
                return 1;
            }
            var xamlFiles = new List<string>();
            var xbfFiles = new List<string>();
            for (int i = 0; i < args.Length; i += 2)
            {
                xamlFiles.Add(Path.GetFullPath(args[i]));
                xbfFiles.Add(Path.GetFullPath(args[i + 1]));
            }
            bool result = new XbfCompiler().CompileFiles(xamlFiles.ToArray(), xbfFiles.ToArray());
            Console.WriteLine(result ? "Compiled" : "Failed");
            return result ? 0 : 1;
        }
    }
}
