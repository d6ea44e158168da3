/*
 * Supplies fallback LocalizabilityAttribute values for types that carry none. A fixed table marks
 * bool, char and the numeric types as unreadable and Uri as unmodifiable, both with category None.
 * Other value types get Inherit with Unmodifiable, and everything else gets a plain Inherit. Each
 * lookup returns a newly built attribute, so a caller can change the result without altering the
 * table.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace NetLibrary
{
    /// <summary>
    /// Provides access to common localizability attributes.
    /// </summary>
    internal static class DefaultAttributes
    {
        /// <summary>
        /// Common localizability attribute aggregation.
        /// </summary>
        static DefaultAttributes()
        {
            DefinedAttributes = new Dictionary<object, LocalizabilityAttribute>(32);
            LocalizabilityAttribute unreadable = new LocalizabilityAttribute(LocalizationCategory.None);
            unreadable.Readability = Readability.Unreadable;
            LocalizabilityAttribute unmodifiable = new LocalizabilityAttribute(LocalizationCategory.None);
            unmodifiable.Modifiability = Modifiability.Unmodifiable;

            // All numeric entries share a single unreadable instance, which is safe only because
            // GetDefaultAttribute copies it rather than returning it.
            DefinedAttributes.Add(typeof(bool), unreadable);
            DefinedAttributes.Add(typeof(byte), unreadable);
            DefinedAttributes.Add(typeof(sbyte), unreadable);
            DefinedAttributes.Add(typeof(char), unreadable);
            DefinedAttributes.Add(typeof(decimal), unreadable);
            DefinedAttributes.Add(typeof(double), unreadable);
            DefinedAttributes.Add(typeof(float), unreadable);
            DefinedAttributes.Add(typeof(int), unreadable);
            DefinedAttributes.Add(typeof(uint), unreadable);
            DefinedAttributes.Add(typeof(long), unreadable);
            DefinedAttributes.Add(typeof(ulong), unreadable);
            DefinedAttributes.Add(typeof(short), unreadable);
            DefinedAttributes.Add(typeof(ushort), unreadable);
            DefinedAttributes.Add(typeof(Uri), unmodifiable);
        }

        /// <summary>
        /// Gets a default copy of a given type of attribute.
        /// </summary>
        /// <param name="type">Type of the attribute to fetch.</param>
        /// <returns>A new copy of the default attribute for the given type.</returns>
        internal static LocalizabilityAttribute GetDefaultAttribute(object type)
        {
            LocalizabilityAttribute value;
            if (DefinedAttributes.ContainsKey(type))
            {
                value = DefinedAttributes[type];
                // For example, typeof(int) gives a new attribute with category None and
                // Readability.Unreadable.
                return new LocalizabilityAttribute(value.Category)
                {
                    Readability = value.Readability,
                    Modifiability = value.Modifiability
                };
            }
            Type typeToMap = type as Type;
            if (typeToMap != null)
            {
                // A value type not in the table, such as DateTime or an enum, is readable but
                // cannot be modified.
                if (typeToMap.IsValueType)
                {
                    return new LocalizabilityAttribute(LocalizationCategory.Inherit)
                    {
                        Modifiability = Modifiability.Unmodifiable
                    };
                }
            }
            // Reached for reference types other than Uri, and for keys that are not a Type.
            return DefaultAttribute;
        }


        /// <summary>
        /// Returns an inheriting localizability attribute.
        /// </summary>
        internal static LocalizabilityAttribute DefaultAttribute
        {
            get { return new LocalizabilityAttribute(LocalizationCategory.Inherit); }
        }

        /// <summary>
        /// The key is declared as object, but only Type keys are ever added, so a non-Type argument
        /// always misses the table.
        /// </summary>
        static Dictionary<object, LocalizabilityAttribute> DefinedAttributes;
    }
}
