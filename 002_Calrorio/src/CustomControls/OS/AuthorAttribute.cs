/*
 * Attribute holding an author name given as a string; one target may carry several of them.
 */
using System;

namespace CustomControls.OS
{
    /// <summary>Names who wrote a type.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class AuthorAttribute : Attribute
    {
        public string Name { get; }

        public AuthorAttribute(string name)
        {
            Name = name;
        }
    }
}
