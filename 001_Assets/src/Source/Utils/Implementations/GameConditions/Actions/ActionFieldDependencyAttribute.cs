using System;

namespace Game.Quest
{
	/// <summary>
	/// Поле данных действия используется, только когда поле fieldName равно allowedValue
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class ActionFieldDependencyAttribute : Attribute
	{
		public string fieldName;
		public object allowedValue;

		public ActionFieldDependencyAttribute(string fieldName, object allowedValue)
		{
			this.fieldName = fieldName;
			this.allowedValue = allowedValue;
		}
	}
}
