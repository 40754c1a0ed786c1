/*
 * Exposes scene references for a booster stand: camera position, portrait canvas, a character
 * stand point and a serialized hero portrait.
 */
using UnityEngine;
using Data.GameObjects;
using Game;
using Platform;
using Data;

namespace GameGUI.Screens
{
	public class BoosterStand : MonoBehaviour
	{
		public Transform cameraPosition;
		public Canvas portraitCanvas;
		public GUICharacterStandPoint stand;
		[SerializeField] HeroPortrait _heroPortrait;


		public HeroPortrait currentPortrait { get { return _heroPortrait; } }
		
		public void clear()
		{
		}

	}
}
