namespace GameGUI.Windows.VIPStatus
{
	/// <summary>
	/// Окно VIP-статуса: уровни статуса и их бонусы
	/// </summary>
	public interface IVIPStatusInfoView : IGUIView, ICarouselFactory<VIPStatusElementInfo>
	{
		void init(string titleLocalization);
		/// <summary>
		/// All the status levels at once; the carousel elements come through ICarouselFactory.
		/// </summary>
		void setData(VIPStatusInfo data);
		void updateData();
	}
}
