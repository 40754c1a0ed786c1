/*
 * Loads server-side configuration from "settings.json" once, when GameSettingsServerGetter is
 * built, and exposes it through a property only the getter can set.
 */
namespace Data.Settings
{
    using System.Collections.Generic;
    using Game.Auxiliary;
    using Platform.Storage;

    public class GameSettingsServerGetter : IGameSettingsServer
    {
        private const string FilePath = "settings.json";
        private const string LogTag = "GameSettingsServerGetter";

        public GameSettingsServer settings
        {
            get;
            private set;
        }

        public GameSettingsServerGetter(ILog log, ISimpleDiskStorage simpleStorage)
        {
            settings = simpleStorage.readObject<GameSettingsServer>(FilePath);
            
            // When readObject returns null the error is logged and a default object used, whose
            // numbers are 0 and references null, so callers must handle null sections.
            if (settings == null)
            {
                log.LogError(LogTag,"couldn't read configuration, setting defaults");
                settings = new GameSettingsServer();
            }
        }
    }


    public class GameSettingsServer
    {
        public RecompenseHelper user_nickname_change_price;
        public int user_nickname_change_free_limit;
        public PlayerExperienceSettings user_exp;
        public DefendersSettings defenders;
        public CustomMessageSettings custom_messages;
		public int dont_check_ios_user_id;
		public int dont_check_android_user_id;
        public string users_with_subscription_restore;
        public int show_user_agr_in_settings;
    }

    public class PlayerExperienceSettings {
        /// <summary>
        /// The @ lets the keywords base and override serve as field names.
        /// </summary>
        public int @base;
        public int step;
        public Dictionary<string, long> @override;
    }
} // Data.Settings
