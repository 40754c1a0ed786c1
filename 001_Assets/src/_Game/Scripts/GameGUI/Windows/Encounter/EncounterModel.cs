/*
 * A model for the encounter window, built around one active mission. Setting missionId looks the
 * active mission wrapper up through IMissionHelper; every other member reads from that wrapper, so
 * missionId has to be set first. The enemy list and the VIP multiplier type come from the next
 * encounter episode, progress is the position of that episode among the sorted episode keys, and
 * the cooldown info is computed on its first read and then cached.
 */
using System.Collections.Generic;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Mission;

namespace GameGUI.Windows.Encounter
{
    /// <summary>
    /// cooldownEndTime is the return value of QuestHelper.questMissionCooldownTime and cooldownTime
    /// is its out parameter.
    /// </summary>
    public class SideEncounterCooldownInfo
    {
        public long cooldownEndTime;
        public int cooldownTime;
    }
    
    public class EncounterModel: IEncounterModel
    {
        private readonly IMissionHelper _missionHelper;
        private string _missionId;
        private MissionWrapper _missionWrapper;
        private SideEncounterCooldownInfo _cooldownInfo;

        public EncounterModel(IMissionHelper missionHelper) {
            _missionHelper = missionHelper;
        }

        public string missionId {
            get { return _missionId; }
            set { 
                _missionId = value;
                // The wrapper is re-fetched on every assignment; if the mission is not active it
                // may be null, and the members below that dereference it without a check would
                // then fail.
                _missionWrapper = _missionHelper.getActiveMission(value);
            }
        }

        public string arena => _missionWrapper.missionTemplate.battle_arena;
        public RecompenseHelper rewards => _missionWrapper.missionTemplate.level_rewards;
        public IList<GOMissionHero> enemies => getNextEncounterEnemies();
        public string vipMultiplierType => getNextEncounterVipMultiplierType();
        public bool isExtraEncounter => _missionWrapper.missionTemplate.extra_encounter;
        public bool isHardMode => _missionWrapper.missionTemplate.hard_mode;

        public Data.GameObjects.LevelObjectWrapper getNextEncounterEpisode() {
            // Of the members that read the wrapper, this one and cooldownInfo check it for null;
            // the other wrapper-backed members go through it, or dereference the wrapper directly.
            return _missionWrapper == null ? null : _missionWrapper.getNextEncounterEpisode();
        }
        
        /// <summary>
        /// Example: with episode keys e1, e2 and e3 and a next episode e2, current is 1 and max is
        /// 3. With no next episode, current equals max, which marks the mission as complete. An id
        /// that is not among the keys gives IndexOf's -1.
        /// </summary>
        public Progress getProgress() {
            var episodesKeys =  new List<string>(_missionWrapper.missionTemplate.episodes.Keys);
            episodesKeys.Sort();
            var episodeWrapper = _missionWrapper.getNextEncounterEpisode();
            var progress = new Progress {
                current = episodeWrapper == null ? episodesKeys.Count : episodesKeys.IndexOf(episodeWrapper.id),
                max = episodesKeys.Count
            };
            return progress;
        }
        
        private IList<GOMissionHero> getNextEncounterEnemies() {
            var encounterEpisode = getNextEncounterEpisode();
            if (encounterEpisode == null) return null;

            var episodeId = encounterEpisode.id;
            GOLevelObjectState state;
            // Enemies come from the mission's runtime episode state rather than the template; this
            // returns null when there is no next episode or no state for its id.
            return _missionWrapper.mission.episodes.TryGetValue(episodeId, out state) ? state.enemy : null;
        }

        private string getNextEncounterVipMultiplierType() {
            var encounterEpisode = getNextEncounterEpisode();
            return encounterEpisode == null ? null : encounterEpisode.levelObjectTemplate.vip_multiplier_type;
        }

        public SideEncounterCooldownInfo cooldownInfo {
            get {
                // Built only once a wrapper exists, so it stays null until then; after that the
                // cached value is kept even if missionId changes.
                if (_cooldownInfo == null && _missionWrapper != null) {
                    _cooldownInfo = new SideEncounterCooldownInfo();
                    _cooldownInfo.cooldownEndTime = QuestHelper.questMissionCooldownTime(_missionWrapper, out _cooldownInfo.cooldownTime);
                }

                return _cooldownInfo;
            }
        }
    }
}
