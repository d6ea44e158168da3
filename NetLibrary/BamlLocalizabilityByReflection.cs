using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.Windows.Markup.Localizer;

namespace NetLibrary
{
    /// <summary>
    /// Resolver given to BamlLocalizer. It decides by reflection whether elements and properties
    /// are localizable, and it maps inline formatting elements to short tags.
    /// </summary>
    public class BamlLocalizabilityByReflection : BamlLocalizabilityResolver
    {
        private Dictionary<string, Assembly> _assemblies;
        private Dictionary<string, Type> _typeCache;

        // Adapted because it is internal in WindowsBase
        private static readonly string[] _wellKnownAssemblyNames = new string[] { "presentationcore", "presentationframework", "windowsbase" };
        /// <summary>
        /// The static cache is shared by all instances, and its indices parallel
        /// _wellKnownAssemblyNames. Those names must stay lower-case and sorted ascending, because
        /// GetType binary-searches them.
        /// </summary>
        private static Assembly[] _wellKnownAssemblies = new Assembly[_wellKnownAssemblyNames.Length];// caching them

        private static Type TypeOfLocalizabilityAttribute = typeof(LocalizabilityAttribute);
        /// <summary>
        /// FormattedElements and FormattingTag are parallel arrays, e.g. index 1 pairs Hyperlink
        /// with "a". Keep them the same length and order.
        /// </summary>
        private static string[] FormattedElements = {
            "System.Windows.Documents.Bold",
            "System.Windows.Documents.Hyperlink",
            "System.Windows.Documents.Inline",
            "System.Windows.Documents.Italic",
            "System.Windows.Documents.SmallCaps",
            "System.Windows.Documents.Subscript",
            "System.Windows.Documents.Superscript",
            "System.Windows.Documents.Underline"
        };

        private static string[] FormattingTag = {"b",  "a",  "in", "i",  "small", "sub", "sup", "u" };

        public BamlLocalizabilityByReflection(params Assembly[] assemblies)
        {
            if (assemblies != null)
            {
                _assemblies = new Dictionary<string, Assembly>(assemblies.Length);

                for (int i = 0; i < assemblies.Length; ++i)
                {
                    // Null entries are skipped. Assemblies with the same full name overwrite each
                    // other, and the last one wins.
                    if (assemblies[i] != null)
                        _assemblies[assemblies[i].GetName().FullName] = assemblies[i];
                }
            }
            // The cache is created even when no assemblies are passed, so GetType can always use
            // it.
            _typeCache = new Dictionary<string, Type>(32);
        }

        public override ElementLocalizability GetElementLocalizability(string assembly, string className)
        {
            ElementLocalizability el = new ElementLocalizability();
            Type type = GetType(assembly, className);

            if (type != null)
                el.Attribute = GetLocalizabilityFromType(type);

            // The class name must match exactly. The tag is set even when the type itself did not
            // resolve.
            int index = Array.IndexOf<string>(FormattedElements, className);
            if (index >= 0)
                el.FormattingTag = FormattingTag[index];

            return el;
        }

        public override LocalizabilityAttribute GetPropertyLocalizability(string assembly, string className, string property)
        {
            LocalizabilityAttribute att = null;
            // Lookup order: an attribute on the CLR property, then one on the dependency
            // property's static field, then the default for the property's type.
            Type type = GetType(assembly, className);

            if (type != null)
            {
                // At first try to find out it is a CLR property - possibly with Localizatoinability attribute on its definition
                Type propertyType = null;
                Type attachedPropertyType = null;
                GetLocalizabilityForClrProperty(property, type, out att, out propertyType);

                if (att == null)
                {
                    // It might be an attached property with Localizatoinability attached to it. 
                    // If the attribute is not attached to the DependencyPropertt - we will use the default value on that property type
                    GetLocalizabilityForAttachedProperty(property, type, out att, out attachedPropertyType);
                }

                if (att == null)
                {
                    // The CLR property's type is preferred. If neither property was found, the
                    // type is null and the result stays null.
                    att = (propertyType != null) ? GetLocalizabilityFromType(propertyType) : GetLocalizabilityFromType(attachedPropertyType);
                }
            }

            return att;
        }

        public override string ResolveFormattingTagToClass(string formattingTag)
        {
            int index = Array.IndexOf<string>(FormattingTag, formattingTag);
            // Unknown tags yield null.
            return (index >= 0) ? FormattedElements[index] : null;
        }

        public override string ResolveAssemblyFromClass(string className)
        {
            // WPF assemblies are searched before user assemblies, so a class name defined in both
            // resolves to the WPF one. They are loaded lazily, and load failures propagate.
            for (int i=0; i<_wellKnownAssemblies.Length; ++i)
            {
                if (_wellKnownAssemblies[i] == null)
                    _wellKnownAssemblies[i] = Assembly.Load(GetCompatibleAssemblyName(_wellKnownAssemblyNames[i]));

                if (_wellKnownAssemblies[i] != null && _wellKnownAssemblies[i].GetType(className) != null)
                        return _wellKnownAssemblies[i].GetName().FullName;
            }

            if (_assemblies != null)
            {
                foreach (KeyValuePair<string, Assembly> pair in _assemblies)
                {
                    if (pair.Value.GetType(className) != null)
                        return pair.Value.GetName().FullName;
                }
            }

            return null;
        }

