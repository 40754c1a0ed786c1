/*
 * Builds the team, inventory and enemy hero lists for a battle-preparation screen, keeps them in
 * step with the hero collection, and sends the chosen team to the server. The constructor creates
 * the list models, sets the inventory sort, subscribes to hero updates and fills the lists from
 * the player's current team. UI edits go through swapHeroes and removeTeamHero, which change only
 * the local models. saveChanges then runs a coroutine on the home thread that sends the team only
 * when it differs from the server state, and waits for the reply. The user-state handlers rebuild
 * both lists but keep the team ids currently shown, then raise onHeroesChanged.
 */
using Common;
using Data.GameObjects;
using Data.Server.Game;
using Game;
using Game.Battle;
using Game.HeroCollection;
using GameGUI.ListView;
using Server;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;

namespace GameGUI.Windows
{
    public class BattlePrepareModel : ServerModel, IBattlePrepareModel
    {
        private readonly IPlayerState _playerState;
        private readonly IHomeThreadHelper _homeThread;
        private readonly IHeroCollectionModel _heroCollectionModel;

        public BattlePrepareModel(ILog log, IServer server, IPlayerState playerState, IHomeThreadHelper homeThread, IHeroCollectionModel heroCollectionModel) : base(log, server, false)
        {
            _playerState = playerState;
            _homeThread = homeThread;
            _heroCollectionModel = heroCollectionModel;

            teamHeroesModel = new ItemsListViewEventModel<PlayerHero>();
            inventoryHeroesModel = new ItemsListViewEventModel<PlayerHero>();
            enemiesHeroesModel = new ItemsListViewModel<GOHero>();

            // The comparer gets each hero's rarity, faction and id, so heroes with equal rarity
            // and faction still get a fixed order.
            inventoryHeroesModel.sort((first, second) => GOUtils.compareRarityFactionIdent(first.goHero.Rarity, second.goHero.Rarity, first.goHero.Faction, second.goHero.Faction, first.id, second.id));

            _heroCollectionModel.onHeroUpdated += heroUpdated;

            // This must run after the three models exist, because it replaces their contents.
            updateHeroesLists(_playerState.playerTeam);
        }

        /// <summary>
        /// This is recomputed on every read, so it reflects unsaved edits in the team model.
        /// </summary>
        private List<string> _playerTeamIds { get { return teamHeroesModel.current.ConvertAll(hero => hero.id); } }

        public event Action onHeroStaminaSkipped;
        public event Action onHeroesChanged;

        public void updateEnemies(IEnumerable<GOHero> enemies)
        {
            var newEnemies = new List<GOHero>();
            foreach (var enemy in enemies)
            {
                // Inserting at the front reverses the input order: enemies A, B, C are stored as
                // C, B, A.
                newEnemies.Insert(0, enemy);
            }

            enemiesHeroesModel.replace(newEnemies);
        }

        public ItemsListViewEventModel<PlayerHero> teamHeroesModel { get; private set; }

        public ItemsListViewEventModel<PlayerHero> inventoryHeroesModel { get; private set; }

        public ItemsListViewModel<GOHero> enemiesHeroesModel { get; private set; }

        public void swapHeroes(string inTeamHeroId, string inAvailableHeroId)
        {
            var inTeam = teamHeroesModel.getItem((PlayerHero playerHero) => playerHero.id == inTeamHeroId);
            var inAvailable = inventoryHeroesModel.getItem((PlayerHero playerHero) => playerHero.id == inAvailableHeroId);

            // A missing team hero (for example, an empty slot) means the available hero is
            // appended to the team. The inventory item is only redrawn, because the inventory
            // keeps every unlocked hero, including team members.
            if (inTeam == null)
            {
                teamHeroesModel.add(inAvailable);
                inventoryHeroesModel.refresh(inAvailable);
            }
            else if (inAvailable == null)
            {
                TheGame.ioc.getClass<ILog>(false).LogError("BattlePrepareModel", "inAvailable == null, this is not expected!", false);
            }
            else
            {
                // This swaps positions: the team slot now holds the available hero, and that
                // hero's inventory slot now holds the former team member.
                teamHeroesModel.replace(inTeam, inAvailable);
                inventoryHeroesModel.replace(inAvailable, inTeam);
            }
        }

        public void removeTeamHero(string inTeamHeroId)
        {
            var inTeam = teamHeroesModel.getItem((PlayerHero playerHero) => playerHero.id == inTeamHeroId);
            if (inTeam == null) return;

            teamHeroesModel.remove(inTeam);

            // The hero was never removed from the inventory, so only a redraw is needed here.
            inventoryHeroesModel.refresh(inTeam);
        }

        public BattleDifficultyResult getDifficulty()
        {
            var allHeroes = new List<GOHero>();
            // The difficulty is judged from the player's team and the enemies together.
            allHeroes.AddRange(teamHeroesModel.current.ConvertAll(player => player.goHero));
            allHeroes.AddRange(enemiesHeroesModel.current);
            return BattleUtility.getBattleDifficulty(allHeroes);
        }

