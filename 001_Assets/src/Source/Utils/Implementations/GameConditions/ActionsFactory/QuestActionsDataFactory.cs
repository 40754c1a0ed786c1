/*
 * Builds a BaseActionData factory registered by ActionDataAttribute and, for each registered type
 * that carries that attribute, an ActionDescription made from its outputName and tooltip, keyed
 * the same way as the registry.
 */
using System.Collections.Generic;
using System.Reflection;
using Common;

namespace Game.Quest
{
	public class QuestActionsDataFactory :BasicFactory<BaseActionData>
	{
		public Dictionary<string, ActionDescription> actionsDescriptions
		{
			get;
			private set;
		}

		public QuestActionsDataFactory() : base()
		{
			registerTypesByAttribute<Game.Quest.ActionDataAttribute> (typeof(MissionStartedTriggerData));

			actionsDescriptions = new Dictionary<string, ActionDescription>();
			foreach (var type in _registeredTypes)
			{
				var attribute = type.Value.GetCustomAttributes(typeof(ActionDataAttribute), false);
				// Types without a directly declared, non-inherited ActionDataAttribute get no
				// description.
				if (attribute.Length == 0)
					continue;
				var attributeAction = attribute[0] as ActionDataAttribute;
				var description = new ActionDescription(attributeAction.outputName, attributeAction.tooltip);
				actionsDescriptions.Add(type.Key, description);
			}
		}
	}
}
