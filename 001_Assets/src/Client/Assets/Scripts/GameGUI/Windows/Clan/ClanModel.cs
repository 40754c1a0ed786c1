/*
 * Sends clan actions to the server and turns server replies and player-state changes into C#
 * events for the clan windows. Each public action method wraps one server message, and a few
 * attach an answer callback. Methods tagged ServerMessageHandler or UserStateHandler react to
 * server messages or to changed player-state paths by raising events, and some refresh user data
 * through the users library. The query methods build view lists by joining the player's clan state
 * with user info cached in the users library, so they depend on the matching load method having
 * fetched those users. Country and image data are created on first read from TheGame.ioc and then
 * reused.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Data.Server.Clan;
using Common;
using Game;
using Game.HeroCollection;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Server;
using Core;
using Game.Auxiliary;

namespace GameGUI.Windows.Clan
{
	public class ClanModel : ServerModel, IClanModel
	{
		private const string LogTag = "ClanModel";

		/// <summary>
		/// Fallback region returned by getUserCountry when the game controller's country is not in
		/// clanCountries.
		/// </summary>
		private const string DefaultCountry = "WW";

		private ILog _log;
		private IPlayerState _playerState;
		private IUsersLibrary _usersLibrary;
		private IEventDispatcher _eventDispatcher;
		private Data.ILocalization _localization;

		private readonly LazyInjection<IClansLibrary> _clansLibrary =
			new LazyInjection<IClansLibrary>();

		private readonly LazyInjection<IGameController> _gameController =
			new LazyInjection<IGameController>();

		private readonly LazyInjection<IHeroCollectionModel> _heroCollectionModel =
			new LazyInjection<IHeroCollectionModel>();

		private ClanCountries _countries;
		/// <summary>
		/// Builds ClanCountries with its dependencies on first access and keeps it, so later reads
		/// return the same list.
		/// </summary>
		public List<string> clanCountries
		{
			get
			{
				if (_countries == null)
					_countries = IoCUtility.instantiateWithDependencies<ClanCountries> (TheGame.ioc);

				return _countries.countries;
			}
		}

		/// <summary>
		/// Set to true only by clanDataReceived; nothing in this class resets it.
		/// </summary>
		private bool _isDataReceived;
				
		public bool isDataReceived
		{
			get{ return _isDataReceived;}
		}
		/// <summary>
		/// Shared lazy source for clanImgColours, clanEmblems and clanBackgrounds, which all read
		/// from the same cached ClanImages instance.
		/// </summary>
		private ClanImages.ClanImgObj clanImages
		{
			get
			{
				if (_clanImages == null)
					_clanImages = IoCUtility.instantiateWithDependencies<ClanImages> (TheGame.ioc);


				return _clanImages.clanImagesGO;
			}
		}

		private ClanImages _clanImages;
		public List<ClanImages.ColourTemplate> clanImgColours
		{
			get
			{
				return clanImages.colours;
			}
		}

		public List<ClanImages.ImageTemplate> clanEmblems
		{
			get
			{
				return clanImages.emblems;
			}
		}


		public List<ClanImages.ImageTemplate> clanBackgrounds
		{
			get
			{
				return clanImages.backgrounds;
			}
		}

		public event Action<RecompenseHelper> onReceivedClanPrice;
		public event Action<List<GOClanMeta>>  onClanLadderReceived;
		public event Action 				   onClansInfoLoad;
		public event Action<string> 		   onClanChangeFailed;
		public event Action<GOClan> 	       onPlayerClanUpdate;
		public event Action 				   onUsersInfoLoad;
		public event Action<string> 		   onClanRequestLogUpdate;
		public event Action 				   onClanMemebersUpdate;
		public event Action 				   onClanRequestUpdate;
		public event Action 				   onClanCandidatesUpdate;
		public event Action 				   onClanInvitesUpdate;
		public event Action 				   onInviteUpdate;
		public event Action<string> 		   onInviteCandidate;
		public event Action 				   onClanGetDataComplete;
		public event Action 				   onClanDestroed;

		public ClanModel(ILog log, global::Server.IServer server, IPlayerState playerState, Core.IEventDispatcher eventDispatcher, 
			IUsersLibrary usersLibrary, Data.ILocalization localization) : 
			base(log, server, true)
		{
			_log = log;
			_playerState = playerState;
			_eventDispatcher = eventDispatcher;
			_usersLibrary = usersLibrary;
			_localization = localization;
		}


		#region Actions
		/// <summary>
		/// The name is checked against the profanity filter for the current locale first; a
		/// rejected name raises onClanChangeFailed with a localization key and sends no message.
		/// </summary>
		public void clanCreate(ClanCreateParams parameters)
		{
			if(!Data.ProfanityFilter.Instance(_localization.currentLocale).IsFine(parameters.name)) {
				onClanChangeFailed.Invoke("dialog/message/description/bad_words_found");
				return;
			}

			_server.sendMessage(new SMClanCreate(parameters));
		}

		public void clanCreatePrepare()
		{
			_server.sendMessage(new SMClanCreatePrepare());
		}

		public void changeName(string name)
		{
			_server.sendMessage(new SMClanNameChange(name));
		}

		public void clanEdit(Data.Server.Clan.ClanCreateParams parameters)
		{
			_server.sendMessage(new SMClanEdit(parameters));
		}

		public void clanJoin(string clan_id)
		{
			_server.sendMessage(new SMClanJoin(clan_id));
		}

		public void clanDestroy()
		{
			// onClanDestroyMessage is attached as the answer callback, so onClanDestroed is raised
			// only after the server answers.
			_server.sendMessage(new SMClanDestroy(), onClanDestroyMessage);
		}

		public void clansSearch(int rating, int size, string region, int page, string name, int available)
		{
			_server.sendMessage(new SMClanSearch(rating, size, region, page, name, available));
		}

		public void getClanProfile(string clan_id)
		{
			_server.sendMessage(new SMGetClanProfile(clan_id));
		}

		public void changeClanLead(string user_id)
		{
			_server.sendMessage(new SMClanChangeLead(user_id));
		}

		/// <summary>
		/// isUp picks the message: true sends a promote, false sends a reduce.
		/// </summary>
		public void changeRank(string user_id, bool isUp)
		{
			if(isUp) _server.sendMessage(new SMClanPromote(user_id));
			else _server.sendMessage(new SMClanReduce(user_id));
		}

		public void inviteUser(string user_id)
		{
			// The lambda captures user_id so subscribers learn which user the answered invite was
			// for; it does not inspect the answer.
			Action<ServerAnswer> call1 = (ServerAnswer answer) =>
			{
				if(onInviteCandidate != null) onInviteCandidate(user_id);
			};
			_server.sendMessage(new SMClanInviteUser(user_id), call1);
		}

		public void leaveClan(string user_id)
		{
			// Passing the player's own id leaves the clan; any other id kicks that member.
			if(user_id == _playerState.id) _server.sendMessage(new SMClanLeave());
			else _server.sendMessage(new SMClanKick(user_id));
		}

		public void applyRequest(string request_id)
		{
			_server.sendMessage(new SMClanApplyRequest(request_id));
		}

		public void rejectRequest(string request_id)
		{
			_server.sendMessage(new SMClanRejectRequest(request_id));
		}

		public void loadClanCandidates()
		{
			_server.sendMessage(new SMGetClanCandidates());
		}

		public void applyInvite(string clan_id)
		{
			_server.sendMessage(new SMClanApplyInvite(clan_id));
		}

		public void rejectInvite(string clan_id)
		{
			_server.sendMessage(new SMClanRejectInvite(clan_id));
		}
		#endregion

		#region Message Handlers
		/// <summary>
		/// Parses the creation price from service_clan.clan_create_price in the user part of the
		/// event; parsing is skipped entirely when no one subscribes.
		/// </summary>
		[ServerMessageHandler("clan_create_prepare")]
		public void ClanPriceReceived(Dictionary<string, object> serverEvent)
		{
			if(onReceivedClanPrice != null)
			{
				RecompenseParser parser = new RecompenseParser();
				object priceParams = ObjectUtils.firstByPath<object>(ServerMessageUtility.getUserFromEvent(serverEvent),
					"service_clan.clan_create_price", true);
				RecompenseHelper reward = parser.parse(priceParams) as RecompenseHelper;

				onReceivedClanPrice (reward);
			}
		}

		[UserStateHandler("clan.info")]
		public void clanUpdate(Dictionary<string, object> serverEvent)
		{
			// Raises the update with the current clan state, broadcasts whether the player is now
			// in a clan, and then re-requests the player's own user info with an empty callback so
			// cached profile data stays current.
			if(onPlayerClanUpdate != null)
				onPlayerClanUpdate(_playerState.state.clan);

			_eventDispatcher.executeEventImmediately("person_status_chan_change", ClanGOHelper.isPlayerInClan);

			_usersLibrary.getUsers((GOUserInfoWrapper user) =>{}, null, false, false, _playerState.id);
		}

		[UserStateHandler("clan.members")]
		public void clanMemberUpdate(Dictionary<string, object> serverEvent)
		{
			if(onClanMemebersUpdate != null) 
				onClanMemebersUpdate();

			// A non-null but empty members dictionary is treated as the clan being gone, so
			// onClanDestroed follows the members update; a null event raises only the members
			// update.
			if(serverEvent != null && serverEvent.Count == 0) {
				if(onClanDestroed != null) 
					onClanDestroed();
			}
		}

		[UserStateHandler("clan.requests")]
		public void clanRequestUpdate(Dictionary<string, object> serverEvent)
		{
			if(onClanRequestUpdate != null) 
				onClanRequestUpdate();
		}

		/// <summary>
		/// Reacts to the whole "clan" path but raises onClanInvitesUpdate only when the change
		/// carries an invites_log list.
		/// </summary>
		[UserStateHandler("clan")]
		public void clanCandidatesUpdate(Dictionary<string, object> serverEvent)
		{
			List<object> invitesLog = ObjectUtils.firstByPath<List<object>>(serverEvent, "invites_log", true);
			if (invitesLog != null)
				clanCandidatesUpdateImpl(invitesLog);
		}

		/// <summary>
		/// The list is not read; it only triggers onClanInvitesUpdate.
		/// </summary>
		void clanCandidatesUpdateImpl(List<object> serverEvent)
		{
			if(onClanInvitesUpdate != null) 
				onClanInvitesUpdate();
		}


		[UserStateHandler("clan.invites")]
		public void invitesFromClanUpdate(Dictionary<string, object> serverEvent)
		{
			if(onInviteUpdate != null) 
				onInviteUpdate();
		}

		[UserStateHandler("clan_data")]
		public void clanDataReceived(Dictionary<string, object> serverEvent)
		{
			_isDataReceived = true;

			if(onClanGetDataComplete != null)
				onClanGetDataComplete();
		}

		/// <summary>
		/// This "clan_canditates" path raises onClanCandidatesUpdate.
		/// </summary>
		[UserStateHandler("clan_canditates")]
		public void clanInvitesUpdate(Dictionary<string, object> serverEvent)
		{
			if(onClanCandidatesUpdate != null)
				onClanCandidatesUpdate();
		}

		[UserStateHandler("clan.join_request_history")]
		public void clanRequestLogUpdate(Dictionary<string, object> serverEvent)
		{
			// Raises one event per key in the history, passing the key through getFieldName();
			// without subscribers the loop does nothing.
			foreach(var item in serverEvent)
			{
				if(onClanRequestLogUpdate != null)
					onClanRequestLogUpdate(item.Key.getFieldName());
			}
		}

		[UserStateHandler("users_info")]
		public void clanUsersUpdate(Dictionary<string, object> users)
		{
			// A null or empty users dictionary is ignored; otherwise the whole dictionary is also
			// dispatched as user_profile_change.
			if(users != null && users.Any())
			{
				if(onUsersInfoLoad != null)
					onUsersInfoLoad();

				_eventDispatcher.executeEventImmediately("user_profile_change", users);
			}
		}

		[ServerMessageHandler("clan_create")]
		public void clanCreate(Dictionary<string, object> serverEvent)
		{
			// Result is read from service_clan.result in the user part; if missing, the error is
			// logged and nothing is raised. A status of "error" raises onClanChangeFailed with the
			// "message" entry.
			var exc_result = ObjectUtils.firstByPath<object>(ServerMessageUtility.getUserFromEvent(serverEvent), "service_clan.result", true) as Dictionary<string, object>;
			if(exc_result == null) {
				_log.LogError(LogTag, "create clan result empty");
				return;
			}
				
			bool hasError = exc_result["status"] != null && exc_result["status"].ToString() == "error";

			string message = string.Empty;

			if(hasError) {
				message = exc_result["message"].ToString();
				onClanChangeFailed(message);
			}
		}
			
		[ServerMessageHandler ("clan_change_clan_name")]
		public void editClanName(Dictionary<string, object> serverEvent)
		{
			// Same flow as the create handler, but the failure text is read from the "error" entry
			// instead of "message".
			var exc_result = ObjectUtils.firstByPath<object>(ServerMessageUtility.getUserFromEvent(serverEvent), "service_clan.result", true) as Dictionary<string, object>;
			if(exc_result == null) {
				_log.LogError(LogTag, "create clan result empty");
				return;
			}

			bool hasError = exc_result["status"] != null && exc_result["status"].ToString() == "error";

			string message = string.Empty;

			if(hasError) {
				message = exc_result["error"].ToString();
				onClanChangeFailed(message);
			}
		}

		/// <summary>
		/// Fires onClanDestroed only for a non-null answer without an error flag.
		/// </summary>
		void onClanDestroyMessage(global::Server.ServerAnswer answer)
		{
			if(answer != null && !answer.error && onClanDestroed != null)
				onClanDestroed();
		}

		[ServerMessageHandler("clan_search")]
		public void mergeClanMeta(Dictionary<string, object> serverEvent)
		{
			if(onClanLadderReceived != null)
			{
				// Search results are clan ids; they are turned into strings and the clans are
				// loaded through the clans library before clanSerachInfoLoad builds the ladder.
				List<object> objs = ObjectUtils.firstByPath(serverEvent, "clan_search.result", true) as List<object>;

				if(objs == null) 
				{ 
					_log.LogError(LogTag, "empty clans ladder"); 
					return; 
				}

				string[] clanList = new string[objs.Count];

				clanList = objs.Select(x => x.ToString()).ToArray();

				_clansLibrary.instance.getClans (() => clanSerachInfoLoad (clanList), clanList);
			}
		}

		/// <summary>
		/// Wraps each found clan's clan_users_info entry in GOClanMeta, keeping the search order,
		/// then sets a join state per clan before raising onClanLadderReceived. If the player's
		/// clan state is null or the player is in a clan, every entry gets onclan.
		/// </summary>
		void clanSerachInfoLoad(string[] clans)
		{
			List<GOClanMeta> clanUsers = new List<GOClanMeta>();

			for(int i = 0; i < clans.Length; i++)
			{
				clanUsers.Add(new GOClanMeta(_clansLibrary.instance.clans.clan_users_info[clans[i]]));
			}

			for(int i = 0; i < clanUsers.Count; i++)
			{
				GOClanMeta clan = clanUsers[i];

				if(_playerState.state.clan != null && !ClanGOHelper.isPlayerInClan)
				{
					clan.joinState = JoinReason.canjoin;

					if(_playerState.state.clan.join_request_history.Any())
					{
						var history = _playerState.state.clan.join_request_history;

						// Only private clans use the request history: a rejected request gives
						// not_pass_ladder, any other status gives request_exists.
						if(history.ContainsKey(clan.clanInfo.id.ToString()) && clan.clanInfo.type == Data.GameObjects.Clan.ClanType.tprivate)
						{
							var reason = history[clan.clanInfo.id.ToString()];
							clan.joinState = reason.status == RequestStatus.reject ? JoinReason.not_pass_ladder : JoinReason.request_exists;
						}
					}

					// A cooldown state is kept as is; otherwise later checks override earlier
					// ones. Example: min_power 500 against collection weight 400 gives
					// powerfailed, and min_rating 1000 against rating 900 then turns it into
					// ratingpowerfailed; a clan at war ends as clanInWar regardless.
					if(clan.joinState != JoinReason.cooldown)
					{
                        if (clan.clanInfo.min_power != null && clan.clanInfo.min_power > this._heroCollectionModel.instance.collectionWeight)
                            clan.joinState = JoinReason.powerfailed;

						if(clan.clanInfo.min_rating > _playerState.state.rating.player)
						{
							if(clan.joinState == JoinReason.powerfailed)
								clan.joinState = JoinReason.ratingpowerfailed;
							else
								clan.joinState = JoinReason.ratingfailed;
						}

						if(clan.clanInfo.on_war)
						{
							clan.joinState = JoinReason.clanInWar;
						}
					}
				}
				else
				{
					clan.joinState = JoinReason.onclan;
				}
			}

			onClanLadderReceived(clanUsers);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Collects user ids from open requests and from the invites log, removes duplicates, and
		/// fetches them. The onUsersInfoLoad event passes its current delegate, so subscribers
		/// added later are not called.
		/// </summary>
		public void loadRequestsInfo()
		{
			var requests = _playerState.state.clan.requests;
			var candidates = _playerState.state.clan.invites_log;

			List<string> ids = new List<string>();

			if(requests != null) ids = requests.Values.Select(x => x.userId).Distinct().ToList();

			if(candidates != null) ids.AddRange(candidates.Select(x => x.user_id).Distinct().ToList());
			
			_usersLibrary.getUsers(onUsersInfoLoad, false, true, ids.Distinct().ToArray());
		}

		public void loadCandidatesInfo()
		{
			// Same user fetch as loadRequestsInfo, but for the ids in the clan candidates list.
			_usersLibrary.getUsers(onUsersInfoLoad, false, true, _playerState.state.clan.candidates.Distinct().ToArray());
		}

		public void loadClanMembers(Dictionary<string, GOClanMemberInfo> clanMembers)
		{
			// Fetches the users keyed by the member dictionary so getLoadClanMembers can find them
			// in the cache.
			_usersLibrary.getUsers(onUsersInfoLoad, false, true, clanMembers.keys());
		}

		/// <summary>
		/// Members whose user info is not cached yet are left out; a null dictionary gives an empty
		/// list. The result is sorted by rating descending, then by name.
		/// </summary>
		public List<GOClanMember> getLoadClanMembers(Dictionary<string, GOClanMemberInfo> clanMembers)
		{
			List<GOClanMember> members = new List<GOClanMember>();

			if(clanMembers != null) {
		
				foreach(var item in clanMembers)
				{
					if(_usersLibrary.users.users_info.ContainsKey(item.Key))
					{
						GOClanMember member = new GOClanMember()
						{
							memberInfo = item.Value,
							user = new GOUserInfoWrapper()
							{
								id = item.Key,
								data = _usersLibrary.users.users_info[item.Key],
							}
						};
									
						if(member.user != null) 
							members.Add(member);
					}
				}
			}
			return members.OrderByDescending(x => x.user.data.rating).ThenBy(x => x.user.data.name).ToList();
		}

		public List<GOClanRequest> getMyClanRequests()
		{
			List<GOClanRequest> clanRequests = new List<GOClanRequest>();

			var requests = _playerState.state.clan.requests.Where(x => x.Value.type == RequestType.clan_join);

			foreach(var item in requests.Distinct())
			{
				// The dictionary key is written into the request object itself, so the stored
				// request in player state carries its id afterwards.
				item.Value.id = item.Key;

				GOUserInfo userInfo = _usersLibrary.users.users_info.ContainsKey(item.Value.userId) ?
					_usersLibrary.users.users_info[item.Value.userId] : new GOUserInfo();
				
				GOClanRequest req = new GOClanRequest()
				{
					requestInfo = item.Value,
					user = new GOUserInfoWrapper()
					{
						id = item.Value.userId,
						data = userInfo
					}
				};

				if(req.user != null) 
					clanRequests.Add(req);

				// Marks the request locked when the member count has reached the clan's size
				// setting, e.g. 30 members with size 30.
				req.isLock = _playerState.state.clan.members.Count >= ClanGOHelper.playerClanData.settings.size;
			}

			var invites = _playerState.state.clan.invites_log;

			foreach(var item in invites.Distinct())
			{
				GOUserInfo userInfo = _usersLibrary.users.users_info.ContainsKey(item.user_id) ? _usersLibrary.users.users_info[item.user_id] :
					new GOUserInfo();

				GOClanRequest req = new GOClanRequest()
				{
					requestInfo = new GOClanRequestInfo()
					{
						id = item.user_id,
						status = item.status == 0 ? RequestStatus.fail : (RequestStatus)(int)item.status
					},
					user = new GOUserInfoWrapper()
					{
						id = item.user_id,
						data = userInfo
					}
				};

				if(req.user != null) 
					clanRequests.Add(req);
			}

			// Join requests and invite-log entries are merged and sorted by RequestStatus value
			// ascending.
			return clanRequests.OrderBy(x => x.requestInfo.status).ToList();
		}

		/// <summary>
		/// Users missing from the cache still appear, with an empty GOUserInfo.
		/// </summary>
		public List<GOClanCandidates> getMyClanCandidates()
		{
			List<GOClanCandidates> clanCandidates = new List<GOClanCandidates>();

			foreach (var item in _playerState.state.clan.candidates)
			{
				GOUserInfo userInfo = _usersLibrary.users.users_info.ContainsKey(item) ? _usersLibrary.users.users_info[item] : new GOUserInfo();

				GOClanCandidates candidate = new GOClanCandidates()
				{
					user = new GOUserInfoWrapper()
					{
						id = item,
						data = userInfo
					}
				};
				
				if(candidate.user != null)
					clanCandidates.Add(candidate);
				
			}

			return clanCandidates;
		}

		/// <summary>
		/// Gathers the clan ids of invites still open and loads those clans; onClansInfoLoad is
		/// passed as its current delegate to run after loading.
		/// </summary>
		public void getMyInvites()
		{
			var invites = _playerState.state.clan.invites;

			List<string> ids = new List<string>();

			foreach(var item in invites)
			{
				if(item.Value.status == RequestStatus.open)
					ids.Add(item.Key);
			}

			_clansLibrary.instance.getClans (onClansInfoLoad, ids.ToArray());
		}

		/// <summary>
		/// A player in a clan with info gets the clan's region; otherwise the controller's country
		/// if clanCountries lists it, else DefaultCountry.
		/// </summary>
		public string getUserCountry()
		{
			if(ClanGOHelper.isPlayerInClan && _playerState.state.clan.info != null)
				return _playerState.state.clan.info.region;

			bool contains = clanCountries.Contains(_gameController.instance.userCountry);
			return contains ? _gameController.instance.userCountry : DefaultCountry;
		}

		/// <summary>
		/// Checks run in order and the first match wins. An uncached user or one already in a clan
		/// gives none; next come alreadyInvited from the invites log, clanFull, alreadyInvited from
		/// the join history, youngUser, and clanInWar. A full clan therefore reports clanFull even
		/// for a user below req_level_invite.
		/// </summary>
		public InviteReason getInviteReason(string userId)
		{
			var users = _usersLibrary.users.users_info;

			if(users.ContainsKey(userId))
			{
				if(!string.IsNullOrEmpty(users[userId].clan.name))
					return InviteReason.none;
				
				var log = _playerState.state.clan.invites_log.Any(x => x.user_id == userId);
				
				if(log)
					return InviteReason.alreadyInvited;
				
				var members = _playerState.state.clan.members.Count;
				var size = ClanGOHelper.playerClanData.settings.size;

				if(size <= members)
					return InviteReason.clanFull;
				
				var requests = _playerState.state.clan.join_request_history.ContainsKey(userId);
		
				if(requests)
					return InviteReason.alreadyInvited;

				var isYoung = users[userId].level < ClanGOHelper.playerClanData.settings.req_level_invite;

				if(isYoung)
					return InviteReason.youngUser;
				
				if(ClanGOHelper.isClanInWar)
					return InviteReason.clanInWar;
				
				return InviteReason.canInvite;
			}

			return InviteReason.none;
		}
		#endregion
	}
}
