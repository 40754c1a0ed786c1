/*
 * Opens boosters on the server and gathers what they gave: openBooster sends the open request
 * through the recompense accruer's sendWithDeferredAccrue, which returns the player-state diff
 * together with a handle. The callback stores the handle on the BoosterWrapper, adds hero cards
 * parsed from the diff's heroes.by_id section, marks the wrapper opened and calls onDone; failures
 * go to onError. The initializer registers this model as IBoosterScreenModel.
 */
using System;
using System.Collections.Generic;
using Common;
using Core;
using Data.GameObjects;
using Data.Server.Game;
using Game;
using Server;
using Server.Auxiliary;

namespace GameGUI.Screens
{
	public class BoosterScreenModelServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IBoosterScreenModel, BoosterScreenModel>();
		}
	}

	/// <summary>
	/// Открытие сундуков на сервере: награда откладывается до показа (RecompenseHandle), карты героев - из изменения героев
	/// </summary>
	public class BoosterScreenModel : ServerModel, IBoosterScreenModel
	{
		private const string LogTag = "BoosterScreenModel";
		private const string HeroesKey = "heroes";
		private const string ByIdKey = "by_id";
		private const string ExpKey = "exp";

		// RecompenseAccruer сам берёт эту модель в конструкторе
		private readonly LazyInjection<IRecompenseAccruer> _recompenseAccruer = new LazyInjection<IRecompenseAccruer>();
		private readonly IPlayerState _playerState;

		public BoosterScreenModel(ILog log, IServer server, IPlayerState playerState) : base(log, server, false)
		{
			_playerState = playerState;
		}

		public PlayerHero heroFromInventory(string heroId)
		{
			PlayerHero hero;
			// An id not in the player's heroes gives null.
			return _playerState.state.heroes.by_id.TryGetValue(heroId, out hero) ? hero : null;
		}

		public BoosterWrapper getBoosterWrapper(string boosterId)
		{
			// A fresh wrapper each call: not opened, no handle, no cards.
			return new BoosterWrapper { boosterId = boosterId };
		}

		public void openBooster(string boosterId, Action<BoosterWrapper> onDone, Action<string> onError)
		{
			openBooster(getBoosterWrapper(boosterId), onDone, onError);
		}

		public void openBooster(BoosterWrapper booster, Action<BoosterWrapper> onDone, Action<string> onError)
		{
			_log.LogFormat(LogTag, "opening booster '{0}'", booster.boosterId);
			_recompenseAccruer.instance.sendWithDeferredAccrue(new SMBoosterOpen(booster.boosterId), (userMessage, handle) =>
			{
				booster.handle = handle;
				booster.heroes.AddRange(heroCards(userMessage));
				booster.isOpened = true;
				if (onDone != null)
					onDone(booster);
			}, onError);
		}

		// карты героев из изменения игрока: heroes.by_id.<id>.+exp, новый герой - +<id> со своим exp
		private static List<BoosterHero> heroCards(Dictionary<string, object> userMessage)
		{
			var result = new List<BoosterHero>();
			// A null diff or a diff without heroes.by_id gives an empty list.
			var heroes = userMessage == null ? null : userMessage.firstByPath<Dictionary<string, object>>(HeroesKey + "." + ByIdKey);
			if (heroes == null)
				return result;

			foreach (var hero in heroes)
			{
				var change = hero.Value as Dictionary<string, object>;
				if (change == null)
					continue;

				// A key with the Add command is a hero new to the player, whose exp is a plain
				// field; an existing hero's gain sits under +exp. Example: key +h1 with exp 30
				// gives card h1 with 30, key h2 with +exp 10 gives h2 with 10; zero or less adds
				// no card.
				var isNew = hero.Key.getMergeCommand() == MergeObject.MergeCommand.Add;
				object added;
				if (change.TryGetValue(isNew ? ExpKey : "+" + ExpKey, out added) && Convert.ToInt32(added) > 0)
					result.Add(new BoosterHero { id = hero.Key.getFieldName(), added = Convert.ToInt32(added) });
			}
			return result;
		}
	}
}
