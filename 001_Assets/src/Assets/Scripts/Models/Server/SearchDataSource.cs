/*
 * Result list for searches that either appends a page and raises only a data update, or replaces
 * all items through UpdateItems and then calls Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class SearchDataSource<T> : ExtraDataSource<T>
{
    public void UpdateLadder(List<T> items, bool addNewItems = false)
    {
        if (addNewItems)
        {
            _items.AddRange(items);
            fireDataUpdateEvent();
        }
        else
        {
            UpdateItems(items, false);
            Update();
        }
    }

    public SearchDataSource()
    {
        _items = new List<T>();
    }

    public int getItemsCount()
    {
        return _items == null?0 : _items.Count;
    }
}
