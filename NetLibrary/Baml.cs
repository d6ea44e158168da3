/*
 * Extracts the localizable text of compiled WPF BAML into XML and writes translated text back into
 * BAML. Assigning AssemblyFileName loads the target assembly and any of its references not already
 * in the domain, then builds the reflection-based localizability resolver. ProcessAssemblyFile,
 * ProcessBamlFile and UpdateBamlFile all use the resolver from the most recent assignment. An
 * AssemblyResolve handler registered in the constructor finds further dependencies beside the
 * target. ProcessAssemblyFile dumps every BAML entry inside ".g.resources" manifest resources,
 * ProcessBamlFile dumps one loose BAML file, and UpdateBamlFile writes a new BAML from an XML file
 * of item elements. Each public operation returns 0 or 1 and puts the exception message in Error.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Markup.Localizer;
using System.Xml;
using System.Runtime.InteropServices;

namespace NetLibrary
{
    /// <summary>
    /// Groups a source path with its translation and localized output paths and an error text; it
    /// carries no behaviour.
    /// </summary>
    public class BamlFile
    {
        public string File { get; set; }
        public string TranslationsFile { get; set; }
        public string LocalizedFile { get; set; }
        public string Error { get; set; }

        public BamlFile() { }
    }

    [
        Guid("62CCFC22-8732-4CD7-9C29-7B95CD4113AF")
    ]
    public class Baml
    {
        /// <summary>
        /// Directory of the most recently assigned assembly; ResolveAssembly probes only here and
        /// returns null while it is unset.
        /// </summary>
        string assemblyDir;
        /// <summary>
        /// Rebuilt on each AssemblyFileName assignment, with the target always at index 0, which
        /// the Assembly property relies on.
        /// </summary>
        List<Assembly> assemblyList = new List<Assembly>();
        Assembly[] assemblies;

        /// <summary>
        /// The resolver shared by the extract and update methods; it is replaced each time
        /// AssemblyFileName is assigned.
        /// </summary>
        BamlLocalizabilityByReflection reflection;

        public Baml()
        {
            // The handler is attached to the current AppDomain, not to this object, so it also
            // answers failed lookups made by any other code in the domain.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);            
        }

        /// <summary>
        /// Called only for references the runtime cannot find itself. It probes the target
        /// assembly's directory for the simple name, first as .dll and then as .exe. Returning null
        /// lets resolution fail as usual, also before AssemblyFileName has been set.
        /// </summary>
        Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            if (assemblyDir == null)
                return null;

            string path = Path.Combine(assemblyDir, new AssemblyName(args.Name).Name + ".dll");
            if(File.Exists(path))
                return Assembly.LoadFrom(path);

            path = Path.Combine(assemblyDir, new AssemblyName(args.Name).Name + ".exe"); 
            if(File.Exists(path))
                return Assembly.LoadFrom(path);

            return null;
        }   

        /// <summary>
        /// Throws if read before AssemblyFileName has been assigned, because assemblies is still
        /// null.
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                return assemblies[0];
            }
        }

        public string Error { get; private set; }

        /// <summary>
        /// Write-only. LoadFile loads exactly the given path. Each reference whose full name is not
        /// yet loaded is loaded by name, and a reference that fails to load is simply left out.
        /// </summary>
        public string AssemblyFileName
        {
            set
            {
                // Set before any Assembly.Load below, because those loads can call
                // ResolveAssembly, which probes this directory.
                assemblyDir = Path.GetDirectoryName(value);
                // Clearing drops the assemblies of a previous target so the new resolver sees only
                // the current set.
                assemblyList.Clear();

                Assembly assembly = Assembly.LoadFile(value);
                assemblyList.Add(assembly);
            
                foreach (AssemblyName assemblyName in assembly.GetReferencedAssemblies())
                {
                    // Full names must match exactly, so a loaded assembly with the same simple
                    // name but another version does not count and the referenced version is still
                    // loaded.
                    if (Array.Find(AppDomain.CurrentDomain.GetAssemblies(),
                        delegate(Assembly thisAssembly) { return thisAssembly.FullName == assemblyName.FullName; }) == null)
                    {
                        try
                        {
                            Assembly newAssembly = Assembly.Load(assemblyName);
                            if (newAssembly != null)
                                assemblyList.Add(newAssembly);
                        }
                        catch
                        {
                            // Do nothing. Just continue with next assembly
                        }
                    }
                }

                // References that were already in the domain are not in this array, so the
                // resolver is built from the target and the newly loaded references only.
                assemblies = assemblyList.ToArray();
                reflection = new BamlLocalizabilityByReflection(assemblies);
            }
        }

        /// <summary>
        /// Writes one item element per localizable resource. Its uid, class and property attributes
        /// form the key that UpdateBamlFile rebuilds to match translations, and the element text is
        /// the resource content.
        /// </summary>
        void ProcessResource(XmlTextWriter xml, Stream source, BamlLocalizabilityByReflection reflection)
        {
            BamlLocalizer loc = new BamlLocalizer(source, reflection);
            BamlLocalizationDictionary locDict = loc.ExtractResources();
            
            foreach (DictionaryEntry entry in locDict)
            {
                BamlLocalizableResourceKey key = entry.Key as BamlLocalizableResourceKey;
                BamlLocalizableResource res = entry.Value as BamlLocalizableResource;

                xml.WriteStartElement("item");
                xml.WriteAttributeString("uid", key.Uid);
                xml.WriteAttributeString("class", key.ClassName);
                xml.WriteAttributeString("property", key.PropertyName);
                xml.WriteString(res.Content);
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Creates or overwrites the file as indented UTF-8 with two-space indentation; the caller
        /// must close the writer.
        /// </summary>
        private XmlTextWriter GetXml(string fileName)
        {               
            XmlTextWriter xml = new XmlTextWriter(fileName, Encoding.UTF8);
            xml.Formatting = Formatting.Indented;
            xml.Indentation = 2;
            
            return xml;
        }

        /// <summary>
        /// Produces a bamls root holding one baml element per BAML entry, each with its item
        /// children. With no dump path, "C:\app\App.exe" is written to "C:\app\App.xml".
        /// </summary>
        public int ProcessAssemblyFile(string assemblyFileName, string dumpFileName)
        {
            Error = "";
            XmlTextWriter xml = null;
             
            try
            {			
                // Assigning the property loads the assembly and rebuilds the resolver before any
                // resource is read.
                AssemblyFileName = assemblyFileName;
                if (string.IsNullOrEmpty(dumpFileName))
                {
                    dumpFileName = Path.ChangeExtension(assemblyFileName, ".xml");
                }

                xml = GetXml(dumpFileName);

                xml.WriteStartDocument();
                xml.WriteStartElement("bamls");
                xml.WriteAttributeString("name", assemblyFileName);

                foreach (string resource in Assembly.GetManifestResourceNames())
                {
                    // IndexOf greater than zero requires at least one character before the match:
                    // "App.g.resources" matches at index 3, while a name beginning with
                    // ".g.resources" is skipped.
                    if (resource.IndexOf(".g.resources") > 0)
                    {                        
                        using (var stream = Assembly.GetManifestResourceStream(resource))
                        {
                            ResourceReader reader = new ResourceReader(stream);
                            // Enumerates the entries of the resources blob; only keys containing
                            // ".baml" after position 0 are dumped, and other entries are skipped.
                            IDictionaryEnumerator dict = reader.GetEnumerator();

                            while (dict.MoveNext())
                            {                                
                                string name = dict.Key.ToString();

                                if (name.IndexOf(".baml") > 0)
                                {
                                    xml.WriteStartElement("baml");
                                    xml.WriteAttributeString("name", name);

                                    // The stream is read directly by ProcessResource while the
                                    // enclosing resource stream is still open.
                                    Stream source = dict.Value as Stream;
                                    ProcessResource(xml, source, this.reflection);

                                    xml.WriteEndElement();
                                }
                            }                            
                        }
                    }
                }

                // WriteEndDocument also closes the still-open bamls element before the file is
                // closed.
                xml.WriteEndDocument();
                xml.Close();
            }                               
            catch (Exception ex)
            {
                // The partial output file stays on disk; only the writer is released.
                if (xml != null)
                    xml.Close();
                Error = ex.Message;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Uses the same item format as the assembly dump but under a single baml root. Without a
        /// translation path the output goes beside the input with an ".xml" extension.
        /// </summary>
        public int ProcessBamlFile(string bamlFile, string translationFileName = "")
        {            
            Error = "";
            XmlTextWriter xml = null;

            try
            {
                if (string.IsNullOrEmpty(translationFileName))
                {
                    translationFileName = Path.ChangeExtension(bamlFile, ".xml");
                }

                xml = GetXml(translationFileName);

                xml.WriteStartDocument();
                xml.WriteStartElement("baml");
                xml.WriteAttributeString("name", bamlFile);

                // The BAML file is opened read-only and is closed before the XML document is
                // finished.
                using (FileStream source = new FileStream(bamlFile, FileMode.Open, FileAccess.Read))
                {
                    ProcessResource(xml, source, this.reflection);
                }

                xml.WriteEndDocument();
                xml.Close();
                return 0;
            }
            catch (Exception ex)
            {
                if (xml != null)
                    xml.Close();
                Error = ex.Message;
                return 1;
            }            
        }

        /// <summary>
        /// Extracts the BAML's own resources, then reads the translation XML forward. Each item
        /// becomes a key from its uid, class and property attributes, and only keys present in the
        /// extracted dictionary are applied. The output file is created before reading starts, so a
        /// failure can leave it empty or partial.
        /// </summary>
        public int UpdateBamlFile(string inputBamlFile, string outputBamlFile, string translationFileName)
        {            
            Error = "";
            try
            {
                using (FileStream translationSource = new FileStream(translationFileName, FileMode.Open, FileAccess.Read))
                {
                    using (XmlReader reader = XmlReader.Create(translationSource))
                    {
                        using (FileStream source = new FileStream(inputBamlFile, FileMode.Open, FileAccess.Read))
                        {
                            using (FileStream target = new FileStream(outputBamlFile, FileMode.Create))
                            {
                                BamlLocalizer loc = new BamlLocalizer(source, reflection);
                                BamlLocalizationDictionary locDict = loc.ExtractResources();

                                // Holds only the entries that get new text; UpdateBaml leaves
                                // resources absent from it with their original content.
                                BamlLocalizationDictionary translations = new BamlLocalizationDictionary();

                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "item")
                                    {
                                        // A missing attribute stays "", so the key then matches
                                        // only a resource whose field is also empty.
                                        string uid = "";
                                        string cls = "";
                                        string prop = "";

                                        // Attributes are matched by name in any order, and unknown
                                        // attributes are ignored.
                                        while (reader.MoveToNextAttribute())
                                        {
                                            if (reader.Name == "uid")
                                                uid = reader.Value;
                                            else if (reader.Name == "class")
                                                cls = reader.Value;
                                            else if (reader.Name == "property")
                                                prop = reader.Value;
                                        }

                                        // Moves into the element's content. Only a text node is
                                        // used. An empty element has no content to move into. At
                                        // end of file Value is empty, so the item is dropped below.
                                        reader.MoveToElement();
                                        // CDATA or whitespace-only content gives a non-Text node,
                                        // so such an item is skipped as well.
                                        if (!reader.IsEmptyElement && (!reader.Read() || reader.NodeType == XmlNodeType.Text))
                                        {
                                            string text = reader.Value;
                                            if (!string.IsNullOrEmpty(text))
                                            {
                                                // Keys compare by their three strings, so this key
                                                // finds the extracted entry with the same uid, class
                                                // and property.
                                                BamlLocalizableResourceKey key = new BamlLocalizableResourceKey(uid, cls, prop);
                                                if (locDict.Contains(key))
                                                {
                                                    // The extracted resource object is reused and only
                                                    // its Content is replaced, so its other settings
                                                    // carry into the update.
                                                    BamlLocalizableResource res = locDict[key];
                                                    res.Content = text;
                                                    translations.Add(key, res);
                                                }
                                            }                                            
                                        }                                        
                                    }
                                }

                                // Writes the complete BAML to the target, applying only the
                                // collected translations.
                                loc.UpdateBaml(target, translations);
                            }
                        }
                    }                    
                }
                return 0;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return 1;
            }
        }
    }
}
