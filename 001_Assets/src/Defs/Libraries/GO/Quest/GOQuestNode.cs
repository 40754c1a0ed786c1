/*
 * One quest node: requirements, goals, and init and exit actions grouped by type name, which
 * QuestLibrary fills as client and server.
 */
using System.Collections.Generic;
using Game.Requirements;

namespace Game.Quest
{
	public class GOQuestPhase
	{
		public bool blockInput = false;
		public List<Requirement> reqs = new List<Requirement>();
		public List<Requirement> goals = new List<Requirement>();
		public Dictionary<string, List<GOQuestActionData>> init = new Dictionary<string, List<GOQuestActionData>>();
		public Dictionary<string, List<GOQuestActionData>> exit = new Dictionary<string, List<GOQuestActionData>>();
	}
}
