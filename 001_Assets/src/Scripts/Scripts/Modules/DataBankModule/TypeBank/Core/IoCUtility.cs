/*
 * Builds objects for the container by reflection. A component is taken from the scene if one
 * exists, otherwise it is added to a new persistent GameObject. Other types are built through the
 * constructor with the most parameters. Each argument comes from the caller's parameters, a new
 * LazyInjection, the container, or the parameter's default value. Every created object then gets
 * its writable InjectionProperty-marked properties filled from the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Core
{
	public static class IoCUtility
	{
		public static T instantiateWithDependencies<T>(IIoC ioc, params object[] parameters)
			where T : class
		{
			return instantiateWithDependencies(ioc, typeof(T), parameters) as T;
		}

		/// <summary>
		/// Создать класс: параметры конструктора берутся из parameters (по типу), затем из контейнера.
		/// Компонент берётся с объекта сцены, где он уже есть, иначе создаётся на своём объекте, который живёт между сценами.
		/// </summary>
		public static object instantiateWithDependencies(IIoC ioc, Type type, params object[] parameters)
		{
			if (typeof(Component).IsAssignableFrom(type))
			{
				UnityEngine.Object existing = UnityEngine.Object.FindObjectOfType(type);
				if (existing != null)
				{
					return injectProperties(ioc, existing);
				}

				GameObject holder = new GameObject(type.Name);
				UnityEngine.Object.DontDestroyOnLoad(holder);
				return injectProperties(ioc, holder.AddComponent(type));
			}

			// The constructor with the most parameters is chosen. When no public constructor is
			// found, Activator.CreateInstance is used.
			ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
			if (constructor == null)
			{
				return injectProperties(ioc, Activator.CreateInstance(type));
			}

			// The copy lets each supplied value fill at most one constructor parameter.
			List<object> given = new List<object>(parameters ?? new object[0]);
			object[] arguments = constructor.GetParameters().Select(parameter => resolve(ioc, parameter, given)).ToArray();
			return injectProperties(ioc, constructor.Invoke(arguments));
		}

		private static object resolve(IIoC ioc, ParameterInfo parameter, List<object> given)
		{
			Type type = parameter.ParameterType;
			// Matching is by assignability and takes the first fit in the given order, so two
			// string parameters receive the given strings in order.
			int index = given.FindIndex(value => value != null && type.IsInstanceOfType(value));
			if (index >= 0)
			{
				object value = given[index];
				given.RemoveAt(index);
				return value;
			}

			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LazyInjection<>))
			{
				return Activator.CreateInstance(type);
			}

			// An optional parameter asks silently and gets its default value when no service is
			// registered.
			object service = ioc.getClass(type, parameter.HasDefaultValue);
			return service == null && parameter.HasDefaultValue ? parameter.DefaultValue : service;
		}

		private static object injectProperties(IIoC ioc, object instance)
		{
			foreach (PropertyInfo property in instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (property.CanWrite && property.IsDefined(typeof(InjectionPropertyAttribute), true))
				{
					// Property injection uses the non-silent lookup, so an unregistered type logs
					// an error and the property is set to null.
					property.SetValue(instance, ioc.getClass(property.PropertyType));
				}
			}
			return instance;
		}
	}
}
