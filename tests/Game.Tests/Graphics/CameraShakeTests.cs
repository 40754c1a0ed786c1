using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Core;
using EZCameraShake;
using Game.Battle;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using UnityEngine;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Graphics
{
	/// <summary>The battle camera's shakes: the battle's start (BattleController.initBattle -> BattleScreen.startBattle -> BattleCameraShaker) with the
	/// shaker's settings, and a shot's CinemaDirector CameraShake event, the critical-only one asking BattleController whether the step is critical.</summary>
	public class CameraShakeTests
	{
		[Fact]
		public void the_start_of_a_battle_shakes_the_camera_with_the_shakers_settings_and_its_shot_shakes_it_once_but_not_for_critical_shots_only()
		{
			using ServerStart start = new ServerStart();
			Assert.True(start.toFirstRegion());
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			// the battle's start shot shakes the camera (a CinemaDirector CameraShake event on its timeline, as the real shot holds
			// it) and holds a shake for critical shots only
			Transform shot = Resources.Load<BattleCutscene>("BattleScenes/Shots/common/start").transform;
			// The normal event is kept so its magnitude and roughness can be compared with the
			// second shake the battle starts.
			CameraShake shotShake = shakeEvent(shot, false);
			// The critical-only event is added but not kept. The count of two below shows that it
			// never shook the camera.
			shakeEvent(shot, true);
			var mediator = IoCUtility.instantiateWithDependencies<GUIEncounterMediator>(TheGame.ioc, "tortuga_1", new BattleFlowParameters { isPreviewWindowAvailable = false });
			Assert.True(start.runUntil(() => gui.currentWindow is BattlePrepareWindow, 10));
			// the weapon and chest bones of the heroes' models and the shots' hero places, as the real prefabs hold them (blank placeholders have none)
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			foreach (GOHero hero in player.state.heroes.team.Select(id => player.state.heroes.by_id[id].goHero).Concat(field<List<HeroesPack>>(mediator, "_enemies")[0].heroes))
				Battle.BattleFightTests.withBones(hero);
			Battle.BattleFightTests.shotsWithHeroPlaces();
			// battlePrepared is not public, so it is invoked by reflection, as the prepare window
			// would invoke it once the battle is set.
			typeof(GUIBaseBattleMediator).GetMethod("battlePrepared", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
				.Invoke(mediator, new object[0]);

			Assert.True(start.runUntil(() => gui.currentScreen is BattleScreen && BattleController.instance != null && BattleController.instance.isBattleReady, 30));
			BattleCameraShaker shaker = ((BattleScreen) gui.currentScreen).cameraShaker;
			Assert.True(shaker.GetComponent<CameraShaker>().enabled);
			// The shaker's running shake instances. The first one is the battle start's, made from
			// the BattleCameraShaker's settings.
			List<CameraShakeInstance> shakes = field<List<CameraShakeInstance>>(CameraShaker.Instance, "_shakes");
			CameraShakeInstance shake = shakes[0];
			Assert.Equal(field<float>(shaker, "magnitude"), shake.Magnitude);
			Assert.Equal(field<float>(shaker, "roughness"), shake.Roughness);
			Assert.Equal(field<Vector3>(shaker, "positionInfluence"), shake.PositionInfluence);
			Assert.Equal(field<Vector3>(shaker, "rotationInfluence"), shake.RotationInfluence);

			// the start shot's shake once, the critical one not (the start is no critical shot)
			Assert.True(start.runUntil(() => shakes.Count > 1, 20));
			// Exactly two: the battle start's and the start shot's. A third would come from the
			// critical-only event.
			Assert.Equal(2, shakes.Count);
			Assert.Equal(shotShake.magnitude, shakes[1].Magnitude);
			Assert.Equal(shotShake.roughness, shakes[1].Roughness);
		}

		private static CameraShake shakeEvent(Transform shot, bool onlyCrit)
		{
			// The two events get different magnitudes (2.5 and 4) and roughness (3 and 8), so a
			// shake's values tell which event made it.
			CameraShake shake = new GameObject(onlyCrit ? "CritShake" : "Shake").AddComponent<CameraShake>();
			shake.transform.SetParent(shot, false);
			shake.onlyCrit = onlyCrit;
			shake.magnitude = onlyCrit ? 4f : 2.5f;
			shake.roughness = onlyCrit ? 8f : 3f;
			shake.fadeInTime = 1f;
			shake.fadeOutTime = 2f;
			return shake;
		}
	}
}
