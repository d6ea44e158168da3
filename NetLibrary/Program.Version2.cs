/*
 * Command-line entry point that picks a task from the first argument. Only "baml" does real work,
 * driving the Baml class on a single BAML file or on a list file of many. The assembly named in
 * the second argument is always loaded first, so that BAML types can be resolved. In list mode
 * each line is processed, and the list file is then rewritten with absolute paths and each entry's
 * error text.
 */
using System.IO;
using System.Collections.Generic;

namespace NetLibrary {
    class Program {
        private static void NotFound(string fileName) {
            System.Console.WriteLine("Could not find " + fileName);
        }

        // args: assemblyfile bamlfile translationsfile [localizedbamlfile]
        private static int Baml(string[] args) {
            // args still includes the task word at index 0, so at least the assembly and one file
            // must follow it.
            if (args.Length < 3) {
                System.Console.WriteLine("baml assemblyfile responsefile");
                System.Console.WriteLine("baml assemblyfile bamlfile translationfile [localizedbamlfile]");
                return 1;
            }
            string assemblyFileName = Path.GetFullPath(args[1]);
            if (!File.Exists(assemblyFileName)) {
                NotFound(assemblyFileName);
                return 1;
            }
            // Loading happens before any file work, so a bad assembly stops the run with its load
            // error.
            Baml baml = new Baml();
            try {
                baml.AssemblyFileName = assemblyFileName;
            } catch (System.Exception e ) {
                System.Console.WriteLine("Could not load assembly: " + e.Message);
                return 1;
            }
            // Four or more arguments select single-file mode. Exactly three treat args[2] as a
            // list file.
            if (args.Length > 3) {
                string bamlFileName = Path.GetFullPath(args[2]);
                if (!File.Exists(bamlFileName)) {
                    NotFound(bamlFileName);
                    return 1;
                }
                string translationFileName = "";
                // Always true inside this branch, so args[3] is always taken as the translation
                // file.
                if (args.Length > 3) { translationFileName = Path.GetFullPath(args[3]); }
                int result;
                // A fifth argument means localize: translations in args[3] are applied and written
                // to args[4]. Without it, args[3] is the extraction target and need not exist yet.
                if (args.Length > 4) {
                    if (!File.Exists(translationFileName)) {
                        NotFound(translationFileName);
                        return 1;
                    }
                    string outputBamlFileName = Path.GetFullPath(args[4]);
                    result = baml.UpdateBamlFile(bamlFileName, outputBamlFileName, translationFileName);
                } else {
                    result = baml.ProcessBamlFile(bamlFileName, translationFileName);
                }

                if (result != 0) { System.Console.Error.WriteLine(baml.Error); }
                return result;
            } else {
                int result = 0;
                string bamlFilesList = Path.GetFullPath(args[2]);
                if (!File.Exists(bamlFilesList)) {
                    NotFound(bamlFilesList);
                    return 1;
                }
                // Relative paths in the list are resolved against the list file's folder, not the
                // current directory.
                string bamlDir = Path.GetDirectoryName(bamlFilesList);
                List<BamlFile> bamlFiles = new List<BamlFile>();
                using (StreamReader reader = new StreamReader(bamlFilesList)) {
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        // Each line holds source;translations[;localized], so it needs at least
                        // the first two fields. A fourth field, the error from a previous run, is
                        // ignored. A blank line or one without both is skipped.
                        string[] fields = line.Split(';');
                        if (fields.Length < 2) continue;
                        BamlFile entry = new BamlFile {
                            File = fields[0],
                            TranslationsFile = fields[1]
                        };
                        if (Path.IsPathRooted(entry.File) == false) entry.File = Path.Combine(bamlDir, entry.File);
                        if (Path.IsPathRooted(entry.TranslationsFile) == false) entry.TranslationsFile = Path.Combine(bamlDir, entry.TranslationsFile);
                        if (fields.Length >= 3) {
                            entry.LocalizedFile = fields[2];
                            // A relative localized path is resolved the same way. A line
                            // "Main.baml;Main.xml" in C:\work\list.txt becomes C:\work\Main.baml
                            // and C:\work\Main.xml, with LocalizedFile left null.
                            if (Path.IsPathRooted(entry.LocalizedFile) == false) entry.LocalizedFile = Path.Combine(bamlDir, entry.LocalizedFile);
                        }
                        bamlFiles.Add(entry);
                    }
                }
                // The mode for the whole list is decided by the first entry alone: if it names a
                // localized file, every entry is updated, otherwise every entry is extracted.
                bool update = bamlFiles.Count > 0 && !string.IsNullOrEmpty(bamlFiles[0].LocalizedFile);
                foreach (BamlFile entry in bamlFiles) {
                    int fileResult;
                    if (update) {
                        fileResult = baml.UpdateBamlFile(entry.File, entry.LocalizedFile, entry.TranslationsFile);
                    } else {
                        fileResult = baml.ProcessBamlFile(entry.File, entry.TranslationsFile);
                    }
                    // Copied after every entry, so a success records "" and a failure records its
                    // message.
                    entry.Error = baml.Error;
                    if (fileResult != 0) {
                        // Any failure makes the run return nonzero, while the remaining entries
                        // are still processed.
                        result = fileResult;
                    }
                }
                // The list file is overwritten with four fields per entry. An absent localized
                // file becomes an empty field, so the earlier example is rewritten as
                // C:\work\Main.baml;C:\work\Main.xml;; followed by any error text.
                using (StreamWriter writer = new StreamWriter(bamlFilesList)) {
                    foreach (BamlFile entry in bamlFiles) {
                        writer.WriteLine(entry.File + ";" + entry.TranslationsFile + ";" + entry.LocalizedFile + ";" + entry.Error);
                    }
                }
                return result;
            }

        }

        private static int Compile(string[] args) {
            // Returns success without reading its arguments.
            return 0;
        }

        private static int Generate(string[] args) {
            if (args.Length < 2) {
                System.Console.WriteLine("generate resxfile");
                return 1;
            }
            // Only the presence of the resx file is checked before returning 0.
            string resxFileName = Path.GetFullPath(args[1]);
            if (!File.Exists(resxFileName)) {
                NotFound(resxFileName);
                return 1;
            }
            return 0;
        }

        static int Main(string[] args) {
            if (args.Length == 0) {
                System.Console.WriteLine("Usage: baml|compile|generate");
                return 1;
            }
            // Lowercasing makes the task word case-insensitive, so "BAML" and "baml" both select
            // the same branch.
            string task = args[0].ToLower();
            if (task == "baml") {
                return Baml(args);
            } else if (task == "compile") {
                return Compile(args);
            } else if (task == "generate") {
                return Generate(args);
            }
            System.Console.WriteLine("Invalid task: " + task);
            return 1;
        }
    }
}
