/*
 * Declares the hero tasks server model. start, claim and skip each act on a task given by a
 * string. tasks exposes the HeroTaskWrapper list, and onHeroTasksChanged announces changes.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Auxiliary;

namespace GameGUI.Windows.HeroTask
{
    public interface  IHeroTasksModel : IServerModel
    {
        event Action onHeroTasksChanged;
        List<HeroTaskWrapper> tasks { get; }
        void start(string id, List<string> team);
        void claim(string id, Action<RecompenseHelper> onDone);
        void skip(string id);
        void cleanOldTasks();
    }
}
