/*
 * Renders one row of a clan division ladder, either as a section header or as a clan entry with
 * its clan-war controls. SetData picks the mode from separatorStr. For clan rows it passes the war
 * state, war data and cooldown to setClanWarData, which shows the attack button, the
 * unavailable-attack button or a status label, and wires the tooltips. Rows are rebound with new
 * data, so listeners are cleared before each rebind, and the attack button reads Data only when it
 * is clicked.
 */
using System;
using GameGUI;
using GameGUI.Windows.Clan;
using UnityEngine;
using UnityEngine.UI;
using Data.GameObjects.Clan;
using Data.GameObjects.League;
using GameGUI.Other;


public class DivisionElement : ClanElement
{
	[SerializeField] private GameObject separator;
	[SerializeField] private Text separatorText;

	[SerializeField] private GameObject clan;
	[SerializeField] private LayoutElement layoutElement;
	[SerializeField] private GameObject clanWarElements;
	[SerializeField] private Button clanWarAttackButton;
	[SerializeField] private Button clanWarAttackUnavailableButton;
	[SerializeField] private Text clanWarText;
	[SerializeField] private Button clanWarTextButton;
	[SerializeField] private VerticalLayoutGroup _commonLayout;
	/// <summary>
	/// Called with the row's current Data when the attack button is clicked. The owning view sets
	/// it through SetEnvironment.
	/// </summary>
	public Action<GOClanMeta> onClanWarClick;
	private LockableContainer locker;
	private bool _lockedJoin;
	private string _joinFailedReason;

	public void SetEnvironment(Action<GOClanMeta> _onClanWarClick)
	{
		onClanWarClick = _onClanWarClick;
	}

	private void Awake()
	{
		// Clearing first keeps exactly one listener. The lambda reads Data at click time, so a
		// reused row reports the clan it was last bound to, and a click does nothing while
		// onClanWarClick is null.
		clanWarAttackButton.onClick.RemoveAllListeners();
		clanWarAttackButton.onClick.AddListener(() =>
		{
			if (onClanWarClick != null)
				onClanWarClick(Data);
		});
	}

	public override void SetData(GOClanMeta data)
	{
		base.SetData(data);
		Data = data;
		// A non-empty separatorStr marks a header entry that has no clan. Its text is a
		// localization key, shown translated or as the key itself.
		if (!string.IsNullOrEmpty(data.separatorStr))
		{
			separator.SetActive(true);
			separatorText.text = _localization.instance.localizedOrKey(data.separatorStr);
			clan.SetActive(false);
			layoutElement.preferredHeight = 80;
			_commonLayout.updateLayout();
		}
		else
		{
			// Clan rows are 180 high and headers 80. Both attack buttons are hidden here, so
			// setClanWarData turns on at most the one the state calls for, and the layout is
			// refreshed after the height change.
			layoutElement.preferredHeight = 180;
			clan.SetActive(true);
			separator.SetActive(false);
			clanWarAttackButton.gameObject.SetActive(false);
			clanWarAttackUnavailableButton.gameObject.SetActive(false);
			setClanWarData(data.clanWarState, data.war, data.curentCooldown);
			_commonLayout.updateLayout();
		}
	}

