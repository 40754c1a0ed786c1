using System;

namespace Server.Algorithms
{
	/// <summary>
	/// 	Очередность FIFO (first-in, first-out) реализована на кольцевом буфере (circular buffer), также известном, как кольцевая очередь.
	/// Элементы из буфера не перемещаются, как это происходит с обычной очередью; если буфер полон и в него добавляется ещё элемент,
	/// то самый старый элемент из буфера вытесняется новым.
	/// 	Потокобезопасность обеспечивает клиентский код. 
	/// </summary>
	public class CyclicQueue<T> where T : class
	{
		/// <summary>
		/// Write position; _lastIndex is the oldest item. The two are equal only when the queue is
		/// empty.
		/// </summary>
		private int _index = 0;
		private T[] _data;

		private int _lastIndex = 0;

		public CyclicQueue(int maxSize)
		{
			if (maxSize < 1)
			{
				throw new ArgumentException();
			}

			// Одна ячейка всегда должна быть пустой, чтобы была возможность определить, пуста очередь или нет.
			_data = new T[maxSize + 1];
		}

		public bool empty
		{
			get { return _index == _lastIndex; }
		}

		public int size
		{
			get { return getSize(); }
		}

		public virtual void clean()
		{
			_data = new T[_data.Length];
			_index = 0;
			_lastIndex = 0;
		}

		public virtual void enqueue(T item)
		{
			// When the queue is full, advancing _index lands on _lastIndex, so the oldest item is
			// dropped. With maxSize 2, the third enqueue discards the first item.
			_data[_index] = item;
			_index = increment(_index);
			if (_index == _lastIndex) // overwrite first item
			{
				_data[_lastIndex] = null;
				_lastIndex = increment(_lastIndex);
			}
		}

		public virtual T dequeue()
		{
			if (empty)
			{
				// Returning null for an empty queue relies on T being a reference type.
				return null;
			}

			T item = _data[_lastIndex];
			_data[_lastIndex] = null;
			_lastIndex = increment(_lastIndex);
			return item;
		}

		private int increment(int index)
		{
			index++;
			if (index == _data.Length)
			{
				index = 0;
			}

			return index;
		}

		private int getSize()
		{
			int size;
			if (empty)
			{
				size = 0;
			}
			else if (_lastIndex < _index)
			{
				size = _index - _lastIndex;
			}
			else
			{
				// Wrapped case: with length 4, _lastIndex 3 and _index 1, size = 4 - 3 + 1 = 2.
				size = _data.Length - _lastIndex + _index;
			}

			return size;
		}

	}
}
