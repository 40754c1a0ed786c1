/*
 * Keeps a battle rage meter clamped between 0 and 100, adds to it or empties it, and computes how
 * much rage a hit earns from the battle parameters. Every change goes through rageEvent. rageEvent
 * reports the new value, the change and a text from getRageDescription to listeners, then raises
 * onRageMax while the meter is full.
 */
using UnityEngine;
using System;

namespace Game.Battle.Generator
{
	public class BattleGeneratorRage
	{
		public event Action<float, float, string, bool> onRageChange;
		public event Action onRageMax;

		private const float MinRageValue = 0.0f;
		private const float MaxRageValue = 100.0f;

		private float _rageValue;
		public float rageValue 
		{ 
			get
			{
				return _rageValue;
			}
			// Clamps rather than rejects: assigning 120 stores 100, and assigning -5 stores 0.
			private set
			{
				_rageValue = value;
				if (value < 0)
				{
					_rageValue = MinRageValue;
				}
				if (value > MaxRageValue)
				{
					_rageValue = MaxRageValue;
				}
			}
		}

		private readonly IBattleParameters _battleParameters;

		private float _lastBaseRage;
		private float _lastAdditionalRage;

		public bool isMaxRage
		{
			get { return rageValue >= MaxRageValue; }
		}

		public BattleGeneratorRage(IBattleParameters parameters)
		{
			_battleParameters = parameters;
		}

		//	очищаем ярость
		public void useRage()
		{
			// Negated old value, so listeners get the amount removed: 80 becomes -80.
			float rage = rageValue * -1;
			rageValue = 0.0f;

			rageEvent(rage, true);
		}

		//	прибавляем ярость
		public void addRage(float rage, float additionalRageCoef = 0.0f, bool immediatlyEvent = true)
		{
			// The bonus is a fraction of the base: rage 10 with coef 0.5 adds 10 + 5 = 15, but the
			// event reports only the base 10.
			_lastBaseRage = rage;
			_lastAdditionalRage = rage * additionalRageCoef;
			rageValue += _lastBaseRage + _lastAdditionalRage;

			rageEvent(rage, immediatlyEvent);
		}

		public float calculateRage(bool isSpecial, float damage, float baseDamage, int stepCount, int lvl, int origin)
		{
			// The damage argument is only checked for zero; the amount itself comes from
			// stepCount, baseDamage, lvl and the rarity factor indexed by origin.
			if (damage == 0f || isSpecial) {
				return 0f;
			}
			return _battleParameters.parameters.rageConst * (float)Math.Pow(_battleParameters.parameters.rageIncrFactor, stepCount - 1) + baseDamage * _battleParameters.parameters.rageDamageFactor * 50.0f / (50.0f * (float)Math.Pow(1.0522669553756714, lvl - 1)) / _battleParameters.parameters.rageRarityFactor[origin];
		}

		public string getRageDescription()
		{
			// Values are truncated, so a base of 0.7 and a bonus of 0.3 give an empty description.
			if ((int)_lastBaseRage == 0 && (int)_lastAdditionalRage == 0)
			{
				return string.Empty;
			}

			return string.Format("{0} {1} {2}",
				_lastBaseRage > 0 ? "+" : "—",
				(int)Math.Abs(_lastBaseRage),
				(_lastAdditionalRage != 0) ? string.Format("{0} {1}", _lastAdditionalRage > 0 ? "+" : "—", (int)Math.Abs(_lastAdditionalRage)) : string.Empty);
		}

		private void rageEvent(float changeValue, bool showImmediatly)
		{
			if (onRageChange != null)
			{
				onRageChange(rageValue, changeValue, getRageDescription(), showImmediatly);
			}

			// Fires on every change made while the meter sits at 100, not just on reaching it.
			if (isMaxRage)
			{
				if (onRageMax != null)
				{
					onRageMax();
				}
			}
		}
	}
}
