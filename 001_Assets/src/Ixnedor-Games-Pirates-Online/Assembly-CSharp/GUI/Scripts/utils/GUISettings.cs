/*
 * Holds interface colours, animation timings and per-language font settings in one asset. The
 * nested serializable classes group related fields so they appear as foldouts in the inspector.
 * Every group and list is initialised, so a fresh asset has no null members. rarityColors is the
 * one lookup method, and it falls back to a blank set when a rarity has no entry.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using UnityEngine;

namespace GameGUI
{
	// Настройки интерфейса (Resources/Settings/GUISettings): цвета, анимация, шрифты по языкам
	[CreateAssetMenu(menuName = "Settings/GUISettings")]
	public class GUISettings : ScriptableObject
	{
		/// <summary>
		/// [Serializable] on each nested class is what makes Unity save and show its fields;
		/// without it the whole group would be skipped.
		/// </summary>
		[Serializable]
		public class PrimaryColors
		{
			public Color info;
			public Color action;
			public Color actionExtra;
			public Color paltry;
			public Color attention;
			public Color warning;
			public Color cooldown;
			public Color freeze;
			public Color inlove;
			public Color noMoney;
			public Color disable;
		}

		[Serializable]
		public class MiscellaniosColors
		{
			public Color windowContentGlowColor;
			public Color windowContentBackColor;
			public Color windowContentOneTimeGlowColor;
			public Color windowContentOneTimeBackColor;
			public Color windowContentGlowClaimColor;
			public Color windowContentBackClaimColor;
			public Color subscriptionHeaderColor;
			public Color subscriptionGlowColor;
			public Color subscriptionBackColor;
			public Color clanWarFriendPanelColor;
			public Color clanWarFoePanelColor;
			public Color clanShopGlowColor;
			public Color clanShopBackColor;
			public Color vipRewardsColor;
			public Color offerContentBackColor;
		}

		[Serializable]
		public class ProfileColors
		{
			public Color profileNameColor;
			public Color myProfileNameColor;
		}

		[Serializable]
		public class ListColors
		{
			public Color BackListMy;
			public Color BackListOther;
			public Color BackListEnemy;
		}

		[Serializable]
		public class ChatColors
		{
			public Color ChatPlayerColor;
			public Color ChatOtherUserColor;
			public Color ChatOtherUserUnreadColor;
		}

		[Serializable]
		public class AbilityColors
		{
			public Color activeSpecialColor;
			public Color passiveSpecialColor;
			public Color extraSpecialColor;
		}

		[Serializable]
		public class ClanColors
		{
			public Color LeaderRankColor;
			public Color AssistantRankColor;
			public Color MemberRankColor;
		}

		// длительность анимации изменения значения: по проценту изменения, в пределах
		[Serializable]
		public class DurationParameters
		{
			public float percentPerSecond;
			public float minimumChangeSeconds;
			public float maximumChangeSeconds;
		}

		[Serializable]
		public class AnimationSettings
		{
			public int startNextAfterMs;
			/// <summary>
			/// Created up front so that code reading animation.durationParameters on a new asset
			/// gets an object rather than null.
			/// </summary>
			public DurationParameters durationParameters = new DurationParameters();
		}

		/// <summary>
		/// Each group is instantiated here, so reads such as primaryColors.info work before
		/// anything has been set in the inspector.
		/// </summary>
		public PrimaryColors primaryColors = new PrimaryColors();
		public MiscellaniosColors miscellaniosColors = new MiscellaniosColors();
		public ProfileColors profileColors = new ProfileColors();
		public ListColors listColors = new ListColors();
		public ChatColors chatColors = new ChatColors();
		public AbilityColors abilityColors = new AbilityColors();
		public ClanColors clanColors = new ClanColors();
		public AnimationSettings animation = new AnimationSettings();
		/// <summary>
		/// rarityColors searches this list linearly; if a rarity appears more than once, the first
		/// entry wins.
		/// </summary>
		public List<RarityColors> rarityColorSets = new List<RarityColors>();
		public List<LabelColorSet> vipRibbonColors = new List<LabelColorSet>();
		// цвета плашек-лент по SplashColorSet (по порядку значений)
		public List<LabelColorSet> splashColors = new List<LabelColorSet>();
		public List<FontsLocalizationSettingsGroup> fontLocalizationSettings = new List<FontsLocalizationSettingsGroup>();

		public RarityColors rarityColors(GOHeroRarity rarity)
		{
			// A missing rarity yields a new RarityColors with only rarity set. It is not added to
			// the list, so every miss allocates a fresh object.
			return rarityColorSets.Find(set => set.rarity == rarity) ?? new RarityColors { rarity = rarity };
		}
	}
}
