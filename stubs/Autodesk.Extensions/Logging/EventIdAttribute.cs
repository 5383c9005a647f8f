// Stand-in for the outside helper library's logging event ids (Autodesk.Extensions.Logging.EventIdAttribute, EventIdEnum<T>).
using System;

namespace Autodesk.Extensions.Logging
{
    /// <summary>Tags an enum member with an event name and the base number of its area's event ids.</summary>
    public class EventIdAttribute : StringValueAttribute
    {
        public EventIdAttribute(int baseId, string value) : base(value)
        {
            BaseId = baseId;
        }

        public int BaseId { get; }
    }

    /// <summary>Event ids of an enum whose members carry an <see cref="EventIdAttribute"/>: base + ordinal * 100.</summary>
    public static class EventIdEnum<T> where T : struct, Enum
    {
        public static int GetId(T value)
        {
            return (Enum<T>.GetAttribute<EventIdAttribute>(value)?.BaseId ?? 0) + Convert.ToInt32(value) * 100;
        }

        public static string GetName(T value)
        {
            return Enum<T>.ToString<EventIdAttribute>(value);
        }
    }
}
