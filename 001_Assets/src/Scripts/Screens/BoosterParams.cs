namespace GameGUI.Screens
{
	/// <summary>
	/// Что показать при открытии сундука
	/// </summary>
	public class BoosterParams
	{
		public string boosterId;
		public string boosterName;
		public bool isAvatarBooster;
		public bool existAvatar;
		public bool hasOffer;
	}
}
