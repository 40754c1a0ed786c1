using System;
using System.Collections.Generic;
using Controls;

/// <summary>
/// Источник данных списка: элементы, события обновления и показ дополнительного места (контекстного меню) под элементом.
/// </summary>
public class ExtraDataSource<T> : IListViewDataSource<T>
{
    protected List<T> _items;

    public event Action OnUpdate;
    public event Action OnDataUpdate;
    public event Action<int, ExtraType> OnShowExtraSpace;

    public int Count
    {
        get { return _items == null ? 0 : _items.Count; }
    }

    public T GetItem(int index)
    {
        return _items[index];
    }

    // Новый список элементов; update - сразу сообщить списку
    public void UpdateItems(List<T> items, bool update)
    {
        _items = items;
        if (update)
        {
            Update();
        }
    }

    public void Update()
    {
        if (OnUpdate != null)
        {
            OnUpdate();
        }
    }

    public void ShowExtraSpace(int index)
    {
        if (OnShowExtraSpace != null)
        {
            OnShowExtraSpace(index, index < 0 ? ExtraType.None : ExtraType.Context);
        }
    }

    // Данные элементов изменились без смены их набора
    protected void fireDataUpdateEvent()
    {
        if (OnDataUpdate != null)
        {
            OnDataUpdate();
        }
    }
}
