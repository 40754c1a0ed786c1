/*
 * Registers and implements a player search model. search sends a search request with the given
 * filters to the server. The handler for the users_info_search reply stores the returned ids in
 * order and asks the users library to load them. When loading finishes, userInfoLoad wraps each id
 * found in the library and raises onSearchComplete. The id list is shared by the handler and the
 * callback, so a newer reply clears it before an earlier load completes.
 */
using Data.GameObjects;
using Data.Server;
using Data.Server.Clan;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace GameGUI.Windows.Clan
{
    public class PlayersSearchModelReg : Core.IServiceInitializer
    {
        public void registerServices(Core.IIoC ioc)
        {
            // Binds IPlayersSearchModel to PlayersSearchModel in the IoC container.
            ioc.register<IPlayersSearchModel, PlayersSearchModel>();
        }
    }

    public class GOSearch
    {
        public List<string> result = new List<string>();
    }

    public class PlayersSearchModel : Game.ServerModel, IPlayersSearchModel
    {
        IUsersLibrary _userLibrary;
        List<string> _searhList = new List<string>();

        public PlayersSearchModel(ILog log, Server.IServer server, IUsersLibrary userLibrary) : base(log, server, true)
        {
            _userLibrary = userLibrary;
        }

        public void search(int rating, int power, int page, string name, int notMember)
        {
            _server.sendMessage(new SMCPlayersSearch(rating, power, page, name, notMember));
        }

        public event Action<List<GOUserInfoWrapper>> onSearchComplete;

        [Server.ServerMessageHandler("users_info_search")]
        public void searchUpdate(Dictionary<string, object> serverEvent)
        {
            var data = serverEvent.firstByPath<object>("users_info_search", true) as Dictionary<string, object>;

            var result = data.firstByPath<object>("result", true) as List<object>;
            _searhList.Clear();

            // Each result entry is turned into its string form and used as the user id.
            _searhList.AddRange(result.Select(x => x.ToString()));

            _userLibrary.getUsers(userInfoLoad, false, true, _searhList.ToArray());
        }

        void userInfoLoad() 
        {
            Dictionary<string, GOUserInfo> library = _userLibrary.users.users_info;
            List<GOUserInfoWrapper> infoList = new List<GOUserInfoWrapper>();

            // Results keep the server's order. Ids absent from the loaded library are dropped, so
            // the list can be shorter than the reply.
            for (int i = 0; i < _searhList.Count; i++)
            {
                var info = _searhList[i];

                if(library.ContainsKey(info)) 
                {
                    infoList.Add(new GOUserInfoWrapper { id = info, data = library[info] });
                }
            }
            // Raised even when no id matched, passing an empty list.
            if(onSearchComplete != null) onSearchComplete(infoList);
        }
    }
}
