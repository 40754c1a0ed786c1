/*
 * Reports whether a set time, 500 ms by default, has passed since start(), measured on unscaled
 * time. isSafe is false before start(), and once it turns true it stays true, even if start() is
 * called again.
 */
using UnityEngine;

namespace GameGUI
{
	public class SafeTimeCounter
	{
		public const int SAFE_TIME = 500;

		private float? _start;
		private bool _isSafe;

		private int _safeTime;

		public SafeTimeCounter(int safeTime = SAFE_TIME)
		{
			_safeTime = safeTime;
		}

		private float now
		{
			get { return Time.unscaledTime*1000; }
		}

		public void start()
		{
			_start = now;
		}

		public bool isSafe
		{
			get
			{
				if (_start != null && !_isSafe)
				{
					_isSafe = now - _start.Value > _safeTime;
				}

				return _isSafe;
			}
		}

		public int? millisecondsTillSafe
		{
			get
			{
				if (_start == null)
				{
					return null;
				}

				var d = (int) (_safeTime - (now - _start.Value));
				return d > 0 ? d : 0;
			}
		}
	}
}
