/*
 * Holds clan ladder entries; UpdateLadder either appends a page or replaces the whole list with
 * the caller's own list reference.
 */
using System.Collections.Generic;
using Data.GameObjects.Clan;

public class ClanDataSource : ExtraDataSource<GOClanMeta> 
{
	public ClanDataSource()
	{
		_items = new List<GOClanMeta>();
	}

	public void UpdateLadder(List<GOClanMeta> items, bool addNewItems = false)
	{
		if (addNewItems)
		{
			_items.AddRange(items);
		}
		else
		{
			_items = items;
		}
	}

	public int getItemsCount()
	{
		return _items == null ? 0 : _items.Count;
	}
}
