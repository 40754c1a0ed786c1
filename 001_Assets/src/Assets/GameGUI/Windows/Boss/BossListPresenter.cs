/*
 * Builds and shows the clan boss window. For every key in the clan event library whose template
 * type is boss, it duplicates the window's row template and hands that row to a new BossPresenter
 * with the event id. The window is shown after all rows exist.
 */
using Core;
using Game;
using Game.Clan.Event;

namespace GameGUI.Windows
{
    // Боссы клана: строка на каждое событие-босса из библиотеки событий клана, строкой правит свой BossPresenter
    public class BossListPresenter
    {
        public BossListPresenter(IGUIManager guiManager, ISimpleLibrary<ClanEventTemplate> clanEventLibrary)
        {
            var window = guiManager.loadWindow<BossListWindow>();

            foreach (var ident in clanEventLibrary.keys)
            {
                if (clanEventLibrary.itemById(ident).type != ClanEventType.boss)
                    continue;

                var presenter = IoCHelper.instantiate<BossPresenter>();
                presenter.init(window.dupeBossItem(), ident, null, null);
            }

            window.show();
        }
    }
}
