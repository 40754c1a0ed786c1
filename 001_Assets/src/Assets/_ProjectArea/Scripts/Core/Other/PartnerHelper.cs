/*
 * Resolves the player's partner string from several registered IPartnerSource objects that report
 * asynchronously. addNewPartner must run before a source fires, since it subscribes
 * partnerReceived. That handler unsubscribes after the first report, normalizes the value and
 * stores it by partnerName in _partnerResult. The partner getter reads that shared dictionary.
 * waitForPartner polls the getter each frame until it is non-empty or the timeout passes.
 * isNewPartner and writeNewPartner compare against, and save, a separate locally stored record.
 */
using Core;
using Platform.SocialStuff;
using Server;
using Server.Rpc;
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Stat;
using UnityEngine;
using Platform;

public static class PartnerHelper
{
	private class SavedPartner
	{
		public string partner;
	}

	private const string StartPhrase = "StartPartner_";
	private const string EndPhrase   = "_EndPartner";

	private const string PartnerFilePath = "Partner";

	private static List<IPartnerSource> _partnerSource = new List<IPartnerSource>();
	/// <summary>
	/// Keyed by partnerName, so sources sharing a name share one entry. Completion is judged by
	/// comparing this count with the source count.
	/// </summary>
	private static Dictionary<string, string> _partnerResult = new Dictionary<string, string>();

	public static string partner
	{
		get
		{
			// Stays empty until every priority source has reported, even if others already have
			// values.
			if (!isPriorityPartnerReceived)
			{
				return string.Empty;
			}

			string currentPartner = string.Empty;

			// Each group is searched in registration order, and the first non-empty result wins.
			// Priority sources are checked before the others.
			List<IPartnerSource> priorityPartnerSource = _partnerSource.FindAll(source => source.priority);
			List<IPartnerSource> otherPartnerSource = _partnerSource.FindAll(source => source.priority == false);

			currentPartner = getPartnerFromSource(priorityPartnerSource);

			if (string.IsNullOrEmpty(currentPartner))
			{
				currentPartner = getPartnerFromSource(otherPartnerSource);
			}

			if (string.IsNullOrEmpty(currentPartner) && isAllPartnersReceived)
			{
				// "Viral" is used only once every source has reported and none gave a value.
				currentPartner = "Viral";
			}

			if (!string.IsNullOrEmpty(currentPartner))
			{
				var writableStorage = TheGame.ioc.getClass<IWritableStorage>();

				// Only the first non-empty partner is written to storage, and later different
				// values do not overwrite it.
				if(!writableStorage.fileExists("partner"))
					writableStorage.writeText("partner", currentPartner);
			}

			return currentPartner;
		}
	}

	private static bool isAllPartnersReceived
	{
		get
		{
			return _partnerSource.Count == _partnerResult.Count;
		}
	}

	private static bool isPriorityPartnerReceived
	{
		get
		{
			bool result = true;

			// With no priority sources, this stays true.
			for (int i = 0; i < _partnerSource.Count; ++i)
			{
				if (_partnerSource[i].priority && !_partnerResult.ContainsKey(_partnerSource[i].partnerName))
				{
					result = false;
				}
			}

			return result;
		}
	}

	private static string getPartnerFromSource(List<IPartnerSource> source)
	{
		string result = string.Empty;

		for (int i = 0; i < source.Count;++i)
		{
			if (_partnerResult.ContainsKey(source[i].partnerName) && !string.IsNullOrEmpty(_partnerResult[source[i].partnerName]))
			{
				result = _partnerResult[source[i].partnerName];
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Both flags can only be read inside this class. They gate the social authentication request
	/// in partnerReceived.
	/// </summary>
	public static bool partnerSended
	{
		private get;
		set;
	}

	public static bool socialAuthenticated
	{
		private get;
		set;
	}

	public static void init()
	{
	}

	public static void addNewPartner(IPartnerSource newPartner)
	{
		_partnerSource.Add(newPartner);
		newPartner.onPartnerReceived += partnerReceived;
	}

	private static void partnerReceived(IPartnerSource partnerSource, string currentPartner)
	{
		partnerSource.onPartnerReceived -= partnerReceived;

		if (string.IsNullOrEmpty(currentPartner))
			currentPartner = string.Empty;

		// "None" in any letter case counts as no partner.
		currentPartner = (currentPartner.ToLower() == "none") ? string.Empty : currentPartner;

		int startPhraseIndex = currentPartner.IndexOf(StartPhrase);
		int endPhraseIndex = currentPartner.IndexOf(EndPhrase);

		// Keeps only the text between the markers. For example, "x StartPartner_abc_EndPartner"
		// gives "abc". If either marker is missing, the string is kept whole.
		if (startPhraseIndex > -1 && endPhraseIndex > -1)
		{
			currentPartner = currentPartner.Substring(startPhraseIndex + StartPhrase.Length, endPhraseIndex - (startPhraseIndex + StartPhrase.Length));
		}

		_partnerResult[partnerSource.partnerName] = currentPartner;

		InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_partner_received, "source/pd", partnerSource.partnerName, "partner/s", currentPartner);

		// The request is sent only after the last source reports, and only if social
		// authentication was flagged and partnerSended is still false.
		if (!partnerSended && socialAuthenticated && isAllPartnersReceived)
		{
			var server = TheGame.ioc.getClass<IServer>();
			server.socialAuthentication((application) =>
				{
				},
				(error) =>
				{
				});

		}
	}

	public static ICoroutineInstruction waitForPartner(float timeout)
	{
		WaitForSignal waitPartnerSignal = new WaitForSignal();
		var homeThreadHelper = TheGame.ioc.getClass<IHomeThreadHelper>();
		// The returned signal fires when the polling coroutine ends, whether a partner was found
		// or the timeout expired.
		homeThreadHelper.executeCoroutine(waitPartnerCoroutine(timeout), () => { waitPartnerSignal.signal(); });
		return waitPartnerSignal;
	}

	private static IEnumerator waitPartnerCoroutine(float timeout)
	{
		var platform = TheGame.ioc.getClass<IPlatformStuff>();
		// timeout is treated as milliseconds.
		DateTime endTime = platform.now.AddMilliseconds(timeout);

		// Each check reads the partner getter, which may also write the partner to storage.
		while (string.IsNullOrEmpty (partner)) {
			if (platform.now > endTime) {
				break;
			}

			yield return null;
		}
	}

	public static bool isNewPartner(string partner)
	{
		IGameModel gameModel = TheGame.ioc.getClass<IGameModel>();
		SavedPartner savedPartner = gameModel.localLoad<SavedPartner>(PartnerFilePath);
		// Returns true when nothing is saved yet or when the saved value differs from the given
		// one.
		return savedPartner == null || savedPartner != null && savedPartner.partner != partner;
	}

	public static void writeNewPartner(string partner)
	{
		IGameModel gameModel = TheGame.ioc.getClass<IGameModel>();
		gameModel.localSave(new SavedPartner() { partner = partner }, PartnerFilePath);
	}
}
