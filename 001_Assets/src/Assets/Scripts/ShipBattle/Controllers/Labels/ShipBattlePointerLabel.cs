/*
 * A battle pointer label whose pointer background uses the label's material instance tinted with
 * the action colour; the extra label object is shown only when the base reports the target not
 * visible.
 */
using UnityEngine;
using UnityEngine.UI;
using GameGUI;
using Game.MapObjects.Labels;

namespace Game.ShipsBattle
{
	public class ShipBattlePointerLabel: LabelWithPointer
	{
		[SerializeField]
		private GameObject _label;

		protected override void Start ()
		{
			base.Start ();
			_pointerBackground.material = labelMaterialInstance;
			colorizeShield (_pointerBackground, GUIConstant.ColorAction);
		}

		protected override bool visibleElements (Vector3 targetViewportPos, float fieldOfView)
		{
			bool isVisible = base.visibleElements (targetViewportPos, fieldOfView);
			_label.SetActive (!isVisible);
			return isVisible;
		}
	}
}
