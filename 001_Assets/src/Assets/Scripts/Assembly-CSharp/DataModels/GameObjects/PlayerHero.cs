/*
 * PlayerHeroes stores owned heroes by id and the team as an ordered list of ids. The teamHeroes
 * property resolves those ids into hero objects.
 */
using System.Collections.Generic;
using System.Linq;

namespace Data.GameObjects
{
    public class PlayerHeroes
    {
        public int total_hero_weight;
        public Dictionary<string, PlayerHero> by_id = new Dictionary<string, PlayerHero>();
        public List<string> team = new List<string>();

        /// <summary>
        /// Builds a new list on every read in team order. An id found in by_id yields a copy() of
        /// the owned hero. Otherwise a hired mercenary with that id is turned into a copyMerc
        /// result. Ids found in neither are dropped, so the list can be shorter than team.
        /// </summary>
        public List<PlayerHero> teamHeroes
        {
            get
            {
                var teamHeroes = new List<PlayerHero>();
                var mercenaryModel = TheGame.ioc.getClass<Game.Mercenary.IMercenaryModel>(false);
                var hireHeroes = mercenaryModel.getHireHeroes();
                foreach (var tm in team) {
                    if (by_id.ContainsKey(tm)) {
                        teamHeroes.Add(by_id[tm].copy());
                    } else {
                        var hireHero = hireHeroes.FirstOrDefault(x => x.id == tm);
                        if (hireHero != null) {
                            teamHeroes.Add(hireHero.hero.copyMerc(hireHero.id, hireHero.heroId));
                        }
                    }
                }

                return teamHeroes;
            }
        }
    }
}
