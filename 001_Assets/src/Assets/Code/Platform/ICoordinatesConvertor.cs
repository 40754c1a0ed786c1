using UnityEngine;

namespace Platform
{
	/// <summary>
	/// Перевод координат экрана в координаты канваса интерфейса
	/// </summary>
	public interface ICoordinatesConvertor
	{
		void initWithUICanvas(Canvas canvas);
	}
}
