/*
 * Extracts localizable text from compiled WPF BAML into XML translation files, and writes
 * localized BAML back from such files. AssemblyFileName has to be set before the BAML methods run.
 * It loads the target assembly and its references, records their folder for the AssemblyResolve
 * handler added by the constructor, and builds the reflection resolver that every BamlLocalizer
 * here receives. ProcessAssemblyFile sets it itself and walks the assembly's .g.resources.
 * ProcessBamlFile reads one loose BAML file. Both emit items through ProcessResource, which
 * UpdateBamlFile reads back to replace matching resources. Each public operation returns 0 or 1
 * and leaves an exception message in Error.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Markup.Localizer;
using System.Text;
using System.Xml;
using System.Windows;
using System.Reflection;
using System.Collections.Generic;

namespace NetLibrary {

    /// <summary>
    /// One line of a list file: source BAML, translation XML, optional localized output, and the
    /// Error text recorded after processing.
    /// </summary>
    public class BamlFile
    {
        public string File { get; set; }
        public string TranslationsFile { get; set; }
        public string LocalizedFile { get; set; }
        public string Error { get; set; }
    }

    [Guid("62CCFC22-8732-4CD7-9C29-7B95CD4113AF")]
    public class Baml
    {
        public Baml()
        {
            // Every instance adds its own handler to the process-wide event, so each Baml object
            // keeps answering resolve requests from its own assemblyDir.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
        }

        private List<Assembly> assemblyList = new List<Assembly>();
        private string assemblyDir;

        private System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            // A missing reference is looked for by simple name beside the main assembly, first as
            // .dll and then as .exe. The requested version is not compared. Returning null lets
            // the load fail as usual, also before AssemblyFileName has been set.
            if (assemblyDir == null)
            {
                return null;
            }
            string name = System.IO.Path.Combine(assemblyDir, new AssemblyName(args.Name).Name + ".dll");
            if (System.IO.File.Exists(name))
            {
                return Assembly.LoadFrom(name);
            }
            name = System.IO.Path.Combine(assemblyDir, new AssemblyName(args.Name).Name + ".exe");
            if (System.IO.File.Exists(name))
            {
                return Assembly.LoadFrom(name);
            }
            return null;
        }

        public Assembly Assembly {
            // Index 0 is the assembly loaded directly by the AssemblyFileName setter, so this is
            // valid only after that setter has run.
            get { return assemblies[0]; }
        }

        /// <summary>
        /// Reset to "" at the start of each public operation, so after a success it reads empty
        /// rather than holding an older message.
        /// </summary>
        public string Error { get; private set; }

        public string AssemblyFileName {
            set {
                // Set before any reference is loaded, so that Assembly.Load calls below that fall
                // through to ResolveAssembly already search this folder.
                assemblyDir = System.IO.Path.GetDirectoryName(value);
                assemblyList.Clear();
                Assembly assembly = System.Reflection.Assembly.LoadFile(value);
                assemblyList.Add(assembly);
                var assemblies = assembly.GetReferencedAssemblies();
                foreach (AssemblyName assemblyName in assemblies)
                {
                    // A reference whose full name matches an assembly already in the domain is
                    // skipped. The array then holds only the main assembly plus references newly
                    // loaded here.
                    if (System.Array.Find(AppDomain.CurrentDomain.GetAssemblies(), thisAssembly => thisAssembly.FullName == assemblyName.FullName) == null)
                    {
                        try
                        {
                            Assembly loadedAssembly = Assembly.Load(assemblyName);
                            if (loadedAssembly != null)
                            {
                                assemblyList.Add(loadedAssembly);

                            }
                        } catch
                        {
                        }
                    }
                }
                this.assemblies = assemblyList.ToArray();
                // Replaced on every set, so later BAML calls resolve types against the most
                // recently chosen assembly.
                reflection = new BamlLocalizabilityByReflection(this.assemblies);
            } 
        }

        Assembly[] assemblies;
        BamlLocalizabilityByReflection reflection;

        /// <summary>
        /// Writes one item element per resource found by BamlLocalizer, with the key's uid, class
        /// and property as attributes and the resource content as text. This is the same shape
        /// UpdateBamlFile parses.
        /// </summary>
        void ProcessResource(XmlTextWriter xml, System.IO.Stream source, BamlLocalizabilityByReflection  reflection)
        {
            BamlLocalizer locFile = new BamlLocalizer(source, reflection);
            BamlLocalizationDictionary resources = locFile.ExtractResources();
            var iterator = resources.GetEnumerator();
            while(iterator.MoveNext())
            {
                var item = iterator.Current;
                var key = item.Key as BamlLocalizableResourceKey;
                var items = item.Value as BamlLocalizableResource;
                xml.WriteStartElement("item");
                xml.WriteAttributeString("uid", key.Uid);
                xml.WriteAttributeString("class", key.ClassName);
                xml.WriteAttributeString("property", key.PropertyName);
                xml.WriteString(items.Content);
                xml.WriteEndElement();
            }
        }

        XmlTextWriter GetXml(string fileName)
        {
            // The writer creates the file, replacing any existing one, and indents nested elements
            // by two spaces.
            return new XmlTextWriter(fileName, Encoding.UTF8) { Formatting = Formatting.Indented, Indentation = 2 };
        }

        public int ProcessAssemblyFile(string assemblyFileName, string dumpFileName)
        {
            Error = "";
            XmlTextWriter xml = null;
            try
            {
                AssemblyFileName = assemblyFileName;
                // With no dump name, the assembly path gets an .xml extension, e.g. C:\app\App.exe
                // becomes C:\app\App.xml.
                if (string.IsNullOrEmpty(dumpFileName)) dumpFileName = System.IO.Path.ChangeExtension(assemblyFileName, ".xml");
                xml = GetXml(dumpFileName);
                xml.WriteStartDocument();
                xml.WriteStartElement("bamls");
                xml.WriteAttributeString("name", assemblyFileName);

                foreach (string resourceName in Assembly.GetManifestResourceNames())
                {
                    // IndexOf greater than zero requires ".g.resources" to appear after the first
                    // character, as in "App.g.resources".
                    if (resourceName.IndexOf(".g.resources") > 0)
                    {
                        using (Stream manifestStream = Assembly.GetManifestResourceStream(resourceName))
                        {
                            ResourceReader reader = new ResourceReader(manifestStream);
                            IDictionaryEnumerator enumerator = reader.GetEnumerator();
                            while(enumerator.MoveNext()) 
                            {
                                string key = enumerator.Key.ToString();
                                // Only entries whose names contain ".baml" past the first
                                // character are extracted. Other resources in the same file are
                                // ignored.
                                if (key.IndexOf(".baml") > 0) 
                                {
                                    xml.WriteStartElement("baml");
                                    xml.WriteAttributeString("name", key);
                                    // The entry value is taken as a Stream, which ProcessResource
                                    // hands to BamlLocalizer.
                                    Stream value = enumerator.Value as Stream;
                                    ProcessResource(xml, value, reflection);
                                    xml.WriteEndElement();
                                }
                            }
                        }
                    }
                }                
                xml.WriteEndDocument();
                xml.Close();

                return 0;
            } catch (Exception e)
            {
                // On failure the writer is still closed to release the file, and whatever XML was
                // written so far stays on disk.
                if (xml != null) xml.Close();
                Error = e.Message;
                return 1;
            }
        }

        public int ProcessBamlFile(string bamlFile, string translationFileName = "")
        {
            Error = "";
            XmlTextWriter xml = null;
            try
            {
                // Same default naming as ProcessAssemblyFile: the BAML path with its extension
                // replaced by .xml.
                if (string.IsNullOrEmpty(translationFileName)) translationFileName = System.IO.Path.ChangeExtension(bamlFile, ".xml");
                xml = GetXml(translationFileName);
                xml.WriteStartDocument();
                xml.WriteStartElement("baml");
                xml.WriteAttributeString("name", bamlFile);
                using (var input = new System.IO.FileStream(bamlFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Uses the resolver from the last AssemblyFileName set, because this method
                    // does not load an assembly itself.
                    ProcessResource(xml, input, reflection);
                }
                xml.WriteEndDocument();
                xml.Close();

                return 0;
            }
            catch (Exception e)
            {
                if (xml != null) xml.Close();
                Error = e.Message;
                return 1;
            }
        }

        public int UpdateBamlFile(string inputBamlFile, string outputBamlFile, string translationFileName)
        {
            Error = "";
            try
            {
                using (var translationStream = new System.IO.FileStream(translationFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (var translationReader = XmlReader.Create(translationStream))
                    {
                        using (var input = new System.IO.FileStream(inputBamlFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            using (var output = new System.IO.FileStream(outputBamlFile, System.IO.FileMode.Create))
                            {
                                // The input BAML is parsed first, so that only keys it actually
                                // contains can receive translations.
                                BamlLocalizer localizer = new BamlLocalizer(input, reflection);
                                BamlLocalizationDictionary loc = localizer.ExtractResources();
                                // Holds only the translated entries. Resources absent from it are
                                // written out as they are in the input.
                                BamlLocalizationDictionary newLoc = new BamlLocalizationDictionary();
                                while (translationReader.Read())
                                {
                                    if (translationReader.NodeType != XmlNodeType.Element) continue;
                                    // Only item elements count. Their attributes are read before
                                    // the reader advances into the element's content.
                                    if (translationReader.Name != "item") continue;
                                    string uid = "";
                                    string className = "";
                                    string property = "";
                                    while (translationReader.MoveToNextAttribute())
                                    {
                                        if (translationReader.Name == "uid") uid = translationReader.Value;
                                        else if (translationReader.Name == "class") className = translationReader.Value;
                                        else if (translationReader.Name == "property") property = translationReader.Value;
                                    }
                                    // The text must be the first child node. An empty item,
                                    // whitespace-only content or a CDATA section is not a Text
                                    // node and is skipped. An empty element has no child to
                                    // read, so the next item is left for the loop.
                                    translationReader.MoveToElement();
                                    if (translationReader.IsEmptyElement || !translationReader.Read()) continue;
                                    if (translationReader.NodeType != XmlNodeType.Text) continue;
                                    string content = translationReader.Value;
                                    if (string.IsNullOrEmpty(content)) continue;
                                    // The lookup in loc matches on uid, class and property
                                    // together. An item whose key is not in the BAML is dropped
                                    // without error.
                                    BamlLocalizableResourceKey key = new BamlLocalizableResourceKey(uid, className, property);
                                    if (loc.Contains(key))
                                    {
                                        var loc_value = loc[key];
                                        loc_value.Content = content;
                                        // Every item with text is added here, even when its text
                                        // equals the original content.
                                        newLoc.Add(key, loc_value);
                                    }
                                }
                                // Writes the input BAML to the output stream with the contents
                                // from newLoc substituted.
                                localizer.UpdateBaml(output, newLoc);
                            }
                        }
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return 1;
            }
        }
    }
}
