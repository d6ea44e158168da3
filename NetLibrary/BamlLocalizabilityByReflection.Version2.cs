using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Markup.Localizer;

namespace NetLibrary
{
    /// <summary>
    /// Determines localizability of framework properties and elements via reflection.
    /// </summary>
    public class BamlLocalizabilityByReflection : BamlLocalizabilityResolver
    {
        /// <summary>
        /// Lower-case short names kept in sorted order, because GetType finds them with
        /// Array.BinarySearch on a lower-cased name. A new name must keep that order. The indexes
        /// are shared with _wellKnownAssemblies.
        /// </summary>
        private static readonly string[] _wellKnownAssemblyNames = new string[] { "presentationcore", "presentationframework", "windowsbase" };

        /// <summary>
        /// Static and filled lazily by both GetType and ResolveAssemblyFromClass, so a slot loaded
        /// by one instance is reused by every later instance.
        /// </summary>
        private static Assembly[] _wellKnownAssemblies = new Assembly[_wellKnownAssemblyNames.Length];

        private Dictionary<string, Assembly> _assemblies;

        /// <summary>
        /// Misses are cached as null too, so a class that failed to resolve is not looked up again
        /// by this instance.
        /// </summary>
        private Dictionary<String, Type> _typeCache;

        // Constructor

        /// <summary>
        /// Constructs a BamlLocalizabilityByReflection instance.
        /// </summary>
        /// <remarks>
        /// BamlLocalizabilityByReflection will be able to resolve elements and properties in
        /// the specified assemblies or in some well-known assemblies.
        /// </remarks>
        /// <param name="assemblies">
        /// Assemblies to introspect to provide more information than is available in the well-known
        /// assemblies.
        /// </param>
        public BamlLocalizabilityByReflection(params Assembly[] assemblies)
        {
            if (assemblies == null)
            {
                // With null, only the well-known framework assemblies can be resolved. Calling
                // with no arguments passes an empty array, not null.
                _assemblies = null; // default value
            }
            else
            {
                _assemblies = new Dictionary<string, Assembly>(assemblies.Length);

                for (int i = 0; i < assemblies.Length; i++)
                {
                    // Null entries are skipped. If two assemblies share a full name, the last one
                    // is kept.
                    if (assemblies[i] != null)
                    {
                        _assemblies[assemblies[i].GetName().FullName] = assemblies[i];
                    }
                }
            }
            _typeCache = new Dictionary<String, Type>(32);
        }

        /// <summary>
        /// Determines the localizability of the specified element.
        /// </summary>
        /// <remarks>
        /// The assembly and class parameters should identify types that are framework aware meaning
        /// that they are specified by one of the well-known framework assemblies or by an assembly
        /// specified at construction.
        /// </remarks>
        /// <param name="assembly"></param>
        /// <param name="className"></param>
        /// <returns>
        /// An ElementLocalizability value describing the localization characteristics of an
        /// element.
        /// </returns>
        public override ElementLocalizability GetElementLocalizability(string assembly, string className)
        {
            // For an unknown class the result keeps its defaults: no attribute and no formatting
            // tag.
            ElementLocalizability result = new ElementLocalizability();

            Type classType = GetType(assembly, className);
            if (classType != null)
            {
                result.Attribute = GetLocalizabilityFromType(classType);
            }

            // Matches on the full class name, so System.Windows.Documents.Bold gets the tag "b"
            // through the shared index.
            int index = Array.IndexOf(FormattedElements, className);
            if (index >= 0)
            {
                result.FormattingTag = FormattingTag[index];
            }

            return result;
        }

        /// <summary>
        /// Determines the localizability of the specified property.
        /// </summary>
        /// <remarks>
        /// This method is called when reading a BAML stream.  This method is able to determine
        /// the localizability of both properties and attached properties.
        /// </remarks>
        /// <param name="assembly"></param>
        /// <param name="className"></param>
        /// <param name="property">
        /// A string identifying a property.  For non-attached properties, this string is the
        /// property name.  For attached properties, the string contains information to uniquely
        /// identify the attached property.
        /// </param>
        /// <returns>
        /// A LocalizabilityAttribute interface that describes the property's localization
        /// category, modifiability, and readability.
        /// </returns>
        public override LocalizabilityAttribute GetPropertyLocalizability(string assembly, string className, string property)
        {
            LocalizabilityAttribute localizability = null;

            Type classType = GetType(assembly, className);
            if (classType != null)
            {
                Type propertyType = null;
                Type attachedPropertyType = null;
                // Precedence runs in this order: an attribute on the CLR property, then one on the
                // attached property's static field, then the attribute of the property's value
                // type.
                GetLocalizabilityForClrProperty(property, classType, out localizability, out propertyType);
                if (localizability == null)
                {
                    GetLocalizabilityForAttachedProperty(property, classType, out localizability, out attachedPropertyType);
                }

                if (localizability == null)
                {
                    // The CLR property's type wins over the attached one. If neither lookup found
                    // a property, both types are null and the result stays null.
                    localizability = (propertyType != null) ? GetLocalizabilityFromType(propertyType) : GetLocalizabilityFromType(attachedPropertyType);
                }
            }
            return localizability;
        }

