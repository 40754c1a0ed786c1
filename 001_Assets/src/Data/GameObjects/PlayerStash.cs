using System.Collections.Generic;
using Game.Auxiliary;

namespace Data.GameObjects
{
	/// <summary>
	/// Тайник игрока
	/// Тайником называется склад, где хранятся вознаграждения и призы, выдаваемые безвозмездно
	/// </summary>
	public class PlayerStash
	{
		/// <summary>
		/// Ключ это идентификатор вознаграждения, приза
		/// Значение это имя предмета
		/// </summary>
		public Dictionary<string,RecompenseHelper> by_name;
	}
}
