// Stand-in for the outside helper library's enum helpers (Autodesk.Extensions.Enum<T>, StringValueAttribute).
using System;
using System.Reflection;

namespace Autodesk.Extensions
{
    /// <summary>An attribute that gives an enum member a string of its own.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class StringValueAttribute : Attribute
    {
        protected StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public static class Enum<T> where T : struct, Enum
    {
        /// <summary>The member's string from its <typeparamref name="TAttr"/>, or its name when it has none.</summary>
        public static string ToString<TAttr>(T value) where TAttr : StringValueAttribute
        {
            return GetAttribute<TAttr>(value)?.Value ?? value.ToString();
        }

        /// <summary>The member's <typeparamref name="TAttr"/>, or null.</summary>
        public static TAttr GetAttribute<TAttr>(T value) where TAttr : Attribute
        {
            return typeof(T).GetField(value.ToString())?.GetCustomAttribute<TAttr>();
        }
    }
}
