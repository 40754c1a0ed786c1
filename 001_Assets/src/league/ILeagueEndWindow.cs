/*
 * Declares a league end dialog set up by a single init call with a place and a RecompenseHelper.
 */
using Game.Auxiliary;

namespace GameGUI.Windows.League
{
    public interface ILeagueEndWindow : IGUIDialog, IGUIView
    {
        void init(int place, RecompenseHelper recompenceHelper);
    }
}
