/*
 * Loads quest templates from JSON files in writable storage and serves lookups over them. update
 * reads the catalogue file, then parses every file in its directory into a QuestTemplate. It
 * passes each raw dictionary to parseActions so that requirements, goals and node actions are
 * built by their own parsers after the generic object mapping. update must run before any lookup,
 * since _quests and keys stay null until then.
 */
using System.Collections.Generic;
using System.IO;
using Common;
using Core;
using Game.Auxiliary;
using Game.Requirements;

namespace Game.Quest
{
	public class QuestLibrary : IQuestLibrary
	{
		private const string LogTag = "QuestLibrary";
		private const string QuestFileName = "quests.json";

		private ILog _log;
		private IWritableStorage _storage;
		private IJsonToDictionary _jsonToDict;
		private QuestActionsDataFactory _actionsDataFactory;
		private ActionsDataConvertHelper _actionsDataConverter;
		private Dictionary<string, QuestTemplate> _quests;

		public int resetCost { get; private set; }

		/// <summary>
		/// Path of the file being parsed, handed to the action converter so its messages can name
		/// the file; null outside update.
		/// </summary>
		private string _parsingQuestFile;

		public QuestLibrary(ILog log, IWritableStorage storage, IJsonToDictionary jsonToDict)
		{
			_log = log;
			_storage = storage;
			_jsonToDict = jsonToDict;
		}
		
		/// <summary>
		/// Returns without touching any state if either helper is null. Otherwise it rebuilds
		/// _quests and keys from scratch, so a repeat call drops templates whose files are gone.
		/// </summary>
		private void update(QuestActionsDataFactory actionsDataFactory, ActionsDataConvertHelper actionsDataConverter)
		{
			if(actionsDataFactory == null || actionsDataConverter == null)
				return;

			_actionsDataConverter = actionsDataConverter;
			_actionsDataFactory = actionsDataFactory;

			QuestCatalogue catalogue = readFile<QuestCatalogue>(QuestFileName);

			// Each quest need to be read apart from each other
			string filesPath = Path.Combine(_storage.writablePath, catalogue.dir);
			string[] files = Directory.GetFiles(filesPath);

			_quests = new Dictionary<string, QuestTemplate>();
			keys = new List<string>();

			foreach(var file in files)
			{
				string fileName = Path.Combine(catalogue.dir, Path.GetFileName(file));
				_parsingQuestFile = fileName;

				QuestTemplate quest = readFile<QuestTemplate>(fileName, parseActions);

				// A file that is empty or fails to parse is logged and skipped, so keys lists only
				// templates that loaded.
				if(quest == null)
				{
					_log.LogErrorFormat(LogTag, "Can't read quest from file {0}", fileName);
					continue;
				}
				// The key comes from the file name, not the template's id field. Two files that
				// differ only in extension collide, and Add throws.
				string questId = Path.GetFileNameWithoutExtension(file);
				_quests.Add(questId, quest);
				keys.Add(questId);
			}
			_parsingQuestFile = null;

			// resetCost keeps its previous value, 0 at first, when the catalogue has no refresh
			// price.
			if(catalogue != null && catalogue.daily_refresh_price != null)
			{
				resetCost = catalogue.daily_refresh_price.premium;
			}
		}

		/// <summary>
		/// An empty or null id logs and returns null. An id not in _quests throws
		/// KeyNotFoundException, whereas getQuest logs and returns null.
		/// </summary>
		public QuestTemplate itemById(string id)
		{
			if(string.IsNullOrEmpty(id))
			{
				_log.LogError(LogTag, "trying to get empty id");
				return null;
			}
			return _quests[id];
		}

		public void update()
		{
			update(new QuestActionsDataFactory(), new ActionsDataConvertHelper());
		}
		
		public QuestTemplate find(System.Predicate<QuestTemplate> predicate, out string key)
		{
			key = null;
			foreach(var pair in _quests)
			{
				if(predicate(pair.Value))
				{
					key = pair.Key;
					return pair.Value;
				}
			}
			return null;
		}
			
		public List<string> keys { get; private set; }

