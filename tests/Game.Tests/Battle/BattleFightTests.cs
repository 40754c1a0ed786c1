using System;
using System.Collections.Generic;
using Data.GameObjects;
using System.Reflection;
using System.Text.Json.Nodes;
using Core;
using Game.Battle;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using Server.Auxiliary;
using UnityEngine;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Battle
{
	/// <summary>A map encounter's battle fought on the battle screen of its arena by the controller, its result shown and sent
	/// (a start of each test's own: a won battle finishes its encounter).</summary>
	public class BattleFightTests : IDisposable
	{
		private readonly ServerStart _start;

		/// <summary>
		/// A new Start for each test rather than a class fixture, because a won battle finishes
		/// tortuga_1's encounter and the next test needs it again.
		/// </summary>
		private readonly BattleFlowTests.Start _game = new BattleFlowTests.Start();

		/// <summary>
		/// Disposing the Start disposes its server, so each test ends on a world of its own.
		/// </summary>
		public void Dispose() => _game.Dispose();

		public BattleFightTests()
		{
			Assert.True(_game.inRegion);
			_start = _game.server;
			shotsWithHeroPlaces();
		}

		// the shots that the battle's sequences name are battle cutscenes with their heroes' places on the animation track, as the real prefabs are
		public static void shotsWithHeroPlaces()
		{
			string sequences = Resources.Load<TextAsset>("BattleScenes/Sequences/common").text;
			foreach (JsonNode node in JsonNode.Parse(sequences)["nodes"].AsArray())
			{
				// Nodes without a shot are skipped, since they name no cutscene.
				if (node["shot"] is not JsonNode shot)
					continue;
				Transform cutscene = Resources.Load<BattleCutscene>("BattleScenes/Shots/" + (string) shot["shotPath"]).transform;
				// An existing track is reused. Together with the Find on each hero, this lets
				// every test and fixture call this again without adding duplicates.
				Transform track = cutscene.Find("AnimationTrack") ?? new GameObject("AnimationTrack").transform;
				track.SetParent(cutscene, false);
				foreach (JsonNode hero in shot["heroes"].AsArray())
					if (track.Find((string) hero["internalHeroName"]) == null)
						new GameObject((string) hero["internalHeroName"]).transform.SetParent(track, false);
			}
		}

		// the weapon and chest bones of a hero's model (blank placeholders have none), as the real prefabs hold them
		public static void withBones(GOHero hero)
		{
			withBones(hero.ModelName);
		}

		public static void withBones(string model)
		{
			// The rig is the prefab of the same name inside the model's folder, for example
			// "Heroes/x/x" for model "x".
			GameObject rig = Resources.Load<GameObject>(string.Format("Heroes/{0}/{0}", model));
			// A bone is only added when missing, so repeated calls are harmless.
			foreach (string bone in new[] { "r_weapon", "l_weapon", "spine_1" })
				if (rig.transform.Find(bone) == null)
					new GameObject(bone).transform.SetParent(rig.transform, false);
		}

		// the encounter's battle up to its prepare window, then its auto battle or its fight button's start (the handlers BattleFlowTests calls), to the battle on the screen
		private GUIEncounterMediator toBattleScreen(bool auto)
		{
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			var mediator = IoCUtility.instantiateWithDependencies<GUIEncounterMediator>(TheGame.ioc, "tortuga_1", new BattleFlowParameters { isPreviewWindowAvailable = false });
			Assert.True(_start.runUntil(() => gui.currentWindow is BattlePrepareWindow, 10));
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			// Bones go on after the prepare window shows, once the preview has filled _enemies,
			// and before the battle starts and loads the models.
			foreach (string id in player.state.heroes.team)
				withBones(player.state.heroes.by_id[id].goHero);
			// An encounter has one enemy pack, so only pack 0 is given bones.
			foreach (GOHero enemy in field<List<HeroesPack>>(mediator, "_enemies")[0].heroes)
				withBones(enemy);
			// autoBattle takes one bool and battlePrepared takes none, so the argument array below
			// must follow the same choice.
			MethodInfo start = typeof(GUIBaseBattleMediator).GetMethod(auto ? "autoBattle" : "battlePrepared", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			start.Invoke(mediator, auto ? new object[] { false } : new object[0]);
			// the screen's tactics list stands in a panel of its own that the screen hides (a blank's parent is the screen itself)
			Assert.True(_start.runUntil(() => UnityEngine.Object.FindObjectOfType<BattleScreen>() != null, 20));
			// The screen has to exist before its placeholder can be moved, and the move is done
			// before waiting for the battle to be ready.
			BattleScreen screen = UnityEngine.Object.FindObjectOfType<BattleScreen>();
			var tactics = new GameObject("TacticsPanel");
			tactics.transform.SetParent(screen.transform, false);
			screen.tacticsPlaceholder.transform.SetParent(tactics.transform, false);
			// All three must hold: the screen is current, the controller exists, and its battle is
			// loaded.
			Assert.True(_start.runUntil(() => gui.currentScreen is BattleScreen && BattleController.instance != null && BattleController.instance.isBattleReady, 20));
			return mediator;
		}

		[Fact]
		public void an_auto_battle_is_fought_to_its_end_its_result_shown_and_sent()
		{
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			// The result is read once, before the fight; the asserts below rely on the mediator
			// filling this same object.
			BattleResult result = field<BattleResult>(toBattleScreen(true), "_battleResult");

			// the controller plays the turns on the arena until a side falls, battle_finish is answered, the end window shows the result
			Assert.True(_start.runUntil(() => gui.currentWindow is BattleEndWindow, 120));
			Assert.True(result.resultDataReceived);
			// Either side dealing damage proves that turns were really played.
			Assert.True(result.dmg > 0 || result.dmg_taken > 0);
		}

		[Fact]
		public void a_surrender_ends_the_battle_as_lost_and_sends_it()
		{
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			BattleResult result = field<BattleResult>(toBattleScreen(false), "_battleResult");
			// The cast holds because toBattleScreen waited for currentScreen to be a BattleScreen.
			var screen = (BattleScreen) gui.currentScreen;

			// the surrender dialog's "yes" (BattleScreen.onSurrenderConfirm), as the screen's surrender button opens it
			typeof(BattleScreen).GetMethod("onSurrenderConfirm", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, null);

			// the player's heroes fall, the battle is finished as lost and battle_finish is answered
			Assert.True(_start.runUntil(() => result.resultDataReceived, 60));
			// Only the outcome is checked here, not damage, since a surrender may come before any
			// hit.
			Assert.False(result.isWin);
		}
	}
}
