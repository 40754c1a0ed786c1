using CinemaDirector;
using Game.Sequences;
using GameGUI;
using Game.Tests.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Sequences
{
	/// <summary>A quest's play_sequence action plays a sequence on the SequencePlayer of the cutscene scene its open_scene opened.</summary>
	public class QuestSequenceTests
	{
		[Fact]
		public void a_quests_play_sequence_action_plays_the_named_sequence_on_the_cutscene_scenes_player()
		{
			using ServerStart start = ServerStart.withActiveQuest("cutscene_start", "watch");
			// the start shot's prefab as the game ships it (no prefabs here): its attacker's place and a subtitles item at 0.2 s; the hero model's weapon bones
			GameObject shot = Resources.Load<GameObject>("BattleScenes/Shots/common/start");
			// The shot lasts 1 s. The subtitle runs from 0.2 s to 0.7 s, inside the shot.
			shot.GetComponent<BattleCutscene>().Duration = 1f;
			GameObject track = new GameObject("AnimationTrack");
			track.transform.SetParent(shot.transform);
			new GameObject("attacker").transform.SetParent(track.transform);
			ShowSubtitles subtitles = new GameObject("subtitles", typeof(ShowSubtitles)).GetComponent<ShowSubtitles>();
			subtitles.transform.SetParent(shot.transform);
			(subtitles.localKey, subtitles.Firetime, subtitles.Duration) = ("intro/start_subtitle", 0.2f, 0.5f);
			GameObject navigator = Resources.Load<GameObject>("Heroes/navigator/navigator");
			foreach (string bone in new[] { "r_weapon", "l_weapon" })
				new GameObject(bone).transform.SetParent(navigator.transform, false);
			// the cutscene scene's player as the scene sets it up: the hero that plays its attackers
			SceneManager.sceneLoaded += (scene, mode) =>
			{
				if (scene.name == "sc_cutscene")
					Object.FindObjectOfType<SequencePlayer>().attackers = new[] { "navigator" };
			};
			IPlayerState player = start.ioc.getClass<IPlayerState>();

			// The active quest opens the scene and plays the sequence with no further call.
			// Loading is allowed 60 s.
			Assert.True(start.runUntil(() => Object.FindObjectOfType<Subtitles>() != null, 60));

			SequencePlayer sequencePlayer = Object.FindObjectOfType<SequencePlayer>();
			Assert.Equal("sc_cutscene", sequencePlayer.gameObject.scene.name);
			// The patched prefab path, common/start, so the subtitle found here is the one added
			// above.
			Assert.Equal("common/start", sequencePlayer.sequenceController.getCurrentCutscenePath());
			Assert.Equal("intro/start_subtitle", Object.FindObjectOfType<Subtitles>().textGO.text);
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("cutscene_start_played")));
		}
	}
}
