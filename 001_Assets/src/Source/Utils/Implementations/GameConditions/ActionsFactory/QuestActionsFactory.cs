/*
 * Creates BaseAction instances by registered name, filling each constructor parameter from
 * TheGame.ioc by its type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common;

namespace Game.Quest
{
	public class QuestActionsFactory : BasicFactory<BaseAction>
	{
		public QuestActionsFactory() : base()
		{
			registerTypesByAttribute<Game.Quest.ActionAttribute> (typeof(MissionStartedTrigger));
		}

		public override BaseAction create (string typeName)
		{
			// Unknown names yield null instead of throwing.
			if (!_registeredTypes.ContainsKey(typeName))
				return null;
			var type = _registeredTypes[typeName];
			// Only the first public constructor is used; for CounterTrigger that means looking up
			// ILog, IEventDispatcher and IPlayerState in that order.
			var constructor = type.GetConstructors()[0];
			var parameters = constructor.GetParameters();
			var typesForBind = new List<object>();
			for (int i = 0; i < parameters.Length; i++)
				typesForBind.Add(TheGame.ioc.getClass(parameters[i].ParameterType, false));

			var obj = Activator.CreateInstance(type, typesForBind.ToArray());

			return obj as BaseAction;
		}
	}
}
