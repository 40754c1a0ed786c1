using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	// Меню над портретом героя в чужих списках (враги, защитники, отряды): кнопка "информация" открывает экран героя.
	// Один экземпляр на окно (load), портреты подключаются к нему через append.
	public class HeroPortraitInfoMenu : MonoBehaviour
	{
		[SerializeField] private Button _infoButton;

		private HeroPortrait _portrait;

		// свои ли герои показаны
		private Func<bool> _isOwn;

		public static HeroPortraitInfoMenu load(HeroPortrait portrait, Func<bool> isOwn = null)
		{
			var menu = TheGame.ioc.getClass<IGUILoader>().loadPanel<HeroPortraitInfoMenu>(portrait.transform.parent);
			menu._isOwn = isOwn;
			menu.hide();
			return menu;
		}

		public static void append(HeroPortrait portrait, HeroPortraitInfoMenu menu)
		{
			var button = portrait.GetComponent<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => menu.show(portrait));
		}

		void Awake()
		{
			_infoButton.onClick.AddListener(showInfo);
		}

		public void show(HeroPortrait portrait)
		{
			_portrait = portrait;
			transform.position = portrait.transform.position;
			gameObject.SetActive(true);
		}

		public void hide()
		{
			gameObject.SetActive(false);
		}

		private void showInfo()
		{
			hide();
			var heroes = new List<object> { _portrait.hero };
			HeroInfoScreen.onHeroInfo(heroes, _portrait.hero);
		}
	}
}
