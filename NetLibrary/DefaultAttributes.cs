/*
 * Supplies default localizability attributes by type. A fixed table built once in the static
 * constructor marks common numeric, boolean and char types as unreadable and Uri as unmodifiable.
 * Other value types get an inherited, unmodifiable attribute, and everything else gets a plain
 * inherited one. Every lookup returns a fresh attribute instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace NetLibrary
{
    internal static class DefaultAttributes
    {   
        #region Members    

        /// <summary>
        /// Keys compare by equality, so only exactly listed types match; int? is not in the table
        /// and falls to the value-type rule instead.
        /// </summary>
        static Dictionary<object,LocalizabilityAttribute> DefinedAttributes; 

        #endregion 

        #region Construction 

        static DefaultAttributes()
        {
            // 32 is only the initial capacity; the constructor adds 14 entries.
            DefinedAttributes = new Dictionary<object,LocalizabilityAttribute>(32);

            LocalizabilityAttribute unreadablePart = new LocalizabilityAttribute(
                LocalizationCategory.None);
            
            unreadablePart.Readability = Readability.Unreadable;

            LocalizabilityAttribute unmodifiablePart = new LocalizabilityAttribute(
                LocalizationCategory.None);
            
            unmodifiablePart.Modifiability = Modifiability.Unmodifiable;

            // Add relevant types of CLI that should be attributed with
            // non-readable/non-modifiable normal attributes.
            DefinedAttributes.Add(typeof(System.Boolean), unreadablePart);
            DefinedAttributes.Add(typeof(System.Byte), unreadablePart);
            DefinedAttributes.Add(typeof(System.SByte), unreadablePart);
            DefinedAttributes.Add(typeof(System.Char), unreadablePart);
            DefinedAttributes.Add(typeof(System.Decimal), unreadablePart);
            DefinedAttributes.Add(typeof(System.Double), unreadablePart);
            DefinedAttributes.Add(typeof(System.Single), unreadablePart);
            DefinedAttributes.Add(typeof(System.Int32), unreadablePart);
            DefinedAttributes.Add(typeof(System.UInt32), unreadablePart);
            DefinedAttributes.Add(typeof(System.Int64), unreadablePart);
            DefinedAttributes.Add(typeof(System.UInt64), unreadablePart);
            DefinedAttributes.Add(typeof(System.Int16), unreadablePart);
            DefinedAttributes.Add(typeof(System.UInt16), unreadablePart);
            // Uri is the one entry marked unmodifiable instead of unreadable, and the only
            // reference type in the table.
            DefinedAttributes.Add(typeof(System.Uri), unmodifiablePart);
        }

        #endregion 

        #region Interface 

        /// <summary>
        /// Checks the table first, then value types, then falls back. For example, typeof(int)
        /// gives category None and Unreadable, typeof(DateTime) gives Inherit and Unmodifiable, and
        /// typeof(string) or a non-Type key gives plain Inherit. A null argument makes ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        internal static LocalizabilityAttribute GetDefaultAttribute(object type)
        {
            if (DefinedAttributes.ContainsKey(type))
            {
                LocalizabilityAttribute defAtt = DefinedAttributes[type];
                // We are cloning the attribute to make sure that nobody
                // can accidentally modify the cached attribute.
                return new LocalizabilityAttribute(defAtt.Category)
                       {
                            Readability = defAtt.Readability,
                            Modifiability = defAtt.Modifiability
                       };
            }
            else if ((type as Type)?.IsValueType == true)
            {
                // Generic group of value types that are not
                // modifiable by default.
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
        /// Builds a new instance on each read, so callers may modify what they receive.
        /// </summary>
        internal static LocalizabilityAttribute DefaultAttribute
        {
            get
            {
                return new LocalizabilityAttribute(LocalizationCategory.Inherit);
            }
        }

        #endregion 
    }
}
