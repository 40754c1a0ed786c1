namespace Game.Gear
{
	/// <summary>
	/// Коэффициенты веса (силы) героя от книги умений: множители и прибавка к инициативе
	/// </summary>
	public class BookParams
	{
		public double w_coef_crit = 1;
		public double w_coef_d = 1;
		public double w_coef_pr;
		public double w_coef_hp = 1;
	}
}