        public void saveChanges(Action onComplete)
        {
            _homeThread.executeCoroutine(saveChangesCoroutine(), onComplete);
        }

        private IEnumerator saveChangesCoroutine()
        {
            // The ids are taken before the first yield, so edits made while waiting do not change
            // what is sent.
            var playerSetTeam = _playerTeamIds;

            // Server state heroes lists always consist of effective heroes.
            var serverSetTeam = _playerState.state.heroes.team;

            ICoroutineInstruction teamSaved = null;

            // The ordered lists are compared, so a reordered team also counts as a change. If
            // nothing changed, the working list stays empty and the loop below ends at once.
            if (!Utils.sequenceEqual(playerSetTeam, serverSetTeam))
            {
                teamSaved = _server.sendMessageWait(new SMSetTeam(playerSetTeam));
            }

            var working = new List<ICoroutineInstruction>();

            Utils.addNotNull(working, teamSaved);

            // The loop checks once per frame until every pending server reply is ready.
            while (working.has(task => !task.ready))
            {
                yield return null;
            }
        }

        public bool isTacticsEnabled { get { return _playerState.state.getGlobalFlag(Game.Quest.GlobalFlags.tactics); } }

        public bool isBattleEnabled { get { return !_playerState.state.getGlobalFlag(Game.Quest.GlobalFlags.mandatory_tactics); } }

        [Server.ServerMessageHandler("hero_skip_time")]
        public void skipTimeMessageHandler(Dictionary<string, object> message)
        {
            if (onHeroStaminaSkipped != null) onHeroStaminaSkipped();
        }

        [Game.UserStateHandler("heroes")]
        public void heroesChangeHandler(Dictionary<string, object> message)
        {
            // Passing the current UI ids keeps unsaved edits. Ids that no longer match an owned,
            // effective hero are dropped.
            updateHeroesLists(_playerTeamIds);

            if (onHeroesChanged != null) onHeroesChanged();
        }

        [Game.UserStateHandler("mercs")]
        public void mercUpdate(Dictionary<string, object> message)
        {
            updateHeroesLists(_playerTeamIds);

            if (onHeroesChanged != null) onHeroesChanged();
        }

        private void heroUpdated(PlayerHero before, PlayerHero after)
        {
            // Only updates where a hero disappears, or its status moves to or from none, rebuild
            // the lists. Other updates are ignored here.
            if (after == null || after.status == GOHeroStatus.none || before.status == GOHeroStatus.none)
            {
                var updatedTeam = new List<PlayerHero>();
                var updateInventory = new List<PlayerHero>();

                var all = _heroCollectionModel.allHeroes;

                foreach (var hero in all)
                {
                    if (!hero.isLocked())
                    {
                        updateInventory.Add(hero);
                    }
                }

                // The hero named by before.id is removed from the inventory, even when it is still
                // unlocked.
                updateInventory.RemoveAll(playerHero => playerHero.id == before.id);

                var team = teamHeroesModel.current;

                foreach (var playerHero in team)
                {
                    // Team order is kept from the current team model. Heroes that are no longer
                    // owned or not effective are skipped.
                    var item = all.FirstOrDefault(x => x.id == playerHero.id);

                    if (item != null && item.isEffective())
                    {
                        updatedTeam.Add(item);
                    }
                }

                // The same hero is also taken out of the team, so it leaves both lists at once.
                updatedTeam.RemoveAll(playerHero => playerHero.id == before.id);

                teamHeroesModel.replace(updatedTeam);
                teamHeroesModel.refresh(false);

                inventoryHeroesModel.replace(updateInventory);
                inventoryHeroesModel.refresh(false);

                if (onHeroesChanged != null) onHeroesChanged();
            }
        }

        private void updateHeroesLists(List<string> playerTeamIds)
        {
            var ownerTeam = new List<PlayerHero>();
            var ownerInventory = new List<PlayerHero>();

            var ownedHeroes = _heroCollectionModel.allHeroes;

            // Every unlocked hero goes into the inventory, whether or not it is also in the team.
            foreach (var hero in ownedHeroes)
            {
                if (!hero.isLocked())
                {
                    ownerInventory.Add(hero);
                }
            }

            // The team follows the order of the given ids. An id is skipped if no owned hero
            // matches it or the hero is not effective.
            foreach (var playerTeamHeroId in playerTeamIds)
            {
                var playerHero = ownedHeroes.FirstOrDefault(x => x.id == playerTeamHeroId);

                if (playerHero != null && playerHero.isEffective())
                {
                    ownerTeam.Add(playerHero);
                }
            }

            teamHeroesModel.replace(ownerTeam);

            inventoryHeroesModel.replace(ownerInventory);

            // Both lists are refreshed only after both are replaced, so the views never see one
            // list updated and the other not.
            teamHeroesModel.refresh(forceUpdate: false);
            inventoryHeroesModel.refresh(forceUpdate: false);
        }
    }
}
