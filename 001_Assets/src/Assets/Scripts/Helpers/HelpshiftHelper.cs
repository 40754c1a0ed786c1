/*
 * Gathers player and device details as metadata for the Helpshift support SDK and opens either its
 * conversation or FAQ screens. Both entry points first check the game controller: when help is
 * redirected and the user's country is "ru", an external page opens instead of the SDK. Otherwise
 * they refresh the SDK's metadata from getCommonMetaData before showing any screen. If the SDK
 * instance is unavailable, they fall back to PhoneUtility's update-help page.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;
using Game;
using Platform;
using Platform.SocialStuff;
using Helpshift;

public static class HelpshiftHelper
{
	// FAQ
	public const string HelpshiftFAQHowToUpdateID = "102";

	public const string PandaHelp = "http://peltelix.ru/kontaktypirates";

	/// <summary>
	/// User fields are added only when the game controller has a non-empty userId. device-id is
	/// always added.
	/// </summary>
	public static Dictionary<string, object> getCommonMetaData()
	{
		// add custom issue fields here with custom meta data.
		Dictionary<string, object> customIssueFields = new Dictionary<string, object> ();

		IGameController gameController = TheGame.ioc.getClass<IGameController> ();
		IUserIdentification deviceIdentification = TheGame.ioc.getClass<IUserIdentification> ();

		if (!string.IsNullOrEmpty (gameController.userId))
		{
			IAuthenticationProvider authenticationProvider = TheGame.ioc.getClass<IAuthenticationProvider> ();
			// The value is 1 only when a provider exists and its nullable authenticated flag holds
			// true. A missing provider or an unset flag gives 0.
			int isSocialAuthenticated = (authenticationProvider != null && authenticationProvider.authenticated != null && authenticationProvider.authenticated.Value) ? 1 : 0;

			customIssueFields.Add ("user-id", gameController.userId);
			customIssueFields.Add ("additional_data", gameController.paidType);
			customIssueFields.Add ("isSocialAuthenticated", isSocialAuthenticated);

			// Adds a single tag built from paidType. For example, paidType 2 gives "tier_2".
			customIssueFields.Add ("hs-tags", new string[]{ string.Format("tier_{0}", gameController.paidType)});
		} 

		customIssueFields.Add ("device-id", deviceIdentification.getUserId());

		return customIssueFields;
	}

	// public methods
	/// <summary>
	/// call this method when user starts a conversation and you need to show conversations screen.
	/// </summary>
	public static void showConversation()
	{
		IGameController gameController = TheGame.ioc.getClass<IGameController> ();

		if (gameController.usePandaHelp && gameController.userCountry.ToLower () == "ru") 
		{
			Application.OpenURL(PandaHelp);
		}
		else
		{
			// Get instance of HelpshiftSDK.
			Helpshift.HelpshiftSdk helpshiftInstance =  HelpshiftSdk.getInstance();

			if (helpshiftInstance != null)
			{
				// Metadata is pushed before the screen opens, so the ticket carries the current
				// user fields.
				helpshiftInstance.updateMetaData(getCommonMetaData());

				Dictionary<string,object> customIssueFields = new Dictionary<string,object> ();
				helpshiftInstance.showConversation (customIssueFields);
			}
			else
			{
				// A null SDK instance sends the player to an update-help page instead of silently
				// doing nothing.
				PhoneUtility.openHelpshiftUpdateHelpURL ();
			}
		}

	}
	
    /// <summary>
	/// call this method when you need to show all FAQ screen.
    /// </summary>
    public static void showFAQ(string singleFAQId = "")
	{
		IGameController gameController = TheGame.ioc.getClass<IGameController> ();

		if (gameController.usePandaHelp && gameController.userCountry.ToLower () == "ru") 
		{
			Application.OpenURL(PandaHelp);
		}
		else
		{
			// Get instance of HelpshiftSDK.
			Helpshift.HelpshiftSdk helpshiftInstance =  HelpshiftSdk.getInstance();

			if (helpshiftInstance != null) 
			{
				helpshiftInstance.updateMetaData(getCommonMetaData());

				// The default empty id shows the full FAQ list. Any other value opens that single
				// FAQ.
				if (string.IsNullOrEmpty (singleFAQId)) 
				{
					Dictionary<string,object> customIssueFields = new Dictionary<string,object> ();
					helpshiftInstance.showFAQs (customIssueFields);
				} 
				else 
				{
					helpshiftInstance.showSingleFAQ (singleFAQId);
				}
			}
			else
			{
				PhoneUtility.openHelpshiftUpdateHelpURL ();
			}
		}
    }
}
