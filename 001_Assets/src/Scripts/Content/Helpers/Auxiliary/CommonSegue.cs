/*
 * Default transition: casts both items to T, destroys the first, shows the second, then calls
 * onDone. jump runs the same steps with no callback.
 */
using System;

namespace Common
{
	/// <summary>
	/// Переход от одного IVisualItem к другому: прячет первый, показывает второй
	/// </summary>
	public class CommonSegue<T> : IVisualItemSegue
		where T : class, IVisualItem
	{
		protected readonly T _first;
		protected readonly T _second;
		protected readonly bool _reverse;

		public CommonSegue(IVisualItem first, IVisualItem second, bool reverse)
		{
			// An item that is not a T becomes null and is skipped, so it is neither destroyed nor
			// shown.
			_first = first as T;
			_second = second as T;
			_reverse = reverse;
		}

		public virtual void segue(Action onDone)
		{
			if (_first != null)
			{
				_first.destroyVisualItem();
			}
			if (_second != null)
			{
				_second.showVisualItem();
			}
			if (onDone != null)
			{
				onDone();
			}
		}

		public virtual void jump()
		{
			segue(null);
		}
	}
}
