/*
 * Contract for sending a server message whose reward is held back instead of accrued at once. The
 * callback gets a RecompenseHandle, events report level-ups, experience, wealth and region
 * completion, and the collections hold pending level-up, booster and region-completion handlers.
 */
using System;
using Game.Auxiliary;
using System.Collections.Generic;
using Data.Server;
using Data.GameObjects;
using GameGUI;
using GameGUI.Screens;

namespace Server.Auxiliary
{
    /// <summary>
    /// Отложенное зачисление наград из ответов сервера (пока их не показали игроку).
    /// </summary>
    public interface IRecompenseAccruer
    {
        event Action onLevelUp;
        event Action<long, long> onExperienceChanged;
        event Action<PlayerWealth, PlayerWealth> onRecompenseChanged;
        event Action onRegionCompleted;

        RecompenseHelper totalPending { get; }
        Queue<LevelUpHandle> levelUpHandlers { get; }
        List<BoosterWrapper> boosterHandlers { get; }
        Queue<Game.Quest.QuestWrapper> regionCompletionHandlers { get; }

        void sendWithDeferredAccrue(SMBase message, Action<RecompenseHandle> onDone, Action<string> onError = null, bool filterResponse = true);
        /// <summary>
        /// Same as the overload above, but onDone also gets the raw response dictionary, and
        /// onError has no default.
        /// </summary>
        void sendWithDeferredAccrue(SMBase message, Action<Dictionary<string, object>, RecompenseHandle> onDone, Action<string> onError, bool filterResponse = true);
    }
}
