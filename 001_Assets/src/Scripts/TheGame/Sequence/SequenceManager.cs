/*
 * Filters a fixed list of CutsceneSequences against a SequenceQuery. selectSequences keeps, in
 * list order, each sequence that passes every check: category, special name, action type, and
 * arena. When the query lists heroes, it also checks hero matching and the sequence's hero
 * filters. A null field in the query disables its check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;

namespace Game.Sequences
{
    public class SequenceManager
    {
        private List<CutsceneSequence> _sequences;

        public SequenceManager(ILog log,
                               List<CutsceneSequence> sequences)
        {
            _sequences = sequences;
        }

        public List<CutsceneSequence> getAllSequences()
        {
            return _sequences;
        }

        public List<CutsceneSequence> selectSequences(SequenceQuery query)
        {
            List<CutsceneSequence> result = new List<CutsceneSequence>();

            for (int i = 0; i < _sequences.Count; i++) 
            {
                CutsceneSequence sequence = _sequences[i];

                if (isSequenceTheOneILookingFor(sequence, query))
                {
                    result.Add(sequence);
                }
            }

            return result;
        }

        private static bool isSequenceTheOneILookingFor(CutsceneSequence sequence, SequenceQuery query)
        {
            if (query.categories != null &&
                !query.categories.Contains(sequence.category))
            {
                return false;
            }

            if (query.specialName != null &&
                sequence.specialName != query.specialName)
            {
                return false;
            }

            if (query.actions != null &&
                !query.actions.Contains(sequence.sequenceType))
            {
                return false;
            }

            // A sequence marked BattleArena.All, or a query with an empty arena, matches any
            // arena. Otherwise the enum name must equal the query text, so Beach matches "Beach".
            if (sequence.arena != BattleArena.All &&
                !string.IsNullOrEmpty(query.arena) &&
                sequence.arena.ToString() != query.arena)
            {
                return false;
            }

            if (query.heroes != null)
            {
                if (!hasHeroesINeed(sequence.heroes, query.heroes))
                {
                    return false;
                }

                if (!areHeroesMatchFilters(sequence.heroFilters, query.heroes))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Assigns query heroes to sequence heroes one-to-one. Each query hero takes the first
        /// sequence hero still unused that suits it. For example, two query attackers against a
        /// sequence with one attacker fail. An empty query list passes.
        /// </summary>
        private static bool hasHeroesINeed(List<CutsceneSequenceHero> heroes, List<HeroQuery> heroesInQuery)
        {
            List<CutsceneSequenceHero> notUsedHeroes = new List<CutsceneSequenceHero>(heroes);

            for (int i = 0; i < heroesInQuery.Count; i++)
            {
                HeroQuery heroInQuery = heroesInQuery[i];
                int heroIndex = notUsedHeroes.FindIndex(x => isSutableHero(x, heroInQuery));

                if (heroIndex != -1)
                {
                    notUsedHeroes.RemoveAt(heroIndex);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null role or type in the query accepts any value. Hero types are bit flags, and a hero
        /// suits the query when they share at least one set bit.
        /// </summary>
        private static bool isSutableHero(CutsceneSequenceHero hero, HeroQuery heroInQuery)
        {
            if (heroInQuery.heroRole != null &&
                hero.heroRole != heroInQuery.heroRole.Value)
            {
                return false;
            }

            if (heroInQuery.heroType != null &&
                (hero.heroType & heroInQuery.heroType.GetValueOrDefault()) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// First, any Exclude filter that matches any query hero rejects the sequence. Then the
        /// names of NamedOrEmpty filters are grouped by role. Every query hero with that role and a
        /// name must appear among those names. For example, filters naming Attacker "Knight" and
        /// "Archer" reject a query Attacker "Mage" but accept an unnamed Attacker.
        /// </summary>
        private static bool areHeroesMatchFilters(
            List<SequenceFilterHero>    heroFilters,
            List<HeroQuery>             heroesInQuery)
        {
            if (heroFilters == null || heroFilters.Count <= 0)
            {
                return true;
            }

            for (int i = 0; i < heroFilters.Count; i++)
            {
                SequenceFilterHero heroInFilter = heroFilters[i];

                if (heroInFilter.filterType == SequenceFilterHero.FilterType.Exclude &&
                    heroesInQuery.Find(x => isMatchHeroFilter(heroInFilter, x)) != null)
                {
                    return false;
                }
            }

            Dictionary<HeroRole, List<string>> heroNamesInFilter = new Dictionary<HeroRole, List<string>>();

            for (int i = 0; i < heroFilters.Count; i++)
            {
                SequenceFilterHero heroInFilter = heroFilters[i];

                // Skips filters of other types and NamedOrEmpty filters with no name, so that a
                // role with no names puts no limit on query heroes.
                if (heroInFilter.filterType != SequenceFilterHero.FilterType.NamedOrEmpty ||
                    string.IsNullOrEmpty(heroInFilter.heroName))
                {
                    continue;
                }

                if (!heroNamesInFilter.ContainsKey(heroInFilter.heroRole))
                {
                    heroNamesInFilter[heroInFilter.heroRole] = new List<string>();
                }

                heroNamesInFilter[heroInFilter.heroRole].Add(heroInFilter.heroName);
            }

            foreach (KeyValuePair<HeroRole, List<string>> item in heroNamesInFilter)
            {
                // Only query heroes that state both this role and a name are checked. Unnamed or
                // role-less query heroes never cause a rejection here.
                List<HeroQuery> heroes = heroesInQuery.FindAll(e => e.heroRole == item.Key &&
                                                                e.heroRole != null &&
                                                                !string.IsNullOrEmpty(e.heroName));
                if (!areAllHeroesMatch(item.Value, heroes))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool areAllHeroesMatch(List<string> heroesInFilter, List<HeroQuery> heroes)
        {
            for (int i = 0; i < heroes.Count; i++)
            {
                string heroName = heroes[i].heroName;
                if (heroesInFilter.Find(e => e == heroName) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A query role, when given, must equal the filter's role. Names must agree when both are
        /// set. A filter with a name never matches a query hero without one, while a filter without
        /// a name matches any name.
        /// </summary>
        private static bool isMatchHeroFilter(SequenceFilterHero hero, HeroQuery heroInQuery)
        {
            if (heroInQuery.heroRole != null &&
                hero.heroRole != heroInQuery.heroRole.Value)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(heroInQuery.heroName) &&
                !string.IsNullOrEmpty(hero.heroName) &&
                hero.heroName != heroInQuery.heroName)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(hero.heroName) &&
                string.IsNullOrEmpty(heroInQuery.heroName))
            {
                return false;
            }

            return true;
        }
    }
}
