/*
 * Sets up a card that shows one hero's portrait with an experience widget and reports clicks on it
 * through onRequestCardClick.
 */
using System;
using Data.GameObjects;
using UnityEngine;
using Data;
using GameGUI;
using GameGUI.Other;
using GameGUI.Widgets;

public class RequestCard : MonoBehaviour
{
	[SerializeField] HeroPortrait heroPortrait;
	[NonSerialized] string _id;

	public Action<RequestCard> onRequestCardClick;
	int _expDiff;

	public string id { get { return _id; } }
	public int expDiff { get { return _expDiff; } }

	HeroPortraitExperience _portraitExperiencePrefab;

	public void Awake()
	{
		if (_portraitExperiencePrefab == null)
		{
			_portraitExperiencePrefab = HeroPortraitExperience.prefab();
		}
	}

	public void InitCard(Data.GameObjects.PlayerHero hero)
	{
		heroPortrait = GUIUtils.dupe(heroPortrait);
		_id = hero.id;
		// Experience still needed for the next level, e.g. ExpToLevelUp 500 with exp 320 gives
		// 180.
		_expDiff = hero.goHero.ExpToLevelUp - hero.exp;

		GUIUtils.dupe(_portraitExperiencePrefab).init(heroPortrait);
		heroPortrait.initFrom(hero);
		heroPortrait.setRarity(hero.goHero.Rarity);
		heroPortrait.toggleGear(false);

		if (hero.status == GOHeroStatus.on_duty || hero.status == GOHeroStatus.recovery)
		{
			heroPortrait.colorize(Color.white, 1f);
		}

		// onRequestCardClick is called without a null check, so it has to be assigned before the
		// card is clicked.
		heroPortrait.GetComponent<ButtonExtended>().onClick.AddListener(() =>
		{
			onRequestCardClick(this);
		});
	}
}
