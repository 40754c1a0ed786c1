/*
 * Declares access to local and remote game settings, both replaceable through setters, plus a
 * read-only server settings holder.
 */
using Data.Server;


namespace Data.Settings
{
	public interface IGameSettings
	{
		bool created { get; }

		GameSettingsLocal settings { get; set; }
		GameSettingsRemote remote { get; set; }


		void save();

		void savePushSettingsOnServer();

		/// <summary>
		/// Takes four flags and a locale string.
		/// </summary>
		void initRemote(bool profileVisible, bool profileSearchLock, bool showClanTag, bool showVIP, string locale);
	}


	public interface IGameSettingsServer
	{
		GameSettingsServer settings { get; }
	}
}
