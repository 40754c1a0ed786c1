/*
 * Relays each clan search row's events to this list's own events. When a row is created, its info,
 * refresh and join clicks are forwarded, and nothing is raised when nobody has subscribed.
 */
using UnityEngine;
using Data.GameObjects.Clan;

namespace GameGUI.Windows.Clan
{
    public class ClanListSearchView : ClanListView<GOClanMeta, ClanSearchElement>
    {
        public event  System.Action<string> onClanJoin;
        public event  System.Action<string> onClanShowInfo;
        public event System.Action onNeedRefresh;

        /// <summary>
        /// Runs once for every row that Create instantiates.
        /// </summary>
        protected override void initElement(ClanSearchElement element)
        {
            element.onItemClick += (id) => { 
                if (onClanShowInfo != null)
                    onClanShowInfo(id); };
            element.onNeedRefresh += () => {
                if (onNeedRefresh != null)
                onNeedRefresh(); };

            element.onJoinClick += (id) => {
                if (onClanJoin != null)
                    onClanJoin(id);
            };
        }
    }
}
