/*
 * Keeps a list of named fields for each group, where each value is a function, so getFields reads
 * current values every time an event is sent, not the values at registration. Registering a name
 * that is already in the group replaces the old entry and moves it to the end of the list. A group
 * with no registrations yields an empty list, and Shutdown and removeGroup drop registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Stat
{
    /// <summary>
    /// Поля статистики по группам: значения берутся в момент отправки события
    /// </summary>
    public class StatDataAggregator : IStatDataAggregator
    {
        private class Field
        {
            public string name;
            public EventFieldType type;
            public Func<Object> value;
        }

        private readonly Dictionary<StatFieldsName.FieldGroups, List<Field>> _groups = new Dictionary<StatFieldsName.FieldGroups, List<Field>>();

        public void Shutdown()
        {
            _groups.Clear();
        }

        public void registerFieldValue(StatFieldsName.FieldGroups group, string fieldName, EventFieldType fieldType, Func<Object> func)
        {
            List<Field> fields;
            if (!_groups.TryGetValue(group, out fields))
            {
                _groups[group] = fields = new List<Field>();
            }
            // Keeps names unique within a group; for example, registering lvl twice leaves one lvl
            // field that holds the latest function.
            fields.RemoveAll(field => field.name == fieldName);
            fields.Add(new Field { name = fieldName, type = fieldType, value = func });
        }

        public void registerFieldValue(StatFieldsName.FieldGroups group, string fieldName, Func<Object> func)
        {
            // Fields registered without a type get EventFieldType.s.
            registerFieldValue(group, fieldName, EventFieldType.s, func);
        }

        public void registerFieldValue(StatFieldsName.FieldGroups group, string field, Object value)
        {
            // The lambda captures the object passed here, so the field reports that same object on
            // every read.
            registerFieldValue(group, field, () => value);
        }

        public List<EventField> getFields(StatFieldsName.FieldGroups groupName)
        {
            List<Field> fields;
            if (!_groups.TryGetValue(groupName, out fields))
            {
                return new List<EventField>();
            }
            // Each value function runs here, once per field on every call; an exception from one
            // of them stops the whole list.
            return fields.Select(field => new EventField(field.name, field.type, field.value())).ToList();
        }

        public void removeGroup(StatFieldsName.FieldGroups groupName)
        {
            _groups.Remove(groupName);
        }
    }
}
