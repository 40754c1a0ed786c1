/*
 * Serializable pairing of one hero faction with a bag name, set in the inspector.
 */
using System;
using UnityEngine;

namespace GameGUI {
	[Serializable]
	public class BagFactionSetting {
		public Data.GameObjects.GOHeroFaction faction;
		public string bagName;
	}
}
