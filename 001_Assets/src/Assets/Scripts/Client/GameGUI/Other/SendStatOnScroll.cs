/*
 * Sends one "client_gui_scroll" stat event, tagged with windowName, the first time the attached
 * scroll view is scrolled. It records this in a remotely saved flag named after the window, so
 * later instances skip subscribing.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Stat;
using UnityEngine;
using UnityEngine.UI;
using static Game.Stat.StatFieldsName;

[RequireComponent(typeof(ScrollRect))]
public class SendStatOnScroll : MonoBehaviour
{
	private const string FlagName = "scroll_{0}_send";

	public string windowName;

	private readonly LazyInjection<IGameModel> _gameModel = new LazyInjection<IGameModel>();
	private readonly LazyInjection<IStat> _stat = new LazyInjection<IStat>();

	private void Start()
	{
		if (!String.IsNullOrEmpty(_gameModel.instance.remoteLoad(String.Format(FlagName, windowName))))
			return;

		GetComponent<ScrollRect>().onValueChanged.AddListener(scrolled);
	}

	private void scrolled(Vector2 value)
	{
		// The listener removes itself on the first scroll, so each instance sends the event at
		// most once.
		GetComponent<ScrollRect>().onValueChanged.RemoveListener(scrolled);

		List<EventField> fields = new List<EventField>
		{
			new EventField(StatFieldsName.Pd.window_name, EventFieldType.pd, windowName)
		};
		_stat.instance.sendEvent(new StatEvent("client_gui_scroll", fields),
			FieldGroups.UserInfo);

        _gameModel.instance.remoteSave(String.Format(FlagName, windowName), "1");
	}
}
