/*
 * Restricts input to a single UI element until the player clicks it. Execute starts
 * checkTargetPressed as a coroutine that runs each frame: it finds the target by fuzzy path,
 * covers the rest of the UI with a full-screen blocker, marks the target with a highlight particle
 * and relays mouse presses to the target by hand. shutdownActions undoes that state: it sends the
 * unlock event, re-enables the target's raycaster, destroys the blocker and particle, and cancels
 * the coroutine.
 */
using Common;
using System.Collections;
using GameGUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;


namespace Game.Quest
{
	[ActionData("ui_elem_only_interactive", "UI/One Element Interactive")]
	public class ToggleOnlyUIElementInteractiveActionData : BaseActionData
	{
		[ActionField("Target element path:")]
		public string target;
		[ActionField("Effect offset:", 1)]
		public Data.Position2D effectOffset = new Data.Position2D();

		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}


	[Action("ui_elem_only_interactive")]
	public class ToggleOnlyUIElementInteractiveAction : BaseAction
	{
		private const string BlinkParticleName = "Effects/GUI/TutorialHighlight_Base";

		private readonly IHomeThreadHelper _homeThread;
		private readonly IParticlePlayer _particlePlayer;
		private Core.IEventDispatcher _eventDispatcher;

		private GameObject _blocker;
		private ParticleSystem _particle;
		private GameObject _target;
		private ToggleOnlyUIElementInteractiveActionData _data;
		private ISchedulerTask _schedulerTask;
		private ICoroutineState _coroutineState;

		public ToggleOnlyUIElementInteractiveAction(IHomeThreadHelper homeThread, ILog log,
			Core.IEventDispatcher eventDispatcher, IParticlePlayer particlePlayer) : base(log)
		{
			_homeThread = homeThread;
			_particlePlayer = particlePlayer;
			_eventDispatcher = eventDispatcher;
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			_data = actionData as ToggleOnlyUIElementInteractiveActionData;
			_coroutineState = _homeThread.executeCoroutine(checkTargetPressed());
		}

		private IEnumerator checkTargetPressed()
		{
			// A single event-data object with no event system is reused for every forwarded
			// pointer call.
			var pointerDataDummy = new PointerEventData(null);
			List<BaseRaycaster> raycasters = new List<BaseRaycaster>();
			GraphicRaycaster buttonRaycaster = null;

			while (true)
			{
				// Runs on the first frame and whenever the target is gone (Unity compares a
				// destroyed object as null). The old blocker and particle are discarded before
				// searching again.
				if (_target == null)
				{
					destroyObjects();

					_target = Platform.SceneUtils.objectByFuzzyPath(_data.target, null, false);
					// A target that is not found or not active is retried on the next frame.
					if (_target == null || !_target.activeSelf || !_target.activeInHierarchy)
					{
						_target = null;
						yield return null;
						continue;
					}

					_eventDispatcher.executeEventImmediately("one_element_interactive_lock", true);

					// The Text component makes the blocker a UI graphic. Parenting it last under
					// the global canvas and filling the parent places it over the whole UI.
					_blocker = new GameObject(string.Format("Blocker_for_all_but_{0}", _target.name), typeof(RectTransform), typeof(Text));
					_blocker.transform.SetParent(GUICanvasGlobalContainer.globalCanvas.transform);
					_blocker.transform.SetAsLastSibling();
					GUIUtils.fillParent(_blocker.GetComponent<RectTransform>());

					_particle = _particlePlayer.playUIParticle(BlinkParticleName, _target.GetComponent<RectTransform>(), true);

					// A RectTransform added to the particle's parent carries effectOffset, and
					// LayoutElement.ignoreLayout keeps any layout group from repositioning it.
					var parentRectTransform = _particle.transform.parent.gameObject.AddComponent<RectTransform>();
					parentRectTransform.anchoredPosition = _data.effectOffset.toVector();

					var layoutElement = _particle.transform.parent.gameObject.AddComponent<LayoutElement>();
					layoutElement.ignoreLayout = true;

					// The raycasters are collected once per target and used for every later
					// pointer-over test.
					raycasters = Platform.SceneUtils.objectsOfType<BaseRaycaster>();

					// The target's own GraphicRaycaster stays disabled until a successful click or
					// shutdown re-enables it.
					buttonRaycaster = _target.GetComponent<GraphicRaycaster>();
					if (buttonRaycaster != null)
					{
						buttonRaycaster.enabled = false;
					}
				}

				// Waits for a left-button press that lands on the target; all other presses are
				// ignored.
				if (!Input.GetMouseButtonDown(0) || !GUIUtils.isPointerOver(raycasters, _target))
				{
					yield return null;
					continue;
				}

				if (_particle != null)
				{
					_particle.gameObject.SetActive(false);
				}

				// Pointer down and enter are forwarded by hand. While the button is held, enter or
				// exit is resent each frame, so entered records whether the pointer is still over
				// the target.
				_target.GetComponent<IPointerDownHandler>().OnPointerDown(pointerDataDummy);
				_target.GetComponent<IPointerEnterHandler>().OnPointerEnter(pointerDataDummy);
				bool entered = true;

				while (!Input.GetMouseButtonUp(0))
				{
					entered = GUIUtils.isPointerOver(raycasters, _target);
					if (entered)
					{
						_target.GetComponent<IPointerEnterHandler>().OnPointerEnter(pointerDataDummy);
					}
					else
					{
						_target.GetComponent<IPointerExitHandler>().OnPointerExit(pointerDataDummy);
					}
					yield return null;
				}

				{
					_target.GetComponent<IPointerUpHandler>().OnPointerUp(pointerDataDummy);
					// Releasing over the target ends the action and delivers the click. Releasing
					// elsewhere shows the particle again, and the outer loop waits for another
					// press.
					if (entered)
					{
						actionEnd();

						_target.GetComponent<IPointerClickHandler>().OnPointerClick(pointerDataDummy);
						if (buttonRaycaster != null)
						{
							buttonRaycaster.enabled = true;
						}

						if (_target != null)
						{
							// When present, ButtonExtended is asked to process the click
							// immediately.
							var ext = _target.GetComponent<ButtonExtended>();
							if (ext != null)
							{
								ext.checkClickEventImmediately();
							}
						}

						yield break;
					}

					if (_particle != null)
					{
						_particle.gameObject.SetActive(true);
					}
				}
			}
		}

		private void destroyObjects()
		{
			// Uses Unity's object truthiness, so a blocker that was already destroyed is skipped.
			if (_blocker)
			{
				Object.Destroy(_blocker);
				_blocker = null;
			}

			if (_particle != null)
			{
				Object.Destroy(_particle.gameObject);
				_particle = null;
			}
		}

		protected override void shutdownActions(bool isHardShutdown = false)
		{
			// The unlock is sent in every case, including when the target was never found and no
			// lock was sent.
			_eventDispatcher.executeEventImmediately("one_element_interactive_lock", false);
			if (_target != null)
			{
				var targetRaycaster = _target.GetComponent<GraphicRaycaster>();
				if (targetRaycaster != null)
				{
					targetRaycaster.enabled = true;
				}
			}
			destroyObjects();	
			if (_coroutineState != null)
			{
				_coroutineState.cancel();
				_coroutineState = null;
			}
			base.shutdownActions(isHardShutdown);
		}
	}
}
