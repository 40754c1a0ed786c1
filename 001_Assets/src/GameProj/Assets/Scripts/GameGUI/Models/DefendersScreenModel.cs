/*
 * Holds the editing state for the defenders screen. It reads the saved team from player state.
 * Between prepareChanges and disposeChanges it keeps two list models: the unlocked heroes to pick
 * from and the team being edited. swapHero and removeHero change the edited team, and
 * getStartWeight, getCurrentWeight and getChangePrice compare it with the saved one. Updates to
 * the "defenders" or heroes state raise onDefendersChanged; hero updates also rebuild both lists.
 */
using Common;
using Data.GameObjects;
using Data.Server;
using Data.Server.Battle;
using Data.Settings;
using System;
using System.Collections.Generic;
using Game;
using Game.Auxiliary;
using GameGUI.ListView;
using Server;


namespace GameGUI.Screens
{
	public interface IDefendersScreenModel
	{
		Defenders defenders { get; }
		ItemsListViewEventModel<PlayerHero> availableHeroesModel { get; }
		ItemsListViewEventModel<PlayerHero> newTeamList { get; }
		event Action<bool> onDefendersChanged;
		void prepareChanges();
		void disposeChanges();
		void defendersChangeTeam(List<string> team);
		int getStartWeight();
		int getCurrentWeight();
		RecompenseHelper getChangePrice(out bool isChanged);
		void removeHero(string id);
		void swapHero(string heroIdents, string draggingHero);
	}


	public class DefendersScreenModel : ServerModel, IDefendersScreenModel
	{
		readonly IPlayerState _playerState;
		readonly IGOHeroFactory _goHeroFactory;
		readonly IGameSettingsServer _gameSettingsServer;
		ItemsListViewEventModel<PlayerHero> _availableHeroesModel;
		ItemsListViewEventModel<PlayerHero> _newTeamList;


		/// <summary>
		/// Runs the defenders handler once with no message, so saved team members get their hero
		/// objects before any weight is read, then subscribes for later updates; Dispose cancels
		/// the same subscription.
		/// </summary>
		public DefendersScreenModel(ILog log, IServer server, IPlayerState playerState, IGOHeroFactory goHeroFactory, IGameSettingsServer gameSettingsServer) : base(log, server, true)
		{
			_playerState = playerState;
			_goHeroFactory = goHeroFactory;
			_gameSettingsServer = gameSettingsServer;
			onDefendersUpdated(null, null);
			stateChangeTrack("defenders", onDefendersUpdated);
		}


		public event Action<bool> onDefendersChanged;


		public Defenders defenders
		{
			// Falls back to an empty Defenders when the state has none; callers still check team
			// for null.
			get { return _playerState.state.defenders ?? new Defenders(); }
		}


		private DefendersSettings.CostCoefs costCoefs
		{
			get { return _gameSettingsServer.settings.defenders.cost_coefs; }
		}


		public ItemsListViewEventModel<PlayerHero> availableHeroesModel
		{
			get { return _availableHeroesModel; }
		}


		public ItemsListViewEventModel<PlayerHero> newTeamList
		{
			get { return _newTeamList; }
		}


		public override void Dispose()
		{
			stateChangeTrackCancel("defenders", onDefendersUpdated);
			base.Dispose();
		}


		/// <summary>
		/// Must run before getCurrentWeight, getChangePrice, removeHero or swapHero, which use the
		/// list models without a null check; the comparer is set before updateHeroes(true) fills
		/// the lists from the saved team.
		/// </summary>
		public void prepareChanges()
		{
			_availableHeroesModel = new ItemsListViewEventModel<PlayerHero>();
			_availableHeroesModel.sort(compareRarityFactionIdent);

			_newTeamList = new ItemsListViewEventModel<PlayerHero>();
			updateHeroes(true);
		}


		/// <summary>
		/// After this, updateHeroes skips both lists, so state updates stop rebuilding them.
		/// </summary>
		public void disposeChanges()
		{
			_newTeamList = null;
			_availableHeroesModel = null;
		}


		public void defendersChangeTeam(List<string> team)
		{
			_server.sendMessage(new SMDefendersSetTeam(team));
		}


		/// <summary>
		/// Looks up each saved member by id among the current hero objects and sums their weights;
		/// no team gives 0.
		/// </summary>
		public int getStartWeight()
		{
			List<PlayerHero> initialTeam = new List<PlayerHero>();
			if (defenders.team != null)
			{
				List<PlayerHero> allPlayerHeroes = new List<PlayerHero>(_playerState.state.heroes.by_id.Values);
				for (int i = 0; i < defenders.team.Count; i++)
				{
					PlayerHero hero = allPlayerHeroes.Find(playerHero => playerHero.id == defenders.team[i].id);
					initialTeam.Add(hero);
				}
			}
			return getTeamWeight(initialTeam);
		}


		public int getCurrentWeight()
		{
			return getTeamWeight(_newTeamList.current);
		}


		/// <summary>
		/// The price adds addChangePrice only for edited-team heroes missing from the saved team.
		/// isChanged is also set when only the size differs, e.g. a hero removed, while a
		/// reordering of the same heroes leaves it false with zero price.
		/// </summary>
		public RecompenseHelper getChangePrice(out bool isChanged)
		{
			isChanged = false;
			RecompenseHelper recompense = new RecompenseHelper();
			var initialTeam = defenders.team ?? new List<PlayerHero>();
			var newTeam = _newTeamList.current;
			for (int i = 0; i < newTeam.Count; i++)
			{
				if (initialTeam.FindIndex(e => e.id == newTeam[i].id) < 0)
				{
					isChanged = true;
					addChangePrice(newTeam[i], recompense);
				}
			}
			if (!isChanged)
			{
				if (initialTeam.Count != newTeam.Count) isChanged = true;
			}

			return recompense;
		}


