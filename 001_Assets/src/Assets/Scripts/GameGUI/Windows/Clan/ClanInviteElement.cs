/*
 * Shows a clan invite row and reports accept or reject with the clan id through events; rejecting
 * also hides the row. SetData clears old button listeners first, so a reused row fires for its
 * latest clan only.
 */
using System;
using Data.GameObjects.Clan;
using UnityEngine;
using UnityEngine.UI;

// Строка приглашения в клан: клан и кнопки "принять" / "отклонить"
public class ClanInviteElement : ClanElement
{
	[SerializeField] private Button _acceptButton;
	[SerializeField] private Button _rejectButton;

	public event Action<string> onAccept;
	public event Action<string> onReject;

	public override void SetData(GOClanMeta data)
	{
		base.SetData(data);

		_acceptButton.onClick.RemoveAllListeners();
		_acceptButton.onClick.AddListener(() => onAccept?.Invoke(data.clanInfo.id));
		_rejectButton.onClick.RemoveAllListeners();
		_rejectButton.onClick.AddListener(() =>
		{
			onReject?.Invoke(data.clanInfo.id);
			gameObject.SetActive(false);
		});
	}
}
