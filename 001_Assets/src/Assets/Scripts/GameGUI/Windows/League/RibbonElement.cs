/*
 * Holds the serialized references for one ribbon: image, rect, disabled and enabled backgrounds,
 * button and tooltip anchor.
 */
using System;
using Data.GameObjects.League;
using GameGUI.Other;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.League
{
	[Serializable]
	public class RibbonElement
	{
		public Image image;
		public RectTransform rect;
		public Image bkg_dis;
		public Image bkg_en;
		public Button button;
		public GameObject tooltipAnchor;
	}
}
