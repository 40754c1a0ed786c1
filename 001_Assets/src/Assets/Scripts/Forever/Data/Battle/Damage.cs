/*
 * Builds one hit's damage as an ordered ledger of labelled, typed amounts plus a running total.
 * The constructor adds a base value, then the attacker's and the defender's matching buffs.
 * Callers may add flat amounts or multipliers afterwards, then read the total, per-type sums or a
 * breakdown that is sent to the log.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;

namespace Data.Battle {
	public class Damage {
		
		class DamageRecord {
			public string effectName;
			public float value;
			public DamageType type;
		}

		const string LogTag = "Damage";
		List<DamageRecord> damageList = new List<DamageRecord>();
		float _fullDamage = 0;
		GOHero _hero;
		GOHero _target;
		ILog _log;


		public Damage() {
		}

		/// <summary>
		/// If hero or target is null, only the log is kept, leaving an empty ledger and a total of
		/// 0. Trace: base 10; DamageCoef 0.2 adds 2; AdditionalDamage 3 brings it to 15; a shooter
		/// with RangeDamageCoef 0.1 adds 1.5; a target ArmorCoef 0.1 then removes 1.65, ending at
		/// 14.85.
		/// </summary>
		public Damage (ILog log, GOHero hero, GOHero target, float? randomDamage = null, bool isShooting = false) {
			_log = log;
			if (hero == null || target == null) {
				return;
			}
			_hero = hero;
			_target = target;
			float damage = randomDamage.HasValue ? randomDamage.Value : _hero.BaseDamage;
			addDamage ("Base", damage, DamageType.Base);

			for (int i = 0; i < _hero.HeroBuffs.Count; i++) {
				GOHeroBuff buff = _hero.HeroBuffs [i];
				if (buff.TargetFaction == GOHeroFaction.undefined || buff.TargetFaction == _target.Faction) {
					// Each coefficient scales the running total, so a later buff also scales what
					// earlier buffs added.
					float coefDamage = fullDamage * buff.DamageCoef;
					DamageType buffType = DamageType.Mod;
					if (buff.BuffAbilityType == AbilityType.Faction) {
						buffType = DamageType.Hate;
					}

					if (coefDamage != 0)
						addDamage (string.Format ("{0} ({1})", buff.BuffName, 1+buff.DamageCoef), coefDamage, buffType);

					if (buff.AdditionalDamage != 0)
						addDamage (string.Format ("{0} ({1})", buff.BuffName, buff.AdditionalDamage), buff.AdditionalDamage, buffType);

					if (hero.IsShooter && buff.RangeDamageCoef != 0) {
						float rangeDamage = fullDamage * buff.RangeDamageCoef;
						addDamage (string.Format ("{0} ({1})", buff.BuffName, buff.RangeDamageCoef), rangeDamage, DamageType.Modification);
					}
				}
			}

			for (int i = 0; i < _target.HeroBuffs.Count; i++) {
				GOHeroBuff buff = _target.HeroBuffs [i];
				if (buff.TargetFaction == GOHeroFaction.undefined || buff.TargetFaction == _hero.Faction) {
					float coefArmor = fullDamage * buff.ArmorCoef * -1;
					
					if (coefArmor != 0)
						addDamage (string.Format ("{0} ({1})", buff.BuffName, buff.ArmorCoef), coefArmor, DamageType.Mod);
				}
			}
		}

		public float fullDamage {
			get {
				return _fullDamage;
			}
			// Raises any write below 1 to 1, while the entries keep their raw amounts, so the
			// entries can sum to less than the total.
			private set {
				_fullDamage = value;
				if (_fullDamage < 1) {
					_fullDamage = 1;
				}
			}
		}

		public bool isCrit { get; set; }

		public float critMod { get; set; }

		public void addDamage(string name, float damage, DamageType dmgType) {
			damageList.Add (new DamageRecord { effectName = "+ " + name, value = damage, type = dmgType});
			fullDamage += damage;
		}

		public void applyMod(string name, float mod, DamageType dmgType) {
			// Records the change, not the factor: a total of 10 with mod 1.5 gives an entry of 5
			// and a total of 15.
			damageList.Add (new DamageRecord { effectName = "+ " + string.Format ("{0} ({1})", name, mod), value = fullDamage*(mod-1), type = dmgType});
			fullDamage *= mod;
		}

		public void clear(string name, DamageType dmgType) {
			// The setter would clamp the zeroed total back to 1, so the field is set directly.
			applyMod (name, 0, dmgType);
			_fullDamage = 0;
		}

		public float getDamageByTypes(params DamageType[] dmgTypes) {
			float damage = 0;
			for (int i = 0; i < damageList.Count; i++) {
				if (Array.IndexOf (dmgTypes, damageList [i].type) > -1) {
					damage += damageList [i].value;
				}
			}

			return damage;
		}

		public override string ToString() {
			return fullDamage.ToString();
		}

		public string ToDetailedString(bool isShowHeroes) {
			// Returns empty for objects built without a log, hero or target.
			if (_log == null || _hero == null || _target == null) {
				return string.Empty;
			}
			string message = string.Empty;
			for (int i = 0; i < damageList.Count; i++) {
				message += string.Format ("{0}: {1}\n", damageList [i].effectName, damageList [i].value);
			}
			if (!string.IsNullOrEmpty (message)) {
				message += string.Format ("<b>{0}: {1}</b>", "Result", fullDamage.ToString ());
				if (isShowHeroes) {
					message = string.Format ("{0} (lvl: {1}) vs {2} (lvl: {3}):\n{4}", _hero.HeroName, _hero.Level, _target.HeroName, _target.Level, message);
				}
			}
			return message;
		}

		public void log() {
			if (_log == null) {
				return;
			}
			string message = ToDetailedString (true);
			if (!string.IsNullOrEmpty (message)) {
				_log.Log (LogTag, message);
			}
		}
	}
}
