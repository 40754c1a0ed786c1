/*
 * Builds the scrolling division ladder. A carousel asks this view to create rows, each a copy of
 * the template DivisionElement that forwards attack clicks through onClanWarClick. SetupPoolItem
 * destroys the previous rows, numbers the header entries and builds a fresh carousel over the new
 * list.
 */
using System;
using System.Collections.Generic;
using GameGUI.Carousel;
using GameGUI.Windows;
using UnityEngine;
using System.Linq;
using Data.GameObjects.Clan;
using GameGUI;

public class DivisionView : ClanView<DivisionElement, GOClanMeta>
{
	[SerializeField] private DivisionElement _divisionElement;
	[SerializeField] private CarouselVerticalScroller _scrollRect;
	public Action<GOClanMeta> onClanWarClick;
	private Carousel<GOClanMeta> _carousel;

	private List<DivisionElement> _clans = new List<DivisionElement>();

	static Func<GOClanMeta, bool> cmp;

	public override ICarouselItem<GOClanMeta> Create(RectTransform parent)
	{
		var item = _divisionElement.gameObject.InstantiateInParent<DivisionElement>(parent, false);
		item.SetEnvironment(onClanWar);
		// Kept so that clearDataSources can destroy every row created here.
		_clans.Add(item);
		return item;
	}
	private void onClanWar(GOClanMeta data)
	{
		if (onClanWarClick != null)
			onClanWarClick(data);
	}
	public void clearDataSources()
	{
		if (_clans != null && _clans.Any())
		{
			foreach (var c in _clans)
			{
				Destroy(c.gameObject);
			}
			_clans.Clear();
		}
	}

	public void SetupPoolItem(List<GOClanMeta> clans)
	{
		clearDataSources();
		int pos = 0;
		// Only header entries get a position, counted 0, 1, 2 in list order. Clan entries keep
		// their existing value.
		foreach (GOClanMeta item in clans.Where(x => !string.IsNullOrEmpty(x.separatorStr)))
		{
			item.position = pos;
			pos++;
		}
		
		_carousel = new Carousel<GOClanMeta>(_scrollRect, this);
		_carousel.ResetScroller();
		_carousel.Init(clans, false);
	}
}
