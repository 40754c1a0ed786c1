/*
 * Runs a tutorial hint bubble that can be anchored to one of nine screen regions. It can also
 * show, hide or destroy other scene objects named in a semicolon-separated path list. The tip
 * registers with TutorialObjectHelper on Start and re-registers on destroy. It listens for
 * tutorial objects being enabled so it can move out from under the tutorial hand. Hiding fades it
 * out and then destroys it, so a hidden tip cannot be shown again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	public class TutorialTip : GUIView, ITutorialObject
	{
		public enum ScreenPosition
		{
			Center = 0,
			Top = 1,
			Bottom = 2,
			TopLeft = 3,
			Left = 4,
			BottomLeft = 5,
			TopRight = 6,
			Right = 7,
			BottomRight = 8
		}

		public int priority;

		public bool hideOnClick = true;

		public Text tipText;
		public ScreenPosition position;

		public CanvasGroup canvasGroup;
		public Button tipButton;

		public string linkedTutorObjName;
		private GameObject[] __linkedObjects;

		/// <summary>
		/// Resolved on first use. "A;;B" splits into A, empty and B, and the empty entry is
		/// skipped. Only found objects that carry an ITutorialObject component are kept. The result
		/// is cached only when at least one object matched, so an empty result is looked up again
		/// on every access.
		/// </summary>
		private GameObject[] _linkedObjects
		{
			get
			{
				if (__linkedObjects == null)
				{
					List<GameObject> list = new List<GameObject>();
					string[] paths = linkedTutorObjName.Split(new[]
					{
						';'
					});
					foreach (string path in paths)
					{
						if (string.IsNullOrEmpty(path))
						{
							continue;
						}
						GameObject gameObject = GameObject.Find(path);
						if (gameObject != null && gameObject.GetComponent(typeof(ITutorialObject)))
						{
							list.Add(gameObject.gameObject);
						}
					}
					if (list.Count > 0)
					{
						__linkedObjects = list.ToArray();
					}
				}
				return __linkedObjects;
			}
		}

		public int objectPriority => priority;

		GameObject ITutorialObject.gameObject => base.gameObject;

		protected override void Awake()
		{
			base.Awake();
			tipButton.onClick.AddListener(delegate
			{
				if (hideOnClick)
				{
					// Linked objects are destroyed before the tip starts fading.
					changeAllLinkedObject(delegate(GameObject obj)
					{
						Destroy(obj);
					});
					hide();
				}
			});
		}

		protected override void Start()
		{
			base.Start();
			TutorialObjectHelper.updateTutorialObjects(this);
			// The check also runs at once for the current hand, because the hand may already be
			// active before this tip subscribes.
			TutorialObjectHelper.onTutorialObjectEnabled += fixTutorialHandOverlap;
			fixTutorialHandOverlap(TutorialObjectHelper.currentHand());
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// The priority is lowered to -1 before updateTutorialObjects runs again, so the helper
			// re-evaluates with this tip at the lowest value.
			priority = -1;
			TutorialObjectHelper.onTutorialObjectEnabled -= fixTutorialHandOverlap;
			TutorialObjectHelper.updateTutorialObjects(this);
		}

		public void show(ScreenPosition position, string text, Vector2 positionOffset)
		{
			show();
			tipText.text = text;
			Vector2 zero = Vector2.zero;
			Vector2 zero2 = Vector2.zero;
			// Placement is read from the enum name. For example, TopLeft gives anchor (0.05, 0.9)
			// and pivot (0, 1), BottomRight gives anchor (0.95, 0.1) and pivot (1, 0), and Center
			// uses 0.5 for both.
			if (position.ToString().Contains("Top"))
			{
				zero.y = 0.9f;
				zero2.y = 1f;
			}
			else if (position.ToString().Contains("Bottom"))
			{
				zero.y = 0.1f;
				zero2.y = 0f;
			}
			else
			{
				zero.y = 0.5f;
				zero2.y = 0.5f;
			}
			if (position.ToString().Contains("Left"))
			{
				zero.x = 0.05f;
				zero2.x = 0f;
			}
			else if (position.ToString().Contains("Right"))
			{
				zero.x = 0.95f;
				zero2.x = 1f;
			}
			else
			{
				zero.x = 0.5f;
				zero2.x = 0.5f;
			}
			RectTransform component = GetComponent<RectTransform>();
			component.anchorMin = zero;
			component.anchorMax = zero;
			component.pivot = zero2;
			component.anchoredPosition = positionOffset;
			fixTutorialHandOverlap(TutorialObjectHelper.currentHand());
		}

		public override void hide()
		{
			// The fade lasts 0.25 s and ignores timescale. iTween calls changeAlpha and
			// hideComplete by name through messages, so renaming either method breaks the fade or
			// the final destroy.
			iTween.ValueTo(base.gameObject, iTween.Hash("from", canvasGroup.alpha, "to", 0f, "time", 0.25f, "onUpdate", "changeAlpha", "onComplete", "hideComplete", "ignoretimescale", true));
		}

		private void changeAlpha(float value)
		{
			canvasGroup.alpha = value;
		}

		private void hideComplete()
		{
			Destroy(base.gameObject);
		}

		private void fixTutorialHandOverlap(ITutorialObject tutorialObject)
		{
			TutorialHand tutorialHand = tutorialObject as TutorialHand;
			// Only a TutorialHand that is active both locally and in the hierarchy is checked; any
			// other tutorial object is ignored.
			if (tutorialHand == null || !tutorialHand.gameObject.activeSelf || !tutorialHand.gameObject.activeInHierarchy)
			{
				return;
			}
			// Layouts are forced up to date first so the overlap test uses current rect sizes.
			Canvas.ForceUpdateCanvases();
			RectTransform component = GetComponent<RectTransform>();
			if (!GUIUtils.overlaps(component, tutorialHand.handFrame))
			{
				return;
			}
			Transform parent = base.transform.parent;
			// The tip is briefly reparented to the hand frame so positionCorner works in that
			// frame's space. Reparenting back with world position kept preserves the new
			// placement.
			base.transform.SetParent(tutorialHand.handFrame, worldPositionStays: true);
			Vector2 screenPosition = GUIUtils.getScreenPosition(tutorialHand.handFrame);
			GUIUtils.positionCorner(component, -screenPosition);
			base.transform.SetParent(parent, worldPositionStays: true);
		}

		public void changeLinkedObjectsVisible(bool isVisible)
		{
			changeAllLinkedObject(delegate(GameObject obj)
			{
				obj.SetActive(isVisible);
			});
		}

		private void changeAllLinkedObject(Action<GameObject> operation)
		{
			GameObject[] array = _linkedObjects;
			if (array != null)
			{
				for (int i = 0; i < array.Length; i++)
				{
					// Unity objects that were destroyed compare equal to null, so entries
					// destroyed since caching are skipped.
					if (array[i] != null)
					{
						operation(array[i]);
					}
				}
			}
		}
	}
}
