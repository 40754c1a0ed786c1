/*
 * Loads the invites window and asks the clan model for the player's invites. Each clan info load
 * rebuilds the list and each invite update asks again, until the window closes and the handlers
 * are removed. Rows appear only for open invites whose clan is found in the library. Accepting
 * applies the invite and closes the window, while rejecting goes straight to the model.
 */
using Data.GameObjects.Clan;
using Game;

namespace GameGUI.Windows.Clan
{
	// Приглашения в кланы игроку без клана: строка на каждый клан с открытым приглашением, принять или отклонить
	public class ClanInvitesPresenter
	{
		private readonly IClanModel _clanModel;
		private readonly IClansLibrary _clansLibrary;
		private readonly IPlayerState _playerState;
		private readonly ClanInvitesWindow _window;

		public ClanInvitesPresenter(IGUIManager guiManager, IClanModel clanModel, IClansLibrary clansLibrary, IPlayerState playerState)
		{
			_clanModel = clanModel;
			_clansLibrary = clansLibrary;
			_playerState = playerState;

			// Handlers are attached before getMyInvites so that a result arriving at once still
			// fills the window.
			_window = guiManager.loadWindow<ClanInvitesWindow>();
			_window.onClosing += shutdown;
			_clanModel.onClansInfoLoad += showInvites;
			_clanModel.onInviteUpdate += _clanModel.getMyInvites;
			_clanModel.getMyInvites();
			_window.show();
		}

		private void shutdown(IGUIView view)
		{
			_clanModel.onClansInfoLoad -= showInvites;
			_clanModel.onInviteUpdate -= _clanModel.getMyInvites;
		}

		private void showInvites()
		{
			_window.clearInvites();
			foreach (var invite in _playerState.state.clan.invites)
			{
				GOClanInfo clanInfo;
				if (invite.Value.status != RequestStatus.open || !_clansLibrary.clans.clan_users_info.TryGetValue(invite.Key, out clanInfo))
					continue;

				ClanInviteElement element = _window.dupeInviteItem();
				element.SetData(new GOClanMeta(clanInfo));
				element.onAccept += accept;
				element.onReject += _clanModel.rejectInvite;
			}
		}

		private void accept(string clanId)
		{
			_clanModel.applyInvite(clanId);
			_window.close();
		}
	}
}
