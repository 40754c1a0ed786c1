namespace Game.Quest
{
	/// <summary>
	/// Условие квеста: завершается с результатом, по которому QuestController выбирает ветку
	/// (BaseConditionData.trueCondition / falseCondition)
	/// </summary>
	public abstract class BaseCondition : BaseAction
	{
		protected BaseCondition(ILog log) : base(log)
		{
		}

		protected void actionEnd(bool result)
		{
			reportEnd(result);
		}
	}
}