        /// <summary>
        /// Determine a class name from a formatting tag.
        /// </summary>
        /// <remarks>
        /// The framework determines that references to the bold tag, &lt;b&gt;, refer to the Bold
        /// element, System.Windows.Documents.Bold.  ResolveFormattingTagToClass determines that
        /// 'b' means Bold and returns System.Windows.Documents.Bold.
        /// </remarks>
        /// <param name="formattingTag">A Xaml-style tag to an FCE</param>
        /// <returns>The full name (point notation) of the class</returns>
        public override string ResolveFormattingTagToClass(string formattingTag)
        {
            // This is the reverse of the lookup in GetElementLocalizability. Both rely on
            // FormattingTag and FormattedElements sharing index order.
            int index = Array.IndexOf(FormattingTag, formattingTag);
            if (index >= 0)
            {
                return FormattedElements[index];
            }
            return null;
        }

        /// <summary>
        /// Determines the name of an assembly from a class name.
        /// </summary>
        /// <remarks>
        /// This method is called when writing a BAML stream.  BAML contains information about
        /// the element, but not about the assembly that defines them.  When writing a BAML
        /// stream, the class name of the element is determined and passed to the
        /// ResolveAssemblyFromClass method.
        /// </remarks>
        /// <param name="className">
        /// The name of a class about which more information is desired.  The full name of the
        /// class, including the namespace, is often passed in.
        /// </param>
        /// <returns>
        /// The full name of the assembly defining the specified class, or null if the assembly
        /// cannot be identified.
        /// </returns>
        public override string ResolveAssemblyFromClass(string className)
        {
            // Framework assemblies are checked first. Each is loaded on first use, with a name
            // borrowed from an already loaded sibling.
            for (int i = 0; i < _wellKnownAssemblies.Length; ++i)
            {
                if (_wellKnownAssemblies[i] == null)
                {
                    _wellKnownAssemblies[i] = Assembly.Load(GetCompatibleAssemblyName(_wellKnownAssemblyNames[i]));
                }

                if ((_wellKnownAssemblies[i] != null) && (_wellKnownAssemblies[i].GetType(className) != null))
                {
                    return _wellKnownAssemblies[i].GetName().FullName;
                }
            }

            if (_assemblies != null)
            {
                // Only after that come the assemblies given at construction, in dictionary order.
                // The first one that defines the class wins.
                foreach (KeyValuePair<string, Assembly> entry in _assemblies)
                {
                    if (entry.Value.GetType(className) != null)
                    {
                        return entry.Value.GetName().FullName;
                    }
                }
            }
            return null;
        }

        // Types

        Type GetType(string assemblyName, string className)
        {
            // Null input returns null without touching the cache.
            if ((className == null) || (assemblyName == null))
            {
                return null;
            }

            // The cache key joins both parts, e.g. "MyApp:MyApp.MainWindow", since the same class
            // name may come from different assemblies.
            string assemblyClassName = assemblyName + ":" + className;

            if (_typeCache.ContainsKey(assemblyClassName))
            {
                return _typeCache[assemblyClassName];
            }
            else
            {
                Type type;
                Assembly assembly = null;

                if (_assemblies != null)
                {
                    if (_assemblies.ContainsKey(assemblyName)) { assembly = _assemblies[assemblyName]; }
                }

                if (assembly == null)
                {
                    // The assembly may be one of the hard coded framework assemblies
                    int index = Array.BinarySearch(_wellKnownAssemblyNames, GetAssemblyShortName(assemblyName).ToLower(CultureInfo.InvariantCulture));
                    if (index >= 0)
                    {
                        if (_wellKnownAssemblies[index] == null)
                        {
                            // Loaded here by the full name found in the BAML, whereas
                            // ResolveAssemblyFromClass builds the name itself. Whichever fills the
                            // slot first is kept for both.
                            _wellKnownAssemblies[index] = Assembly.Load(assemblyName);
                        }
                        assembly = _wellKnownAssemblies[index];
                    }
                }

                if (assembly != null)
                {
                    type = assembly.GetType(className);
                }
                else
                {
                    type = null;
                }

                _typeCache[assemblyClassName] = type;
                return type;
            }
        }