		public void removeHero(string id)
		{
			PlayerHero removed = _newTeamList.current.Find(playerHero => playerHero.id == id);

			if (removed == null)
				return;

			_newTeamList.remove(removed);
		}


		/// <summary>
		/// The first id names a slot in the edited team and the second a hero in the available
		/// list. An unknown slot id appends the dragged hero and only refreshes its available
		/// entry; otherwise the two heroes trade places across the lists.
		/// </summary>
		public void swapHero(string heroClickedIdent, string draggingHero)
		{
			PlayerHero inNew = _newTeamList.getItem(playerHero => playerHero.id == heroClickedIdent);
			PlayerHero inAvailable = _availableHeroesModel.getItem(playerHero => playerHero.id == draggingHero);

			if (inNew == null)
			{
				_newTeamList.add(inAvailable);
				_availableHeroesModel.refresh(inAvailable);
			}
			else if (inAvailable == null)
			{
				TheGame.ioc.getClass<ILog>().LogError("DefendersScreenModel", "inAvailable == null, this is not expected!");
			}
			else
			{
				_newTeamList.replace(inNew, inAvailable);
				_availableHeroesModel.replace(inAvailable, inNew);
			}
		}


		/// <summary>
		/// Rebuilds the lists but keeps the edited team (teamChanged false), then reports false.
		/// </summary>
		[UserStateHandler("heroes")]
		public void heroesChangeHandler(Dictionary<string, object> message)
		{
			updateHeroes(false);
			if (onDefendersChanged != null)
				onDefendersChanged(false);
		}


		/// <summary>
		/// teamChanged true takes members from the saved team, false from the edited list; each is
		/// re-found by id in the current hero state. The available list holds every hero whose
		/// isLocked() is false.
		/// </summary>
		private void updateHeroes(bool teamChanged)
		{
			List<PlayerHero> allPlayerHeroes = null;

			// availableHeroes
			if (_availableHeroesModel != null || _newTeamList != null)
			{
				allPlayerHeroes = new List<PlayerHero>(_playerState.state.heroes.by_id.Values);
			}
			if (_availableHeroesModel != null)
			{
				List<PlayerHero> availableHeroes = new List<PlayerHero>();
				foreach (PlayerHero playerHero in allPlayerHeroes)
				{
					if (!playerHero.isLocked())
					{
						availableHeroes.Add(playerHero);
					}
				}
				_availableHeroesModel.replace(availableHeroes);
				_availableHeroesModel.refresh();
			}

			// newTeam
			if (_newTeamList != null)
			{
				List<PlayerHero> newTeam = new List<PlayerHero>();
				List<PlayerHero> teamSrc = teamChanged ? defenders.team : _newTeamList.current;
				if (teamSrc != null)
				{
					for (int i = 0; i < teamSrc.Count; i++)
					{
						PlayerHero hero = allPlayerHeroes.Find(e => e.id == teamSrc[i].id);
						newTeam.Add(hero);
					}
				}
				_newTeamList.replace(newTeam);
				_newTeamList.refresh();
			}
		}


		/// <summary>
		/// hasTeam is false only when a message arrives without a "team" entry. Each saved team
		/// hero gets a factory game object and available status, which the weight and price code
		/// read through goHero.Weight.
		/// </summary>
		private void onDefendersUpdated(string command, Dictionary<string, object> message)
		{
			bool hasTeam = true;
			if (message != null && message.firstByPath<List<object>>("team", true) == null)
			{
				hasTeam = false;
			}
			if (_playerState.state.defenders != null && _playerState.state.defenders.team != null)
			{
				foreach (var hero in _playerState.state.defenders.team)
				{
					hero.goHero = _goHeroFactory.getHero(hero.id, hero);
					hero.status = GOHeroStatus.available;
				}
			}
			if (onDefendersChanged != null)
				onDefendersChanged(hasTeam);
		}


		private int getTeamWeight(List<PlayerHero> heroes)
		{
			if (heroes == null)
				return 0;

			int res = 0;
			heroes.ForEach(e => { res += e.goHero.Weight; });
			return res;
		}


		/// <summary>
		/// Gold is (c1*weight + c2)^c3 + c4, rounded up to a multiple of 10: 123.4 becomes
		/// ceil(12.34)*10 = 130, while 120 stays 120.
		/// </summary>
		private void addChangePrice(PlayerHero playerHero, RecompenseHelper recompense)
		{
			int rang = playerHero.goHero.Weight;
			double gold = Math.Pow((costCoefs.def_cost_c1 * rang + costCoefs.def_cost_c2), costCoefs.def_cost_c3) + costCoefs.def_cost_c4;
			gold = Math.Ceiling(gold / 10) * 10;

			recompense.gold += (int) gold;
		}


		private int compareRarityFactionIdent(PlayerHero first, PlayerHero second)
		{
			return GOUtils.compareRarityFactionIdent(first.goHero.Rarity, second.goHero.Rarity, first.goHero.Faction,
				second.goHero.Faction, first.id, second.id);
		}
	}
}
