using System;
using System.Reflection;

namespace Game.Tests.Utilities
{
	/// <summary>A view's serialized field, read as the tests read back what a window holds.</summary>
	public static class Fields
	{
		public static T field<T>(object target, string name)
		{
			// Private fields of a base class are found only on that class itself, so the loop
			// walks up the hierarchy.
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (info != null)
					return (T) info.GetValue(target);
			}
			// The exception names the runtime type, which is where the search started.
			throw new MissingFieldException(target.GetType().Name, name);
		}
	}
}
