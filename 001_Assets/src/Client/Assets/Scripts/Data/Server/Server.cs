/*
 * Gathers shared server-side pieces: dotted resource paths built from the "wealth" root and other
 * roots, a base for named events with a command id, and two SMBase subclasses that only change the
 * server type a message reports. SMChat reports Chat and SMUserInfo reports UserInfo; request
 * classes such as SMGetGameProfile and SMLoadUserInfo derive from SMUserInfo to inherit that
 * server type.
 */
namespace Data.Server {
    using UnityEngine;
    using Platform;

    /// <summary>
    /// Пути для схемы resource_model.
    /// </summary>
    public static class RMPath {
        public const string Wealth = "wealth";
        /// <summary>
        /// Concatenated at compile time, so Premium is "wealth.premium" and Gold is "wealth.gold".
        /// </summary>
        public const string Premium = Wealth + ".premium";
        public const string Gold = Wealth + ".gold";
        public const string BattlePoints = Wealth + ".battle_points";
        public const string AutoBattlePoints = Wealth + ".autobattle_points";
        public const string ClanPoints = Wealth + ".clan_points";
        public const string TechPoints = Wealth + ".tech_points";
        public const string VipPoints = Wealth + ".vip_points";

        public const string InventoryByType = "inventory.by_type";

        public const string Experience = "exp"; 

        public const string Tournaments = "tournaments";

        public const string PvpRating = "pvp.rating";

        public const string QuestCurrent = "quests.current";
        /// <summary>
        /// The + and - in these two paths are part of the literal text and pass through
        /// addUserAlias unchanged.
        /// </summary>
        public const string QuestCompleted = "+quests.completed";
        public const string QuestRemovedFromCurrent = "quests.-current";

        public const string VIPStatus = "vip_status";

        /// <summary>
        /// Добавление к пути префикса "user."
        /// </summary>
        /// <param name="path">Путь до ресурса</param>
        /// <returns>Путь с добавленным префиксом</returns>
        public static string addUserAlias(string path) {
            // Gold gives "user.wealth.gold"; a null path gives "user." because string.Format
            // writes null as empty text.
            return string.Format("user.{0}", path);
        }
    }

    public class ServerEventBase {
        public string name;
        public long cmd_id;
    }

    public class SMChat : SMBase {
        /// <summary>
        /// Calls SMBase's parameterless constructor, so no command name is passed.
        /// </summary>
        public SMChat() {
        }

        public SMChat(string name) : base(name) {
        }

        /// <summary>
        /// Every subclass of SMChat reports the Chat server type unless it overrides this again.
        /// </summary>
        public override global::Server.ServerType serverType {
            get { return global::Server.ServerType.Chat; }
        }
    }

    public class SMUserInfo : SMBase {
        public SMUserInfo() {
        }

        public SMUserInfo(string name) : base(name) {
        }

        public override global::Server.ServerType serverType {
            get { return global::Server.ServerType.UserInfo; }
        }
    }
} // Data.Server
