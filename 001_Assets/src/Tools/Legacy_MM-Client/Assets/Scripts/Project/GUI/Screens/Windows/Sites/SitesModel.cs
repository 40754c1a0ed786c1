/*
 * Builds the list of PvP building sites for the sites window and runs the server requests behind
 * its actions. getSites merges the building templates from the library with the player's live
 * building state. A building that names an inherited id replaces the original site it inherits
 * from. Every read of sites returns a fresh sorted list. init asks the server once for a preview
 * of every closed building, and a change under the tracked pvp_buildings.by_id state path raises
 * onSiteUpdated. attackPvPBuilding and claimReward each create a new building model from the
 * factory for a single request.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Core;
using Data;
using Data.GameObjects;
using Data.Server.Battle;
using Game;
using Game.PvP.Building;

namespace GameGUI.Windows.Sites
{
    public class SitesModel : ServerModel, ISitesModel
    {
        private const string LogTag = "SitesModel";

        #region ISitesModel implementation

        /// <summary>
        /// Raised with no arguments whenever the tracked building state changes; listeners must
        /// read sites again, because the list is never cached.
        /// </summary>
        public event Action onSiteUpdated;

        /// <summary>
        /// Not cached: every read runs getSites and allocates a new sorted list.
        /// </summary>
        public IList<SiteWrapper> sites { get { return getSites (); } }

        #endregion

        private readonly ILog _log;
        private readonly ISimpleLibrary<PvPBuildingTemplate> _pvpBuildingsLibrary;
        private readonly IPlayerState _playerState;
        private readonly ILocalization _localization;
        private readonly ISmartFactory<IPvPBuildingModel> _pvpBuildingModelFactory;

        /// <summary>
        /// Set only after init has sent its preview requests. It stays false when the player state
        /// had no building map, so a later init call tries again.
        /// </summary>
        private bool isInited;

        public SitesModel(ILog log,
                          Server.IServer server,
                          ISimpleLibrary<PvPBuildingTemplate> pvpBuildingsLibrary,
                          IPlayerState playerState,
                          ILocalization localization,
                          ISmartFactory<IPvPBuildingModel> pvpBuildingModelFactory)
            : base(log, server)
        {
            _log = log;
            _pvpBuildingsLibrary = pvpBuildingsLibrary;
            _playerState = playerState;
            _localization = localization;
            _pvpBuildingModelFactory = pvpBuildingModelFactory;

            // The same path and handler must be passed to stateChangeTrackCancel in Dispose, or
            // the handler stays registered.
            stateChangeTrack("pvp_buildings.by_id", onBuildingStateChangedHandler);
        }

        public override void Dispose()
        {
            stateChangeTrackCancel("pvp_buildings.by_id", onBuildingStateChangedHandler);
            base.Dispose();
        }

        /// <summary>
        /// Each call builds its own model from the factory and sets its building type. onDone runs
        /// only from the preview's success callback, and the battle is started right after it, so a
        /// preview error goes to onError and startBattle is never reached.
        /// </summary>
        public void attackPvPBuilding(string buildingType, Action onDone, Action onBattleStarted, Action<string> onError)
        {
            var pvpBuildingModel = _pvpBuildingModelFactory.create() as IPvPBuildingModel;
            pvpBuildingModel.buildingType = buildingType;
            pvpBuildingModel.pvpBuildingPreview(()=>
                {
                    if (onDone != null)
                        onDone();

                    PvPBuildingHelper.startBattle(pvpBuildingModel, onBattleStarted, onError);
                }, onError);
        }

        public void claimReward(string buildingType, Action<Game.Auxiliary.RecompenseHelper> onDone, Action<string> onError)
        {
            // Same one-model-per-call pattern as attackPvPBuilding; both callbacks are passed
            // straight through to pvpBuildingClaimRewards.
            var pvpBuildingModel = _pvpBuildingModelFactory.create() as IPvPBuildingModel;
            pvpBuildingModel.buildingType = buildingType;
            pvpBuildingModel.pvpBuildingClaimRewards(onDone, onError);
        }

        public void init()
        {
            // Returns early when init has already run or when the player state has no building map
            // yet; the flag is not set in the second case.
            if (isInited || _playerState.state.pvp_buildings == null || _playerState.state.pvp_buildings.by_id == null)
                return;

            foreach (KeyValuePair<string, Data.GameObjects.PvPBuildingState> kvp in _playerState.state.pvp_buildings.by_id)
            {
                // Only buildings whose data is present and marked closed get a preview request,
                // one message per building id.
                if (kvp.Value.building_data != null && kvp.Value.building_data.closed)
                    _server.sendMessage(new SMPVPBuildingPreview(kvp.Key));
            }
            
            isInited = true;
        }

        private IList<SiteWrapper> getSites()
        {
            var result = new List<SiteWrapper>();
            var buildingKeys = _pvpBuildingsLibrary.keys;
            var skipedOriginalBuidingIds = new List<string>();
            // A building with an inheritedBuildingId replaces its original whatever order the keys
            // come in: an original added earlier is removed from result, and one that comes later
            // is found in skipedOriginalBuidingIds and skipped. Example: keys a and b, where b
            // inherits a and has live state, give one site with id b that carries a's name. If b
            // has no live state, b is dropped before a is recorded, so a stays.
            foreach (string buildingId in buildingKeys)
            {
                var building = PvPBuildingUtility.getPvPBuilding(_playerState, _pvpBuildingsLibrary, buildingId);
                bool regionOpened = _playerState.state.regions.regionOpened(building.template.region);
                if (!string.IsNullOrEmpty(building.inheritedBuildingId))
                {
                    if (building.building == null)
                        continue;
                    skipedOriginalBuidingIds.Add(building.inheritedBuildingId);
                    result.RemoveAll(site => site.id == building.inheritedBuildingId);
                }
                else if (skipedOriginalBuidingIds.Contains(buildingId))
                    continue;
                string id = buildingId;
                string inheritedBuildingId = building.inheritedBuildingId;

                SiteWrapper siteWrapper;
                // Live building data is used only for an opened region that has player state.
                // Otherwise the template is the data and userIsOwner keeps its default. isActive
                // still mirrors regionOpened, so an opened region without state gives an active
                // site with template data.
                if(regionOpened && building.building != null )
                {
                    siteWrapper = new SiteWrapper
                    { 
                        isActive = regionOpened,
                        id = id, 
                        inheritedBuildingId = inheritedBuildingId,
                        data = building,
                        userIsOwner = building.userIsOwner,
                        title = _localization.localizedOrKey(LocPath.RegionObjects.PvpBuildingName(string.IsNullOrEmpty(inheritedBuildingId) ? id: inheritedBuildingId)),
                        description = _localization.localizedOrKey(LocPath.RegionObjects.RegionName("sc_" + building.template.region))
                    };
                }
                else
                {
                    siteWrapper = new SiteWrapper
                    {
                        isActive = regionOpened,
                        id = id,
                        inheritedBuildingId = inheritedBuildingId,
                        data = building.template,
                        title = _localization.localizedOrKey(LocPath.RegionObjects.PvpBuildingName(string.IsNullOrEmpty(inheritedBuildingId) ? id : inheritedBuildingId)),
                        description = _localization.localizedOrKey(LocPath.RegionObjects.RegionName("sc_" + building.template.region))
                    };
                }
                result.Add(siteWrapper);
            }
            // Sorted by id with string.CompareTo, so the site order does not depend on the
            // library's key order.
            result.Sort((SiteWrapper site1, SiteWrapper site2) =>
            {
                return site1.id.CompareTo(site2.id);
            });
            return result;
        }

        private void onBuildingStateChangedHandler(string command, Dictionary<string, object> pvpBuildingMessage)
        {
            // Ignores the command and the payload; it only logs and forwards the change to
            // onSiteUpdated subscribers.
            _log.Log(LogTag, "PvPBuilding state has changed");
            if (onSiteUpdated != null)
                onSiteUpdated();
        }
    }
}
