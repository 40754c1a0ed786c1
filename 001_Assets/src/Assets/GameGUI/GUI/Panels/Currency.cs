/*
 * Shows the player's amount of one currency type in a text field, refreshing on enable and
 * whenever type is assigned. The static amount maps each type to its field of the wealth data.
 */
using Core;
using Data.GameObjects;
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	/// <summary>
	/// Сколько валюты данного типа у игрока
	/// </summary>
	public class Currency : MonoBehaviour
	{
		public enum Type
		{
			gold,
			premium,
			vip_points,
			battle_points,
			autobattle_points,
			clan_points,
			tech_points
		}

		[SerializeField] private Type _type;
		[SerializeField] private Text _value;

		private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

		public Type type
		{
			get { return _type; }
			set
			{
				_type = value;
				updateValue();
			}
		}

		private void OnEnable()
		{
			updateValue();
		}

		private void updateValue()
		{
			// Without a text field or loaded player state, nothing is updated and the text keeps
			// its previous value.
			if (_value == null || _playerState.instance == null || _playerState.instance.state == null)
			{
				return;
			}
			_value.text = amount(_playerState.instance.state.wealth, _type).ToString();
		}

		public static int amount(PlayerWealth wealth, Type type)
		{
			// Null wealth, or a type value outside the enum, yields 0.
			if (wealth == null)
			{
				return 0;
			}
			switch (type)
			{
				case Type.gold:
					return wealth.gold;
				case Type.premium:
					return wealth.premium;
				case Type.vip_points:
					return wealth.vip_points;
				case Type.battle_points:
					return wealth.battle_points;
				case Type.autobattle_points:
					return wealth.autobattle_points;
				case Type.clan_points:
					return wealth.clan_points;
				case Type.tech_points:
					return wealth.tech_points;
			}
			return 0;
		}
	}
}
