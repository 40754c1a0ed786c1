using System;

namespace Game.Quest
{
	/// <summary>
	/// Поле данных действия квеста: fieldOrderId - его место в списке параметров документа квеста
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class ActionFieldAttribute : Attribute
	{
		public string label;
		public int fieldOrderId;
		public int labelWidth;

		public ActionFieldAttribute(string label, int fieldOrderId = 0, int labelWidth = 75)
		{
			this.label = label;
			this.fieldOrderId = fieldOrderId;
			this.labelWidth = labelWidth;
		}
	}
}
