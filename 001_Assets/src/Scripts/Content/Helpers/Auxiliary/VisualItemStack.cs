/*
 * push, replace and set move forward from the old top to the new item. back pops items and moves
 * in reverse. Each transition comes from the factory and runs at once with no callback.
 */
using System.Collections.Generic;

namespace Common
{
	/// <summary>
	/// Стек IVisualItem: переход между верхними элементами выполняет segue из фабрики.
	/// Пустой стек начинается с пустого элемента, чтобы первому переходу было откуда идти.
	/// </summary>
	public class VisualItemStack<T>
		where T : class, IVisualItem, new()
	{
		private readonly IVisualItemSegueFactory _segueFactory;
		private readonly List<T> _items = new List<T>();

		public VisualItemStack(IVisualItemSegueFactory segueFactory)
		{
			_segueFactory = segueFactory;
		}

		public T current
		{
			get { return _items.Count > 0 ? _items[_items.Count - 1] : null; }
		}

		public int count
		{
			get { return _items.Count; }
		}

		public void push(T item)
		{
			T previous = current ?? new T();
			_items.Add(item);
			segue(previous, item, false);
		}

		public void replace(T item)
		{
			T previous = current ?? new T();
			if (_items.Count > 0)
			{
				_items.RemoveAt(_items.Count - 1);
			}
			_items.Add(item);
			segue(previous, item, false);
		}

		public void set(T item)
		{
			T previous = current ?? new T();
			_items.Clear();
			_items.Add(item);
			segue(previous, item, false);
		}

		public void back(int times)
		{
			// At least two items are needed. back never removes the bottom item.
			if (times <= 0 || _items.Count < 2)
			{
				return;
			}

			T previous = current;
			// Example with 5 items and back(2): the range starts at max(1,3)=3 and has min(2,4)=2
			// items, so 3 remain. back(10) on 5 items starts at 1 and removes 4, leaving only the
			// bottom.
			_items.RemoveRange(System.Math.Max(1, _items.Count - times), System.Math.Min(times, _items.Count - 1));
			segue(previous, current, true);
		}

		private void segue(T first, T second, bool reverse)
		{
			_segueFactory.createSegue(first, second, reverse).segue(null);
		}
	}
}
