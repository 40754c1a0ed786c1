/*
 * Keeps the UI canvas it is given for later coordinate conversion.
 */
using UnityEngine;

namespace Platform
{
	public class CoordinatesConvertor : ICoordinatesConvertor
	{
		private Canvas _canvas;

		public void initWithUICanvas(Canvas canvas)
		{
			_canvas = canvas;
		}
	}
}
