/*
 * BossView with an extra show button, which raises onShowClick and is visible whenever the fight
 * or activate button is shown.
 */
using System;
using GameGUI.Windows;
using UnityEngine;
using UnityEngine.UI;

public class BossViewItem : BossView
{
	public Button showButton;

	public event Action onShowClick;

	protected override void Awake()
	{
		base.Awake();

		showButton.onClick.AddListener(() =>
		{
			if (onShowClick != null)
				onShowClick();
		});
	}

	public override void updateButtons(bool fightButton, bool activateButton, bool claimButton, bool continueButton)
	{
		base.updateButtons(fightButton, activateButton, claimButton, continueButton);

		showButton.gameObject.SetActive(fightButton || activateButton);
	}
}
