/*
 * Builds the "daily_reward_buy" request; the constructor's single string is sent in the field
 * named value.
 */
namespace Data.Server.Game
{
    public class SMDailyRewardBuy : SMBase
    {
        public const string CommandName = "daily_reward_buy";

        public string value;

        public SMDailyRewardBuy(string value)
            : base(CommandName)
        {
            this.value = value;
        }
    }
}
