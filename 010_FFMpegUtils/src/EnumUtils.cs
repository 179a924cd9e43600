using System;
using System.ComponentModel;

namespace FFMpegUtils
{
    /// <summary>
    /// Reflection helpers that map enum values to their Description text and back.
    /// </summary>
    public class EnumUtils
    {
        /// <summary>
        /// Returns the Value of the Description attribute of the specified enum value
        /// If no description attribute is specified, the function returns the ToSrting
        /// value of the enum
        /// Example:
        /// public enum Stores {
        ///[Description("K-Mart")] KMart,
        ///[Description("Wal-Mart")] WalMart,
        ///[Description("Target")] Target
        ///}
        ///
        ///Usage:
        ///Stores myStore = Stores.KMart;
        ///string description = myStore.stringValueOf();
        ///Result: description=="K-Mart"
        ///
        /// </summary>
        /// <param name="value">The enum value</param>
        /// <returns>The value of the Description attribute</returns>
        public static string stringValueOf(Enum value)
        {
            // Get the type
            Type type = value.GetType();

            // Get fieldinfo for this type
            System.Reflection.FieldInfo fi = type.GetField(value.ToString());

            // Get the description attributes
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Return the first if there was a match.
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// Returns the enum value corresponding to the specified string
        /// value.  The seach is conducted first over the description attributes
        /// and then. if not found, in the actual enum values.  If the search
        /// still yields no result, an exception is raised
        /// </summary>
        /// <param name="value">The string description of the enum value</param>
        /// <param name="enumType">The type of the enum</param>
        /// <returns>An object (must be cast as the enum type)</returns>
        public static object enumValueOf(string value, Type enumType)
        {
            // Each name is compared through its Description text, or its own name when it has no
            // Description, so a name without the attribute can still be matched by that name.
            string[] names = Enum.GetNames(enumType);
            foreach (string name in names)
            {
                // The comparison is an exact, case-sensitive string match, so "k-mart" does not
                // match "K-Mart".
                if (EnumUtils.stringValueOf((Enum)Enum.Parse(enumType, name)).Equals(value))
                {
                    return Enum.Parse(enumType, name);
                }
            }

            // Reached when no name matches, including for an empty or null input string.
            throw new System.ArgumentException("The string is not a description or value of the specified enum.");
        }
    }
}
