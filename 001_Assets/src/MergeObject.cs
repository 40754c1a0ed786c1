/*
 * Applies a diff, a nested Dictionary<string, object> of names to values, onto an existing object
 * graph by reflection. A key may start with '+', '-' or '=' to pick Add, Remove or Set for that
 * entry. A key with no prefix means Merge. mergeObject walks public fields, mergeDictionary walks
 * dictionary entries and mergeList walks list items, and each hands nested values to the others by
 * target type. Value types end in mergeScalarValue and convertToSource. Missing child objects are
 * built with Activator.CreateInstance or by a parser named through CustomParserAttribute, and an
 * IUpdateTimeHolder target gets a UTC timestamp after its merge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Data;

namespace Common
{
    public static class MergeObject
    {
        /// <summary>
        /// Merge is the default for a key with no prefix. For numbers, Add and Remove add or
        /// subtract the diff value. For fields, dictionary entries and list items, Remove deletes.
        /// </summary>
        public enum MergeCommand
        {
            Merge,
            Set,
            Add,
            Remove
        }

        /// <summary>
        /// Only the first character of a key is checked against this set.
        /// </summary>
        private static readonly List<char> commands = new List<char>
        {
            '+', '-', '='
        };

        /// <summary>
        /// Strips one leading command character, so "+gold" and "=gold" both give "gold", while
        /// "+-gold" gives "-gold". A null name throws because Length is read first.
        /// </summary>
        public static string getFieldName(this string sourceFieldName)
        {
            return sourceFieldName.Length > 0 && commands.Contains(sourceFieldName[0]) ? sourceFieldName.Substring(1) : sourceFieldName;
        }

        /// <summary>
        /// Unlike getFieldName, accepts null and empty names and returns false for them.
        /// </summary>
        public static bool hasCommandInName(string sourceFiedName)
        {
            if (string.IsNullOrEmpty(sourceFiedName))
                return false;
            return commands.Contains(sourceFiedName[0]);
        }

        /// <summary>
        /// Example: "-items" gives Remove, while "items" and "" both give Merge.
        /// </summary>
        public static MergeCommand getMergeCommand(this string sourceFieldName)
        {
            var command = MergeCommand.Merge;
            if (sourceFieldName.Length > 0 && commands.Contains(sourceFieldName[0]))
            {
                switch (sourceFieldName[0])
                {
                    case '-':
                        command = MergeCommand.Remove;
                        break;
                    case '+':
                        command = MergeCommand.Add;
                        break;
                    case '=':
                        command = MergeCommand.Set;
                        break;
                }
            }

            return command;
        }

        /// <summary>
        /// For each diff entry, finds the public field named by the key without its prefix and
        /// skips keys that match no field. mergeCommand is the parent key's command: when it is
        /// Remove, every named field is set to null whatever its value. Otherwise each key's own
        /// prefix drives the merge. onComplete is passed on only to dictionary fields.
        /// </summary>
        public static void mergeObject(object source, Dictionary<string, object> diff,
            MergeCommand mergeCommand = MergeCommand.Merge, Action<List<string>> onComplete = null)
        {
            var sourceType = source.GetType();

            foreach (var item in diff)
            {
                var fieldName = getFieldName(item.Key);
                var command = getMergeCommand(item.Key);
                var sourceItem = sourceType.GetField(fieldName);
                if (sourceItem == null)
                    continue;

                var sourceItemType = sourceItem.FieldType;

                //  Для списков меняющих тип на value 
                if (Utils.isListType(sourceItemType) && command == MergeCommand.Merge)
                    command = MergeCommand.Set;

                // For Set, sourceItemObj stays null, so the block below builds a fresh instance.
                // That is how Set, and a list key without a prefix, replaces the old field value
                // instead of merging into it.
                object sourceItemObj = null;
                // The parent's Remove overrides the key's own prefix: the field is cleared and the
                // diff value is ignored.
                if (mergeCommand == MergeCommand.Remove)
                {
                    sourceItem.SetValue(source, null);
                    continue;
                }

                //  Заполнение данными объекта из diff'a
                if (command != MergeCommand.Set)
                    sourceItemObj = sourceItem.GetValue(source);
                else if (item.Value == null)
                {
                    sourceItem.SetValue(source, null);
                    continue;
                }

                //  Создание объекта дочернего object'a если не был создан
                if (!Utils.isValueType(sourceItemType) && sourceItemObj == null)
                {
                    // A custom parser takes over the whole value. The parsed object is stored and
                    // its contents are not merged any further.
                    var parser = getCustomParser(sourceItemType);
                    if (parser == null)
                    {
                        // Needs a public parameterless constructor on the field type. Under Set
                        // this replaces any previous instance.
                        sourceItemObj = Activator.CreateInstance(sourceItemType);
                        sourceItem.SetValue(source, sourceItemObj);
                    }
                    else
                    {
                        //  нашелся кастомный парсер для этого объекта. Создаем объект с помощью парсера.
                        var obj = parser.parse(item.Value);
                        sourceItem.SetValue(source, obj);
                        continue;
                    }
                }

                // A dictionary field is merged only when the diff value is itself a dictionary.
                // Any other value is ignored once the instance exists.
                if (Utils.isDictionaryType(sourceItemType))
                {
                    if (item.Value is Dictionary<string, object>)
                        mergeDictionary(sourceItemObj, (Dictionary<string, object>) item.Value, command, onComplete);
                }
                else if (Utils.isListType(sourceItemType))
                {
                    // A single value that is not a list gets wrapped, so "+tags": "x" appends one
                    // item just as "+tags": ["x"] does.
                    var list = item.Value as List<object>;
                    if (list == null)
                        list = new List<object> {item.Value};

                    mergeList(sourceItemObj, list, command);
                }
                else if (Utils.isValueType(sourceItemType))
                {
                    // A value-type field is read again by name in mergeObjectValue and combined
                    // there. That is where Add and Remove become arithmetic.
                    mergeObjectValue(source, fieldName, item.Value, command);
                }
                else if (item.Value is Dictionary<string, object>)
                {
                    // A plain class field recurses with the key's own command, so a "-child" key
                    // nulls every field named inside its value.
                    mergeObject(sourceItemObj, (Dictionary<string, object>) item.Value, command);
                }
            }

            // Runs once per call, after all entries, and also for each nested object reached by
            // recursion.
            setUpdateTime(source, diff);
        }

        /// <summary>
        ///     Проверяет, нет ли кастомного парсера у типа и если нет возвращает null.
        ///     Если sourceType это List то проверяет у типа item-a в List'е
        /// </summary>
        private static ICustomParser getCustomParser(Type sourceType)
        {
            object[] attributes;
            // Only List<> is unwrapped to its item type. Arrays, dictionaries and other
            // collections are checked by their own type.
            if (sourceType.IsGenericType && sourceType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var itemType = sourceType.GetGenericArguments()[0];
                attributes = itemType.GetCustomAttributes(true);
            }
            else
            {
                attributes = sourceType.GetCustomAttributes(true);
            }

            foreach (var attr in attributes)
            {
                if (attr is CustomParserAttribute)
                {
                    var customParserAttribute = attr as CustomParserAttribute;
                    // A new parser instance is created on every lookup and the first
                    // CustomParserAttribute found wins. If parserType does not implement
                    // ICustomParser, the cast gives null.
                    var customParser = Activator.CreateInstance(customParserAttribute.parserType) as ICustomParser;

                    return customParser;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies each diff item to the list. Remove deletes one matching item, and every other
        /// command appends, so Merge, Add and Set all append here. Replacing a list depends on the
        /// caller having supplied a fresh or cleared one.
        /// </summary>
        public static void mergeList(object source, List<object> diff, MergeCommand mergeCommand)
        {
            var sourceType = source.GetType();
            var itemType = sourceType.GetGenericArguments()[0];
            var sourceList = source as IList;
            foreach (var item in diff)
            {
                if (mergeCommand == MergeCommand.Remove)
                {
                    // Primitive item types convert the diff value first, so a long 5 matches a
                    // boxed int 5 in a List<int> under Equals. Other items are compared as given.
                    sourceList.Remove(itemType.IsPrimitive ? convertToSource(item, itemType) : item);
                    continue;
                }

                object itemObj = null;
                if (!Utils.isValueType(itemType))
                {
                    // For List<object>, the raw diff value is stored without conversion or
                    // recursion.
                    if (itemType == typeof(object))
                    {
                        sourceList.Add(item);
                        continue;
                    }
                    // The new element is added before it is filled. It stays in the list even when
                    // the diff item is not a dictionary.
                    itemObj = Activator.CreateInstance(itemType);
                    sourceList.Add(itemObj);
                }

                if (Utils.isDictionaryType(itemType))
                {
                    if (item is Dictionary<string, object>)
                        mergeDictionary(itemObj, item as Dictionary<string, object>, MergeCommand.Merge);
                }
                else if (Utils.isListType(itemType))
                {
                    if (item is List<object>)
                        mergeList(itemObj, item as List<object>, MergeCommand.Merge);
                }
                else if (Utils.isValueType(itemType))
                {
                    // A value item is converted to the list's item type and appended by
                    // mergeListValue.
                    mergeListValue(source, item);
                }
                else if (item is Dictionary<string, object>)
                {
                    mergeObject(itemObj, item as Dictionary<string, object>, MergeCommand.Merge);
                }
            }
        }

        /// <summary>
        /// Walks the diff keys onto a generic IDictionary and takes the value type from its second
        /// generic argument. Every stripped key, including removed and skipped ones, is collected
        /// in diff order and passed to onComplete once at the end.
        /// </summary>
        public static void mergeDictionary(object source, Dictionary<string, object> diff,
            MergeCommand mergeCommand = MergeCommand.Merge, Action<List<string>> onComplete = null)
        {
            var sourceType = source.GetType();
            var itemType = sourceType.GetGenericArguments()[1];
            var sourceDictionary = source as IDictionary;

            var diffKeys = new List<string>();

            foreach (var item in diff)
            {
                // Reset for each entry, because an object-valued dictionary narrows the type per
                // entry further down.
                var itemType_iteration = itemType;

                var fieldName = getFieldName(item.Key);
                var command = getMergeCommand(item.Key);

                diffKeys.Add(fieldName);

                // The parent's Remove deletes each named key whatever the value, and a missing key
                // is simply not removed.
                if (mergeCommand == MergeCommand.Remove)
                {
                    sourceDictionary.Remove(fieldName);
                    continue;
                }

                object itemObj = null;
                switch (command)
                {
                    // Set with null overwrites an existing key with null but never adds a missing
                    // key. Set with a value leaves itemObj null, so a fresh instance is built
                    // below.
                    case MergeCommand.Set:
                        if (item.Value == null)
                        {
                            if (sourceDictionary.Contains(fieldName))
                                sourceDictionary[fieldName] = null;
                            continue;
                        }
                        break;
                    case MergeCommand.Remove:
                        sourceDictionary.Remove(fieldName);
                        continue;
                    default:
                        // Merge and Add start from the existing entry when there is one.
                        itemObj = sourceDictionary.Contains(fieldName) ? sourceDictionary[fieldName] : null;
                        break;
                }

                // For object-valued dictionaries, the existing entry's runtime type wins over the
                // diff value's type. Merging into an existing entry therefore keeps its type.
                if (itemType_iteration == typeof(object))
                {
                    if (itemObj != null)
                        itemType_iteration = itemObj.GetType();
                    else if (item.Value != null)
                        itemType_iteration = item.Value.GetType();
                }

                // Stores the new instance under the key. When the diff value is null, nothing is
                // created and null is stored.
                if (!Utils.isValueType(itemType_iteration) && itemObj == null)
                {
                    if (item.Value != null)
                    {
                        var parser = getCustomParser(itemType_iteration);
                        if (parser == null)
                            itemObj = Activator.CreateInstance(itemType_iteration);
                        else
                        {
                            // The parsed object is stored, but the code goes on and may also merge
                            // the diff value into it according to its type.
                            itemObj = parser.parse(item.Value);
                        }
                    }

                    if (sourceDictionary.Contains(fieldName))
                        sourceDictionary[fieldName] = itemObj;
                    else
                        sourceDictionary.Add(fieldName, itemObj);
                }

                if (Utils.isDictionaryType(itemType_iteration))
                {
                    if (item.Value is Dictionary<string, object>)
                        mergeDictionary(itemObj, item.Value as Dictionary<string, object>, command);
                }
                else if (Utils.isListType(itemType_iteration))
                {
                    if (item.Value is List<object>)
                    {
                        // Under Merge an existing list is emptied first, so a list key without a
                        // prefix replaces the contents. Add appends to them, and Remove deletes
                        // matching items.
                        if (command == MergeCommand.Merge)
                            ((IList) itemObj).Clear();
                        mergeList(itemObj, item.Value as List<object>, command);
                    }
                }
                else if (Utils.isValueType(itemType_iteration))
                {
                    // A value entry is read again by key and converted or combined in
                    // mergeDictionaryValue.
                    mergeDictionaryValue(source, fieldName, item.Value, command);
                }
                else if (item.Value is Dictionary<string, object>)
                {
                    mergeObject(itemObj, item.Value as Dictionary<string, object>, command);
                }
            }

            if (onComplete != null)
                onComplete(diffKeys);
        }

        /// <summary>
        /// Finds the field again by name, combines its current value with the diff value and writes
        /// the result back. An unknown name is ignored.
        /// </summary>
        private static void mergeObjectValue(object source, string fieldName, object value, MergeCommand mergeCommand)
        {
            var sourceType = source.GetType();
            var sourceFieldInfo = sourceType.GetField(fieldName);

            if (sourceFieldInfo == null)
                return;

            var sourceFieldValue = sourceFieldInfo.GetValue(source);
            var mergedValue = mergeScalarValue(sourceFieldValue, sourceFieldInfo.FieldType, value, mergeCommand);

            sourceFieldInfo.SetValue(source, mergedValue);
        }

        /// <summary>
        /// Appends the value after converting it to the list's generic item type, so source must be
        /// a generic list.
        /// </summary>
        private static void mergeListValue(object source, object value)
        {
            var sourceList = source as IList;
            var itemType = source.GetType().GetGenericArguments()[0];
            sourceList.Add(convertToSource(value, itemType));
        }

        /// <summary>
        /// An existing key is combined through mergeScalarValue, using the stored value's runtime
        /// type, or the diff value's type when the stored value is null. A new key is converted to
        /// the dictionary's declared value type, with enums parsed from a name or converted from a
        /// number.
        /// </summary>
        private static void mergeDictionaryValue(object source, string key, object value, MergeCommand mergeCommand)
        {
            var sourceDictionary = source as IDictionary;
            if (sourceDictionary.Contains(key))
            {
                var sourceValue = sourceDictionary[key];
                var mergedValue = mergeScalarValue(sourceValue, sourceValue == null ? value.GetType() : sourceValue.GetType(), value, mergeCommand);
                sourceDictionary[key] = mergedValue;
            }
            else
            {
                var sourceDictType = sourceDictionary.GetType();
                var genericArguments = sourceDictType.GetGenericArguments();
                var sourceValueType = genericArguments[1];
                object convertedValue = null;
                // The command is not used for a new key: "+gold": 5 on a missing "gold" stores 5.
                convertedValue = sourceValueType.IsEnum
                    ? (value is string ? Enum.Parse(sourceValueType, (string) value) : Enum.ToObject(sourceValueType, value))
                    : convertToSource(value, sourceValueType);
                sourceDictionary.Add(key, convertedValue);
            }
        }

        /// <summary>
        /// Converts targetValue to sourceValueType, then applies Add or Remove against sourceValue
        /// for int, long and double. Other types, such as float, keep just the converted value.
        /// Example: sourceValue 10 (int), targetValue "3.7" and Add; convertToSource drops ".7" to
        /// give 3, and the result is 13.
        /// </summary>
        private static object mergeScalarValue(object sourceValue, Type sourceValueType, object targetValue, MergeCommand mergeCommand)
        {
            object mergedValue = null;

            // An enum source accepts a name string or an int or long. Any other kind of target
            // leaves the result null.
            if (sourceValue is Enum)
            {
                if (targetValue is string)
                {
                    if (targetValue != null)
                        mergedValue = Enum.Parse(sourceValueType, (string) targetValue);
                    else
                        mergedValue = 0;
                }
                else if (targetValue is long)
                    mergedValue = Enum.ToObject(sourceValueType, (long) targetValue);
                else if (targetValue is int)
                    mergedValue = Enum.ToObject(sourceValueType, (int) targetValue);
            }
            else if (Utils.isNullable(sourceValueType) && targetValue == null)
            {
                mergedValue = null;
            }
            else if (targetValue == null && sourceValueType.IsValueType)
            {
                // Null for a non-nullable value type gives that type's default, for example 0 for
                // int.
                mergedValue = Activator.CreateInstance(sourceValueType);
            }
            else
            {
                mergedValue = convertToSource(targetValue, sourceValueType);
            }

            if (mergeCommand == MergeCommand.Add)
            {
                if (sourceValue is int)
                    mergedValue = (int) sourceValue + (int) mergedValue;
                else if (sourceValue is long)
                    mergedValue = (long) sourceValue + (long) mergedValue;
                else if (sourceValue is double)
                    mergedValue = (double) sourceValue + (double) mergedValue;
            }
            else if (mergeCommand == MergeCommand.Remove)
            {
                if (sourceValue is int)
                    mergedValue = (int) sourceValue - (int) mergedValue;
                else if (sourceValue is long)
                    mergedValue = (long) sourceValue - (long) mergedValue;
                else if (sourceValue is double)
                    mergedValue = (double) sourceValue - (double) mergedValue;
            }

            return mergedValue;
        }

        /// <summary>
        /// Non-string input goes through Convert.ChangeType, after unwrapping Nullable&lt;T&gt;,
        /// and a null input for a nullable type gives null. String input is parsed per target type,
        /// with int and long cut at the dot, so "12.9" gives 12 and "-3.5" gives -3.
        /// </summary>
        private static object convertToSource(object targetValue, Type sourceValueType)
        {
            if (!(targetValue is string))
            {
                if (Utils.isNullable(sourceValueType))
                {
                    if (targetValue == null)
                        return null;

                    sourceValueType = Nullable.GetUnderlyingType(sourceValueType);
                }

                return Convert.ChangeType(targetValue, sourceValueType);
            }

            if (sourceValueType == typeof(string))
                return targetValue;

            object convertedValue;

            var targetString = (string) targetValue;

            if (Utils.isNullable(sourceValueType))
                sourceValueType = Nullable.GetUnderlyingType(sourceValueType);

            // int.Parse and long.Parse here use the current culture, while the double and float
            // branches use the invariant culture.
            if (sourceValueType == typeof(int))
                convertedValue = int.Parse(discardFractionalPart(targetString));
            else if (sourceValueType == typeof(long))
                convertedValue = long.Parse(discardFractionalPart(targetString));
            else if (sourceValueType == typeof(double))
                convertedValue = double.Parse(targetString, CultureInfo.InvariantCulture);
            else if (sourceValueType == typeof(float))
                convertedValue = float.Parse(targetString, CultureInfo.InvariantCulture);
            else if (sourceValueType == typeof(bool))
                convertedValue = bool.Parse(targetString);
            else
                convertedValue = Convert.ChangeType(targetString, sourceValueType, CultureInfo.InvariantCulture);
            
            return convertedValue;
        }

        /// <summary>
        /// Cuts at the first '.', so "7.25" gives "7" and "7" is returned unchanged.
        /// </summary>
        private static string discardFractionalPart(string source)
        {
            var dotPosition = source.IndexOf(".");

            return dotPosition != -1 ? source.Substring(0, dotPosition) : source;
        }

        /// <summary>
        /// Sets updatedOnClient to the current UTC time when the object implements
        /// IUpdateTimeHolder and either it names no trigger field or a diff entry's stripped key
        /// equals that trigger.
        /// </summary>
        private static void setUpdateTime(object source, Dictionary<string, object> diff)
        {
            var updateHolder = source as IUpdateTimeHolder;
            if (updateHolder == null)
                return;

            var trigger = updateHolder.triggerFieldName;
            if (trigger == null || diff.has(item => getFieldName(item.Key) ==  trigger))
            {
                updateHolder.updatedOnClient = DateTime.UtcNow;
            }
        }
    }
}
