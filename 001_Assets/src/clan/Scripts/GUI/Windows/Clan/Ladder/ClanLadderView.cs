/*
 * Configures each pooled ladder row with the player's rating and power, and forwards the row's
 * join, info and refresh events through the view's own events.
 */
using Data.GameObjects.Clan;
using Game;
using System;

public class ClanLadderView : Controls.ListView<ClanLadderElement, GOClanMeta>
{
	readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
	public event Action<int> onJoinToClan;
	public event Action<int> onClanShowInfo;
	public event Action onNeedRefresh;

	protected override void SetupPoolItem(ClanLadderElement item)
	{
		// Set before base setup so the values are present while the base class prepares the row.
		item.playerRating = _playerState.instance.profile.rating;
		item.playerPower = _playerState.instance.profile.general.heroes.power;
		base.SetupPoolItem(item);

		item.onJoinClick += (id) =>
		{
			if (onJoinToClan != null)
			{
				onJoinToClan(id);
			}
		};

		item.onItemClick += (id) =>
		{
			if (onClanShowInfo != null)
			{
				onClanShowInfo(id);
			}
		};

		item.onNeedRefresh += () =>
		{
			if (onNeedRefresh != null)
			{
				onNeedRefresh();
			}
		};
	}
}
