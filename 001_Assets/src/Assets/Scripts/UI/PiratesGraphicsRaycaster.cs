using UnityEngine.UI;

namespace GameGUI
{
	/// <summary>
	/// Рейкастер интерфейса кают корабля (ставится вместо GraphicRaycaster на холст каюты)
	/// </summary>
	public class PiratesGraphicsRaycaster : GraphicRaycaster
	{
	}
}
