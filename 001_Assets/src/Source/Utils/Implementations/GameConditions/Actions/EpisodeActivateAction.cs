/*
 * Server-side action data keyed "episode_activate" that carries a mission id and an episode id as
 * plain strings.
 */
using UnityEngine;

namespace Game.Quest
{
	[ActionDataAttribute("episode_activate", "Server/Episode Activate", "If it possible activate episode")]
	public class EpisodeActivateAction : BaseActionData
	{
		[ActionFieldAttribute("Mission Id:", 0, 75)]
		public string mission_id;
		[ActionFieldAttribute("Episode Id:", 1, 75)]
		public string episode_id;

		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
