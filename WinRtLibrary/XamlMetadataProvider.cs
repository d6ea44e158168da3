/*
 * Gives the binary XAML writer a metadata provider that resolves no types: both lookups return
 * null, and it supplies no xmlns definitions.
 */
using System;
using Windows.UI.Xaml.Markup;

namespace WinRtLibrary
{
    class XamlMetadataProvider: IXamlMetadataProvider
    {
        public IXamlType GetXamlType(Type type)
        {
            return null;
        }

        public IXamlType GetXamlType(string fullName)
        {
            return null;
        }

        public XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return new XmlnsDefinition[] { };
        }
    }
}
