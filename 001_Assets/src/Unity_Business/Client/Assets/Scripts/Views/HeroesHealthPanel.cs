/*
 * Keeps one portrait per hero under a player or enemy container, plus a list of hero ids in turn
 * order that drives what appears on screen. Reordering takes three calls in order:
 * startArrangePortraits clears a scratch list, changePortraitPosition appends ids in their new
 * order, and endArrangePortraits appends the rest and rebuilds the turn order. Every reorder ends
 * in updatePortraitsPositions, which turns the turn order into sibling indexes inside each
 * container. The other methods find a portrait by hero id and pass it health, buff, state and
 * special-ability changes.
 */
using System.Collections.Generic;
using Data.Battle;
using Data.GameObjects;
using Game;
using Platform;
using UnityEngine;

namespace GameGUI
{
	/// <summary>
	/// Панель инициативы боя: портреты героев обеих сторон в порядке ходов, их здоровье, урон, баффы,
	/// атакующий и защитники текущего хода, спецспособности игрока.
	/// </summary>
	public class HeroesHealthPanel : MonoBehaviour
	{
		private const string PortraitName = "BattlePortrait{0}";

		[SerializeField]
		private BattlePortrait _portraitPrefab;
		[SerializeField]
		private Transform _playerContainer;
		[SerializeField]
		private Transform _enemyContainer;

		/// <summary>
		/// Every created portrait in creation order; all id lookups search this list.
		/// </summary>
		private readonly List<BattlePortrait> _portraits = new List<BattlePortrait>();
		/// <summary>
		/// Hero ids in turn order, filled by addPortrait with heroNum values that later lookups
		/// match against portrait.heroId.
		/// </summary>
		private readonly List<int> _turnOrder = new List<int>();
		/// <summary>
		/// Scratch list that is only meaningful between startArrangePortraits and
		/// endArrangePortraits.
		/// </summary>
		private readonly List<int> _arranging = new List<int>();

		private IParticlePlayer _particlePlayer;
		/// <summary>
		/// Last value passed to changeSpecialVisible; toggleSpecialActive can switch a special on
		/// only while it is true.
		/// </summary>
		private bool _isSpecialVisible;

		public void init(IParticlePlayer particlePlayer, IResourceManager resourceManager)
		{
			_particlePlayer = particlePlayer;
		}

		public void shutdown()
		{
			clearPortraits();
		}

		public void clearPortraits()
		{
			for (int i = 0; i < _portraits.Count; i++)
			{
				// Particles attached to the portrait are stopped before its object is destroyed.
				_particlePlayer.stopAllParticles(_portraits[i].transform);
				Destroy(_portraits[i].gameObject);
			}
			_portraits.Clear();
			_turnOrder.Clear();
		}

		public BattlePortrait addPortrait(int heroNum, string heroName, float maxHealth, float currentHealth, HeroSide side, string specialAbilityName, string appendId)
		{
			Transform container = side == HeroSide.Player ? _playerContainer : _enemyContainer;
			BattlePortrait portrait = Instantiate(_portraitPrefab, container);
			portrait.gameObject.name = string.Format(PortraitName, appendId);
			portrait.gameObject.SetActive(true);
			portrait.init(heroNum, heroName, maxHealth, currentHealth, side, specialAbilityName);
			portrait.setSpecialActive(false);
			_portraits.Add(portrait);
			// New portraits join the end of the turn order until an arrangement or sortDamage
			// reorders them.
			_turnOrder.Add(heroNum);
			return portrait;
		}

		public BattlePortrait getPortraitById(int heroId)
		{
			return _portraits.Find(portrait => portrait.heroId == heroId);
		}

		public List<BattlePortrait> getBattlePortraits(HeroSide side)
		{
			var result = _portraits.FindAll(portrait => portrait.side == side && !portrait.isDead);
			// Sorted by position in the turn order, so the result follows the on-screen order
			// rather than creation order.
			result.Sort((first, second) => _turnOrder.IndexOf(first.heroId).CompareTo(_turnOrder.IndexOf(second.heroId)));
			return result;
		}

		// Порядок ходов: начать, перечислить героев в порядке хода, закончить
		public void startArrangePortraits()
		{
			_arranging.Clear();
		}

