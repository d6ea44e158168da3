/*
 * Pulls the localizable texts out of compiled WPF XAML (BAML) into XML translation files, and
 * writes translated texts back into new BAML. Setting AssemblyFileName must come first: it loads
 * the target assembly and the references it can find, then builds the resolver that every later
 * BamlLocalizer uses. ProcessAssemblyFile sets it itself, but ProcessBamlFile and UpdateBamlFile
 * reuse whatever was set last. Each public method returns 0 on success or 1 on failure and leaves
 * the exception message in Error. ResolveAssembly probes the folder of that same assembly for
 * references the runtime cannot find.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Windows.Markup.Localizer;

namespace NetLibrary
{
    /// <summary>
    /// One line of a response file: the BAML input, its translations XML, an optional localized
    /// BAML output, and the error message recorded once that line has been processed.
    /// </summary>
    public class BamlFile
    {
        public string File { get; set; }
        public string TranslationsFile { get; set; }
        public string LocalizedFile { get; set; }
        public string Error { get; set; }
    }

    public class Baml
    {
        /// <summary>
        /// Rebuilt on every set of AssemblyFileName; the main assembly is always its first element,
        /// so Assembly can return assemblies[0].
        /// </summary>
        private List<Assembly> assemblyList = new List<Assembly>();
        /// <summary>
        /// Folder of the last assembly set; ResolveAssembly probes only here.
        /// </summary>
        private string assemblyDir;
        private System.Reflection.Assembly[] assemblies = null;
        private BamlLocalizabilityByReflection reflection;

        public Baml()
        {
            // The handler is attached to the whole AppDomain, so any failed load in the process,
            // not only those made by this class, is probed in assemblyDir.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
        }

        // Resolve assembly file name based on assemblyName
        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            // Nothing to probe before AssemblyFileName has been set
            if (assemblyDir == null)
                return null;

            // Check DLL
            string fileName = Path.Combine(assemblyDir, new AssemblyName(args.Name).Name + ".dll");
            if (File.Exists(fileName))
                return Assembly.LoadFrom(fileName);

            // Check EXE
            fileName = Path.Combine(assemblyDir, new AssemblyName(args.Name).Name + ".exe");
            if (File.Exists(fileName))
                return Assembly.LoadFrom(fileName);

            return null;
        }

        /// <summary>
        /// The main assembly given to AssemblyFileName; before that has been set, assemblies is
        /// null and reading this throws.
        /// </summary>
        public Assembly Assembly
        {
            get { return assemblies[0]; }
        }

        /// <summary>
        /// Reset to "" at the start of each processing method, so after a call it holds either ""
        /// or that call's exception message.
        /// </summary>
        public string Error { get; private set; }

        public string AssemblyFileName
        {
            set
            {
                // Set before any load so that ResolveAssembly, which Assembly.Load below can
                // trigger, already knows where to probe.
                assemblyDir = Path.GetDirectoryName(value);
                assemblyList.Clear();
                Assembly assembly = System.Reflection.Assembly.LoadFile(value);
                assemblyList.Add(assembly);
                foreach (AssemblyName assemblyName in assembly.GetReferencedAssemblies())
                {
                    // The match is on the full name, so a loaded copy with another version or key
                    // does not count, and a load is tried. References that are already loaded are
                    // not added to the list.
                    Assembly foundAssembly = Array.Find<Assembly>(AppDomain.CurrentDomain.GetAssemblies(), thisAssembly => thisAssembly.FullName == assemblyName.FullName);
                    if (foundAssembly == null)
                    {
                        try
                        {
                            // A reference that cannot be loaded is skipped without error; its
                            // types then simply stay unresolved when localizability is looked up.
                            Assembly loadedAssembly = Assembly.Load(assemblyName);
                            if (loadedAssembly != null)
                            {
                                assemblyList.Add(loadedAssembly);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                assemblies = assemblyList.ToArray();
                // The resolver gets the main assembly plus only the references loaded here; a new
                // one replaces the old on each set.
                reflection = new BamlLocalizabilityByReflection(assemblies);
            }
        }

        /// <summary>
        /// Writes one &lt;item uid= class= property=&gt;content&lt;/item&gt; element per
        /// localizable resource that BamlLocalizer finds in the BAML stream. These are the same
        /// three key parts that UpdateBamlFile reads back.
        /// </summary>
        private void ProcessResource(XmlTextWriter xml, Stream source, BamlLocalizabilityByReflection reflection)
        {
            BamlLocalizer localizer = new BamlLocalizer(source, (BamlLocalizabilityResolver) reflection);
            BamlLocalizationDictionary resources = localizer.ExtractResources();
            foreach (System.Collections.DictionaryEntry de in resources)
            {
                BamlLocalizableResourceKey key = de.Key as BamlLocalizableResourceKey;
                BamlLocalizableResource info = de.Value as BamlLocalizableResource;
                xml.WriteStartElement("item");
                xml.WriteAttributeString("uid", key.Uid);
                xml.WriteAttributeString("class", key.ClassName);
                xml.WriteAttributeString("property", key.PropertyName);
                xml.WriteString(info.Content);
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// UTF-8, indented by two spaces; the constructor creates the file or overwrites an
        /// existing one.
        /// </summary>
        private XmlTextWriter GetXml(string fileName)
        {
            XmlTextWriter xml = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
            xml.Formatting = Formatting.Indented;
            xml.Indentation = 2;
            return xml;
        }

        /// <summary>
        /// With an empty dumpFileName the output goes next to the assembly, e.g. C:\app\App.exe
        /// gives C:\app\App.xml. Every BAML entry becomes a &lt;baml name=...&gt; element under a
        /// single &lt;bamls&gt; root.
        /// </summary>
        public int ProcessAssemblyFile(string assemblyFileName, string dumpFileName)
        {
            Error = "";
            XmlTextWriter xml = null;

            try
            {
                AssemblyFileName = assemblyFileName;

                if (string.IsNullOrEmpty(dumpFileName))
                    dumpFileName = Path.ChangeExtension(assemblyFileName, ".xml");

                xml = GetXml(dumpFileName);
                xml.WriteStartDocument();
                xml.WriteStartElement("bamls");
                xml.WriteAttributeString("name", assemblyFileName);

                // Read through the Assembly property, i.e. the assembly just set above.
                string[] resources = Assembly.GetManifestResourceNames();
                for (int i = 0; i < resources.Length; i++)
                {
                    string res = resources[i];
                    
                    // IndexOf > 0 means the pattern must follow at least one character. For
                    // example, "App.g.resources" is processed, while any other manifest resource
                    // is skipped.
                    if (res.IndexOf(".g.resources") > 0)
                    {
                        // It's a WPF resource
                        using (Stream stream = Assembly.GetManifestResourceStream(res))
                        {
                            ResourceReader resourceReader = new ResourceReader(stream);
                            IDictionaryEnumerator enumerator = resourceReader.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                string key = enumerator.Key.ToString();
                                // Inside the resources container, only entries whose key contains
                                // ".baml" after its first character are treated as BAML; images
                                // and other entries are skipped.
                                if (key.IndexOf(".baml") > 0)
                                {
                                    xml.WriteStartElement("baml");
                                    xml.WriteAttributeString("name", key);
                                    Stream resource = enumerator.Value as Stream;
                                    ProcessResource(xml, resource, reflection);
                                    xml.WriteEndElement();
                                }
                            }
                        }
                    }
                }
                xml.WriteEndDocument();
                xml.Close();
                return 0;
            }
            catch (Exception ex)
            {
                // On failure the XML written so far is closed and stays on disk.
                if (xml != null)
                    xml.Close();
                Error = ex.Message;
                return 1;
            }
        }

        /// <summary>
        /// Does not load any assembly: types are resolved through the resolver built by the last
        /// AssemblyFileName set. An empty translationFileName gives the BAML path with an .xml
        /// extension, e.g. Page1.baml gives Page1.xml.
        /// </summary>
        public int ProcessBamlFile(string bamlFile, string translationFileName = "")
        {
            Error = "";
            XmlTextWriter xml = null;

            try
            {
                if (string.IsNullOrEmpty(translationFileName))
                    translationFileName = Path.ChangeExtension(bamlFile, ".xml");

                xml = GetXml(translationFileName);
                xml.WriteStartDocument();
                xml.WriteStartElement("baml");
                xml.WriteAttributeString("name", bamlFile);

                using (FileStream stream = new FileStream(bamlFile, FileMode.Open, FileAccess.Read))
                {
                    ProcessResource(xml, stream, reflection);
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
        /// Extracts the current resources of the input BAML, then reads every &lt;item&gt; of the
        /// translation XML and keeps those whose uid/class/property key exists in the input and
        /// whose text is non-empty. Only these changed resources are passed to UpdateBaml, which
        /// writes the whole BAML to outputBamlFile. The output file is created (or truncated)
        /// before the XML is read.
        /// </summary>
        public int UpdateBamlFile(string inputBamlFile, string outputBamlFile, string translationFileName)
        {
            Error = "";
            try
            {
                using (FileStream transStream = new FileStream(translationFileName, FileMode.Open, FileAccess.Read))
                {
                    using (XmlReader xml = XmlReader.Create(transStream))
                    {
                        using (FileStream bamlStream = new FileStream(inputBamlFile, FileMode.Open, FileAccess.Read))
                        {
                            using (FileStream outBamlStream = new FileStream(outputBamlFile, FileMode.Create))
                            {
                                BamlLocalizer localizer = new BamlLocalizer(bamlStream, reflection);
                                BamlLocalizationDictionary source = localizer.ExtractResources();
                                // Holds only the entries to change; resources missing from it keep
                                // their extracted content.
                                BamlLocalizationDictionary resources = new BamlLocalizationDictionary();
                                //Read Xml strings
                                while (xml.Read())
                                {
                                    // Any element named item at any depth counts; attributes that
                                    // are missing stay "".
                                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "item")
                                    {
                                        string uid = "";
                                        string cl = "";
                                        string prop = "";
                                        while (xml.MoveToNextAttribute())
                                        {
                                            if (xml.Name == "uid")
                                                uid = xml.Value;
                                            else if (xml.Name == "class")
                                                cl = xml.Value;
                                            else if (xml.Name == "property")
                                                prop = xml.Value;
                                        }
                                        // After the attributes, Read moves to the item's first
                                        // child, and only a text node is taken. An empty element
                                        // has no child. At end of input Value is empty, so the
                                        // check below drops it.
                                        xml.MoveToElement();
                                        if (!xml.IsEmptyElement && (!xml.Read() || xml.NodeType == XmlNodeType.Text))
                                        {
                                            string content = xml.Value;

                                            if (!string.IsNullOrEmpty(content))
                                            {
                                                BamlLocalizableResourceKey key = new BamlLocalizableResourceKey(uid, cl, prop);
                                                // Items whose key is not in the input BAML are
                                                // ignored, e.g. a translation left over for a uid
                                                // that has since been removed.
                                                if (source.Contains(key))
                                                {
                                                    BamlLocalizableResource resource = source[key];
                                                    // The extracted resource object is reused with only
                                                    // its Content replaced, so its other localization
                                                    // data is passed on unchanged.
                                                    resource.Content = content;
                                                    resources.Add(key, resource);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Runs only after the whole translation XML has been read.
                                localizer.UpdateBaml(outBamlStream, resources);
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
