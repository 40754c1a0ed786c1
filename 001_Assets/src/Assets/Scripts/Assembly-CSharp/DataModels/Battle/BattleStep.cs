using System;
using Data.GameObjects;

namespace Data.Battle
{
	/// <summary>
	/// Шаг (ход) боя: участники с их ролями и уроном, тип анимации, умение
	/// </summary>
	public class BattleStep
	{
		private const string AttackName = "attack";

		public BattleStepHero[] Heroes = new BattleStepHero[0];
		public SequenceType ActionType;
		public string SpecialName;
		/// <summary>Пассивное умение, вызвавшее ход</summary>
		public GOHeroAbility PassiveAbility;
		public bool IsCrit;
		public bool IsRageChange;
		/// <summary>Исход QTE свободной атаки (null - QTE не было)</summary>
		public bool? isQTEWin;

		/// <summary>
		/// В этом шаге кто-то погибает
		/// </summary>
		public bool isDeathType
		{
			get { return Array.Exists(Heroes, hero => hero.IsDead); }
		}

		/// <summary>
		/// Особый ход (не обычная атака, результат которой решает игрок)
		/// </summary>
		public bool isSpecial
		{
			get { return SpecialName != AttackName; }
		}

		/// <summary>
		/// Кто-то из участников получает урон
		/// </summary>
		public bool isStepWithDamage
		{
			get { return Array.Exists(Heroes, hero => hero.Damage != null && hero.Damage.fullDamage != 0); }
		}

		/// <summary>
		/// Сторона, которая ходит: сторона атакующего (или единственного участника)
		/// </summary>
		public HeroSide turnSide
		{
			get
			{
				BattleStepHero attacker = Array.Find(Heroes, hero => hero.Role == HeroRole.Attacker);
				if (attacker == null && Heroes.Length > 0)
				{
					attacker = Heroes[0];
				}
				return attacker == null ? default(HeroSide) : attacker.Side;
			}
		}
	}
}
