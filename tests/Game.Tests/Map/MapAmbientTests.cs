using System;
using System.Linq;
using Game.Mission;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Map
{
	/// <summary>What moves on the region's map: its daily ships (the ship pool, the factory, the ships' AI), the map camera under the player's fingers, and the tap blocked by the interact checker</summary>
	public class MapAmbientTests : IClassFixture<RegionMapFixture>
	{
		/// <summary>
		/// The pool's object name, also the id of the ships' mission.
		/// </summary>
		public const string DailyShips = "daily_ship@sc_region_1";
		/// <summary>
		/// As checked below, each is the side of a square about the origin: the AI's points lie
		/// between the two, so 50 to 150 from it on the farther axis.
		/// </summary>
		private const float MinRadius = 100f, Radius = 300f;

		private readonly RegionMapFixture _map;

		public MapAmbientTests(RegionMapFixture map)
		{
			_map = map;
			_map.closeWindows();
			// Entered once for the class: the pool is kept across scenes, so later tests find it.
			if (GameObject.Find(DailyShips) == null)
				enterWithShips();
		}

		// The region's ships as its scene holds them: the daily ships' pool (its points, the ship's control prefab, the ship prefab's
		// name for the factory, the region's plane) and the ships' AI that sails what the pool gets; then the player comes into the
		// region from the global map (the stats panel's way back, the region's tap and its window's button), so that its presenter fills the pool.
		private void enterWithShips()
		{
			IGUIManager gui = _map.get<IGUIManager>();
			gui.openScreen("GlobalMapScreen", string.Empty, false);
			Assert.True(_map.start.runUntil(() => gui.currentScreen != null && gui.currentScreen.name == "GlobalMapScreen" && gui.currentScreen.isReady));

			GameObject pool = new GameObject(DailyShips);
			ShipPool ships = pool.AddComponent<ShipPool>();
			ships.sceneObject = Resources.Load<SceneObject>("Map/daily_ship_control");
			ships.shipName = "daily_ship";
			ships.regionPlane = new GameObject("RegionPlane").transform;
			ships.regionPlane.localScale = new Vector3(400f, 1f, 400f);
			foreach (float x in new[] { -180f, 180f })
			{
				Transform point = new GameObject("point_" + x).transform;
				point.SetParent(pool.transform);
				point.position = new Vector3(x, 0f, 0f);
			}
			GameObject ai = new GameObject("ShipsAIController");
			// Kept inactive while its fields are set: a component added to an inactive object gets
			// no Awake or OnEnable until the object is activated.
			ai.SetActive(false);
			ShipsAIController controller = ai.AddComponent<ShipsAIController>();
			controller.pools = new ObjectsPool[] { ships };
			controller.minRadius = MinRadius;
			// Paired by index with shipsCountInRadius: one ship within the one radius.
			controller.radius = new[] { Radius };
			controller.shipsCountInRadius = new[] { 1 };
			controller.border = new GameObject("RegionBorder").transform;
			controller.border.localScale = new Vector3(600f, 1f, 600f);
			controller.removedShips = new GameObject("RemovedShips").transform;
			foreach (GameObject sceneObject in new[] { pool, ai, ships.regionPlane.gameObject, controller.border.gameObject, controller.removedShips.gameObject })
				UnityEngine.Object.DontDestroyOnLoad(sceneObject);
			ai.SetActive(true);

			// Entered after the pool is in place, so the region's presenter fills it.
			Assert.True(_map.tap("region_1"));
			RegionInfoWindow window = null;
			Assert.True(_map.start.runUntil(() => (window = _map.window<RegionInfoWindow>()) != null, 5));
			field<UnityEngine.UI.Button>(window, "_okButton").onClick.Invoke();
			Assert.True(_map.start.runUntil(() => gui.currentScreen != null && gui.currentScreen.name == ServerStart.FirstRegion && gui.currentScreen.isReady && !(gui.currentWindow is RegionInfoWindow)));
			_map.closeWindows();
		}

		private static SceneObject dailyShip()
		{
			// Null while the pool has no such ship; two of them would throw.
			return GameObject.Find(DailyShips).GetComponentsInChildren<SceneObject>().SingleOrDefault(x => x.name == "daily_ship_1");
		}

		[Fact]
		public void the_regions_daily_ship_is_made_by_the_ship_factory_and_sailed_by_the_ai_to_a_point_within_its_radius_and_sent_home_once_beaten()
		{
			SceneObject ship = dailyShip();
			Assert.NotNull(ship);
			Assert.Contains("daily_ship_1", RegionMapTests.labels<Game.MapObjects.Labels.Ship>());

			// the factory's ship: the pool's ship prefab beside its control, floating where the control is, moved by the AI
			ShipAI ai = ship.GetComponent<ShipAI>();
			Assert.NotNull(ai.shipMovement);
			// Unity names an instantiated copy after its prefab with "(Clone)".
			Assert.Equal("daily_ship(Clone)", ai.shipMovement.name);
			Assert.Same(ship.transform.parent, ai.shipMovement.transform.parent);
			Assert.Same(ai.shipMovement.GetComponent<GameGraphics.Buoyancy>(), ship.GetComponent<ShipAgent>().Buoyancy);
			// its place kept for the next visit of the region
			DailyShipBattleData saved = Assert.IsType<DailyShipBattleData>(_map.get<IPoolObjectsSaver>().getObjectData(ServerStart.FirstRegion, "daily_ship_1"));
			Assert.Equal(ship.transform.parent.name, saved.parentName);

			// the AI: a new point between the inner square and that of its radius
			Assert.True(_map.start.runUntil(() => ai.navMeshAgent.hasPath, 5));
			Vector3 to = ai.getDestination();
			// The larger of |x| and |z| is the distance in squares about the origin: 50 to 150
			// here.
			Assert.InRange(Math.Max(Math.Abs(to.x), Math.Abs(to.z)), MinRadius / 2, Radius / 2);

			// beaten, it leaves the pool (its point freed) for the pool's nearest point
			Transform point = ship.transform.parent;
			_map.get<IGameModel>().getMissionModel(DailyShips).missionAction("daily_ship_1", "win");
			// A parent of null means the ship has left its pool point.
			Assert.True(_map.start.runUntil(() => ship.transform.parent == null, 10));
			Assert.Equal(0, point.childCount);
			Transform home = GameObject.Find(DailyShips).GetComponent<ShipPool>().points.OrderBy(x => Vector3.Distance(x.position, ship.transform.position)).First();
			Assert.Equal(home.position, ship.GetComponent<ShipAgent>().currentDestination);
			Assert.DoesNotContain("daily_ship_1", RegionMapTests.labels<Game.MapObjects.Labels.Ship>());
		}

		[Fact]
		public void dragging_over_a_map_object_moves_the_region_camera_and_spreading_two_fingers_zooms_it_in()
		{
			PlaneCameraController camera = UnityEngine.Object.FindObjectOfType<PlaneCameraController>();
			Assert.Same(camera.InputHandler, Game.SceneObjects.MapInput.instance);
			// the camera as the player left the region, kept by its presenter for this visit (not an empty one, whose field of view is 0)
			Assert.True(camera.TargetCamera.fieldOfView > 0f);
			// a map object hands the fingers to the map's input, as the game's scene objects do
			SceneObject tortuga = GameObject.Find("tortuga_1").GetComponent<SceneObject>();
			// Integer division: a width of 1023 gives 511.
			Vector2 center = new Vector2(Screen.width / 2, Screen.height / 2);
			Vector3 before = camera.LookAtTarget.position;

			PointerEventData finger = new PointerEventData(EventSystem.current) { pointerId = 0, position = center };
			tortuga.OnPointerDown(finger);
			tortuga.OnBeginDrag(finger);
			finger.delta = new Vector2(600f, 0f);
			finger.position = center + finger.delta;
			tortuga.OnDrag(finger);
			// One frame for the camera to follow the drag.
			Engine.frame();
			tortuga.OnEndDrag(finger);
			tortuga.OnPointerUp(finger);

			// the point under the finger stays under it: the view goes the other way
			Assert.True(camera.LookAtTarget.position.x < before.x - 1f);
			Assert.Equal(before.z, camera.LookAtTarget.position.z, 2);

			float fov = camera.TargetCamera.fieldOfView;
			// The two fingers start 100 apart and end 300 apart.
			PointerEventData left = new PointerEventData(EventSystem.current) { pointerId = 0, position = center - new Vector2(50f, 0f) };
			PointerEventData right = new PointerEventData(EventSystem.current) { pointerId = 1, position = center + new Vector2(50f, 0f) };
			tortuga.OnPointerDown(left);
			tortuga.OnPointerDown(right);
			left.position -= new Vector2(100f, 0f);
			right.position += new Vector2(100f, 0f);
			tortuga.OnDrag(left);
			tortuga.OnDrag(right);
			Engine.frame();
			tortuga.OnPointerUp(left);
			tortuga.OnPointerUp(right);

			// A narrower field of view is the zoom in.
			Assert.True(camera.TargetCamera.fieldOfView < fov);
		}

		[Fact]
		public void a_tap_on_an_object_the_interact_checker_blocks_is_refused_until_the_block_is_lifted()
		{
			IInteractChecker checker = _map.get<IInteractChecker>();
			string checkedName = null;
			checker.notifyInteractionCheck += name => checkedName = name;
			// Lifted in finally, so other tests on the shared map are not left blocked.
			checker.addBlock("chest_2");
			try
			{
				Assert.False(_map.tap("chest_2"));
				Assert.Equal("chest_2", checkedName);
				Assert.Null(_map.get<IRegionObjectsInteractor>().currentInteraction);
				// Over its limit of 2 the episode never finishes while blocked.
				Assert.False(_map.start.runUntil(() => _map.get<IPlayerState>().state.missions.active["treasure@sc_region_1"].finished_episodes.Contains("chest_2"), 2));
			}
			finally
			{
				checker.removeBlock("chest_2");
			}
			Assert.True(_map.tap("chest_2"));
			Assert.True(_map.start.runUntil(() => _map.get<IPlayerState>().state.missions.active["treasure@sc_region_1"].finished_episodes.Contains("chest_2")));
		}
	}
}
