/*
 * Queries SequenceManager over the sequences the importer loads from the indexed documents, and
 * imports one hand-written graph document. sequences() starts the engine, builds the importer from
 * the game's container and wraps its result with the container's log. selectSequences then filters
 * by hero queries, actions and categories, and the checks pin which names come back.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Game.Sequences;
using GraphEditor;
using GraphEditor.Auxiliary;
using UnityEngine;
using Xunit;

namespace Game.Tests.Sequences
{
	/// <summary>The battle asks SequenceManager for the sequences of an action and its heroes; graph documents with nodes the game does not know.</summary>
	public class SequenceQueryTests
	{
		/// <summary>
		/// Starts the engine and imports afresh on each call, so every test gets its own manager.
		/// </summary>
		private static SequenceManager sequences()
		{
			Engine.start(typeof(TheGame).Assembly);
			ISequenceImporter importer = IoCUtility.instantiateWithDependencies<SequenceImporter>(TheGame.ioc);
			return new SequenceManager(TheGame.ioc.getClass<ILog>(), importer.loadSequences());
		}

		[Fact]
		public void the_battle_gets_the_sequences_of_its_action_category_and_heroes()
		{
			SequenceManager manager = sequences();
			List<HeroQuery> swordsman = new List<HeroQuery> { new HeroQuery { heroRole = HeroRole.Attacker, heroType = HeroType.Swordsman } };

			List<CutsceneSequence> hit = manager.selectSequences(new SequenceQuery
			{
				heroes = swordsman,
				actions = new List<SequenceType> { SequenceType.Hit },
				categories = new List<CutsceneSequenceCategory> { CutsceneSequenceCategory.Action },
			});
			// No actions are given here. The two loop categories are expected to return
			// end_win_loop then end_loss_loop, in that order.
			List<CutsceneSequence> deadLoop = manager.selectSequences(new SequenceQuery
			{
				heroes = new List<HeroQuery> { new HeroQuery { heroRole = HeroRole.Dead } },
				categories = new List<CutsceneSequenceCategory> { CutsceneSequenceCategory.EndWinLoop, CutsceneSequenceCategory.EndLossLoop },
			});

			Assert.Equal(new[] { "hit" }, hit.Select(sequence => sequence.name));
			Assert.Equal("common/hit", hit[0].shots.Single().shotPath);
			Assert.Equal(new[] { "end_win_loop", "end_loss_loop" }, deadLoop.Select(sequence => sequence.name));
		}

		[Fact]
		public void a_sequence_is_not_picked_for_more_heroes_than_it_has_or_a_hero_of_another_role()
		{
			SequenceManager manager = sequences();
			HeroQuery attacker = new HeroQuery { heroRole = HeroRole.Attacker, heroType = HeroType.Swordsman };

			// The start sequence has an attacker hero, yet asking for two attackers returns
			// nothing: a query may not name more heroes than a sequence has.
			Assert.Empty(manager.selectSequences(new SequenceQuery
			{
				heroes = new List<HeroQuery> { attacker, attacker },
				categories = new List<CutsceneSequenceCategory> { CutsceneSequenceCategory.Start },
			}));
			// A Defender query also gets nothing from the Start category.
			Assert.Empty(manager.selectSequences(new SequenceQuery
			{
				heroes = new List<HeroQuery> { new HeroQuery { heroRole = HeroRole.Defender } },
				categories = new List<CutsceneSequenceCategory> { CutsceneSequenceCategory.Start },
			}));
		}

		[Fact]
		public void a_document_node_of_an_unknown_type_is_skipped_and_the_other_nodes_keep_their_links()
		{
			Engine.start(typeof(TheGame).Assembly);
			SequenceImporter importer = IoCUtility.instantiateWithDependencies<SequenceImporter>(TheGame.ioc);
			// Node 1 has a type the node factory does not know. The links name nodes 0 and 2 by
			// index, so the shot stays linked only if those indexes are not shifted.
			const string document = @"{""documentType"": ""cutsceneSequence"", ""documentName"": ""odd"", ""nodes"": [
				{""nodeType"": ""Sequence"", ""name"": ""odd"", ""sequence"": {""sequenceType"": ""Hit"", ""category"": ""Action"", ""heroes"": []}},
				{""nodeType"": ""kraken_attack"", ""name"": ""tentacles""},
				{""nodeType"": ""cutscene"", ""name"": ""odd_shot"", ""shot"": {""shotPath"": ""common/odd"", ""heroes"": []}}],
				""links"": [{""nodeIndex"": 0, ""socket"": ""shots""}, {""nodeIndex"": 2, ""socket"": ""in""}]}";

			NodeSequenceModel model = new NodeEditorModelFile("odd.json", new NodeFactory()).loadFromString(document);
			CutsceneSequence sequence = importer.getSequences(model).Single();

			// The model still counts three nodes, and the importer yields one sequence whose
			// single shot is common/odd from node 2.
			Assert.Equal(3, model.nodes.Count);
			Assert.Equal("odd", sequence.name);
			Assert.Equal("common/odd", sequence.shots.Single().shotPath);
		}
	}
}
