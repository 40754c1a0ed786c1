/*
 * Holds a statistics event's name and its own fields; a null field list becomes an empty one, and
 * an enum type supplies its member name.
 */
using System.Collections.Generic;

namespace Game.Stat
{
    /// <summary>
    /// Событие статистики со своими полями
    /// </summary>
    public class StatEvent
    {
        public readonly string name;
        public readonly List<EventField> customFields;

        public StatEvent(string name, List<EventField> customFields)
        {
            this.name = name;
            this.customFields = customFields ?? new List<EventField>();
        }

        public StatEvent(StatEventType type, List<EventField> customFields)
            : this(type.ToString(), customFields)
        {
        }
    }
}
