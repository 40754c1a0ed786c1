/*
 * Holds one hero's buff list and folds it into combined stats for battle code. Most stats sum a
 * field over all buffs, crit chance and crit damage take the highest non-negative value, and the
 * coefficient getters start at 1. addBuff replaces a same-named buff from the same buffer,
 * checkBuffs counts rounds down on each step, and removeInvalidBuffs drops expired buffs. None of
 * the stat getters check IsActive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroBuffs
{
	List<Data.GameObjects.GOHeroBuff> buffs = new List<Data.GameObjects.GOHeroBuff>();

	/// <summary>
	/// Indices at or past Count give null instead of throwing; a negative index still throws from
	/// List.
	/// </summary>
	public Data.GameObjects.GOHeroBuff this[int index]
	{
		get
		{
			if (index < buffs.Count)
				return buffs[index];
			return null;
		}
	}

	public int Count => buffs.Count;

    /// <summary>
    /// Sums DamageCoef only over buffs with no target faction, starting at 0, so faction-specific
    /// damage buffs are left out.
    /// </summary>
    public float DamageBonusAllFractions
    {
        get
        {
            var value = 0.0f;
            buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
            {
                if (b.TargetFaction == Data.GameObjects.GOHeroFaction.undefined)
                    value += b.DamageCoef;
            });
            return value;
        }
    }

	public float DamageReduction
	{
		get
		{
			var value = 0.0f;

			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				value += b.ArmorCoef;
			});

			return value;
		}
	}

	/// <summary>
	/// A stunned hero gets 0 whatever its buffs hold; callers read this through getSumBlockChance.
	/// </summary>
	protected float BlockChance
	{
		get
		{
			var value = 0.0f;
			if (!Stun)
			{
				buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
				{
					value += b.BlockChance;
				});
			}
			return value;
		}
	}
	protected float MaleBlockChance
	{
		get
		{
			var value = 0.0f;
			if (!Stun)
			{
				buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
				{
					value += b.MaleBlockChance;
				});
			}
			return value;
		}
	}

	public bool Stun => buffs.Any(b => b.Stun);

	public bool PoisonedPassive
	{
		get
		{
			bool value = false;

			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				if (b.PoisonedPassive)
					value = true;
			});

			return value;
		}
	}

	public bool Poisoned
	{
		get
		{
			bool value = false;

			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				if (b.Poisoned)
					value = true;
			});

			return value;
		}
	}

	/// <summary>
	/// Example: BlockChance 0.2 and MaleBlockChance -0.3 with collectMaleBlockChance true give
	/// -0.1, which is clamped to 0; there is no upper clamp.
	/// </summary>
	public float getSumBlockChance(bool collectMaleBlockChance)
	{
		var chance = BlockChance + (collectMaleBlockChance ? MaleBlockChance : 0);

		return Mathf.Max(chance, 0);
	}

	public float PoisonDamage
	{
		get
		{
			var value = 0.0f;

			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				value += b.PoisonDamage;
			});

			return value;
		}
	}

	public float AdditionalHealth
	{
		get
		{
			var value = 0.0f;
			buffs.ForEach(delegate(Data.GameObjects.GOHeroBuff b)
			{
				value += b.AdditionalHealth;
			});
			return value;
		}
	}
    
	public float AdditionalRageCoef
	{
		get
		{
			var value = 0.0f;
			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				value += b.AdditionalRageCoef;
			});
			return value;
		}
	}
	
	/// <summary>
	/// Negative values mean unset: buffs holding -1, 0.3 and 0.5 yield 0.5, and null comes back
	/// only when no buff is non-negative.
	/// </summary>
	public float? CritChanceStatic
	{
		get
		{
			float? value = null;
			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				if (b.CritChanceStatic >= 0)
				{
					if (value == null || b.CritChanceStatic > value)
						value = b.CritChanceStatic;
				}
			});
			return value;
		}
	}

	/// <summary>
	/// Zero is skipped and other values add their distance from 1, so buffs of 1.2 and 1.5 give 1 +
	/// 0.2 + 0.5 = 1.7, while 0.8 lowers it.
	/// </summary>
	public float CritChanceCoef
	{
		get
		{
			var value = 1.0f;
			buffs.ForEach(delegate(Data.GameObjects.GOHeroBuff b)
			{
				if (b.CritChanceCoef == 0)
					return;
				value += b.CritChanceCoef - 1;
			});
			return value;
		}
	}

	public float CritChanceMod
	{
		get
		{
			var value = 0.0f;
			buffs.ForEach(delegate(Data.GameObjects.GOHeroBuff b)
			{
				value += b.CritChanceMod;
			});
			return value;
		}
	}
	
	public float? CritDamage
	{
		get
		{
			float? value = null;
			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				if (b.CritDamage >= 0)
				{
					if (value == null || b.CritDamage > value)
						value = b.CritDamage;
				}
			});
			return value;
		}
	}
	public float CritDamageCoef
	{
		get
		{
			var value = 1.0f;
			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				if (b.CritDamageCoef == 0)
					return;
				value += b.CritDamageCoef - 1;
			});
			return value;
		}
	}
	/// <summary>
	/// Also starts at 1 and skips zeros, but adds each DamageCoef whole, so buffs of 0.3 and 0.2
	/// give 1.5.
	/// </summary>
	public float DamageCoef
	{
		get
		{
			var value = 1.0f;
			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				if (b.DamageCoef == 0)
					return;
				value += b.DamageCoef;
			});
			return value;
		}
	}

	/// <summary>
	/// Values are not combined: the first buff in list order whose coefficient differs from 1
	/// decides, and the result is 1 when no buff does.
	/// </summary>
	public float StaminaReductionCoef 
	{ 
		get
		{
			var buff = buffs.Find(delegate (Data.GameObjects.GOHeroBuff b)
			{
				return b.StaminaReductionCoef != 1;
			});
			if (buff != null)
				return buff.StaminaReductionCoef;
			return 1;
		}
	}

	public float SpecialRageValue
	{
		get
		{
			var value = 0.0f;
			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				value += b.SpecialRageValue;
			});
			return value;
		}
	}

	/// <summary>
	/// When several buffs carry a provoker, the last one in list order wins.
	/// </summary>
	public Data.GameObjects.GOHero Provoker
	{
		get
		{
			Data.GameObjects.GOHero value = null;
			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				if (b.Provoker != null)
					value = b.Provoker;
			});
			return value;
		}
	}

	public int InitiativeMod
	{
		get
		{
			int value = 0;
			buffs.ForEach(delegate (Data.GameObjects.GOHeroBuff b)
			{
				value += b.InitiativeMod;
			});
			return value;
		}
	}


	/// <summary>
	/// Only buffs with a Buffer are de-duplicated, by BuffName and Buffer together. The new buff is
	/// always appended at the end, which changes its place for the order-dependent
	/// StaminaReductionCoef and Provoker.
	/// </summary>
	public void addBuff(Data.GameObjects.GOHeroBuff newBuff)
	{
        if (newBuff.Buffer != null)
        {
            var existingBuff = buffs.Find(buff => buff.BuffName == newBuff.BuffName && buff.Buffer == newBuff.Buffer);

			if (existingBuff != null)
                buffs.Remove(existingBuff);
        }
        
		buffs.Add(newBuff);
	}
	public void removeBuff(Data.GameObjects.GOHeroBuff buff)
	{
		buffs.Remove(buff);
	}

	public int positiveBuffsCount()
	{
		return buffs.FindAll(buff => buff.BuffType == Data.GameObjects.BuffType.Positive && buff.ShowInInterface).Count;
	}
	public int negativeBuffsCount()
	{
		return buffs.FindAll(buff => buff.BuffType == Data.GameObjects.BuffType.Negative && buff.ShowInInterface).Count;
	}

	/// <summary>
	/// Until this runs, a new buff still feeds the stat getters but is skipped by round counting in
	/// checkBuffs and by expiry in removeInvalidBuffs.
	/// </summary>
	public void activateNewBuffs()
	{
		for (var i = 0; i < buffs.Count; i++)
		{
			buffs[i].IsActive = true;
		}
	}

	public void checkBuffs(HeroRole role, bool isStepWithDamage, bool isSpecialStep)
	{
		for (var i = buffs.Count - 1; i >= 0; i--)
		{
			var buff = buffs[i];
			if (!buff.IsInfinite)
			{
				// On a normal step a finite provoke buff on the attacker loses a round before any
				// other check, even while inactive.
				if (!isSpecialStep && buff.Provoker != null && role == HeroRole.Attacker)
				{
					buff.Rounds--;
					continue;
				}
			}
			if (!isStepWithDamage && buff.BlockChance == 0)
			{
				continue;
			}
			if (!buff.IsActive)
			{
				continue;
			}
			if (buff.Poisoned)
			{
				continue;
			}
            // On a special step every buff is skipped except a stun on the attacker, which is
            // counted down only if it also has the Attack subtype below.
            if (isSpecialStep && !(role == HeroRole.Attacker && buff.Stun))
            {
                continue;
            }
            // && binds tighter than ||, so finite Attack buffs count down on the attacker and
            // Defend buffs count down on the defender without an IsInfinite check.
            if (!buff.IsInfinite && role == HeroRole.Attacker && buff.Subtype == Data.GameObjects.BuffSubtype.Attack ||
				role == HeroRole.Defender && buff.Subtype == Data.GameObjects.BuffSubtype.Defend)
			{
				buff.Rounds--;
			}
		}
	}

	public void removeTacticBuff()
	{
		for (var i = buffs.Count - 1; i >= 0; i--)
		{
			var buff = buffs[i];
			if (buff.BuffType == Data.GameObjects.BuffType.Tactic)
			{
				buffs.RemoveAt(i);
			}
		}
	}

	public void removeInvalidBuffs()
	{
		for (var i = buffs.Count - 1; i >= 0; i--)
		{
			var buff = buffs[i];
			// Infinite and passive buffs ignore Rounds and are removed only when they are tied to
			// a buffer that has died.
			if (buff.IsInfinite || buff.Subtype == Data.GameObjects.BuffSubtype.Passive)
			{
				if (buff.RemoveOnBufferDeath && !buff.Buffer.IsLive)
				{
					buffs.RemoveAt(i);
				}
				continue;
			}

			// Inactive buffs are kept even when their Rounds are already 0.
			if (!buff.IsActive)
			{
				continue;
			}

			if (buff.Rounds <= 0 || (buff.RemoveOnBufferDeath && !buff.Buffer.IsLive))
			{
				buffs.RemoveAt(i);
			}
		}
	}
}
