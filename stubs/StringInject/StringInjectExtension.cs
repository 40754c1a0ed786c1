// Stand-in for the StringInject snippet: puts values into the {key} and {key:format} places of a string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace StringInject
{
	public static class StringInjectExtension
	{
		private static readonly Regex Place = new Regex(@"\{([^{}:]+)(?::([^{}]*))?\}");

		// Values come from a dictionary (Hashtable, Dictionary), a list or array (keys 0, 1, ...),
		// or the public fields and properties of an object. Places with no value are left as they are.
		public static string Inject(this string formatString, object injectionObject)
		{
			if (string.IsNullOrEmpty(formatString) || injectionObject == null)
			{
				return formatString;
			}
			return inject(formatString, valuesOf(injectionObject));
		}

		public static string InjectSingleValue(this string formatString, string key, object replacementValue)
		{
			if (string.IsNullOrEmpty(formatString) || key == null)
			{
				return formatString;
			}
			return inject(formatString, new Dictionary<string, object> { { key, replacementValue } });
		}

		// The game fills no global keys in this build: the string comes back as it is.
		public static string injectAllKeys(this string formatString)
		{
			return formatString;
		}

		private static string inject(string formatString, IDictionary<string, object> values)
		{
			return Place.Replace(formatString, match =>
			{
				object value;
				if (!values.TryGetValue(match.Groups[1].Value.Trim(), out value))
				{
					return match.Value;
				}
				if (value == null)
				{
					return string.Empty;
				}
				if (!match.Groups[2].Success)
				{
					return value.ToString();
				}
				try
				{
					return string.Format("{0:" + match.Groups[2].Value + "}", value);
				}
				catch (FormatException)
				{
					return value.ToString();
				}
			});
		}

		private static IDictionary<string, object> valuesOf(object source)
		{
			var values = new Dictionary<string, object>(StringComparer.Ordinal);
			if (source is IDictionary dictionary)
			{
				foreach (DictionaryEntry entry in dictionary)
				{
					if (entry.Key != null)
					{
						values[entry.Key.ToString()] = entry.Value;
					}
				}
				return values;
			}
			if (source is IEnumerable list && !(source is string))
			{
				int index = 0;
				foreach (object item in list)
				{
					values[(index++).ToString()] = item;
				}
				return values;
			}
			Type type = source.GetType();
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				values[field.Name] = field.GetValue(source);
			}
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.CanRead && property.GetIndexParameters().Length == 0)
				{
					try
					{
						values[property.Name] = property.GetValue(source);
					}
					catch (TargetInvocationException)
					{
					}
				}
			}
			return values;
		}
	}
}
