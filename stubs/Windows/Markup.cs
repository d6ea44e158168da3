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
        /// Copies each input into the output at the same index; the caller closes the streams.
        /// Stops at the first input that is not well-formed XML.
        /// </summary>
        public static XamlBinaryWriterErrorInformation Write(IList<IRandomAccessStream> inputStreams, IList<IRandomAccessStream> outputStreams, IXamlMetadataProvider xamlMetadataProvider)
        {
            for (int i = 0; i < inputStreams.Count; i++)
            {
                var bytes = new MemoryStream();
                ((FileRandomAccessStream)inputStreams[i]).Stream.CopyTo(bytes);
                bytes.Position = 0;
                try
                {
                    using (XmlReader reader = XmlReader.Create(bytes))
                        while (reader.Read())
                        {
                        }
                }
                catch (XmlException ex)
                {
                    return new XamlBinaryWriterErrorInformation { InputStreamIndex = (uint)i, LineNumber = (uint)ex.LineNumber, LinePosition = (uint)ex.LinePosition };
                }
                bytes.WriteTo(((FileRandomAccessStream)outputStreams[i]).Stream);
            }
            return new XamlBinaryWriterErrorInformation();
        }
    }
}
