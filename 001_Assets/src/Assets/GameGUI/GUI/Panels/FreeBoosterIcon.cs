using System;
using Server;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	/// <summary>
	/// Значок бесплатного сундука на верхней панели: готов - забрать, иначе - ждать (подсказка с таймером)
	/// </summary>
	public class FreeBoosterIcon : MonoBehaviour
	{
		[SerializeField] private Button _claimButton = null;
		[SerializeField] private Button _cooldownButton = null;
		[SerializeField] private GameObject _readyMark = null;

		public event Action onClaimClick;
		public event Action onCooldownClick;

		private readonly LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();

		private bool _canCooldown = true;
		private Action _deferredCooldown;
		// конец ожидания по времени сервера
		private long _cooldownStop;

		/// <summary>
		/// Показ ожидания откладывается, пока значок нельзя переключать (например, пока игрок видит готовый сундук)
		/// </summary>
		public bool canCooldown
		{
			get { return _canCooldown; }
			set
			{
				_canCooldown = value;
				if (value && _deferredCooldown != null)
				{
					_deferredCooldown();
					_deferredCooldown = null;
				}
			}
		}

		/// <summary>Сколько секунд осталось до готовности</summary>
		public int timeLeft
		{
			get { return (int)Math.Max(0, _cooldownStop - _serverTime.instance.nowTimestamp); }
		}

		private void Awake()
		{
			_claimButton.onClick.AddListener(() =>
			{
				if (onClaimClick != null)
				{
					onClaimClick();
				}
			});
			_cooldownButton.onClick.AddListener(() =>
			{
				if (onCooldownClick != null)
				{
					onCooldownClick();
				}
			});
		}

		public void showReady()
		{
			_canCooldown = false;
			_deferredCooldown = null;
			gameObject.SetActive(true);
			_readyMark.SetActive(true);
			_claimButton.gameObject.SetActive(true);
			_cooldownButton.gameObject.SetActive(false);
		}

		public void showCooldown(long duration, long cooldownAt)
		{
			if (!_canCooldown)
			{
				_deferredCooldown = () => showCooldown(duration, cooldownAt);
				return;
			}
			_cooldownStop = cooldownAt + duration;
			gameObject.SetActive(true);
			_readyMark.SetActive(false);
			_claimButton.gameObject.SetActive(false);
			_cooldownButton.gameObject.SetActive(true);
		}
	}
}
