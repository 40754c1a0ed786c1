/*
 * Action that destroys the GameObject named by audioGroupName if GameObject.Find locates it, then
 * ends immediately.
 */
using Common;
using UnityEngine.UI;
using UnityEngine;

namespace Game.Quest
{
	[ActionData("unload_audio_group", "Other/Unload Audio Group")]
	public class UnloadAudioGroupActionData : BaseActionData
	{
		[ActionField("Group name:")]
		public string audioGroupName;
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}

	[Action("unload_audio_group")]
	public class UnloadAudioGroupAction : BaseAction
	{
		public UnloadAudioGroupAction(ILog log) : base(log)
		{ }

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			var audioGroupName = (actionData as UnloadAudioGroupActionData).audioGroupName;

			// GameObject.Find only sees active objects, so an inactive group is left in place; the
			// action ends either way.
			var audioGroup = GameObject.Find(audioGroupName);
			if (audioGroup != null)
			{
				GameObject.Destroy(audioGroup);
			}
			actionEnd();
		}
	}
}
