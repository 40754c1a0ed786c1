/*
 * Tutorial action that attaches a hand pointer widget to a GUI object found by name and re-targets
 * it when eventExecuted runs again. ShowTutorialHandAction supplies the target lookup and widget
 * creation, and ShowTutorialObjectAction handles subscription, removal and shutdown. The data
 * declares isActionAutoEnd as false.
 */
using System.Collections.Generic;

namespace Game.Quest
{
	[ActionData("show_hand", "UI/Tutorial Hand/Show")]
	public class ShowTutorialHandActionData : BaseActionData
	{
		[ActionField("Hand Id:")]
		public string tutorialHandId;
		[ActionField("Object Name:", 1)]
		public string parentObjectName;
		[ActionField("Animation Type:", 2)]
		public GameGUI.TutorialHand.HandAnimation animationType;
		[ActionField("Hand Offset:", 3)]
		public Data.Position2D offset = new Data.Position2D();
		[ActionField("Anchor Position:", 4)]
		public GameGUI.TutorialHand.AnchorsPosition position = GameGUI.TutorialHand.AnchorsPosition.Auto;
		/// <summary>
		/// Defaults to -1 when no value is parsed in; it is copied to the hand's objectPriority.
		/// </summary>
		[ActionField("Priority:", 5)]
		public int priority = -1;
		public override QuestActionType actionType { get { return QuestActionType.client; } }
		public override bool isActionAutoEnd { get { return false; } }
	}


	[Action("show_hand")]
	public class ShowTutorialHandAction : ShowTutorialObjectAction
	{
		private ShowTutorialHandActionData _data;
		private List<string> screensName = new List<string>();
		private List<string> dialogsName = new List<string>();

		public ShowTutorialHandAction(ILog log, Core.IEventDispatcher eventDispatcher, GameGUI.IGUIManager guiManager, GameGUI.IGUILoader guiLoader)
			: base(log, eventDispatcher, guiManager, guiLoader)
		{ }


		/// <summary>
		/// Casts _actionData on first access and keeps the result; the getter yields null if the
		/// data is of another type.
		/// </summary>
		private ShowTutorialHandActionData data
		{
			get
			{
				if (_data == null)
				{
					_data = _actionData as ShowTutorialHandActionData;
				}
				return _data;
			}
		}

		protected override string objectName
		{ get { return data.tutorialHandId; } }
		protected override string destroyEventName
		{ get { return "hand_remove"; } }


		/// <summary>
		/// Looks among active objects first and falls back to inactive ones. The hand is rebuilt
		/// only when the found target differs from the current one.
		/// </summary>
		protected override void eventExecuted(object obj)
		{
			string path = string.Empty;
			var newTarget = findObjectFromLists(screensName, dialogsName, out path, data.parentObjectName);
			if (newTarget == null)
			{
				newTarget = findObjectFromLists(screensName, dialogsName, out path, data.parentObjectName, false);
			}

			// For an unchanged target the existing hand stays, so repeated trigger events do not
			// rebuild it.
			if (newTarget == _target)
			{
				return;
			}

			// The previous hand is removed before the new target is stored. If no target is found,
			// no hand is shown until a later call finds one.
			destroyObject();

			_target = newTarget;

			if (_target != null)
			{
				_log.LogFormat(SubTag, "show hand for '{0}'", _target.name);

				var hand = _guiLoader.loadWidget<GameGUI.TutorialHand>(_target.transform, false);
				hand.objectPriority = data.priority;
				hand.show(data.animationType, data.position, data.offset.toVector());
				_currentTutorialObject = hand.gameObject;
				_currentTutorialObject.name = objectName;
			}
		}
	}
}
