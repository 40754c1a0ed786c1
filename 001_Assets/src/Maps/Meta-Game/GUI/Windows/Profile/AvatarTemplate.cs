namespace Game.Avatar
{
	/// <summary>
	/// Шаблон аватара игрока (avatars.json)
	/// </summary>
	public class AvatarTemplate
	{
		/// <summary>Группа в гардеробе</summary>
		public string group;
		/// <summary>Картинка аватара</summary>
		public string image_id;
		/// <summary>Подсказка, как открыть аватар</summary>
		public string open_message;
	}
}
