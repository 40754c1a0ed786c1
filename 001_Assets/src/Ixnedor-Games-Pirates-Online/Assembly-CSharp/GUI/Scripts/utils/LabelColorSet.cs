using System;
using UnityEngine;

namespace GameGUI
{
	// Цвета ленты-надписи: обводка и щит
	[Serializable]
	public class LabelColorSet
	{
		public Color strokeColor;
		public Color shieldColor;
	}
}
