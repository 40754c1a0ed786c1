namespace Game.Quest
{
	/// <summary>
	/// Данные условия: индексы действий узла, с которых продолжать при true и при false
	/// </summary>
	public abstract class BaseConditionData : BaseActionData
	{
		/// <summary>
		/// Both are indices into the node's actions, not ids, so each must point inside that list.
		/// </summary>
		public int trueCondition;
		public int falseCondition;
	}
}
