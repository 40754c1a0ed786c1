/*
 * Collects stat fields per group. A field is registered either as a fixed value or as a Func that
 * is read later, optionally with an EventFieldType. getFields returns a group's fields and
 * removeGroup drops the group.
 */
using System;
using System.Collections.Generic;

namespace Game.Stat
{
    public interface IStatDataAggregator
    {
        void Shutdown();
        void registerFieldValue(StatFieldsName.FieldGroups group, string fieldName, EventFieldType fieldType, Func<Object> func);
        void registerFieldValue(StatFieldsName.FieldGroups group, string fieldName, Func<Object> func);
        void registerFieldValue(StatFieldsName.FieldGroups group, string field, Object value);
        List<EventField> getFields(StatFieldsName.FieldGroups groupName);
        void removeGroup(StatFieldsName.FieldGroups groupName);
    }
}