		/// <summary>
		/// Reads text from storage, maps the parsed dictionary onto a new T, then lets additional
		/// adjust the result from the same dictionary. Empty text and any exception, including one
		/// from additional, are logged and give null.
		/// </summary>
		private T readFile<T>(string fileName, System.Action<Dictionary<string, object>, T> additional = null) where T : class, new()
		{
			string text = _storage.readText(fileName);

			if(string.IsNullOrEmpty(text))
			{
				_log.LogErrorFormat(LogTag, "Can't read data from file {0}", fileName);
				return null;
			}

			T result;

			try
			{
				var dict = _jsonToDict.parse(text);

				result = MergeObjectUtility.asObject<T>(dict);

				if(additional != null)
				{
					additional(dict, result);
				}
			}
			catch(System.Exception exception)
			{
				_log.LogError(LogTag, string.Format("{0}\n{1}", exception.Message, exception.StackTrace));

				result = null;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the fields the generic mapping can't handle. Top-level reqs are parsed first
		/// and replace the list; then periodic quests get an extra start_time More requirement
		/// appended, and reversing these steps would discard it. Example: start ["Monday"] with
		/// duration 5 adds a requirement with items ["Monday"] and value 5.
		/// </summary>
		private void parseActions(Dictionary<string, object> dict, QuestTemplate quest)
		{
			if(dict.ContainsKey("reqs"))
			{
				var reqOr = dict["reqs"] as List<object>;
				var list = new List<List<object>>();
				for(var i = 0; i < reqOr.Count; i++) list.Add(reqOr[i] as List<object>);
				quest.reqs = RequirementsParser.parseList(list);
			}

			if(quest.start != null && quest.start.Count > 0)
			{
				var quest_is_active = new Requirement()
				{
					entity = Requirement.Entity.start_time,
					token = Requirement.Token.More,
					items = new List<string>(),
					value = quest.duration,
				};
				for(var i = 0; i < quest.start.Count; i++)
					quest_is_active.items.Add(quest.start[i]);
				quest.reqs.Add(quest_is_active);
			}

			// Each node object already exists from the mapping. Its raw entry is found by the same
			// key under dict["nodes"], and reqs, goals, init and exit are filled only when present
			// there.
			foreach(var node in quest.nodes)
			{
				var phasesRaw = dict["nodes"] as Dictionary<string, object>;
				var phaseRaw = phasesRaw[node.Key] as Dictionary<string, object>;
				if(phaseRaw.ContainsKey("reqs"))
				{
					var reqOr = phaseRaw["reqs"] as List<object>;
					var list = new List<List<object>>();
					for(var i = 0; i < reqOr.Count; i++) list.Add(reqOr[i] as List<object>);
					node.Value.reqs = RequirementsParser.parseList(list);
				}
				if(phaseRaw.ContainsKey("goals"))
				{
					var goalsOr = phaseRaw["goals"] as List<object>;
					var list = new List<List<object>>();
					for(var i = 0; i < goalsOr.Count; i++) list.Add(goalsOr[i] as List<object>);
					node.Value.goals = RequirementsParser.parseList(list);
				}
				if(phaseRaw.ContainsKey("init"))
				{
					var actions = phaseRaw["init"] as Dictionary<string, object>;
					parseActions(actions, node.Value.init, QuestActionType.client.ToString(), quest.id, node.Key);
					parseActions(actions, node.Value.init, QuestActionType.server.ToString(), quest.id, node.Key);
				}
				if(phaseRaw.ContainsKey("exit"))
				{
					var actions = phaseRaw["exit"] as Dictionary<string, object>;
					parseActions(actions, node.Value.exit, QuestActionType.client.ToString(), quest.id, node.Key);
					parseActions(actions, node.Value.exit, QuestActionType.server.ToString(), quest.id, node.Key);
				}
			}
		}

		/// <summary>
		/// Fills actions[actionsType] from the raw list, where each element is a dictionary mapping
		/// action names to their data. Returns early when the raw dictionary or its entry for this
		/// type is missing or null. Unknown action names are logged and skipped.
		/// </summary>
		private void parseActions(Dictionary<string, object> actionsRaw, Dictionary<string, List<GOQuestActionData>> actions, string actionsType, string questId, string nodeId)
		{
			if(actionsRaw == null || !actionsRaw.ContainsKey(actionsType) || actionsRaw[actionsType] == null)
				return;

			actions = actions ?? new Dictionary<string, List<GOQuestActionData>>();

			if(!actions.ContainsKey(actionsType))
				actions.Add(actionsType, new List<GOQuestActionData>());

			var actionsList = actionsRaw[actionsType] as List<object>;
			// Clears what the generic mapping may have put here, so the list holds only
			// factory-built entries.
			actions[actionsType].Clear();

			for(var i = 0; i < actionsList.Count; i++)
			{
				var actionDict = actionsList[i] as Dictionary<string, object>;
				foreach(var pair in actionDict)
				{
					string actionDataName = pair.Key;
					BaseActionData actionData = _actionsDataFactory.create(actionDataName);

					if(actionData != null)
					{
						_actionsDataConverter.parse(actionData, pair.Value, _parsingQuestFile);
						// The id uses the element's position: quest "q1", node "start", element 2
						// gives "q1_start_2", and all actions in one element share it.
						actions[actionsType].Add(new GOQuestActionData()
						{
							actionId = string.Format("{0}_{1}_{2}", questId, nodeId, i),
							actionDataName = actionDataName,
							actionData = actionData,
						});
					}
					else
					{
						_log.LogErrorFormat(LogTag, "Action of type {0} not found!", actionDataName);
					}
				}
			}
		}

		#region IQuestLibrary implementation

		public List<QuestTemplate> getAllQuests()
		{
			return getQuests((quest) => {
				return true;
			});
		}

		public List<QuestTemplate> getQuests(System.Predicate<QuestTemplate> predicate)
		{
			var ids = new List<QuestTemplate>();
			foreach(var pair in _quests)
			{
				if(predicate(pair.Value))
				{
					ids.Add(pair.Value);
				}
			}
			return ids;
		}

		public QuestTemplate getQuest(string questName)
		{
			if(!_quests.ContainsKey(questName))
			{
				_log.LogErrorFormat(LogTag, "Quest with id {0} not found! But dont worry.", questName);
				return null;
			}
			return _quests[questName];
		}

		public bool containQuest(string questName)
		{
			if(string.IsNullOrEmpty(questName))
				return false;

			return _quests.ContainsKey(questName);
		}

		/// <summary>
		/// Walks templates in keys order and stops at the first one where QuestHelper.findAction
		/// finds a flag-change action that deactivates lockingFlag. The result is whatever the last
		/// findAction call wrote to reqs.
		/// </summary>
		public System.Collections.Generic.List<Requirement> requirements(GlobalFlags lockingFlag)
		{
			var flagName = lockingFlag.ToString();
			List<Requirement> reqs = null;

			for(int i = 0; i < keys.Count; ++i)
			{
				var quest = itemById(keys[i]);
				var flagChange = QuestHelper.findAction(quest,
					(FlagChangeActionData data) => {
					return !data.activate && data.id == flagName;
				}, out reqs);
				if(flagChange != null)
				{
					break;
				}
			}

			return reqs;
		}

		#endregion
	}
}
