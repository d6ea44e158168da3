// Stand-in for the Windows Runtime's Windows.UI.Xaml.Markup, with only what WinRtLibrary uses.
// XamlBinaryWriter is Windows' XAML compiler, which is not rebuilt here: it checks that each input
// is well-formed XML and writes its bytes to the matching output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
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

    /// <summary>
    /// Where Write stopped: the input's index and the line and position in it. LineNumber is 0
    /// when there was no error.
    /// </summary>
    public struct XamlBinaryWriterErrorInformation
    {
        public uint InputStreamIndex;
        public uint LineNumber;
        public uint LinePosition;
    }

    public static class XamlBinaryWriter
    {
        /// <summary>
        /// Copies each input into the output at the same index and closes both, so that the output
        /// stands complete on disk. Stops at the first input that is not well-formed XML.
        /// </summary>
        public static XamlBinaryWriterErrorInformation Write(IList<IRandomAccessStream> inputStreams, IList<IRandomAccessStream> outputStreams, IXamlMetadataProvider xamlMetadataProvider)
        {
            for (int i = 0; i < inputStreams.Count; i++)
            {
                using (var input = (FileRandomAccessStream)inputStreams[i])
                using (var output = (FileRandomAccessStream)outputStreams[i])
                {
                    var bytes = new MemoryStream();
                    input.Stream.CopyTo(bytes);
                    try
                    {
                        using (XmlReader reader = XmlReader.Create(new MemoryStream(bytes.ToArray())))
                            while (reader.Read())
                            {
                            }
                    }
                    catch (XmlException ex)
                    {
                        return new XamlBinaryWriterErrorInformation { InputStreamIndex = (uint)i, LineNumber = (uint)ex.LineNumber, LinePosition = (uint)ex.LinePosition };
                    }
                    bytes.WriteTo(output.Stream);
                }
            }
            return new XamlBinaryWriterErrorInformation();
        }
    }
}
