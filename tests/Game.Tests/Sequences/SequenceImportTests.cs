/*
 * Starts the engine on the game's assembly, builds a SequenceImporter with dependencies from the
 * game's container and loads every indexed sequence. Exactly one must have the Start category,
 * named start, with an attacker hero and at least one shot.
 */
using System.Linq;
using Core;
using Game.Sequences;
using UnityEngine;
using Xunit;

namespace Game.Tests.Sequences
{
	/// <summary>Battle sequences imported from the graph documents listed in BattleScenes/Sequences/index.</summary>
	public class SequenceImportTests
	{
		[Fact]
		public void the_importer_builds_the_sequences_of_the_indexed_documents_with_their_heroes_and_shots()
		{
			Engine.start(typeof(TheGame).Assembly);
			ISequenceImporter importer = IoCUtility.instantiateWithDependencies<SequenceImporter>(TheGame.ioc);

			CutsceneSequence start = importer.loadSequences().Single(sequence => sequence.category == CutsceneSequenceCategory.Start);

			Assert.Equal("start", start.name);
			Assert.Contains(start.heroes, hero => hero.internalHeroName == "attacker");
			Assert.NotEmpty(start.shots);
		}
	}
}
