/*
 * Pairs one player hero's state before a battle with its state after it.
 */
using Data;
using Data.GameObjects;
using GameGUI.Animations;
using GameGUI.ListView;
using GameGUI.Other;
using GameGUI.Widgets;
using TMPro;
using UnityEngine;

namespace GameGUI.Windows
{
	public class PlayerHeroChange
	{
		public PlayerHero heroBefore;

		public PlayerHero heroAfter;
	}
}
