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
    [Guid("9AC82A4E-99C7-444D-B0E7-40A397F93063")]
    public class XbfCompiler
    {
        public bool CompileFiles(string[] xamlFiles, string[] xbfFiles)
        {
            try
            {
                var inputStreams = new List<IRandomAccessStream>();
                var outputStreams = new List<IRandomAccessStream>();
                for(int i=0;i<xamlFiles.Length;++i)
                {
                    var xamlFile = xamlFiles[i];
                    if(!File.Exists(xamlFile))
                        continue;

                    inputStreams.Add(GetInputStream(xamlFile).Result);
                    outputStreams.Add(GetOutputStream(xbfFiles[i]).Result);
                }
                if(inputStreams.Count==0)
                    return false;

                XamlBinaryWriter.Write(inputStreams, outputStreams, new XamlMetadataProvider());

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        public bool CompileFile(string xamlFile, string xbfFile)
        {
            return CompileFiles(new[] { xamlFile }, new[] { xbfFile });
        }

        private static async Task<FileRandomAccessStream> GetInputStream(string fileName)
        {
            var root = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(fileName));
            var file = await root.GetFileAsync(Path.GetFileName(fileName));
            var stream = await file.OpenAsync(FileAccessMode.Read);
            return (FileRandomAccessStream)stream;
        }

        private static async Task<FileRandomAccessStream> GetOutputStream(string fileName)
        {
            var root = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(fileName));
            var file = await root.CreateFileAsync(Path.GetFileName(fileName), CreationCollisionOption.ReplaceExisting);
            var stream = await file.OpenAsync(FileAccessMode.ReadWrite);
            return (FileRandomAccessStream)stream;
        }
    }
}
