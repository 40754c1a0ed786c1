namespace Data.Settings
{
	/// <summary>
	/// Настройки защитников (settings.json, defenders)
	/// </summary>
	public class DefendersSettings
	{
		/// <summary>
		/// Цена замены защитника: (c1 * ранг + c2) ^ c3 + c4
		/// </summary>
		public class CostCoefs
		{
			public double def_cost_c1;
			public double def_cost_c2;
			public double def_cost_c3;
			public double def_cost_c4;
		}

		public CostCoefs cost_coefs = new CostCoefs();
	}
}
