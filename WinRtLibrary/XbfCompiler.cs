/*
 * Compiles XAML files into binary XBF files through the WinRT XamlBinaryWriter. Each existing
 * input path is opened for reading through StorageFolder. Its paired output path is created or
 * replaced and opened for read/write, blocking on the async helpers. Both stream lists go to the
 * writer in one call, and every opened stream is disposed whatever the outcome. Any exception, or
 * having no existing input, yields false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Markup;

namespace WinRtLibrary
{
    /// <summary>
    /// The fixed GUID gives the class a stable COM identity.
    /// </summary>
    [Guid("9AC82A4E-99C7-444D-B0E7-40A397F93063")]
    public class XbfCompiler
    {
        public bool CompileFiles(string[] xamlFiles, string[] xbfFiles)
        {
            var inputStreams = new List<IRandomAccessStream>();
            var outputStreams = new List<IRandomAccessStream>();
            try
            {
                // Inputs and outputs are paired by index, so xbfFiles needs at least as many
                // entries as xamlFiles; a shorter array throws, and the method returns false.
                for(int i=0;i<xamlFiles.Length;++i)
                {
                    var xamlFile = xamlFiles[i];
                    // A missing input is skipped together with its output, so no XBF file is
                    // created for it.
                    if(!File.Exists(xamlFile))
                        continue;

                    inputStreams.Add(GetInputStream(xamlFile).Result);
                    outputStreams.Add(GetOutputStream(xbfFiles[i]).Result);
                }
                if(inputStreams.Count==0)
                    return false;

                // Line numbers start at 1, so 0 means that no input had an error.
                return XamlBinaryWriter.Write(inputStreams, outputStreams, new XamlMetadataProvider()).LineNumber == 0;
            }
            catch(Exception)
            {
                return false;
            }
            finally
            {
                foreach (var stream in inputStreams)
                    stream.Dispose();
                foreach (var stream in outputStreams)
                    stream.Dispose();
            }
        }

        public bool CompileFile(string xamlFile, string xbfFile)
        {
            return CompileFiles(new[] { xamlFile }, new[] { xbfFile });
        }

        private static async Task<IRandomAccessStream> GetInputStream(string fileName)
        {
            var root = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(fileName));
            var file = await root.GetFileAsync(Path.GetFileName(fileName));
            return await file.OpenAsync(FileAccessMode.Read);
        }

        private static async Task<IRandomAccessStream> GetOutputStream(string fileName)
        {
            var root = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(fileName));
            var file = await root.CreateFileAsync(Path.GetFileName(fileName), CreationCollisionOption.ReplaceExisting);
            return await file.OpenAsync(FileAccessMode.ReadWrite);
        }
    }
}
