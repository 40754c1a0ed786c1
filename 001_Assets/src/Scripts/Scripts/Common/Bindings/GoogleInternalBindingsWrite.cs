/*
 * Declares C# interfaces mirroring Google Play Games Android types, with namespaces following the
 * Java package names. Repeated namespace blocks merge into one namespace.
 */
namespace Com.Google.Android.Gms.Common.Api {

	public interface Result
	{
		Status getStatus();
	}
}
namespace Com.Google.Android.Gms.Common.Api {

	/// <summary>
	/// The R : Result constraint guarantees that getStatus is available on every result passed to
	/// onResult.
	/// </summary>
	public interface ResultCallback<R>
	    where R : Result
	{
		void onResult(R arg_Result_1);
	}
}
namespace Com.Google.Android.Gms.Games.Stats {

	/// <summary>
	/// Ten parameterless getters returning float or int values.
	/// </summary>
	public interface PlayerStats
	{
		float getAverageSessionLength();
		float getChurnProbability();
		int getDaysSinceLastPlayed();
		int getNumberOfPurchases();
		int getNumberOfSessions();
		float getSessionPercentile();
		float getSpendPercentile();
		float getSpendProbability();
		float getHighSpenderProbability();
		float getTotalSpendNext28Days();
	}
}
namespace Com.Google.Android.Gms.Games.Stats {

	public interface Stats
	{
		Com.Google.Android.Gms.Common.Api.PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
	}
}
namespace Com.Google.Android.Gms.Games.Stats {

	/// <summary>
	/// Extends Result, so a load result carries both getStatus and getPlayerStats.
	/// </summary>
	public interface Stats_LoadPlayerStatsResult
	    : Com.Google.Android.Gms.Common.Api.Result
	{
		PlayerStats getPlayerStats();
	}
}
