/*
 * Bundles a task's id, its server data and the resolved heroes of its running team, and exposes
 * the status checks that the task list uses for sorting and binding.
 */
using System.Collections.Generic;
using Data.GameObjects;

namespace GameGUI.Windows.HeroTask{
    public class HeroTaskWrapper{
        public readonly string id;
        public readonly HeroTaskData data;
        /// <summary>
        /// Null when the task's data lists no team.
        /// </summary>
        public readonly List<PlayerHero> runTeam;


        public HeroTaskWrapper(string id, HeroTaskData data, List<PlayerHero> runTeam){
            this.id = id;
            this.data = data;
            this.runTeam = runTeam;
        }


        public bool completed{
            get{ return data.status == HeroTaskData.Status.complete; }
        }


        public bool bonusRewardsReceived{
            get{ return data.bonus == 1; }
        }


        public bool running{
            get{ return data.status == HeroTaskData.Status.run; }
        }
    }
}
