using System;
using Common;

namespace Game.Quest
{
	/// <summary>
	/// Помечает данные действия квеста; QuestActionsDataFactory регистрирует класс под этим именем,
	/// outputName и tooltip идут в описание действия (ActionDescription)
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ActionDataAttribute : BasicFactoryProduct
	{
		public string outputName;
		public string tooltip;

		public ActionDataAttribute(string productName, string outputName, string tooltip = "") : base(productName)
		{
			this.outputName = outputName;
			this.tooltip = tooltip;
		}
	}
}
