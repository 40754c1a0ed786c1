/*
 * Applies player bonuses to rewards. A VIP currency coefficient scales currencies, and per-rarity
 * card experience bonuses come from VIP status and the "ship_card_buff" tech-tree buff. Services
 * are looked up from TheGame.ioc on every call, except VIP settings, which are created once and
 * cached. getCardBonus adds up the same two card sources for a single rarity.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects;
using Game.Auxiliary;
using Game.TechTree;
using Game.VIPStatus;
using UnityEngine;
using GameGUI.Windows;

namespace Game
{
	public static class BonusesHelper
	{
		/// <summary>
		/// Passed to multiply as the currency set to scale, with each of its four currency fields
		/// set to 1.
		/// </summary>
		public static readonly RecompenseHelper BonusCurrencies = new RecompenseHelper{premium = 1, gold = 1, battle_points = 1, tech_points = 1};
		
		private const string ShipCardBuff = "ship_card_buff";

		private static VIPStatusSettings _vipStatusSettings;
		public static VIPStatusSettings.VIPStatusData VIPStatusSettingsData
		{
			get
			{
				if(_vipStatusSettings == null)
				{
					_vipStatusSettings = IoCUtility.instantiateWithDependencies<VIPStatusSettings>(TheGame.ioc);
				}
				return _vipStatusSettings.Data;
			}
		}

		public static VIPStatusSettings.VIPStatusDataElement getDataForType(this VIPStatusSettings.VIPStatusData data, GOVIPStatusType type)
		{
			// Returns null for null data and for any type other than Collection or Payment.
			if(data == null)
			{
				return null;
			}

			switch(type)
			{
				case GOVIPStatusType.Collection:
					return data.objects.collection;
				case GOVIPStatusType.Payment:
					return data.objects.payments;
			}
			return null;
		}

		public static RecompenseHelper addBonuses(this RecompenseHelper reward, bool roundToTen = false)
		{
			if(reward == null)
			{
				return reward;
			}
			RecompenseHelper tempReward = new RecompenseHelper(reward);
			IPlayerState ps = TheGame.ioc.getClass<IPlayerState>();
			if (ps != null && ps.state != null && ps.state.vip_status != null)
			{
				// Example: currency_coef 0.2 gives a factor of 1.2. The roundToTen flag chooses
				// RoundToTen over RoundToZero.
				tempReward = tempReward.multiply(1 + ps.state.vip_status.currency_coef, BonusCurrencies, roundToTen ? RecompenseHelper.RoundStrategy.RoundToTen : RecompenseHelper.RoundStrategy.RoundToZero);
				addBonusCard(tempReward, ps.state.vip_status.card_bonus);
			}
			ITechTreeModel tt = TheGame.ioc.getClass<ITechTreeModel>();
			if (tt != null) 
			{
				TechTreeBuffWrapper buff = tt.getBuff(ShipCardBuff);
				if (buff != null && buff.buffData != null && buff.playerBuffData != null)
				{
					// A second call, so the buff's bonus stacks on top of the VIP bonus.
					addBonusCard(tempReward, buff.buffData.getHeroExp(buff.playerBuffData.current_lvl));
				}
			}
			return tempReward;
		}

		private static void addBonusCard(RecompenseHelper reward, Dictionary<string, int> hero_exp_bonus)
		{
			if (reward == null || 
				hero_exp_bonus == null || 
				reward.hero_exp == null ||
				hero_exp_bonus.Count == 0 || 
				reward.hero_exp.Count == 0)
			{
				return;
			}
			IHeroesLibrary lib = TheGame.ioc.getClass<IHeroesLibrary>();
			// The keys are copied to a list first, because values are written inside the loop.
			List<string> cards = new List<string>(reward.hero_exp.Keys);
			for (int i = 0; i < cards.Count; i++)
			{
				GOHeroTemplate card = lib.heroById(cards[i]);
				// Only cards already earning experience get the rarity bonus. Example: a rare card
				// with 100 and bonus {"rare": 10} ends at 110.
				if (card != null && 
					hero_exp_bonus.ContainsKey(card.rarity.ToString()) && 
					reward.hero_exp[cards[i]] > 0)
				{
					reward.hero_exp[cards[i]] += hero_exp_bonus[card.rarity.ToString()];
				}
			}
		}

		public static int getCardBonus(string rarity)
		{
			// Returns 0 when neither source has the rarity. Example: VIP 5 and buff 3 give 8.
			int res = 0;
			IPlayerState ps = TheGame.ioc.getClass<IPlayerState>();
			if (ps != null && ps.state != null)
			{
				GOVIPStatus vipStatus = ps.state.vip_status;
				if (vipStatus != null && vipStatus.card_bonus != null && vipStatus.card_bonus.ContainsKey(rarity))
				{
					res += vipStatus.card_bonus[rarity];
				}
			}
			ITechTreeModel tt = TheGame.ioc.getClass<ITechTreeModel>();
			if (tt != null) 
			{
				TechTreeBuffWrapper buff = tt.getBuff(ShipCardBuff);
				if (buff != null && buff.buffData != null && buff.playerBuffData != null)
				{
					Dictionary<string, int> additionalBuff = buff.buffData.getHeroExp(buff.playerBuffData.current_lvl);
					if (additionalBuff != null && additionalBuff.ContainsKey(rarity))
					{
						res += additionalBuff[rarity];
					}
				}
			}
			return res;
		}

		public class CardBonuses
		{
			public int common;
			public int uncommon;
			public int rare;
			public int legendary;
			public int epic;

			public CardBonuses() { }
			public CardBonuses(Dictionary<string, int> values)
			{
				// A missing key leaves its field at 0.
				values.TryGetValue("common", out common);
				values.TryGetValue("uncommon", out uncommon);
				values.TryGetValue("rare", out rare);
				values.TryGetValue("legendary", out legendary);
				values.TryGetValue("epic", out epic);
			}
			/// <summary>
			/// Every value must be a boxed int, or the cast throws.
			/// </summary>
			public CardBonuses(Dictionary<string, object> values) : this(values.ToDictionary(k => k.Key, v => (int)v.Value)) { }

			public List<int> getValuesList()
			{
				return new List<int>(){common, uncommon, rare, legendary, epic};
			}
			
			public int getSum()
			{
				return common + uncommon + rare + legendary + epic;
			}
		}
	}
}
