/*
 * Renders one clan ladder row and decides whether its join button can be used. SetData rebinds
 * both buttons, then checkJoinVisible maps the clan's joinState to a lock reason, and
 * checkClanReject hides the button for full or rejecting clans. A locked join button shows a
 * tooltip with the stored reason instead of raising onJoinClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Data.GameObjects.Clan;
using GameGUI;
using Data.GameObjects;
using GameGUI.Other;

public class ClanLadderElement : ClanElement
{
	[SerializeField] Button itemButton;
	[SerializeField] GameObject joinElements;
	[SerializeField] Button joinButton;
	[SerializeField] Text clanReject;
	[SerializeField] Image joinSprite;
	[SerializeField] Text buttonText;

	public int playerRating;
	public float playerPower;

	LockableContainer locker;

	Sprite _defaultJoinSprite;
	bool _lockedJoin;
	string _joinFailedReason;

	public event Action<string> onJoinClick;
	public event Action<string> onItemClick;
	public event Action onNeedRefresh;

	public override void SetData(GOClanMeta data)
	{
		base.SetData(data);
		checkJoinVisible(data);
		// Pooled rows receive SetData repeatedly, so old listeners are removed; otherwise clicks
		// would also fire for earlier clans.
		joinButton.onClick.RemoveAllListeners();

		joinButton.onClick.AddListener(() =>
		{
			if (_lockedJoin == false)
			{
				if (onJoinClick != null)
				{
					onJoinClick(data.id);
					// Locks the button right after a request, so a second click shows the tooltip
					// instead.
					lockJoin(lockReason.clan_request_sended);
				}
			}
			else
			{
				// The argument order depends on the state: min_power then min_rating for
				// powerfailed, and the reverse for every other state.
				var set = new Tooltip.Settings(joinButton.gameObject, _joinFailedReason, null, data.joinState == JoinReason.powerfailed ? new object[] { data.min_power, data.min_rating } : new object[] { data.min_rating, data.min_power });
				var tt = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(transform);
				tt.show(set);
			}
		});

		itemButton.onClick.RemoveAllListeners();
		itemButton.onClick.AddListener(() =>
		{
			if (onItemClick != null) onItemClick(data.id);
		});
		string key =  data.type == ClanType.tpublic ? "join" : "request";
		guiLocalized.translate(key, buttonText);
	}
		
	private void checkJoinVisible(GOClanMeta data)
	{
		trylockJoin(data.joinState);
		if (data.joinState == JoinReason.onclan)
		{
			joinElements.SetActive(false);
		}
		joinButton.gameObject.SetActive(!(data.joinState == JoinReason.onclan));
		checkClanReject(data);
	}

	void trylockJoin(JoinReason reason)
	{
		// Each call starts unlocked and restores the original sprite, so a reused row does not
		// keep an earlier lock; joinStates without a case here, such as onclan or reject, stay
		// unlocked.
		_lockedJoin = false;
		if (_defaultJoinSprite != null) joinSprite.sprite = _defaultJoinSprite;
		switch (reason)
		{
			case JoinReason.ratingpowerfailed:
				lockJoin(lockReason.clan_requirements);
				break;
			case JoinReason.clanInWar:
				lockJoin(lockReason.clan_in_war);
				break;
			case JoinReason.powerfailed:
				lockJoin(lockReason.clan_requirements_power);
				break;
			case JoinReason.ratingfailed:
				lockJoin(lockReason.clan_requirements_rating);
				break;
			case JoinReason.cooldown:
				lockJoin(lockReason.clan_request_sended);
				break;
			case JoinReason.canjoin:
				_lockedJoin = false;
				break;
		}
	}

	void lockJoin(lockReason reason)
	{
		// The original sprite is captured only before the first overwrite, so trylockJoin can
		// restore it later.
		if (_defaultJoinSprite == null) _defaultJoinSprite = joinSprite.sprite;
		joinSprite.sprite = GUIConstant.ButtonLocked;
		// The enum name is stored as the tooltip text, e.g. clan_in_war.
		_joinFailedReason = reason.ToString();
		_lockedJoin = true;
	}

	private void checkClanReject(GOClanMeta data)
	{
		bool rejected = false;
		if (data.joinState != JoinReason.onclan && clanReject != null)
		{
			// A full clan, e.g. user_count 30 with memberMaxSize 30, counts as rejected; the
			// reject state is checked second, so its text and colour win when both conditions
			// hold.
			if (data.user_count >= data.memberMaxSize)
			{
				rejected = true;
				clanReject.color = GUIConstant.DifficultyColors[1];
				guiLocalized.translate("clan_full", clanReject);
			}
			if (data.joinState == JoinReason.reject)
			{
				rejected = true;
				clanReject.color = GUIConstant.ColorWarningAdditional;
				guiLocalized.translate("reject", clanReject);
			}
		}
		if (clanReject != null) clanReject.gameObject.SetActive(rejected);
		joinButton.gameObject.SetActive(!rejected);
	}

	public enum lockReason
	{
		clan_request_sended,
		clan_requirements,
		clan_requirements_power,
		clan_requirements_rating,
		clan_in_war
	}
}
