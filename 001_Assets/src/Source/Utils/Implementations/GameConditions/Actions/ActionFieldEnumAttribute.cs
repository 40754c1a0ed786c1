using System;

namespace Game.Quest
{
	/// <summary>
	/// Строковое поле данных действия, значения которого берутся из перечисления enumType
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class ActionFieldEnumAttribute : Attribute
	{
		public Type enumType;

		public ActionFieldEnumAttribute(Type enumType)
		{
			this.enumType = enumType;
		}
	}
}
