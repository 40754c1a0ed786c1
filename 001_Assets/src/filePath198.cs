/*
 * Base for tutorial actions that attach a GUI object to a target on the current screen or dialog.
 * Execute subscribes to the subclass's destroy event and calls eventExecuted once right away, so
 * the object appears without waiting for a GUI event, then reports the end. Subclasses supply
 * objectName and destroyEventName and locate targets with findObjectFromLists. destroyObject and
 * shutdownActions remove the object that is shown.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Quest
{
	public abstract class ShowTutorialObjectAction : BaseTrigger
	{
		private const string LogTag = "ShowTutorialObjectAction";
		protected readonly GameGUI.IGUIManager _guiManager;
		protected readonly GameGUI.IGUILoader _guiLoader;
		protected GameObject _target;
		protected GameObject _currentTutorialObject;

		protected abstract string objectName { get; }
		protected abstract string destroyEventName { get; }


		public ShowTutorialObjectAction(ILog log, Core.IEventDispatcher eventDispatcher, GameGUI.IGUIManager guiManager, GameGUI.IGUILoader guiLoader)
			: base(log, eventDispatcher)
		{
			_guiManager = guiManager;
			_guiLoader = guiLoader;
		}

		protected override string[] triggersName
		{
			get
			{
				return new string[] {
					"dialog_ready",
					"dialog_closed",
					"screen_ready",
					"otherui_refreshed",
				};
			}
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			_eventDispatcher.addEventListener(destroyEventName, onObjectRemove);

			_log.Log(LogTag, SubTag, false);

			eventExecuted(null);
			actionEnd();
		}

		/// <summary>
		/// A non-empty otherObject bypasses the path lists: its fuzzy-path lookup result, or null,
		/// is returned. Otherwise the dialog list is used while a window is shown and the screen
		/// list in all other cases. Only paths rooted at the current view are tried, and the first
		/// hit wins.
		/// </summary>
		protected GameObject findObjectFromLists(List<string> screenObjects, List<string> dialogObjects,
			out string resultPath, string otherObject = "", bool onlyActive = true)
		{
			GameObject result = null;
			var pathList = _guiManager.currentWindow != null && _guiManager.currentWindow.isShowed ? dialogObjects : screenObjects;
			bool isTargetIsScreen = _guiManager.currentWindow == null || !_guiManager.currentWindow.isShowed;
			GameGUI.IGUIView currentGUIView = isTargetIsScreen ? _guiManager.currentScreen : ((GameGUI.IGUIView)_guiManager.currentWindow);
			resultPath = string.Empty;

			if (!string.IsNullOrEmpty(otherObject))
			{
				var go = Platform.SceneUtils.objectByFuzzyPath(otherObject, null, onlyActive);
				if (go != null)
				{
					result = go;
					resultPath = otherObject;
				}
				return result;
			}

			for (int i = 0; i < pathList.Count; i++)
			{
				string path = pathList[i];

				if (Platform.SceneUtils.isRootOfPath(currentGUIView, path))
				{
					// On a screen, a path with no dot names the screen itself, so the screen's own
					// GameObject is returned. Longer screen paths are reduced with subPath before
					// lookup, while dialog paths are searched as given.
					if (isTargetIsScreen && !path.Contains("."))
					{
						result = currentGUIView.GetComponent<GameGUI.GUIView>().gameObject;
						resultPath = path;
						break;
					}

					string generalPath = isTargetIsScreen ? Platform.SceneUtils.subPath(path) : path;
					var go = Platform.SceneUtils.objectByFuzzyPath(generalPath, null, onlyActive);
					if (go != null)
					{
						result = go;
						resultPath = generalPath;
						break;
					}
				}
			}

			return result;
		}

		protected void destroyObject()
		{
			if (_currentTutorialObject != null)
			{
				GameGUI.TutorialTip tip = _currentTutorialObject.GetComponent<GameGUI.TutorialTip>();
				// A visible TutorialTip is hidden through its own hide call; any other object, or
				// one that is inactive, is destroyed directly.
				if (tip != null && _currentTutorialObject.activeInHierarchy && _currentTutorialObject.activeSelf)
				{
					tip.hide();
				}
				else
				{
					Object.Destroy(_currentTutorialObject);
				}
			}
		}

		/// <summary>
		/// A destroy event hard-shuts this action only when its payload string equals this action's
		/// objectName.
		/// </summary>
		private void onObjectRemove(object objectName)
		{
			if (this.objectName == objectName as string)
			{
				hardShutdown();
			}
		}

		/// <summary>
		/// The base shutdown runs first, then the destroy listener is removed and the shown object
		/// is cleared.
		/// </summary>
		protected override void shutdownActions(bool isHardShutdown = false)
		{
			base.shutdownActions(isHardShutdown);
			_eventDispatcher.removeEventListener(destroyEventName, onObjectRemove);
			destroyObject();
		}
	}
}
