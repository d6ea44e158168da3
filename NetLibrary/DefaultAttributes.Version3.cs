using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Markup;

namespace NetLibrary
{
    /// <summary>
    /// The default localizability attributes for types within WCP and Aero.
    /// </summary>
    internal static class DefaultAttributes
    {
        /// <summary>
        /// The set of localizability attributes that are defined for certain commonly used primitive
        /// types.
        /// </summary>
        /// <remarks>
        /// These attributes are defined here rather than on the primitive types because the primitive
        /// types are in the core CLR and cannot take a dependency on LocComment.
        /// </remarks>
        static Dictionary<object, LocalizabilityAttribute> DefinedAttributes;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static DefaultAttributes()
        {
            // Add the attributes for the primitive types to the table.
            DefinedAttributes = new Dictionary<object, LocalizabilityAttribute>(32);

            // CLS compliant primitive types
            LocalizabilityAttribute notReadable = new LocalizabilityAttribute(LocalizationCategory.None);
            // Numbers, bool and char are hidden from translators.
            notReadable.Readability = Readability.Unreadable;

            // Uri
            LocalizabilityAttribute notModifiable = new LocalizabilityAttribute(LocalizationCategory.None);
            // Uri text stays visible but cannot be changed.
            notModifiable.Modifiability = Modifiability.Unmodifiable;

            // Each attribute instance is shared by several keys, which is why GetDefaultAttribute
            // hands out copies.
            DefinedAttributes.Add(typeof(bool), notReadable);
            DefinedAttributes.Add(typeof(byte), notReadable);
            DefinedAttributes.Add(typeof(sbyte), notReadable);
            DefinedAttributes.Add(typeof(char), notReadable);
            DefinedAttributes.Add(typeof(decimal), notReadable);
            DefinedAttributes.Add(typeof(double), notReadable);
            DefinedAttributes.Add(typeof(float), notReadable);
            DefinedAttributes.Add(typeof(int), notReadable);
            DefinedAttributes.Add(typeof(uint), notReadable);
            DefinedAttributes.Add(typeof(long), notReadable);
            DefinedAttributes.Add(typeof(ulong), notReadable);
            DefinedAttributes.Add(typeof(short), notReadable);
            DefinedAttributes.Add(typeof(ushort), notReadable);
            DefinedAttributes.Add(typeof(Uri), notModifiable);
        }

        /// <summary>
        /// Retrieves the default localizability attribute for a given element.
        /// </summary>
        /// <remarks>
        /// This method should always return a valid attribute.  For known or default elements,
        /// the attribute can be constructed.  Otherwise, the default attribute is returned. 
        /// </remarks>
        /// <param name="type">The object type to retrieve the default for.</param>
        /// <returns>
        /// A valid localizability attribute.  Found or defined as given, or constructed as a
        /// default.
        /// </returns>
        internal static LocalizabilityAttribute GetDefaultAttribute(object type)
        {
            // The table is checked first, so int gets Unreadable rather than the general
            // value-type rule. A value type outside the table, such as DateTime, gets Inherit and
            // Unmodifiable. Any other type, such as string, gets plain Inherit.
            if (DefinedAttributes.ContainsKey(type))
            {
                //
                // Clone the attribute because it is just a POCO
                //
                LocalizabilityAttribute originalAttribute = DefinedAttributes[type];
                // Readability and Modifiability are carried over, so a caller can change the
                // result without altering the shared entry.
                return new LocalizabilityAttribute(originalAttribute.Category)
                {
                    Readability = originalAttribute.Readability,
                    Modifiability = originalAttribute.Modifiability
                };
            }
            else if (type is Type && ((Type)type).IsValueType)
            {
                //
                // Value types inherit their category but cannot be modified
                //
                return new LocalizabilityAttribute(LocalizationCategory.Inherit)
                {
                    Modifiability = Modifiability.Unmodifiable
                };
            }
            else
            {
                return DefaultAttribute;
            }
        }

        /// <summary>
        /// The default attribute.
        /// </summary>
        internal static LocalizabilityAttribute DefaultAttribute
        {
            // A new instance comes back on each read, so callers never share one.
            get { return new LocalizabilityAttribute(LocalizationCategory.Inherit); }
        }
    }
}
