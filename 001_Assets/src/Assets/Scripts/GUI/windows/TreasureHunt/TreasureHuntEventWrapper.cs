/*
 * Resolves one treasure-hunt event by id: looks up its template in the injected event library,
 * exposes the mission that template nests, and reads the player's current hunt status.
 */
using Data.GameObjects;
using Game;
using Game.TreasureHunt.Event;
using Game.Mission;

namespace GameGUI.Windows.TreasureHunt {

    public class TreasureHuntEventWrapper {
        public readonly TreasureHuntEventTemplate template;

        /// <summary>
        /// Field initializers run before this body, so the lazy library field is ready here; an id
        /// missing from the library leaves template null, and missionWrapper then returns null.
        /// </summary>
        public TreasureHuntEventWrapper(string eventIdent) {
            ident = eventIdent;
            if (_thuntEventLibrary.instance.keys.Contains(eventIdent))
                template = _thuntEventLibrary.instance.itemById(eventIdent);
        }

        public string ident {
            get;
            set;
        }

        private readonly LazyInjection<ISimpleLibrary<TreasureHuntEventTemplate>> _thuntEventLibrary = new LazyInjection<ISimpleLibrary<TreasureHuntEventTemplate>>();
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
        private readonly LazyInjection<IMissionHelper> _missionHelper = new LazyInjection<IMissionHelper>();
        public GOTreasureHunt data { get { return _playerState.instance.state.thunt; } }

        public MissionWrapper missionWrapper {
            get {
                if (template != null) {
                    var wrapper = _missionHelper.instance.getMission(template.nested_mission_id);
                    return wrapper;
                }

                return null;
            }
        }

        /// <summary>
        /// Parses the status of the player's active hunt, not of this event, so every wrapper gives
        /// the same answer; it is none when there is no active hunt or status.
        /// </summary>
        public THStatus getStatus() {
            THStatus status = THStatus.none;
            if (data != null && data.active != null && !string.IsNullOrEmpty(data.active.status))
                Common.Utils.tryParseEnum<THStatus>(data.active.status, out status);

            return status;
        }
    }
}
