/*
 * PvP building and defender commands, each passing its fixed CommandName to the base constructor.
 * The pvp_building_* commands carry a type string, plus a message id for sending a message, and
 * override answerByName to true. The two defender commands carry a message id or a list of team
 * ids and keep the inherited answerByName.
 */
using System.Collections.Generic;

namespace Data.Server.Battle
{
    public class SMPVPBuildingPreview : SMBase
    {
        public const string CommandName = "pvp_building_preview";
        public string type = null;
        
        public SMPVPBuildingPreview() : base(CommandName)
        {
        }

        public SMPVPBuildingPreview(string type) : base(CommandName)
        {
            this.type = type;
        }

        /// <summary>
        /// Always true, as for the other pvp_building_* commands and SMPVPBuildingSendMessage; the
        /// defender commands do not override it.
        /// </summary>
        public override bool answerByName => true;
    }
    
    public class SMPVPBuildingChangeTroops : SMBase
    {
        public const string CommandName = "pvp_building_change_troops";
        public string type = null;

        public SMPVPBuildingChangeTroops() : base(CommandName)
        {
        }

        public SMPVPBuildingChangeTroops(string type) : base(CommandName)
        {
            this.type = type;
        }

        public override bool answerByName => true;
    }
    
    public class SMPVPBuildingClaimRewards : SMBase
    {
        public const string CommandName = "pvp_building_claim_rewards";
        public string type = null;

        public SMPVPBuildingClaimRewards() : base(CommandName)
        {
        }

        public SMPVPBuildingClaimRewards(string type) : base(CommandName)
        {
            this.type = type;
        }

        public override bool answerByName => true;
    }

    public class SMPVPBuildingFortify : SMBase
    {
        public const string CommandName = "pvp_building_fortify";
        public string type = null;

        public SMPVPBuildingFortify() : base(CommandName)
        {
        }

        public SMPVPBuildingFortify(string type) : base(CommandName)
        {
            this.type = type;
        }

        public override bool answerByName => true;
    }

    public class SMDefendersSetMessage : SMBase
    {
        public const string CommandName = "defenders_set_message";

        public string message_id = null;
        
        /// <summary>
        /// Has no parameterless constructor, unlike the pvp_building_* commands, so a message id is
        /// always supplied.
        /// </summary>
        public SMDefendersSetMessage(string message_id) : base(CommandName)
        {
            this.message_id = message_id;
        }
    }

    public class SMDefendersSetTeam : SMBase
    {
        public const string CommandName = "defenders_set_team";
        public readonly List<string> team = new List<string>();

        /// <summary>
        /// Copies the ids into its own list, so later changes to the caller's list don't reach the
        /// message. readonly fixes only the reference, and a null ids throws ArgumentNullException.
        /// </summary>
        public SMDefendersSetTeam(List<string> ids) : base(CommandName)
        {
            team.AddRange(ids);
        }
    }
    
    public class SMPVPBuildingSendMessage : SMBase
    {
        public const string CommandName = "pvp_building_send_message";
        public string type = null;
        public string message_id = null;

        public SMPVPBuildingSendMessage(string type, string message_id) : base(CommandName)
        {
            this.type = type;
            this.message_id = message_id;
        }
        
        public override bool answerByName => true;
    }
}