        static string GetAssemblyShortName(string assemblyFullName)
        {
            int index = assemblyFullName.IndexOf(',');
            if (index > 0)
            {
                return assemblyFullName.Substring(0, index);
            }
            return assemblyFullName;
        }

        // This method is used to get the assembly name of a framework assembly from the short name (PresentationCore).
        // A more complete name is needed to ready the versionand public key token.
        // The definition of a framework assembly is that it contains the element class.
        // The assumption is made that they all have the same version which is true if they ship as a family.
        static string GetCompatibleAssemblyName(string shortName)
        {
            AssemblyName name = null;

            // Version, culture and key token are copied from the first loaded framework assembly.
            // Only the simple name is replaced.
            for (int i = 0; i < _wellKnownAssemblies.Length; ++i)
            {
                if (_wellKnownAssemblies[i] != null)
                {
                    name = _wellKnownAssemblies[i].GetName();
                    name.Name = shortName;
                    break;
                }
            }

            if (name == null)
            {
                // If none is loaded yet, those parts come from the assembly that defines
                // BamlLocalizer.
                name = typeof(BamlLocalizer).Assembly.GetName();
                name.Name = shortName;
            }

            return name.ToString();
        }

        private static Type TypeOfLocalizabilityAttribute = typeof(LocalizabilityAttribute);

        private LocalizabilityAttribute GetLocalizabilityFromType(Type type)
        {
            if (type == null)
            {
                return null;
            }

            // Inherited attributes count, and only the first is used. A type without one gets the
            // table default, e.g. int becomes unreadable.
            object[] attributes = type.GetCustomAttributes(TypeOfLocalizabilityAttribute, true);
            if (attributes.Length == 0)
            {
                return DefaultAttributes.GetDefaultAttribute(type);
            }
            else
            {
                return (LocalizabilityAttribute)attributes[0];
            }
        }

        // Properties

        private void GetLocalizabilityForClrProperty(string propertyName, Type owner, out LocalizabilityAttribute localizability, out Type propertyType)
        {
            localizability = null;
            propertyType = null;

            // Only a public property of that name is found here. An attached property falls
            // through to the next lookup.
            PropertyInfo propInfo = owner.GetProperty(propertyName);

            if (propInfo == null)
            {
                return;
            }

            propertyType = propInfo.PropertyType;
            object[] attributes = propInfo.GetCustomAttributes(TypeOfLocalizabilityAttribute, true);

            if (attributes.Length == 0)
            {
                return;
            }

            localizability = (LocalizabilityAttribute)attributes[0];
        }

        private void GetLocalizabilityForAttachedProperty(string propertyName, Type owner, out LocalizabilityAttribute localizability, out Type propertyType)
        {
            localizability = null;
            propertyType = null;
            DependencyProperty dp = DependencyPropertyFromName(propertyName, owner);
            if (dp == null)
            {
                return;
            }

            propertyType = dp.PropertyType;
            // The attribute sits on the static field named after the property plus "Property" on
            // the owner type of the DependencyProperty. That type may differ from the class in the
            // BAML.
            FieldInfo field = dp.OwnerType.GetField(dp.Name + "Property", BindingFlags.FlattenHierarchy | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                return;
            }

            object[] attributes = field.GetCustomAttributes(TypeOfLocalizabilityAttribute, true);
            if (attributes.Length == 0)
            {
                return;
            }

            localizability = (LocalizabilityAttribute)attributes[0];
        }

        private DependencyProperty DependencyPropertyFromName(string propertyName, Type owner)
        {
            // Searches static fields, inherited ones included, e.g. "Row" looks for RowProperty. A
            // field that is not a DependencyProperty yields null.
            FieldInfo field = owner.GetField(propertyName + "Property", BindingFlags.FlattenHierarchy | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

            if (field == null) return null;
            return field.GetValue(null) as DependencyProperty;
        }

        /// <summary>
        /// Parallel to FormattingTag: the element at index i has the tag at index i. Both arrays
        /// must change together and keep equal length.
        /// </summary>
        private static string[] FormattedElements = new string[] {
                "System.Windows.Documents.Bold",
                "System.Windows.Documents.Hyperlink",
                "System.Windows.Documents.Inline",
                "System.Windows.Documents.Italic",
                "System.Windows.Documents.SmallCaps",
                "System.Windows.Documents.Subscript",
                "System.Windows.Documents.Superscript",
                "System.Windows.Documents.Underline"
            };
        private static string[] FormattingTag = new string[] { "b", "a", "in", "i", "small", "sub", "sup", "u" };
    }
}
