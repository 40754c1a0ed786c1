using System;
using UnityEngine;

namespace GameGUI
{
	// Базовый класс окон, экранов и панелей: показ/скрытие, готовность, закрытие
	public abstract class GUIView : MonoBehaviour, IGUIView
	{
		public event Action<IGUIView> onReady;
		public event Action<IGUIView> onReadyOnce;
		public event Action<IGUIView> onClosed;

		private bool _started;
		private bool _isShowed;
		private bool _readyNotified;
		private bool _isClosed;
		private GUILocalized _localization;

		// менеджер окон и экранов для наследников
		protected readonly LazyInjection<IGUIManager> guiManager = new LazyInjection<IGUIManager>();
		// загрузчик окон, панелей и виджетов для наследников
		protected readonly LazyInjection<IGUILoader> guiLoader = new LazyInjection<IGUILoader>();

		// готов, когда отработал Start; наследники добавляют свои условия и зовут TryReady()
		public virtual bool isReady { get { return _started; } }

		public bool isShowed { get { return _isShowed && this != null && gameObject.activeSelf; } }

		public bool isActive { get { return this != null && gameObject.activeInHierarchy; } }

		// переводы текстов вида (компонент GUILocalized на нём)
		protected GUILocalized localization
		{
			get
			{
				if (_localization == null)
					_localization = GetComponent<GUILocalized>();
				return _localization;
			}
		}

		protected virtual void Awake()
		{
		}

		protected virtual void Start()
		{
			_started = true;
			TryReady();
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual void show()
		{
			_isShowed = true;
			gameObject.SetActive(true);
			TryReady();
		}

		public virtual void hide()
		{
			_isShowed = false;
			_readyNotified = false;
			if (this != null)
				gameObject.SetActive(false);
		}

		public virtual void close()
		{
			if (_isClosed)
				return;

			_isClosed = true;
			_isShowed = false;

			if (onClosed != null)
				onClosed(this);

			if (this != null)
				Destroy(gameObject);
		}

		public virtual void onBackButton()
		{
		}

		// сообщает о готовности показанного вида один раз за показ; onReadyOnce - один раз за жизнь
		protected void TryReady()
		{
			if (_readyNotified || !_isShowed || !isReady)
				return;

			_readyNotified = true;

			if (onReady != null)
				onReady(this);

			if (onReadyOnce != null)
			{
				var once = onReadyOnce;
				onReadyOnce = null;
				once(this);
			}
		}
	}
}
