/*
 * Creates one notification processor per type in the list below through the game's IoC container,
 * so each constructor gets its dependencies filled in. Results that implement IDisposable are kept
 * so that Dispose can release them later. Init and Dispose share the static instance list.
 */
using System;
using System.Collections.Generic;
using Core;

namespace GameGUI.Notification
{
    public static class GUINotificationProcessorInitialization
    {
        /// <summary>
        /// Processors are constructed in the order of this list.
        /// </summary>
        private static readonly List<Type> ProcessorTypes = new List<Type> {
                typeof(GUINotificationProcessor_Clans),
                typeof(GUINotificationProcessor_Events),
                typeof(GUINotificationProcessor_Heroes),
                typeof(GUINotificationProcessor_Mercs),
	typeof(GUINotificationProcessor_PvP),
                typeof(GUINotificationProcessor_Player),
                typeof(GUINotificationProcessor_Region),
                typeof(GUINotificationProcessor_Ship),
                typeof(GUINotificationProcessor_Subscription),
                typeof(GUINotificationProcessor_Tournaments),
                typeof(GUINotificationProcessor_Quests),
                typeof(GUINotificationProcessor_TreasureHunt),
                typeof(GUINotificationProcessor_NewsFeed),
                typeof(GUINotificationProcessor_EventHeroTask),
        };

        private static readonly List<IDisposable> _instances = new List<IDisposable>();

        public static void Init()
        {
                for (var i = 0; i < ProcessorTypes.Count; i++)
                {
                        // The "as" cast gives null for a result that is not IDisposable, so such
                        // an instance is never stored and never disposed.
                        var inst = IoCUtility.instantiateWithDependencies(TheGame.ioc, ProcessorTypes[i])as IDisposable;
                        if (inst != null)
                        {
                                _instances.Add(inst);
                        }
                }
        }

        /// <summary>
        /// Disposes in construction order, then empties the list so a later Init starts with no
        /// leftovers.
        /// </summary>
        public static void Dispose()
        {
                for (var i = 0; i < _instances.Count; i++)
                {
                        _instances[i].Dispose();
                }
		_instances.Clear ();
        }
    }
}
