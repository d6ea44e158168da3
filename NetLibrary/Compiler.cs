using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace NetLibrary
{
    /// <summary>
    /// Builds satellite resource assemblies with Reflection.Emit and reads their contract version
    /// or signature.
    /// </summary>
    public class Compiler
    {
        private string error;

        /// <summary>
        /// Copies an unmanaged resource stream into a MemoryStream before it is added to the
        /// emitted resource writer.
        /// </summary>
        private MemoryStream ConvertUnmanagedMemoryStream(Stream source)
        {
            MemoryStream dest = new MemoryStream();

            byte[] bytes = new byte[source.Length];
            source.Read(bytes, 0, (int)source.Length);
            dest.Write(bytes, 0, (int)source.Length);
            dest.Flush();
            return dest;
        }

        // Emit in .NET 5 and .NET Core are different
        private void AddResource(System.Reflection.Emit.ModuleBuilder module, string name, string fileName, bool privateResources)
        {
            // Re-emits every entry of a compiled .resources file under the given resource name,
            // keeping each key. The flag selects Private or Public visibility.
            ResourceReader reader = new ResourceReader(fileName);
            try
            {
                IDictionaryEnumerator enumerator = reader.GetEnumerator();
                IResourceWriter writer = module.DefineResource(name, "", privateResources ? ResourceAttributes.Private : ResourceAttributes.Public);
                while (enumerator.MoveNext())
                {
                    System.Collections.DictionaryEntry de = enumerator.Entry;
                    if (de.Value is UnmanagedMemoryStream)
                    {
                        writer.AddResource(de.Key.ToString(), ConvertUnmanagedMemoryStream(de.Value as UnmanagedMemoryStream));
                    }
                    else
                    {
                        writer.AddResource(de.Key.ToString(), de.Value);
                    }
                }
            }
            finally
            {
                reader.Close();
            }
        }

        private void AddFile(System.Reflection.Emit.ModuleBuilder module, string fileName)
        {
            // Read whole, so the file is only read and is not held open until the assembly is saved.
            Stream stream = new MemoryStream(File.ReadAllBytes(fileName));
            string file = Path.GetFileName(fileName);
            // Embedded under its bare file name, e.g. dir\logo.png becomes "logo.png".
            module.DefineManifestResource(file, stream, ResourceAttributes.Public);
        }

        private static StrongNameKeyPair GetStrongNameKeyPairFromPfx(string pfxFile, string password)
        {
            X509Certificate2Collection certs = new X509Certificate2Collection();
            // Exportable is required for ExportCspBlob(true) to export the private key.
            certs.Import(pfxFile, password, X509KeyStorageFlags.Exportable);
            if (certs.Count == 0)
                throw new ArgumentException("Invalid PFX file");

            // Only CSP-backed RSA keys are accepted, and any other key type raises the same error.
            RSACryptoServiceProvider rsa = certs[0].PrivateKey as RSACryptoServiceProvider;
            if (rsa == null)
                throw new ArgumentException("Invalid PFX file");

            return new StrongNameKeyPair(rsa.ExportCspBlob(true));
        }

        public string Error
        {
            get { return error; }
        }

        // Emit in .NET 5 and .NET Core are different
        public int CompileSatelliteAssembly(string assemblyName, string outputFileName, string culture, string version,
              string dir, string fileNames, string keyFileName, string keyPassword, bool delaySign, bool privateResources)
        {
            error = "";
            // Restored on every return, also when a step below throws while another folder is current.
            string currentDir = Directory.GetCurrentDirectory();

            try
            {
                // Append the assemblyname
                AssemblyName assemblyInfo = new AssemblyName(assemblyName);
                // An invalid version or culture string throws and ends in the error return.
                assemblyInfo.Version = new Version(version);
                assemblyInfo.CultureInfo = new System.Globalization.CultureInfo(culture);

                if (!string.IsNullOrEmpty(keyFileName))
                {
                    if (File.Exists(keyFileName))
                    {
                        string extension = Path.GetExtension(keyFileName);
                        // The comparison ignores case, as the one for ".resources" below does.
                        if (string.Compare(extension, ".pfx", true) == 0)
                        {
                            assemblyInfo.Flags = AssemblyNameFlags.PublicKey;
                            assemblyInfo.KeyPair = GetStrongNameKeyPairFromPfx(keyFileName, keyPassword);
                        }
                        else
                        {
                            FileStream keyStream = File.Open(keyFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                            assemblyInfo.Flags = AssemblyNameFlags.PublicKey;
                            assemblyInfo.KeyPair = new StrongNameKeyPair(keyStream);
                            keyStream.Close();
                        }
                    }
                    else
                    {
                        throw new System.ArgumentException("Key file not found file");
                    }
                }

                // Create assembly
                // outputFileName must include a directory. The module gets only a bare file name,
                // so the process switches to that folder while it is defined.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(outputFileName));
                AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyInfo, AssemblyBuilderAccess.ReflectionOnly);
                // The module file takes the assembly's simple name, e.g. "App.resources" gives
                // "App.resources.dll".
                ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyInfo.Name + ".dll", assemblyInfo.Name + ".dll", true);
                Directory.SetCurrentDirectory(currentDir);

                // If the assembly is to be delay-signed, we need to add the AssemblyDelaySignAttribute
                if (delaySign)
                {
                    System.Reflection.ConstructorInfo attributeConstructor =
                        typeof(AssemblyDelaySignAttribute).GetConstructor(new Type[] { typeof(bool) });
                    assemblyBuilder.SetCustomAttribute(attributeConstructor, new byte[] { 0x01, 0x00, 0x01 });
                    // That byte array represents the serialized parameter to the constructor. The first
                    // two bytes are always 0x01 and 0x00. The third byte represents the actual Boolean
                    // parameter passed to the AssemblyDelaySignAttribute's constructor, where 0x01
                    // represents a value of true.
                }

                string[] fileItems = fileNames.Split(new char[]{';'} );

                currentDir = Directory.GetCurrentDirectory();
                // Relative items in fileNames resolve against dir while it is current.
                Directory.SetCurrentDirectory(dir);
                foreach (string file in fileItems)
                {
                    // The extension test ignores case, and the resource name is the item exactly
                    // as given.
                    if (string.Compare(Path.GetExtension(file), ".resources", true) == 0 )
                        AddResource(moduleBuilder, file, file, privateResources);
                    else
                        AddFile(moduleBuilder, file);
                }
                Directory.SetCurrentDirectory(currentDir);
                assemblyBuilder.Save(Path.GetFileName(outputFileName));
                return 0;
            }
            catch (Exception ex)
            {
                Directory.SetCurrentDirectory(currentDir);
                error = ex.Message ;
                return 1;
            }
        }

        // Emit in .NET 5 and .NET Core are different
        private static void DoGetSatelliteContractVersion()
        {
            // The fileName has containded in the AppDomain args string property 
            string fileName = AppDomain.CurrentDomain.GetData("value").ToString() ;

            Assembly.LoadFrom(fileName);
            object[] atts = Assembly.LoadFrom(fileName).GetCustomAttributes( typeof(SatelliteContractVersionAttribute), false);
            if (atts.Length != 0)
            {
                AppDomain.CurrentDomain.SetData("value", (atts[0] as SatelliteContractVersionAttribute).Version.ToString());
            }
            else
                AppDomain.CurrentDomain.SetData("value", "");
        }

        public string GetSatelliteContractVersion(string fileName)
        {
            // Create new domain and define the callbackdelegate
            AppDomain domain = AppDomain.CreateDomain("MyDomain");
            try
            {
                domain.SetData("value", fileName );
                domain.DoCallBack(new CrossAppDomainDelegate(DoGetSatelliteContractVersion));
                // Any failure, including a load error, yields "".
                return domain.GetData("value").ToString();
            }
            catch
            {
                return "";
            }
            finally
            {
                // Unloading the domain also unloads the assembly inspected there.
                AppDomain.Unload(domain);
            }
        }

        public bool HasDigitalSignature(string fileName)
        {
            // Loads into the current domain. Only the first module's Authenticode signer
            // certificate is checked, not a strong name.
            Module[] modules = Assembly.LoadFrom(fileName).GetModules();
            return (modules.Length != 0 && modules[0].GetSignerCertificate() != null);
        }
    }
}
