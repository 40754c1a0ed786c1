/*
 * Covers two separate pieces with no fixture. RequirementsParser.parse turns an [entity, operator,
 * value] list into a Requirement that RequirementsHelper.checkRequirement tests against a value. A
 * directory library is tested against files written to the game's storage, and the finally block
 * puts that storage back.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game.Requirements;
using Game.Tests.Utilities;
using Platform.Storage;
using UnityEngine;
using Xunit;

namespace Game.Tests.Libraries
{
	/// <summary>Requirements parsed from the data's lists, and a directory library with a template it can't read.</summary>
	public class LibraryTests
	{
		[Fact]
		public void a_requirement_list_is_parsed_and_checked_and_a_malformed_one_is_refused()
		{
			// For level >= 5, a value of 7 passes and 4 fails; the flag requirement passes only
			// when tutorial_done is among the flags.
			Requirement level = RequirementsParser.parse(new List<object> { "level", ">=", 5 });
			Requirement flag = RequirementsParser.parse(new List<object> { "flag", "&&", new List<object> { "tutorial_done" } });

			Assert.Equal(Requirement.Entity.level, level.entity);
			Assert.True(RequirementsHelper.checkRequirement(level, 7));
			Assert.False(RequirementsHelper.checkRequirement(level, 4));
			Assert.True(RequirementsHelper.checkRequirement(flag, new List<string> { "intro", "tutorial_done" }));
			Assert.False(RequirementsHelper.checkRequirement(flag, new List<string> { "intro" }));

			// An unknown operator gives null, while an unknown entity throws ArgumentException.
			Assert.Null(RequirementsParser.parse(new List<object> { "level", "~", 5 }));
			Assert.Throws<ArgumentException>(() => RequirementsParser.parse(new List<object> { "no_such_entity", ">=", 5 }));
		}

		[Fact]
		public void a_directory_library_loads_the_templates_it_can_read_and_reports_an_empty_one()
		{
			GameStart.run();
			IWritableStorage storage = TheGame.ioc.getClass<IWritableStorage>();
			// The existing catalogue is kept so the finally block can restore it.
			string catalogue = storage.fileExists("missions.json") ? storage.readText("missions.json") : null;
			List<string> errors = new List<string>();
			// Collects logged errors, since the library reports an unreadable template by logging
			// rather than throwing.
			Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
			try
			{
				// The catalogue points the library at a directory holding one readable template
				// and one empty file.
				storage.writeText("missions.json", "{\"dir\": \"missions_test\"}");
				storage.writeText("missions_test/isle.json", "{\"id\": \"isle\", \"type\": \"encounter\", \"level\": 3}");
				storage.writeText("missions_test/broken.json", "");
				ISimpleLibrary<GOMissionTemplate> missions = TheGame.ioc.getClass<ISimpleLibrary<GOMissionTemplate>>();

				missions.update();

				// update loads only the readable template and logs an error naming the empty file.
				Assert.Equal(new List<string> { "isle" }, missions.keys);
				Assert.Equal(3, missions.itemById("isle").level);
				Assert.Contains(errors, error => error.Contains("missions_test/broken.json"));
			}
			finally
			{
				// Removes the test's files and restores the catalogue, or removes it if there was
				// none, so other tests see storage as it was.
				storage.removeFile("missions_test/isle.json");
				storage.removeFile("missions_test/broken.json");
				if (catalogue != null)
					storage.writeText("missions.json", catalogue);
				else
					storage.removeFile("missions.json");
			}
		}

	}
}
