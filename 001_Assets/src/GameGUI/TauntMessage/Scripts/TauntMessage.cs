/*
 * Shows a clickable speech-bubble text on its own canvas layer and lays it out toward the screen
 * side it sits on. Setting localeId translates the text and toggles the object off and on, so
 * OnEnable runs the layout again; a click hides it. The _started flag keeps that layout from
 * running on the first enable, which comes before Start has set up sorting and the click handler.
 */
using Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameGUI.TauntMessage
{
	public class TauntMessage : MonoBehaviour
	{
		[SerializeField] private Text _text;
		
		private bool _started;

		public string localeId
		{
			set
			{
				show(value);
			}
		}

		public bool shown
		{
			get
			{
				return gameObject.activeSelf;
			}

			set
			{
                gameObject.SetActive( value );
			}
		}

		private void Start()
		{
			var canvas = Platform.SceneUtils.findRoot<Canvas>(gameObject);

			var me = gameObject.GetComponent<Canvas>();
			me.overrideSorting = true;
			me.sortingLayerName = "UI";
			// Sorting one above the root canvas draws the bubble over the rest of that canvas.
			me.sortingOrder = canvas.sortingOrder + 1;
			
			gameObject.GetComponent<Button>().onClick.AddListener(delegate { shown = false; });
			_started = true;
			
			updateBeforeShow();
		}
		
		private void OnEnable()
		{
			if (!_started)
			{
				return;
			}
			
			updateBeforeShow();
		}

		private void show(string localeId)
		{
			// Deactivating first makes the reactivation below fire OnEnable even when the bubble
			// is already visible, so the layout is recomputed for every new text.
			shown = false;
			GetComponent<GUILocalized>().translate(_text, localeId);
			shown = true;
		}
		
		private void updateBeforeShow()
		{
			transform.localScale = Vector3.zero;
			
			var rectTransform = GetComponent<RectTransform>();
			var screenPart = GUIUtils.getScreenPart(rectTransform);
			var isLeft = GUIUtils.isLeft(screenPart);
			
			var anchors = isLeft ? new Vector2(1, 1) : new Vector2(0, 1);
			rectTransform.anchorMin = rectTransform.anchorMax = anchors;
			
			rectTransform.pivot = new Vector2(1, 0);
			
			// On the left side the bubble is mirrored around Y and anchored to its parent's
			// top-right corner. The text gets the same turn, so when it is a child of the bubble
			// the two 180° flips cancel and it reads normally.
			var rotation = isLeft ? Quaternion.Euler(0, 180, 0) : Quaternion.Euler(0, 0, 0);
			_text.rectTransform.localRotation = rotation;
			rectTransform.localRotation = rotation;
			
			rectTransform.anchoredPosition = isLeft ? new Vector2(30, 0): new Vector2(-30, 0);
		}
	}
}
