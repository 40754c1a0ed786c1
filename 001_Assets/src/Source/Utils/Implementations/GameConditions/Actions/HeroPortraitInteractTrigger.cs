/*
 * Ends when a "hero_portrait_interact" event carries a ClickType equal to data.interactType. Any
 * other payload, including null, is ignored.
 */
using static GameGUI.ListView.ItemsListView;

namespace Game.Quest
{
	/// <summary>
	/// Ждет нажатия на портрет героя нужного типа (событие "hero_portrait_interact" с ClickType)
	/// </summary>
	[ActionAttribute("portrait_interaction")]
	public class HeroPortraitInteractTrigger : BaseTrigger
	{
		public HeroPortraitInteractTrigger(ILog log, Core.IEventDispatcher eventDispatcher) : base(log, eventDispatcher)
		{
		}

		protected override string triggerName
		{
			get { return "hero_portrait_interact"; }
		}

		protected override void eventExecuted(object obj)
		{
			var data = _actionData as HeroPortraitInteractTriggerData;
			// The type test must come first, because unboxing a payload that is not a ClickType
			// would throw.
			if (obj is ClickType && (ClickType)obj == data.interactType)
				base.eventExecuted(obj);
		}
	}
}
