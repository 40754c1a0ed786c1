/*
 * Extension helpers that turn parsed diff dictionaries and lists into typed objects by running
 * MergeObject.mergeObject or mergeDictionary on a new or given target. There is also a helper that
 * lists the items added and removed between two lists, using the same '+' and '-' prefixes that
 * the merge code reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Common
{
    public static class MergeObjectUtility
    {
        /// <summary>
        /// Returns null for a null diff and leaves target alone. Otherwise merges in place and
        /// returns the same instance.
        /// </summary>
        public static T mergeTo<T>(this Dictionary<string, object> diff, T target) where T : class
        {
            if (diff == null)
                return null;

            MergeObject.mergeObject(target, diff);
            return target;
        }

        public static T mergeToDictionary<T>(this Dictionary<string, object> diff, T target) where T : class, IDictionary
        {
            if (diff == null)
                return null;

            MergeObject.mergeDictionary(target, diff);
            return target;
        }

        public static T asObject<T>(this Dictionary<string, object> diff) where T : class, new()
        {
            if (diff == null)
                return null;

            // Needs a public parameterless constructor on T. Fields not named in the diff keep
            // their constructor values.
            return mergeTo(diff, new T());
        }

        /// <summary>
        /// Returns the first entry's value in enumeration order, cast to T. Gives null when that
        /// value is not a T or the dictionary is empty.
        /// </summary>
        public static T firstDictionaryItem<T>(this Dictionary<string, object> diff) where T : class, new()
        {
            if (diff == null)
                return null;

            foreach (var item in diff)
                return item.Value as T;

            return null;
        }

        /// <summary>
        /// Unlike the other helpers, a null diff gives an empty dictionary, not null. Entries whose
        /// value is not a dictionary are skipped.
        /// </summary>
        public static Dictionary<string, T> asDictionary<T>(this Dictionary<string, object> diff) where T : class, new()
        {
            var result = new Dictionary<string, T>();
            if (diff == null)
                return result;

            foreach (var item in diff)
            {
                var dictionaryItem = item.Value as Dictionary<string, object>;
                if (dictionaryItem == null)
                    continue;

                result.Add(item.Key, mergeTo(dictionaryItem, new T()));
            }

            return result;
        }

        /// <summary>
        /// Builds a List&lt;listItemType&gt; at runtime. listItemType needs a parameterless
        /// constructor, and items that are not dictionaries are dropped.
        /// </summary>
        public static IList asList(this List<object> diff, Type listItemType)
        {
            if (diff == null)
                return null;

            var generic = typeof(List<>);
            var listType = generic.MakeGenericType(listItemType);
            var result = Activator.CreateInstance(listType) as IList;

            foreach (var item in diff)
            {
                var dictionaryItem = item as Dictionary<string, object>;
                if (dictionaryItem == null)
                    continue;

                result.Add(mergeTo(dictionaryItem, Activator.CreateInstance(listItemType)));
            }

            return result;
        }

        public static List<T> asList<T>(this List<object> diff) where T : class, new()
        {
            if (diff == null)
                return null;

            var result = new List<T>();

            foreach (var item in diff)
            {
                var dictionaryItem = item as Dictionary<string, object>;
                if (dictionaryItem == null)
                    continue;

                result.Add(mergeTo(dictionaryItem, new T()));
            }

            return result;
        }

        /// <summary>
        /// Example: current [a, b] and previous [b, c] give ["+a", "-c"]. Membership uses Contains,
        /// so a repeated item yields one string per occurrence.
        /// </summary>
        public static List<string> diff<T>(this IList<T> current, IList<T> previous) where T : IEquatable<T>
        {
            var result = new List<string>();
            foreach (var item in current)
            {
                if (!previous.Contains(item))
                    result.Add("+" + item);
            }

            foreach (var item in previous)
            {
                if (!current.Contains(item))
                    result.Add("-" + item);
            }

            return result;
        }
    }
}
