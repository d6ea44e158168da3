/*
 * Command-line entry point that chooses a task from the first argument, case-insensitively: baml
 * extracts or applies translations through Baml, compile builds a satellite assembly through
 * Compiler, and generate turns a .resx file into a .resources file. Each task returns 0 or 1,
 * which becomes the process exit code. Usage and missing-file messages go to standard output, and
 * errors from Baml or Compiler go to standard error.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Resources;

namespace NetLibrary
{
    class Program
    {

        static void NotFound(string fileName)
        {
            Console.WriteLine("Could not find " + fileName);
        }

        /// <summary>
        /// args[1] is the assembly. With exactly three arguments args[2] is a response file; with
        /// four, one BAML is extracted to the translation file args[3]; with five or more, args[3]
        /// is applied to the BAML and written to args[4].
        /// </summary>
        private static int Baml(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("baml assemblyfile responsefile");
                Console.WriteLine("baml assemblyfile bamlfile translationfile [localizedbamlfile]");
                return 1;
            }
            string assemblyFile = Path.GetFullPath(args[1]);
            if (!File.Exists(assemblyFile))
            {
                NotFound(assemblyFile);
                return 1;
            }
            Baml baml = new Baml();

            try
            {
                // The set loads the assembly and its references, so a load failure is reported
                // here before any BAML is touched.
                baml.AssemblyFileName = assemblyFile;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not load assembly: "+ex.Message);
                return 1;
            }

            // Process one baml file
            if (args.Length > 3)
            {
                string bamlFile = Path.GetFullPath(args[2]);
                if (!File.Exists(bamlFile))
                {
                    NotFound(bamlFile);
                    return 1;
                }
                string translationFile = "";
                if (args.Length > 3)
                {
                    translationFile = Path.GetFullPath(args[3]);
                }

                int result;
                if (args.Length > 4)
                {
                    // The translation file is checked only when it is going to be read; when
                    // extracting, it is the output.
                    if (!File.Exists(translationFile))
                    {
                        NotFound(translationFile);
                        return 1;
                    }
                    string localizedFile = Path.GetFullPath(args[4]);
                    // UpdateBamlFile takes the output BAML before the translation file, the
                    // reverse of the command-line order.
                    result = baml.UpdateBamlFile(bamlFile, localizedFile, translationFile );
                }
                else
                {
                    result = baml.ProcessBamlFile(bamlFile, translationFile);
                }
                if (result != 0)
                    Console.Error.WriteLine(baml.Error);
                return result;
            }
            // Process many baml files
            int returnResult = 0;
            // Response file format: one line per file, "baml;translations[;localized]", with
            // relative paths resolved against the response file's folder. A line without a ';',
            // such as a blank one, is skipped.
            string responseFile = Path.GetFullPath(args[2]);
            if (!File.Exists(responseFile))
            {
                NotFound(responseFile);
                return 1;
            }
            string responseDir = Path.GetDirectoryName(responseFile);

            List<BamlFile> bamls = new List<BamlFile>();
            using (StreamReader reader = new StreamReader(responseFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // A line such as "Page1.baml;Page1.xml;Page1.loc.baml" yields three parts; any
                    // fields after the third are ignored.
                    string[] parts = line.Split(new char[]{';'} );
                    if (parts.Length < 2)
                        continue;
                    BamlFile entry = new BamlFile()
                    {
                        File = parts[0],
                        TranslationsFile = parts[1],
                    };
                    if (!Path.IsPathRooted(entry.File))
                        entry.File = Path.Combine(responseDir, entry.File);
                    if (!Path.IsPathRooted(entry.TranslationsFile))
                        entry.TranslationsFile = Path.Combine(responseDir, entry.TranslationsFile);
                    if (parts.Length >= 3)
                    {
                        entry.LocalizedFile = parts[2];
                        if (!Path.IsPathRooted(entry.LocalizedFile))
                            entry.LocalizedFile = Path.Combine(responseDir, entry.LocalizedFile);
                    }
                    bamls.Add(entry);
                }                
            }
            // The mode is chosen from the first entry only: if it names a localized file, every
            // entry is updated; otherwise every entry is extracted.
            bool doLocalize = bamls.Count > 0 && !string.IsNullOrEmpty(bamls[0].LocalizedFile);
            foreach (BamlFile entry in bamls)
            {
                int fileResult;
                if (doLocalize)
                    fileResult = baml.UpdateBamlFile(entry.File, entry.LocalizedFile, entry.TranslationsFile);
                else
                    fileResult = baml.ProcessBamlFile(entry.File, entry.TranslationsFile );

                // Each Baml call resets Error first, so entries that succeed get "".
                entry.Error = baml.Error;
                // Processing continues after a failure; the exit code is 1 if any entry failed.
                if (fileResult != 0)
                    returnResult = fileResult;
            }
            // The response file is overwritten with the resolved paths and the results. For
            // example, "a.baml;a.xml" in C:\dir becomes "C:\dir\a.baml;C:\dir\a.xml;;" after
            // success, while the skipped lines are dropped.
            using (StreamWriter writer = new StreamWriter(responseFile))
            {
                foreach (BamlFile entry in bamls)
                {
                    writer.WriteLine(entry.File + ";" + entry.TranslationsFile + ";" + entry.LocalizedFile + ";" + entry.Error );
                }
            }

            return returnResult;
        }

        /// <summary>
        /// The arguments are those of Compiler.CompileSatelliteAssembly in their order; files is
        /// its ';'-separated list relative to dir.
        /// </summary>
        private static int Compile(string[] args)
        {
            if (args.Length < 7)
            {
                Console.WriteLine("compile assemblyname outputfile culture version dir files [keyfile [keypassword [delaysign [privateresources]]]]");
                return 1;
            }
            string keyFile = "";
            // An empty key argument means no signing, and lets a key password or delay-sign flag
            // still be passed by position.
            if (args.Length > 7 && args[7] != "")
                keyFile = Path.GetFullPath(args[7]);
            string keyPassword = args.Length > 8 ? args[8] : "";
            // Only "true", in any case, turns these flags on; any other text means false.
            bool delaySign = args.Length > 9 && args[9].ToLower() == "true";
            bool privateResources = args.Length > 10 && args[10].ToLower() == "true";

            Compiler compiler = new Compiler();
            // The output file and dir are made absolute here; the names in args[6] stay relative
            // to dir.
            int result = compiler.CompileSatelliteAssembly(args[1], Path.GetFullPath(args[2]), args[3], args[4],
                Path.GetFullPath(args[5]), args[6], keyFile, keyPassword, delaySign, privateResources);
            if (result != 0)
                Console.Error.WriteLine(compiler.Error);
            return result;
        }

        private static int Generate(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("generate resxfile");
                return 1;
            }
            string resxFile = Path.GetFullPath(args[1]);
            if (!File.Exists(resxFile))
            {
                NotFound(resxFile);
                return 1;
            }

            // Form1.fi.resx gives Form1.fi.resources beside it; file references resolve against
            // the .resx file's folder.
            try
            {
                using (ResXResourceReader reader = new ResXResourceReader(resxFile))
                {
                    // Relative file references inside the .resx resolve against its own folder,
                    // not the current directory.
                    reader.BasePath = Path.GetDirectoryName(resxFile);
                    // Reads the whole .resx, so an invalid one fails before the output is created.
                    IDictionaryEnumerator enumerator = reader.GetEnumerator();
                    // The .resources data is written out when the writer is disposed at the end of
                    // this block.
                    using (ResourceWriter writer = new ResourceWriter(Path.ChangeExtension(resxFile, ".resources")))
                    {
                        while (enumerator.MoveNext())
                            writer.AddResource(enumerator.Key.ToString(), enumerator.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            return 0;
        }

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: baml|compile|generate");
                return 1;
            }
            // Lower-cased so that, for example, "BAML" and "Baml" select the same task.
            string task = args[0].ToLower();
            switch (task)
            {
                case "baml":
                    return Baml(args);
                case "compile":
                    return Compile(args);
                case "generate":
                    return Generate(args);
                default:
                    Console.WriteLine("Invalid task: " + task);
                    return 1;
            }
        }


    }
}
