/*
 * Selection gesture built on arrow buttons that report clicks by id. While the gesture is active,
 * a click records the id and forwards it through gestureData. setParameters expects an object
 * array of a visible-button count and a list of indices to tint red. It shows only the first count
 * buttons and recolours the listed ones. animateHideScale shrinks one arrow over 0.2 s. For the
 * selected arrow, iTween also calls hideComplete on this object when the shrink ends.
 */
using System.Collections.Generic;
using Data.Battle;
using Platform;
using UnityEngine;

namespace Game.Battle
{
	public class GestureMultiSelect : Gesture
	{
		public GestureSelectArrow[] selectButtons;

		protected MeshRenderer _selectedArrowMesh;
		protected int _selectedButtonId = -1;

		protected readonly Color _hateColor = Color.red;

		public override void startGesture()
		{
			base.startGesture();

			for (int i = 0; i < selectButtons.Length; i++)
			{
				selectButtons[i].onClick += onTouch;
			}
		}

		public void onTouch(int buttonId)
		{
			// Clicks outside the active window are ignored.
			if (_isActive)
			{
				_selectedButtonId = buttonId;
				gestureData(buttonId);
			}
		}

		public override void setParameters(object parameters)
		{
			if (parameters != null)
			{
				var _parameters = parameters as object[];
				// Element 0 must be an int; element 1 must be a List<int> of button indices.
				var selectCount = (int)_parameters[0];
				var rageHeroes = _parameters[1] as List<int>;
				for (var i = 0; i < selectButtons.Length; i++)
				{
					selectButtons[i].gameObject.SetActive(i < selectCount);
					if (rageHeroes.Contains(i))
					{
						setHate(selectButtons[i].gameObject);
					}
				}
			}
		}

		protected virtual void setHate(GameObject arrowObj)
		{
			var mat = arrowObj.findChildRecursive<MeshRenderer>().material;
			// The RGB becomes red while the material's existing alpha is kept.
			var c = new Color(_hateColor.r, _hateColor.g, _hateColor.b, mat.GetColor(ShaderCachedProperties._Color).a);
			mat.SetColor(ShaderCachedProperties._Color, c);
		}

		private void animateHideScale(int arrowId)
		{
			var arrow = selectButtons[arrowId];
			var tweenHashtable = iTween.Hash(
				"scale", Vector3.zero,
				"time", 0.2f,
				"easetype", iTween.EaseType.easeInBack,
				"ignoretimescale", true
				);
			if (arrowId == _selectedButtonId)
			{
				tweenHashtable.Add("oncomplete", "hideComplete");
				tweenHashtable.Add("oncompletetarget", gameObject);
			}

			iTween.ScaleTo(arrow.gameObject, tweenHashtable);
		}

		private void changeArrowColor(Color color)
		{

		}
	}
}
