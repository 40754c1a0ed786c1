/*
 * Exposes the scene's UI canvas through a static instance. The newest Awake sets it, and it is
 * cleared only when that same object is destroyed.
 */
using UnityEngine;

namespace GameGUI
{
	// Глобальный канвас интерфейса: родитель окон и панелей, держит общие контейнеры и панели
	public partial class GUICanvasGlobalContainer : MonoBehaviour
	{
		public static GUICanvasGlobalContainer instance { get; private set; }

		public static Canvas globalCanvas
		{
			// Null while no instance exists.
			get { return instance == null ? null : instance.GetComponent<Canvas>(); }
		}

		public Camera UICamera;
		public RectTransform _toppingContainer;
		public Transform notificationQueue;
		public LetterBox letterBox;

		private void Awake()
		{
			instance = this;
		}

		private void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}
	}
}
