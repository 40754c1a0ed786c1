using System;
using Data.GameObjects;
using UnityEngine;

namespace GameGUI
{
	// Цвета редкости героя (GUISettings): текст, фон, полоса опыта, рамка уровня
	[Serializable]
	public class RarityColors
	{
		public GOHeroRarity rarity;
		public Color textColor;
		public Color rarityBackColor;
		public Color experienceBarFillColor;
		public Color experienceBarBackColor;
		public Color levelBorder;
	}
}
