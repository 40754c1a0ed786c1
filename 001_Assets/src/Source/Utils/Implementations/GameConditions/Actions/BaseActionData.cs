namespace Game.Quest
{
	/// <summary>
	/// Данные действия квеста; поля заполняет ActionsDataConvertHelper из документа квеста
	/// </summary>
	public abstract class BaseActionData
	{
		public abstract QuestActionType actionType { get; }

		// false - действие продолжает работать после actionEnd, до завершения узла квеста
		public virtual bool isActionAutoEnd
		{
			get { return true; }
		}

		public BaseActionData Clone()
		{
			return (BaseActionData)MemberwiseClone();
		}
	}
}
