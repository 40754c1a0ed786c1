using System;
using GameGUI.Screens;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Store
{
	/// <summary>
	/// Сундук со снаряжением после покупки: виджет открытого сундука поверх экрана, закрывается кнопкой "продолжить"
	/// </summary>
	public partial class GearBooster
	{
		[SerializeField] private Button _continueButton;

		private readonly LazyInjection<ISimpleLibrary<Booster>> _boosters = new LazyInjection<ISimpleLibrary<Booster>>();

		private BoosterWrapper _opened;
		private bool _accrueOnClose;
		private Action _onClosed;

		// сундук открыт (booster.handle - что выпало); по "продолжить" награда отпускается (accrueOnClose) и вызывается onClosed
		public void init(BoosterWrapper booster, bool accrueOnClose, Action onClosed)
		{
			_opened = booster;
			_accrueOnClose = accrueOnClose;
			_onClosed = onClosed;
			init(_boosters.instance.itemById(booster.boosterId));
			_continueButton.onClick.AddListener(close);
		}

		private void close()
		{
			_continueButton.onClick.RemoveListener(close);
			if (_accrueOnClose)
			{
				_opened.handle.Dispose();
			}
			Destroy(gameObject);
			if (_onClosed != null)
			{
				_onClosed();
			}
		}
	}
}
