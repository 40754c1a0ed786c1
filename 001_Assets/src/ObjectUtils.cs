/*
 * Reads and reshapes diff dictionaries. It flattens nested dictionaries into dotted paths, looks
 * values up by dotted path while ignoring '+', '-' and '=' prefixes, reads typed values, checks
 * required fields on objects by path and deep-copies through BinaryFormatter. Path lookups split
 * at the first dot and recurse on the rest. The field getter and a type check are passed in as
 * delegates, so one walk serves both dictionaries and reflected object fields. Prefix stripping is
 * delegated to MergeObject, so keys are read the same way the merge code reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace Common
{
    public static class ObjectUtils
    {
        /// <summary>
        /// Example: {"=a": {"b": 1}} with an empty root gives ["a", "a.b"]. Prefixes are dropped,
        /// and each parent path comes before its children.
        /// </summary>
        public static List<string> flattenDictionary(Dictionary<string, object> dictionary, string root = "")
        {
            var result = new List<string>();

            foreach (var item in dictionary)
            {
                var fieldName = MergeObject.getFieldName(item.Key);
                var fullName = root;
                if (fullName.Length > 0)
                    fullName += ".";

                fullName += fieldName;
                result.Add(fullName);

                if (item.Value == null)
                    continue;

                if (Utils.isDictionaryType(item.Value.GetType()))
                {
                    var list = flattenDictionary((Dictionary<string, object>) item.Value, fullName);
                    combineListDistinct(result, list);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends only strings not already present, checking each with a linear scan, so nested
        /// results add no repeated path.
        /// </summary>
        private static void combineListDistinct(List<string> destinationList, List<string> sourceList)
        {
            foreach (var item in sourceList)
            {
                if (destinationList.Contains(item))
                    continue;

                destinationList.Add(item);
            }
        }

        /// <summary>
        /// Like flattenDictionary, but keeps each value and moves the prefix to the front of the
        /// full path. Example: {"a": {"+b": 1}} maps "a" to the inner dictionary and "+a.b" to 1.
        /// </summary>
        public static Dictionary<string, object> flattenObject(Dictionary<string, object> dictionary, string root = "")
        {
            var result = new Dictionary<string, object>();

            foreach (var item in dictionary)
            {
                var fieldName = MergeObject.getFieldName(item.Key);
                var mergeCommand = MergeObject.getMergeCommand(item.Key);
                var fullName = root;
                if (fullName.Length > 0)
                    fullName += ".";

                fullName += fieldName;
                switch (mergeCommand)
                {
                    case MergeObject.MergeCommand.Set:
                        fullName = "=" + fullName;
                        break;
                    case MergeObject.MergeCommand.Add:
                        fullName = "+" + fullName;
                        break;
                    case MergeObject.MergeCommand.Remove:
                        fullName = "-" + fullName;
                        break;
                }

                result.Add(fullName, item.Value);

                if (item.Value == null)
                    continue;

                if (Utils.isDictionaryType(item.Value.GetType()))
                {
                    var dictionaryResult = flattenObject((Dictionary<string, object>) item.Value, fullName);
                    // Nested entries never overwrite entries already in the result.
                    combineDictionaryDistinct(result, dictionaryResult);
                }
            }

            return result;
        }

        public static void combineDictionaryDistinct(this Dictionary<string, object> destinationDictionary,
            Dictionary<string, object> sourceDictionary)
        {
            foreach (var item in sourceDictionary)
            {
                if (destinationDictionary.ContainsKey(item.Key))
                    continue;

                destinationDictionary.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Re-keys a list of records by the string stored under keyFieldName and removes that field
        /// from each record in place. Records without it are skipped. A key value that is not a
        /// string throws on the cast, and a repeated key throws from Dictionary.Add.
        /// </summary>
        public static Dictionary<string, Dictionary<string, object>> listToDictionary(
            List<Dictionary<string, object>> source, string keyFieldName)
        {
            var destination = new Dictionary<string, Dictionary<string, object>>();

            for (var i = 0; i < source.Count; i++)
            {
                var sourceItem = source[i];
                if (!sourceItem.ContainsKey(keyFieldName))
                    continue;

                var key = (string) sourceItem[keyFieldName];
                sourceItem.Remove(keyFieldName);

                destination.Add(key, sourceItem);
            }

            return destination;
        }

        public static string getFieldName(string sourceName)
        {
            return MergeObject.getFieldName(sourceName);
        }

        public static bool containsCommand(string sourceName)
        {
            return MergeObject.hasCommandInName(sourceName);
        }

        /// <summary>
        /// With ignoreMergeCommand true, both the requested name and every key are stripped, so
        /// "gold", "+gold" and "=gold" all match, and the first match in enumeration order wins. A
        /// source that is not a dictionary, a missing key and a stored null all give null.
        /// </summary>
        public static object getDictionaryField(object sourceDictionary, string itemName,
            bool ignoreMergeCommand = true)
        {
            var sourceDict = sourceDictionary as Dictionary<string, object>;
            if (sourceDict == null)
                return null;

            if (ignoreMergeCommand && containsCommand(itemName))
                itemName = getFieldName(itemName);

            foreach (var item in sourceDict)
            {
                var name = ignoreMergeCommand ? getFieldName(item.Key) : item.Key;
                if (name == itemName)
                    return item.Value;
            }

            return null;
        }

        /// <summary>
        /// Collects every value whose stripped key equals the stripped name, so "+items" and
        /// "-items" in one dictionary are both returned. Gives null, not an empty list, when
        /// nothing matches.
        /// </summary>
        public static List<object> getDictionaryFields(object sourceDictionary, string itemName)
        {
            var sourceDict = sourceDictionary as Dictionary<string, object>;
            if (sourceDict == null)
                return null;

            if (containsCommand(itemName))
                itemName = getFieldName(itemName);

            List<object> result = null;

            foreach (var item in sourceDict)
            {
                var name = getFieldName(item.Key);
                if (name == itemName)
                {
                    if (result == null)
                        result = new List<object>();
                    result.Add(item.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a public or non-public instance field by exact name through reflection, and gives
        /// null when the type has no such field.
        /// </summary>
        public static object getObjectField(object sourceDictionary, string itemName, bool ignoreMergeCommand)
        {
            var objType = sourceDictionary.GetType();
            var fieldInfo = objType.GetField(itemName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fieldInfo == null)
                return null;

            return fieldInfo.GetValue(sourceDictionary);
        }

        private static bool isDictionary(object source)
        {
            return (source as Dictionary<string, object>) != null;
        }

        /// <summary>
        /// Any instance of a reference type passes, strings and lists included.
        /// </summary>
        private static bool isObject(object source)
        {
            var sourceType = source.GetType();
            return sourceType.IsClass;
        }

        /// <summary>
        /// Calls execute for each dictionary reached through path. Every segment can match several
        /// prefixed keys, and the walk fans out over all of them. Values at the end that are not
        /// dictionaries are skipped.
        /// </summary>
        public static void forAllByPath(this Dictionary<string, object> dictionary,
            Action<Dictionary<string, object>> execute, string path)
        {
            if (dictionary == null)
                return;
            forAllByPath(execute, dictionary, path, getDictionaryFields);
        }

        private static void forAllByPath(Action<Dictionary<string, object>> execute, object dictionary, string path,
            Func<object, string, List<object>> getFields)
        {
            var nextDotIndex = path.IndexOf(".");
            if (nextDotIndex != -1)
            {
                var frontPath = path.Substring(0, nextDotIndex);
                var backPath = path.Substring(nextDotIndex + 1);

                var frontObject = getFields(dictionary, frontPath);
                if (frontObject == null)
                    return;

                foreach (var item in frontObject)
                    forAllByPath(execute, item, backPath, getFields);
            }

            var fieldValues = getFields(dictionary, path);
            if (fieldValues == null)
                return;

            foreach (var item in fieldValues)
            {
                var dict = item as Dictionary<string, object>;
                if (dict != null)
                {
                    execute(dict);
                }
            }
        }

        public static T firstByPath<T>(this Dictionary<string, object> dictionary, string path,
            bool ignoreMergeCommand = true) where T : class
        {
            if (dictionary == null)
                return null;

            var result = dictionary.firstByPath(path, ignoreMergeCommand);
            return result as T;
        }

        public static object firstByPath(this Dictionary<string, object> dictionary, string path,
            bool ignoreMergeCommand = true)
        {
            return firstByPath(dictionary, path, ignoreMergeCommand, getDictionaryField, isDictionary);
        }

        /// <summary>
        /// Splits at the first dot: "a.b.c" looks up "a", checks it with typePredicate, then
        /// recurses with "b.c". A missing or rejected intermediate value gives null.
        /// </summary>
        private static object firstByPath(object dictionary, string path, bool ignoreMergeCommand,
            Func<object, string, bool, object> getField, Func<object, bool> typePredicate)
        {
            var nextDotIndex = path.IndexOf(".");

            if (nextDotIndex != -1)
            {
                var frontPath = path.Substring(0, nextDotIndex);
                var backPath = path.Substring(nextDotIndex + 1);

                var frontObject = getField(dictionary, frontPath, ignoreMergeCommand);
                if (frontObject == null || !typePredicate(frontObject))
                    return null;

                return firstByPath(frontObject, backPath, ignoreMergeCommand, getField, typePredicate);
            }

            var result = getField(dictionary, path, ignoreMergeCommand);
            return result;
        }

        /// <summary>
        /// Convert.ChangeType rounds to the nearest even number rather than truncating, so 2.5
        /// gives 2 and 3.5 gives 4. Null, values that cannot be converted and overflow are caught
        /// and give 0 and false.
        /// </summary>
        public static bool getInt(object item, out int value)
        {
            try
            {
                value = (int) Convert.ChangeType(item, typeof(int));
                return true;
            }
            catch
            {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// Only a boxed int counts. A long, a string, a null or a missing key all give 0, whereas
        /// getInt(object, out int) converts such values.
        /// </summary>
        public static int getInt(this Dictionary<string, object> dictionary, string fieldName)
        {
            if (!dictionary.ContainsKey(fieldName))
                return 0;

            var item = dictionary[fieldName];
            if (item == null || item.GetType() != typeof(int))
                return 0;

            return (int) item;
        }

        /// <summary>
        /// For an empty dictionary, gives default(T) and a null key. Otherwise the cast throws when
        /// the value from first() is not a T.
        /// </summary>
        public static T firstItem<T>(this Dictionary<string, object> dictionary, out string key)
        {
            if (dictionary.Count == 0)
            {
                key = null;
                return default(T);
            }

            var firstItem = dictionary.first();
            key = firstItem.Key;
            return (T) firstItem.Value;
        }

        public static T firstItem<T>(this Dictionary<string, object> dictionary)
        {
            string key;
            return dictionary.firstItem<T>(out key);
        }

        /// <summary>
        /// The cast throws when the stored value is not a T instead of returning false. A stored
        /// null returns true with null for a reference type T.
        /// </summary>
        public static bool tryGetValue<T>(this Dictionary<string, object> dictionary, string key, out T result)
        {
            object obj;
            if (!dictionary.TryGetValue(key, out obj))
            {
                result = default(T);
                return false;
            }

            result = (T) obj;
            return true;
        }

        /// <summary>
        /// The default is used only for a missing key. A present key holding another type still
        /// throws from the cast.
        /// </summary>
        public static T getValueOrDefault<T>(this Dictionary<string, object> dictionary, string key, T @default)
        {
            T result;
            if (tryGetValue(dictionary, key, out result))
                return result;
            return @default;
        }

        public static bool hasRequiredFields(object sourceObject, IList<string> fields)
        {
            IList<string> missingFields;
            return ObjectUtils.hasRequiredFields(sourceObject, fields, out missingFields);
        }

        /// <summary>
        /// Each field is a dotted path resolved through object fields by reflection. A path counts
        /// as missing when any step is absent, null or not a reference type, or when the final
        /// value is null.
        /// </summary>
        public static bool hasRequiredFields(object sourceObject, IList<string> fields, out IList<string> missingFields)
        {
            missingFields = new List<string>();
            foreach (var field in fields)
            {
                if (sourceObject.get(field) == null)
                    missingFields.Add(field);
            }

            return missingFields.Count == 0;
        }

        private static object get(this object dictionary, string path)
        {
            return firstByPath(dictionary, path, true, getObjectField, isObject);
        }

        /// <summary>
        /// Round-trips the value through BinaryFormatter, so the value and everything it references
        /// must be serializable or Serialize throws. A null input is returned as it is.
        /// </summary>
        public static T deepCopy<T>(this T data)
        {
            if (data == null)
                return data;
            return (T) FromBinary(ToBinary(data));
        }

        public static Dictionary<string, object> deepCopy(this Dictionary<string, object> dictionary)
        {
            return FromBinary(ToBinary(dictionary)) as Dictionary<string, object>;
        }

        /// <summary>
        /// The stream is closed in finally whether or not Serialize succeeds, and the catch block
        /// only rethrows.
        /// </summary>
        private static byte[] ToBinary(object dictionary)
        {
            MemoryStream memoryStream = null;
            byte[] buffer = null;
            try
            {
                var binaryFormatter = new BinaryFormatter();
                memoryStream = new MemoryStream();
                binaryFormatter.Serialize(memoryStream, dictionary);
                buffer = memoryStream.ToArray();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Close();
            }

            return buffer;
        }

        private static object FromBinary(byte[] buffer)
        {
            MemoryStream memoryStream = null;
            object readValue = null;
            try
            {
                var binaryFormatter = new BinaryFormatter();
                memoryStream = new MemoryStream(buffer);
                readValue = binaryFormatter.Deserialize(memoryStream);
            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Close();
            }

            return readValue;
        }
    }
}
