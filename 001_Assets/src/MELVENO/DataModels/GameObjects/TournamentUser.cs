/*
 * Adds inBattle to tournament users; it is true only when on_battle equals 1.
 */
namespace Data.GameObjects
{
    public static class OtherExtensions
    {
        public static bool inBattle(this Tournament.GOTournamentUser user)
        {
            return user.on_battle == 1;
        }
    }
}
