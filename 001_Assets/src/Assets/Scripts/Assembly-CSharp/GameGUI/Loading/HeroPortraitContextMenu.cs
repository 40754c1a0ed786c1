/*
 * Places a context menu over a hero portrait with an info item and, on the mercenary market, a
 * hire item. Either item hides the menu and then raises onInfo with the hero id or raises onHire.
 * hide raises onHidden only if the menu was visible.
 */
using System;
using Data.GameObjects;
using GameGUI.Widgets;
using UnityEngine;

namespace GameGUI
{
	// Контекстное меню портрета героя: "информация" (коллекция) и "нанять" (рынок наёмников)
	public class HeroPortraitContextMenu : MonoBehaviour
	{
		private const string HireLimitReason = "mercenary_hire_limit";

		[SerializeField] private ContextMenuItem _infoItem;
		[SerializeField] private ContextMenuItem _hireItem;

		private HeroPortrait _portrait;

		// id героя, для которого открыто меню
		public event Action<string> onInfo;
		public event Action onHire;
		public event Action onHidden;

		void Awake()
		{
			_infoItem.onContextItemClick += info;
			_hireItem.onContextItemClick += hire;
		}

		public void show(HeroPortrait portrait)
		{
			open(portrait);
			// Outside the market the hire item is hidden.
			_hireItem.gameObject.SetActive(false);
		}

		// меню героя на рынке: нанять можно, если не исчерпан лимит найма
		public void showMercContext(HeroPortrait portrait, bool canHire)
		{
			open(portrait);
			_hireItem.gameObject.SetActive(true);
			if (canHire)
			{
				_hireItem.unlockContextMenu();
			}
			else
			{
				// At the hire limit the item stays visible but locked, with the limit reason.
				_hireItem.lockContextMenu(HireLimitReason);
			}
		}

		public void hide()
		{
			bool wasShown = gameObject.activeSelf;
			_portrait = null;
			gameObject.SetActive(false);
			if (wasShown && onHidden != null)
			{
				onHidden();
			}
		}

		private void open(HeroPortrait portrait)
		{
			_portrait = portrait;
			transform.position = portrait.transform.position;
			_infoItem.gameObject.SetActive(true);
			gameObject.SetActive(true);
		}

		private void info()
		{
			// The id is read before hide, because hide clears _portrait.
			string heroId = heroIdOf(_portrait.hero);
			hide();
			if (onInfo != null)
			{
				onInfo(heroId);
			}
		}

		private void hire()
		{
			hide();
			if (onHire != null)
			{
				onHire();
			}
		}

		/// <summary>
		/// A PlayerHero gives its id and a GOHero gives its HeroName; any other object gives null.
		/// </summary>
		private static string heroIdOf(object hero)
		{
			var playerHero = hero as PlayerHero;
			if (playerHero != null)
			{
				return playerHero.id;
			}
			var goHero = hero as GOHero;
			return goHero != null ? goHero.HeroName : null;
		}
	}
}
