/*
 * Battle command messages, each passing its fixed CommandName to the base constructor and holding
 * its arguments in public fields. SMBattlePreview and SMBattleStart carry small argument objects.
 * SMBattleFinish and SMBattleStepUpdate flatten one SMBattleFinishParams into a positional object
 * array, so a reader of @params learns which value is which from its position, not its name.
 * SMBattleCancel sends only a battle id.
 */
namespace Data.Server.Battle
{
    public class SMBattlePreviewParams
    {
        public string ident = null;
        public string enemy_id = null;
        public string mission = null;
        public string episode = null;
        public string event_id = null;
        public string war_id = null;
    }

    /// <summary>
    /// Battle statistics that SMBattleFinish and SMBattleStepUpdate copy into positional arrays;
    /// only SMBattleFinish copies reason.
    /// </summary>
    public class SMBattleFinishParams
    {
        public int qte_count;
        public int free_attacks_count;
        public int dmg;
        public int dmg_taken;
        public int heal;
        public int[] enemy_killed;
        public int[] team_killed;
        public int is_flawless_victory;
        public int enemy_set_killed;
        public int turn_count;
        public string reason = null;
    }

    public class SMBattlePreview : SMBase
    {
        public const string CommandName = "battle_preview";

        public string type = null;
        public SMBattlePreviewParams @params = null;

        public SMBattlePreview() : base(CommandName)
        {
        }

        public SMBattlePreview(string type, SMBattlePreviewParams @params) : base(CommandName)
        {
            this.type = type;
            this.@params = @params;
        }

        /// <summary>
        /// True only when type is exactly "pvp_building" (ordinal, case-sensitive comparison); any
        /// other type, including null, gives false.
        /// </summary>
        override public bool answerByName
        {
            get { return type == "pvp_building"; }
        }
    }

    public class SMBattleStart : SMBase
    {
        public const string CommandName = "battle_start";

        public string battle_id = null;
        public BattleParameters @params = null;

        public class BattleParameters
        {
            public int is_autobattle;
        }

        public SMBattleStart() : base(CommandName)
        {
        }

        /// <summary>
        /// Converts the flag to 1 or 0, because is_autobattle is an int.
        /// </summary>
        public SMBattleStart(string battleId, bool isAutobattle) : base(CommandName)
        {
            battle_id = battleId;
            @params = new BattleParameters()
            {
                is_autobattle = isAutobattle ? 1 : 0
            };
        }
    }

    public class SMBattleFinish : SMBase
    {
        public const string CommandName = "battle_finish";

        public string battle_id = null;
        public int result;
        public object[] @params;

        public SMBattleFinish() : base(CommandName)
        {
        }

        public SMBattleFinish(string battleId, int result, SMBattleFinishParams @params) : base(CommandName)
        {
            battle_id = battleId;
            this.result = result;
            System.Collections.Generic.List<object> lst = new System.Collections.Generic.List<object>();
            lst.Add(@params.qte_count);
            lst.Add(@params.free_attacks_count);
            lst.Add(@params.dmg);
            lst.Add(@params.dmg_taken);
            lst.Add(@params.heal);
            lst.Add(@params.enemy_killed);
            lst.Add(@params.team_killed);
            lst.Add(new[] { @params.is_flawless_victory, @params.enemy_set_killed });
            lst.Add(@params.turn_count);
            lst.Add(@params.reason);
            this.@params = lst.ToArray();
        }
    }

    public class SMBattleStepUpdate : SMBase
    {
        public const string CommandName = "battle_step_update";

        public string battle_id = null;
        public object[] @params;

        public SMBattleStepUpdate() : base(CommandName)
        {
        }

        /// <summary>
        /// Uses the same layout as SMBattleFinish up to turn_count, giving nine entries with no
        /// reason; the message also has no result field.
        /// </summary>
        public SMBattleStepUpdate(string battleId, SMBattleFinishParams @params) : base(CommandName)
        {
            battle_id = battleId;
            System.Collections.Generic.List<object> lst = new System.Collections.Generic.List<object>();
            lst.Add(@params.qte_count);
            lst.Add(@params.free_attacks_count);
            lst.Add(@params.dmg);
            lst.Add(@params.dmg_taken);
            lst.Add(@params.heal);
            lst.Add(@params.enemy_killed);
            lst.Add(@params.team_killed);
            lst.Add(new[] { @params.is_flawless_victory, @params.enemy_set_killed });
            lst.Add(@params.turn_count);
            this.@params = lst.ToArray();
        }
    }

    public class SMBattleCancel : SMBase
    {
        public const string CommandName = "battle_cancel";

        public string battle_id = null;

        /// <summary>
        /// This is the only constructor, so every cancel message is built with a battle id.
        /// </summary>
        public SMBattleCancel(string battleId) : base(CommandName)
        {
            battle_id = battleId;
        }
    }
}
