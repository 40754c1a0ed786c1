/*
 * Holds VIP status data; getValue returns collection or payments by type and 0 for any other type.
 */
using System.Collections.Generic;
using Server.Auxiliary;

namespace Data.GameObjects
{
	public class GOVIPStatus
	{
		public Dictionary<string, int> card_bonus;
		public float currency_coef;
		public int collection;
		public int payments;

		public int getValue(GOVIPStatusType type)
		{ 
			switch(type)
			{
				case GOVIPStatusType.Collection:
					return collection;
				case GOVIPStatusType.Payment:
					return payments;
			}
			return 0;
		}
	}
}
