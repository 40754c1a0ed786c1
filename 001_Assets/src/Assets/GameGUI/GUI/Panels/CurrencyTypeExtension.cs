using System;
using Game.Auxiliary;

namespace GameGUI
{
	public static class CurrencyTypeExtension
	{
		// валюта панели -> тип награды с тем же именем (gold, premium, ...), иначе none
		public static Recompense getRecompenceType(this Currency.Type type)
		{
			Recompense recompense;
			return Enum.TryParse(type.ToString(), out recompense) ? recompense : Recompense.none;
		}
	}
}