	private void setClanWarData(ClanWarState warState, WarData warData, long cooldown)
	{
		// Old click handlers are removed first because the row is rebound with new data. Without
		// this, a row would keep opening tooltips for states it no longer shows.
		clanWarAttackUnavailableButton.onClick.RemoveAllListeners();
		clanWarTextButton.onClick.RemoveAllListeners();

		clanWarText.text = string.Empty;
		clanWarElements.gameObject.SetActive(true);
		// not_available hides the whole war block and stops here.
		if (warState == ClanWarState.not_available)
		{
			clanWarElements.gameObject.SetActive(false);
			return;
		}

		// States whose names lack the text available (clan_in_war, clan_is_stronger, clan_is_weak
		// and the two protected states) show a status label instead of an attack button. Names
		// such as available_in_cooldown also contain that text and fall through to the branch
		// below.
		if (!warState.ToString().Contains(ClanWarState.available.ToString()))
		{
			clanWarAttackButton.gameObject.SetActive(false);
			clanWarText.gameObject.SetActive(true);
			if (warState == ClanWarState.clan_in_war)
			{
				clanWarText.text = guiLocalized.localized(string.Format("clans/clans_ladder/{0}", ClanWarState.clan_in_war));

				clanWarTextButton.onClick.AddListener(() =>
				{
					// The tooltip key comes from status and side. For example, battle with
					// attackers gives clan_in_war_attacker, prepared with defenders gives
					// clan_in_prepare_defender, and any other status gives an empty key.
					Tooltip.Settings settings = new Tooltip.Settings(clanWarTextButton.gameObject,
					 warData.status == ClanWarBattleState.battle ?
					 warData.side == ClanWarSide.attackers ? "clan_in_war_attacker" : "clan_in_war_defender" :
					 warData.status == ClanWarBattleState.prepared ?
					 warData.side == ClanWarSide.attackers ? "clan_in_prepare_attacker" : "clan_in_prepare_defender" : string.Empty);

					// An empty target name is replaced by a single space.
					settings.preTimerInjection = string.IsNullOrEmpty(warData.targetName) ? " " : warData.targetName;

					// During preparation the tooltip gets ended_at as its end time. During battle
					// it gets the war start, which is ended_at minus the player clan's war
					// duration, plus the current UTC Unix time.
					if (warData.status == ClanWarBattleState.prepared)
						settings.timeEnd = warData.ended_at;
					else if (warData.status == ClanWarBattleState.battle)
					{
						settings.durationIncrement = Common.Utils.dateTimeToUnixTimeStamp(Common.Utils.currentUTCTime());
						settings.startDuration = Common.Utils.unixTimeStampToDateTime(warData.ended_at - ClanGOHelper.playerClanData.war.duration);
					}

					settings.possibleMultiLanguagesDescription = true;
					Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(clanWarTextButton.transform);
					tooltip.show(settings);
				});
			}
			else if (warState == ClanWarState.clan_is_stronger)
			{
				clanWarText.text = guiLocalized.localized(string.Format("clans/clans_ladder/{0}", ClanWarState.clan_is_stronger));

				// Disabling the Button on the label leaves clan_is_stronger and clan_is_weak with
				// no tooltip.
				clanWarText.GetComponent<Button>().enabled = false;
			}
			else if (warState == ClanWarState.clan_is_weak)
			{
				clanWarText.text = guiLocalized.localized(string.Format("clans/clans_ladder/{0}", ClanWarState.clan_is_weak));
				clanWarText.GetComponent<Button>().enabled = false;
			}
			else if (warState == ClanWarState.protected_defend)
			{
				// Both protected states share the clan_in_protected label but open tooltips keyed
				// by their own state names, ending at the cooldown passed in. Only protected_born
				// also injects the target name.
				clanWarText.text = guiLocalized.localized(string.Format("clans/clans_ladder/{0}", "clan_in_protected"));

				clanWarTextButton.onClick.AddListener(() =>
				{
					Tooltip.Settings settings = new Tooltip.Settings(clanWarTextButton.gameObject, ClanWarState.protected_defend.ToString());

					settings.timeEnd = cooldown;
					Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(clanWarTextButton.transform);
					tooltip.show(settings);
				});

			}
			else if (warState == ClanWarState.protected_born)
			{
				clanWarText.text = guiLocalized.localized(string.Format("clans/clans_ladder/{0}", "clan_in_protected"));

				clanWarTextButton.onClick.AddListener(() =>
				{
					Tooltip.Settings settings = new Tooltip.Settings(clanWarTextButton.gameObject, ClanWarState.protected_born.ToString());

					settings.preTimerInjection = warData.targetName;
					settings.timeEnd = cooldown;
					Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(clanWarTextButton.transform);
					tooltip.show(settings);
				});
			}
			return;
		}
		if (warState == ClanWarState.not_available)
		{
			clanWarAttackButton.gameObject.SetActive(false);
			clanWarText.gameObject.SetActive(false);
			return;
		}
		// Plain available is the only state that shows the working attack button.
		if (warState == ClanWarState.available)
		{
			clanWarAttackButton.gameObject.SetActive(true);
			clanWarText.gameObject.SetActive(false);
			return;

		}
		else
		{
			clanWarText.gameObject.SetActive(false);
			clanWarAttackButton.gameObject.SetActive(false);
			clanWarAttackUnavailableButton.gameObject.SetActive(true);

			// The remaining available_* states show the unavailable button with a reason key; for
			// example, available_in_cooldown gives clan_war_in_cooldown. An unlisted state gives
			// an empty key.
			string unavailableState = warState == ClanWarState.available_not_leader ?
				"clan_war_not_leader" : warState == ClanWarState.available_in_war ?
				"clan_in_war" : warState == ClanWarState.available_in_cooldown ?
				"clan_war_in_cooldown" : string.Empty;

			clanWarAttackUnavailableButton.onClick.AddListener(() =>
			{
				Tooltip.Settings settings = new Tooltip.Settings(clanWarAttackUnavailableButton.gameObject, unavailableState);

				// Only the cooldown case gives the tooltip an end time.
				if (warState == ClanWarState.available_in_cooldown)
				{
					settings.timeEnd = cooldown;
				}
				Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(clanWarAttackUnavailableButton.transform);
				tooltip.show(settings);
			});
		}

	}
}
