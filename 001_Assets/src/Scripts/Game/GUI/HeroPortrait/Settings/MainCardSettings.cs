/*
 * Serializable layout values for one hero portrait size: card, level badge and its text anchors,
 * gear, footer, and text sizes.
 */
using System;
using UnityEngine;

namespace  GameGUI{

	[Serializable]
	public class MainCardSettings {

		public HeroPortrait.HeroPortraitSize size;
		public Vector2 cardSize;
		public Vector2 lvl;
		public int lvlTextSize;
		public Vector2 lvlTextAnchorLeftBottom, lvlTextAnchorRightTop;
		public float panelOffset;
		
		public Vector2 gear;
		public Vector2 footer;
		public Vector2 gearBox;
		public int textSize;
		public int gearRibbonWeight;
	}
}
