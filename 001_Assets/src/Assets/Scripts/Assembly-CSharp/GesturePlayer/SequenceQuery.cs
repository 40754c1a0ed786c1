/*
 * Search criteria for selecting cutscene sequences by heroes, special name, action types,
 * categories, arena and sub-name. HeroQuery uses nullable role and type so either can be left
 * unset.
 */
using System;
using System.Collections.Generic;

namespace Game.Sequences
{
    public class SequenceQuery
    {
        public List<HeroQuery> heroes;
        public String specialName;
        public List<SequenceType> actions;
        public List<CutsceneSequenceCategory> categories;
        public String arena;
        public String sequenceSubName;
    }

    public class HeroQuery
    {
        public HeroRole? heroRole;
        public HeroType? heroType;
        public String heroName;
    }
}
