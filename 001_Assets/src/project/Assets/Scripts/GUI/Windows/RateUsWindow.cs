/*
 * Awake clears any earlier listeners and wires both buttons. Rating opens the store page built
 * from the application identifier, raises onRate and closes the window; Later only closes it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	/// <summary>
	/// Окно "оцените игру": "Оценить" открывает страницу игры в магазине, "Позже" закрывает окно
	/// </summary>
	public class RateUsWindow : GUIDialog
	{
		private const string StoreUrlFormat = "market://details?id={0}";

		[SerializeField]
		private Button _rateButton;

		[SerializeField]
		private Button _laterButton;

		public bool isFirstRate;

		public event Action onRate;

		protected override void Awake()
		{
			base.Awake();

			_rateButton.onClick.RemoveAllListeners();
			_rateButton.onClick.AddListener(rate);

			_laterButton.onClick.RemoveAllListeners();
			_laterButton.onClick.AddListener(close);
		}

		private void rate()
		{
			Application.OpenURL(string.Format(StoreUrlFormat, Application.identifier));
			if (onRate != null)
			{
				onRate();
			}
			close();
		}
	}
}