        private Type GetType(string assemblyName, string className)
        {
            // Null input returns null and is not cached.
            if (className == null || assemblyName == null)
                return null;

            // Most of the cache hits will come from here
            string assemblyClassName = assemblyName + ":" + className;
            // The key is "assembly:class". Misses are cached as null too, so a failed lookup is
            // never retried.
            if (_typeCache.ContainsKey(assemblyClassName))
                return _typeCache[assemblyClassName];
        
            Type type;
            Assembly assembly = null;

            // First find it in the cache of user assemblies
            if (_assemblies != null && _assemblies.ContainsKey(assemblyName))
            {
                assembly = _assemblies[assemblyName];
            }

            if (assembly == null)
            {
                // Not found - check if the assembly is one of the wellknown assemblies

                int index = Array.BinarySearch<string>(_wellKnownAssemblyNames, GetAssemblyShortName(assemblyName).ToLower(System.Globalization.CultureInfo.InvariantCulture));

                if (index >= 0) // found it - index is the key we need to procede
                {
                    // If the array value is null - we havent yet cached it - load it now
                    if (_wellKnownAssemblies[index] == null)
                        _wellKnownAssemblies[index] = Assembly.Load(assemblyName);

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

        private static string GetAssemblyShortName(string assemblyFullName)
        {
            int index = assemblyFullName.IndexOf(',');
            // With no comma, or a comma at position 0, the whole string is returned.
            return (index > 0) ? assemblyFullName.Substring(0, index) : assemblyFullName;
        }

        //  Used to generate an assembly name to load.
        //  Copies certain properties like version number from a known good assembly.
        private static string GetCompatibleAssemblyName(string shortName)
        {
            AssemblyName assemblyName = null;

            for (int i = 0; i < _wellKnownAssemblies.Length; ++i)
            {
                if (_wellKnownAssemblies[i] != null)
                {
                    assemblyName = _wellKnownAssemblies[i].GetName();
                    // GetName returns a new AssemblyName, so renaming it leaves the cached
                    // assembly unchanged.
                    assemblyName.Name = shortName;
                    break;
                }
            }

            if (assemblyName == null)
            {
                // Fallback if the assemblies are not yet cached
                assemblyName = typeof(BamlLocalizer).Assembly.GetName();
                assemblyName.Name = shortName;
            }

            return assemblyName.ToString();
        }

        private LocalizabilityAttribute GetLocalizabilityFromType(Type type)
        {
            if (type == null)
                return null;

            // Inherited attributes count and the first one wins. With none, the type-based default
            // is returned, never null.
            object[] atts = type.GetCustomAttributes(TypeOfLocalizabilityAttribute, true /* inherit */);
            if (atts.Length == 0)
            {
                return DefaultAttributes.GetDefaultAttribute(type);
            }
            return (LocalizabilityAttribute)atts[0];
        }

        // Get Localizability attributes that makred on the declaration of the CLR property itself
        private void GetLocalizabilityForClrProperty(string propertyName, Type owner, out LocalizabilityAttribute localizability, out Type propertyType)
        {
            localizability = null;
            propertyType = null;

            // Get the property signature to discover its type and attributes attached to it
            PropertyInfo pi = owner.GetProperty(propertyName);
            if (pi == null)
            {
                return;   // no such property
            }

            propertyType = pi.PropertyType;
            object[] atts = pi.GetCustomAttributes(TypeOfLocalizabilityAttribute, true /* inherit */);
            if (atts.Length == 0)
            {
                return;
            }

            localizability = (LocalizabilityAttribute)atts[0];
        }


        // Get Localizability attributes that are marked on the static field of DependencyProperty on the property
        private void GetLocalizabilityForAttachedProperty(string propertyName, Type owner, out LocalizabilityAttribute localizability, out Type propertyType)
        {
            localizability = null;
            propertyType = null;

            DependencyProperty dp = DependencyPropertyFromName(propertyName, owner);
            if (dp == null)
                return;   // no such DP

            propertyType = dp.PropertyType;

            // Search attributes attached to the static field that was used to instanciate this property
            FieldInfo fi = dp.OwnerType.GetField(dp.Name + "Property", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (fi == null)
                return; // Cannot find the static field

            object[] atts = fi.GetCustomAttributes(TypeOfLocalizabilityAttribute, true /* inherit */);
            if (atts.Length == 0)
            {
                return;
            }

            localizability = (LocalizabilityAttribute)atts[0];
        }

        // Helper to find the DependencyProperty that backs property
        private DependencyProperty DependencyPropertyFromName(string propertyName, Type owner)
        {
            // Relies on the WPF convention that a dependency property X is stored in a static
            // field named XProperty. FlattenHierarchy adds inherited public and protected statics,
            // but not private ones of base classes.
            FieldInfo fi = owner.GetField(propertyName + "Property", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            return fi != null ? fi.GetValue(null) as DependencyProperty : null;
        }
    }
}
