/*
 * Server-side action data keyed "episode_start" with the same mission and episode id string fields
 * as episode_activate.
 */
using UnityEngine;

namespace Game.Quest
{
	[ActionDataAttribute("episode_start", "Server/Episode Start", "Like server mission_start")]
	public class EpisodeStartAction : BaseActionData
	{
		[ActionFieldAttribute("Mission Id:", 0, 75)]
		public string mission_id;
		[ActionFieldAttribute("Episode Id:", 1, 75)]
		public string episode_id;

		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
