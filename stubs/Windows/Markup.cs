// Stand-in for the Windows Runtime's Windows.UI.Xaml.Markup, with only what WinRtLibrary uses.
// XamlBinaryWriter is Windows' XAML compiler, which is not rebuilt here: it writes each input's
// bytes to the matching output.
using System;
using System.Collections.Generic;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.UI.Xaml.Markup
{
    public interface IXamlType
    {
    }

    public struct XmlnsDefinition
    {
    }

    public interface IXamlMetadataProvider
    {
        IXamlType GetXamlType(Type type);
        IXamlType GetXamlType(string fullName);
        XmlnsDefinition[] GetXmlnsDefinitions();
    }

    public static class XamlBinaryWriter
    {
        /// <summary>
        /// Copies each input into the output at the same index and closes both, so that the output
        /// stands complete on disk.
        /// </summary>
        public static void Write(IList<IRandomAccessStream> inputStreams, IList<IRandomAccessStream> outputStreams, IXamlMetadataProvider xamlMetadataProvider)
        {
            for (int i = 0; i < inputStreams.Count; i++)
            {
                using (var input = (FileRandomAccessStream)inputStreams[i])
                using (var output = (FileRandomAccessStream)outputStreams[i])
                {
                    input.Stream.CopyTo(output.Stream);
                }
            }
        }
    }
}
