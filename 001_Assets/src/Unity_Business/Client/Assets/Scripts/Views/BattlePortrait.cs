/*
 * Drives one hero portrait on the battle initiative bar. init resets the texts, marks and buffs
 * and sets the starting health. updateHealth shows damage and heal numbers, then goes through the
 * same setHealth path, which on death turns off the special ability and greys the avatar.
 * isSpecialActive gates the button: a click raises onButtonClick only while the special is active.
 * A dead hero can never have the special active or show its icon.
 */
using System;
using Data.GameObjects;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	/// <summary>
	/// Портрет героя на панели инициативы боя: здоровье и урон, уровень, редкость и заточка, баффы,
	/// отметки атакующего/защитника, спецспособность и выбор цели.
	/// </summary>
	public class BattlePortrait : MonoBehaviour
	{
		/// <summary>
		/// Damage and heal are shown rounded and signed; for example, 37.6 damage reads -38.
		/// </summary>
		private const string DamageFormat = "-{0}";
		private const string HealFormat = "+{0}";

		public event Action onButtonClick;

		[SerializeField]
		private Text _nameText;
		[SerializeField]
		private Text _levelText;
		[SerializeField]
		private Image _avatar;
		[SerializeField]
		private Image _healthFill;
		[SerializeField]
		private Text _healthText;
		[SerializeField]
		private Text _damageText;
		[SerializeField]
		private Text _healText;
		[SerializeField]
		private Text _stateText;
		[SerializeField]
		private GameObject[] _rarityFrames;
		[SerializeField]
		private GameObject[] _enhancementStars;
		[SerializeField]
		private Text _positiveBuffsText;
		[SerializeField]
		private Text _negativeBuffsText;
		[SerializeField]
		private GameObject _attackerMark;
		[SerializeField]
		private GameObject _defenderMark;
		[SerializeField]
		private GameObject _activeFrame;
		[SerializeField]
		private GameObject _deadMark;
		[SerializeField]
		private GameObject _specialIcon;
		[SerializeField]
		private GameObject _specialPanel;
		[SerializeField]
		private Text _specialNameText;
		[SerializeField]
		private Text _specialDescriptionText;
		[SerializeField]
		private GameObject _activeSelector;
		[SerializeField]
		private ParticleSystem _selectorParticle;
		[SerializeField]
		private ParticleSystem _ragedSelectorParticle;
		[SerializeField]
		private Button _button;

		public int heroId { get; private set; }
		public HeroSide side { get; private set; }
		public string specialAbilityName { get; private set; }
		public float maxHealth { get; private set; }
		public float currentHealth { get; private set; }
		public bool isDead { get; private set; }
		public bool isSpecialActive { get; private set; }
		public bool isPortraitActive { get; set; }

		private void Awake()
		{
			_button.onClick.AddListener(() =>
			{
				// Checked on every click, on top of the button's interactable state.
				if (isSpecialActive && onButtonClick != null)
				{
					onButtonClick();
				}
			});
		}

		public void init(int id, string heroName, float baseMaxHealth, float health, HeroSide heroSide, string specialName)
		{
			heroId = id;
			side = heroSide;
			specialAbilityName = specialName;
			maxHealth = baseMaxHealth;
			_nameText.text = heroName;
			_damageText.text = string.Empty;
			_healText.text = string.Empty;
			_stateText.text = string.Empty;
			_specialPanel.SetActive(false);
			_specialIcon.SetActive(false);
			_attackerMark.SetActive(false);
			_defenderMark.SetActive(false);
			_activeSelector.SetActive(false);
			setBuffs(0, 0);
			// A hero that starts at zero health or less is shown as dead right from init.
			setHealth(health, health <= 0f);
		}

		public void setLevel(int level)
		{
			_levelText.text = level.ToString();
		}

		public void setRarity(GOHeroRarity rarity)
		{
			for (int i = 0; i < _rarityFrames.Length; i++)
			{
				// Only the frame at the rarity's enum index is shown; a value beyond the array
				// shows no frame.
				_rarityFrames[i].SetActive(i == (int)rarity);
			}
		}

		public void setEnhancement(int enhanceLevel, GOHeroRarity rarity)
		{
			setRarity(rarity);
			for (int i = 0; i < _enhancementStars.Length; i++)
			{
				// Example: enhanceLevel 2 lights stars 0 and 1 and hides the rest.
				_enhancementStars[i].SetActive(i < enhanceLevel);
			}
		}

		public void updateHealth(float health, float damage, bool isCrit, float heal, bool dead)
		{
			_damageText.text = damage > 0f ? string.Format(DamageFormat, Mathf.RoundToInt(damage)) : string.Empty;
			// A crit only makes the damage text bold.
			_damageText.fontStyle = isCrit ? FontStyle.Bold : FontStyle.Normal;
			_healText.text = heal > 0f ? string.Format(HealFormat, Mathf.RoundToInt(heal)) : string.Empty;
			setHealth(health, dead);
		}

		private void setHealth(float health, bool dead)
		{
			// Health is clamped at zero. The fill is current over max, or 0 when max is not
			// positive; for example, 30 of 120 fills a quarter.
			currentHealth = Mathf.Max(health, 0f);
			isDead = dead;
			_healthFill.fillAmount = maxHealth > 0f ? currentHealth / maxHealth : 0f;
			// Rounds up, so a hero with 0.4 health left shows 1, not 0.
			_healthText.text = Mathf.CeilToInt(currentHealth).ToString();
			_deadMark.SetActive(dead);
			// Dying turns off the special and greys the avatar; the avatar stays grey until
			// saturate is called.
			if (dead)
			{
				setSpecialActive(false);
				desaturate();
			}
		}

		public void setBuffs(int positiveCount, int negativeCount)
		{
			// A zero count hides its text, but the text is still written.
			_positiveBuffsText.gameObject.SetActive(positiveCount > 0);
			_positiveBuffsText.text = positiveCount.ToString();
			_negativeBuffsText.gameObject.SetActive(negativeCount > 0);
			_negativeBuffsText.text = negativeCount.ToString();
		}

		public void setTurnRole(bool isAttacker, bool isDefender)
		{
			_attackerMark.SetActive(isAttacker);
			_defenderMark.SetActive(isDefender);
			// Setting turn roles also clears any text left by showState.
			_stateText.text = string.Empty;
		}

		public void showState(string stateText, bool isNegative)
		{
			_stateText.text = stateText;
			_stateText.color = isNegative ? Color.red : Color.white;
		}

		public void setSpecialIcon(bool isVisible)
		{
			_specialIcon.SetActive(isVisible && !isDead);
		}

		public void setSpecialActive(bool isActive)
		{
			// The special cannot be active for a dead hero, whatever value is passed.
			isSpecialActive = isActive && !isDead;
			_button.interactable = isSpecialActive;
		}

		public void showSpecialName(string specialName, string specialDescription)
		{
			_specialNameText.text = specialName;
			_specialDescriptionText.text = specialDescription;
			_specialPanel.SetActive(true);
		}

		public void hideSpecialName()
		{
			_specialPanel.SetActive(false);
		}

		public void toggleActive(bool isActive)
		{
			_activeFrame.SetActive(isActive);
		}

		public void toggleActiveSelector(bool isActive)
		{
			_activeSelector.SetActive(isActive);
		}

		public void toggleSelectorParticle(bool isActive, bool isRaged)
		{
			// At most one selector effect plays: the raged one when isRaged is true, otherwise the
			// plain one.
			toggleParticle(_selectorParticle, isActive && !isRaged);
			toggleParticle(_ragedSelectorParticle, isActive && isRaged);
		}

		private static void toggleParticle(ParticleSystem particle, bool isActive)
		{
			if (isActive)
			{
				particle.Play();
			}
			else
			{
				particle.Stop();
			}
		}

		public void saturate()
		{
			_avatar.color = Color.white;
		}

		public void desaturate()
		{
			_avatar.color = Color.grey;
		}
	}
}
