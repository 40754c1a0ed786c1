using System;
using Common;

namespace Game.Quest
{
	/// <summary>
	/// Помечает клиентское действие квеста; QuestActionsFactory регистрирует класс под этим именем
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ActionAttribute : BasicFactoryProduct
	{
		public ActionAttribute(string productName) : base(productName)
		{
		}
	}
}
