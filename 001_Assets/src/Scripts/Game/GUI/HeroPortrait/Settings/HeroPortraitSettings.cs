/*
 * ScriptableObject asset holding per-size card layouts and per-faction bag names.
 */
using UnityEngine;

namespace GameGUI {
	[CreateAssetMenu(menuName = "Settings/HeroPortraitSettings")]
	public class HeroPortraitSettings : ScriptableObject {
		
		public MainCardSettings[] cards;

		public BagFactionSetting[] bagSettings;
	}
}
