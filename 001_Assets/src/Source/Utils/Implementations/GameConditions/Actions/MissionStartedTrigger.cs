namespace Game.Quest
{
	/// <summary>
	/// Ждет загрузки миссии (событие "mission_loaded" с id миссии) с id из данных
	/// </summary>
	[ActionAttribute("mission_started_trigger")]
	public class MissionStartedTrigger : BaseTrigger
	{
		public MissionStartedTrigger(ILog log, Core.IEventDispatcher eventDispatcher) : base(log, eventDispatcher)
		{
		}

		protected override string triggerName
		{
			get { return "mission_loaded"; }
		}

		protected override void eventExecuted(object obj)
		{
			var data = _actionData as MissionStartedTriggerData;
			if (obj as string == data.missionId)
				base.eventExecuted(obj);
		}
	}
}
