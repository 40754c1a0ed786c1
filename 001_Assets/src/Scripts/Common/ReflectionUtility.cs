/*
 * Reflection extension helpers: whether a type is a List<T>, the first generic argument of a type,
 * and whether a member carries a given attribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// Проверки типов и членов по рефлексии (списки, атрибуты)
    /// </summary>
    public static class ReflectionUtility
    {
        public static bool isGenericList(this Type type)
        {
            // This is true only for List<T> itself, not for subclasses or other generic
            // collections.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        public static Type listUnderlyingType(this Type type)
        {
            // The type must be generic, such as one that isGenericList accepts. Otherwise index 0
            // throws.
            return type.GetGenericArguments()[0];
        }

        public static bool containsAttribute<T>(this MemberInfo member) where T : Attribute
        {
            // Passing false means attributes inherited from base members are not counted.
            return member.GetCustomAttributes(typeof(T), false).Length > 0;
        }
    }
}
