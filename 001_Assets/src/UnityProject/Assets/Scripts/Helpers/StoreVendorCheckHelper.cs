/*
 * Returns true only when Unity reports the store install mode.
 */
using UnityEngine;

public static class StoreVendorCheckHelper
{
	public static bool checkOfficialVendorStore()
	{
		if (Application.installMode != ApplicationInstallMode.Store)
		{
			return false;
		}

		return true;
	}
}