		public void changePortraitPosition(int heroId)
		{
			if (!_arranging.Contains(heroId))
			{
				_arranging.Add(heroId);
			}
		}

		public void endArrangePortraits()
		{
			// Ids not named during arrangement keep their old relative order after the named ones:
			// order 1,2,3,4 with 3 and then 1 named becomes 3,1,2,4.
			for (int i = 0; i < _turnOrder.Count; i++)
			{
				if (!_arranging.Contains(_turnOrder[i]))
				{
					_arranging.Add(_turnOrder[i]);
				}
			}
			_turnOrder.Clear();
			_turnOrder.AddRange(_arranging);
			updatePortraitsPositions();
		}

		// Живые по порядку ходов, погибшие в конце
		public void sortDamage()
		{
			// Order 3,1,2,4 with hero 1 dead becomes 3,2,4,1; each group keeps its relative order.
			var alive = _turnOrder.FindAll(heroId => !getPortraitById(heroId).isDead);
			var dead = _turnOrder.FindAll(heroId => getPortraitById(heroId).isDead);
			_turnOrder.Clear();
			_turnOrder.AddRange(alive);
			_turnOrder.AddRange(dead);
			updatePortraitsPositions();
		}

		public void updatePortraitsPositions()
		{
			int playerIndex = 0;
			int enemyIndex = 0;
			for (int i = 0; i < _turnOrder.Count; i++)
			{
				BattlePortrait portrait = getPortraitById(_turnOrder[i]);
				// Each side has its own counter because the sides sit in different containers:
				// order 3,1,2,4 with player heroes 3 and 1 puts 3 at index 0 and 1 at index 1 in
				// the player container, and 2 and 4 at indexes 0 and 1 in the enemy container.
				portrait.transform.SetSiblingIndex(portrait.side == HeroSide.Player ? playerIndex++ : enemyIndex++);
			}
		}

		// новый раунд: ни у кого ещё нет роли в ходе
		public void animateNewTurn()
		{
			// Passes -1 and no defenders, so every portrait whose id is not -1 loses both turn
			// roles and its active highlight.
			animateNewTurn(-1, new int[0]);
		}

		public void animateNewTurn(int attackerId, int[] defenderIds)
		{
			for (int i = 0; i < _portraits.Count; i++)
			{
				BattlePortrait portrait = _portraits[i];
				portrait.setTurnRole(portrait.heroId == attackerId, System.Array.IndexOf(defenderIds, portrait.heroId) >= 0);
				portrait.toggleActive(portrait.heroId == attackerId);
			}
		}

		public void showState(int heroId, string stateText, bool isNegative)
		{
			getPortraitById(heroId).showState(stateText, isNegative);
		}

		public void updateHealth(int heroId, float currentHealth, Damage damage, bool isDead, float heal)
		{
			// A null damage is shown as zero damage with no crit.
			getPortraitById(heroId).updateHealth(currentHealth, damage != null ? damage.fullDamage : 0f, damage != null && damage.isCrit, heal, isDead);
		}

		public void changePortraitBuff(int heroId, int positiveCount, int negativeCount)
		{
			getPortraitById(heroId).setBuffs(positiveCount, negativeCount);
		}

		public void setPortraitSpecial(int heroId, bool isVisible)
		{
			getPortraitById(heroId).setSpecialIcon(isVisible);
		}

		public void hideSpecialName(int heroId)
		{
			getPortraitById(heroId).hideSpecialName();
		}

		// Спецспособности игрока доступны, пока ярость полна
		public void changeSpecialVisible(bool isVisible)
		{
			_isSpecialVisible = isVisible;
			foreach (BattlePortrait portrait in _portraits)
			{
				// Hiding turns off every player special; showing only records the flag, and
				// specials come back one at a time through toggleSpecialActive.
				if (portrait.side == HeroSide.Player && !isVisible)
				{
					portrait.setSpecialActive(false);
				}
			}
		}

		public void toggleSpecialActive(int heroId, bool isActive)
		{
			getPortraitById(heroId)?.setSpecialActive(_isSpecialVisible && isActive); // the rage can change before the portraits are made (an initial rage ability)
		}
	}
}
