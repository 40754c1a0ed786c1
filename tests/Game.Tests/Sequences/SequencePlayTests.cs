/*
 * Plays one battle sequence from start to end in a started game and checks what its timeline items
 * do. The test picks the only imported sequence that is both a Hit action and in the Action
 * category. It then adds a subtitles item, a letterbox item and a sail-hiding item to that
 * sequence's shot prefab. Next it checks, on a separate loader, that a two-shot sequence reports
 * loading once. Finally a stage with a CutscenePlayer and a SequenceLoader plays the sequence
 * through SequenceController, and the frame loop runs until each effect appears and the sequence
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using CinemaDirector;
using Core;
using Game.Sequences;
using GameGUI;
using UnityEngine;
using Game.Tests.Utilities;
using Xunit;

namespace Game.Tests.Sequences
{
	/// <summary>SequenceController plays a battle sequence's shots (SequenceLoader loads them) through the CutscenePlayer; their timeline items run.</summary>
	public class SequencePlayTests
	{
		[Fact]
		public void the_controller_plays_the_shot_of_a_battle_sequence_and_its_subtitles_letterbox_and_enabled_items_run()
		{
			using ServerStart start = new ServerStart();
			Assert.True(start.toFirstRegion());
			ILog log = TheGame.ioc.getClass<ILog>();
			ISequenceImporter importer = IoCUtility.instantiateWithDependencies<SequenceImporter>(TheGame.ioc);
			// Single() throws unless exactly one sequence matches both the Hit action and the
			// Action category.
			CutsceneSequence hit = new SequenceManager(log, importer.loadSequences()).selectSequences(new SequenceQuery
			{
				actions = new List<SequenceType> { SequenceType.Hit },
				categories = new List<CutsceneSequenceCategory> { CutsceneSequenceCategory.Action },
			}).Single();
			// the shot's prefab as the game ships it (no prefabs here): a battle cutscene with the attacker's place on its
			// animation track and a subtitles item at 0.5 s
			GameObject shot = Resources.Load<GameObject>("BattleScenes/Shots/" + hit.shots[0].shotPath);
			// A 2 s shot outlasts every added item, since the subtitles end at 0.5 + 1 = 1.5 s.
			shot.GetComponent<BattleCutscene>().Duration = 2f;
			GameObject track = new GameObject("AnimationTrack");
			track.transform.SetParent(shot.transform);
			new GameObject("attacker").transform.SetParent(track.transform);
			ShowSubtitles subtitles = new GameObject("subtitles", typeof(ShowSubtitles)).GetComponent<ShowSubtitles>();
			subtitles.transform.SetParent(shot.transform);
			(subtitles.localKey, subtitles.Firetime, subtitles.Duration) = ("battle/hit_subtitle", 0.5f, 1f);
			// the letterbox comes in over the first second, the shot's sail is hidden at 1 s
			Letterbox letterbox = new GameObject("letterbox", typeof(Letterbox)).GetComponent<Letterbox>();
			letterbox.transform.SetParent(shot.transform);
			(letterbox.showLetterbox, letterbox.Firetime, letterbox.Duration) = (true, 0f, 1f);
			new GameObject("sail").transform.SetParent(shot.transform);
			ChangeEnabled hideSail = new GameObject("hide_sail", typeof(ChangeEnabled)).GetComponent<ChangeEnabled>();
			hideSail.transform.SetParent(shot.transform);
			(hideSail.gameObjectName, hideSail.isEnabled, hideSail.Firetime) = ("sail", false, 1f);

			// a sequence of two shots is said to be loaded once, when both are
			SequenceLoader loader = new GameObject("loader", typeof(SequenceLoader)).GetComponent<SequenceLoader>();
			List<int> loadedWhen = new List<int>();
			// The handler records how many shots are loaded at each completion, so the expected
			// [2] means one call, made after both shots were in.
			loader.onLoadComplete += () => loadedWhen.Add(loader.getLoadedShots().Length);
			loader.loadSequence(new CutsceneSequence { shots = { hit.shots[0], new SequenceShot { shotPath = hit.shots[0].shotPath + "_end" } } });
			Assert.Equal(new[] { 2 }, loadedWhen);
			Object.DestroyImmediate(loader.gameObject);

			GameObject stage = new GameObject("stage", typeof(CutscenePlayer), typeof(SequenceLoader));
			stage.GetComponent<CutscenePlayer>().cameraPrefab = new GameObject("camera", typeof(Camera));
			SequenceController controller = new SequenceController(log, stage.GetComponent<SequenceLoader>(), new RandomWithChance(1));
			controller.init(true);
			bool ended = false;
			controller.onSequenceEnd += () => ended = true;
			// The sequence goes into the same SequenceLoader the controller was built with, and it
			// is loaded before it is played.
			stage.GetComponent<SequenceLoader>().loadSequence(hit);
			controller.playSequence(hit);

			Assert.Equal(hit.shots[0].shotPath, controller.getCurrentCutscenePath());
			// Each wait gives runUntil a predicate and a bound, and later events get larger
			// bounds. The assert fails if the predicate never holds within the bound.
			Assert.True(Engine.runUntil(() => Object.FindObjectOfType<Subtitles>() != null, 30));
			Assert.Equal("battle/hit_subtitle", Object.FindObjectOfType<Subtitles>().textGO.text);
			IGameEffects effects = TheGame.ioc.getClass<IGameEffects>();
			Assert.True(Engine.runUntil(() => effects.letterboxed, 30));
			// Resources.FindObjectsOfTypeAll also returns inactive objects, which FindObjectOfType
			// skips, so it can find the hidden sail.
			Assert.True(Engine.runUntil(() => Resources.FindObjectsOfTypeAll<Transform>().Any(t => t.name == "sail" && !t.gameObject.activeSelf), 60));
			Assert.True(Engine.runUntil(() => ended, 120));
			// The letterbox stays fully shown after the sequence ends, with its value exactly 1.
			Assert.Equal(1f, Game.SceneObjects.SceneObjectInstance<GUICanvasGlobalContainer>.instance.letterBox.value);
		}
	}
}
