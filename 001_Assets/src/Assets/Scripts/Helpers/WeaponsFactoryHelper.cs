/*
 * Splits a "right;left" template at semicolons into two weapon names. A null or empty template
 * yields two empty names.
 */
using UnityEngine;

public static class WeaponsFactoryHelper {

	public static void getWeaponsName(string weaponsTemplate, out string weaponRight, out string weaponLeft)
	{
		weaponsTemplate = string.IsNullOrEmpty(weaponsTemplate) ? ";" : weaponsTemplate;
        string[] nameParams = weaponsTemplate.Split(';');
        weaponRight = nameParams.Length > 0 ? nameParams[0] : string.Empty;
        weaponLeft = nameParams.Length > 1 ? nameParams[1] : string.Empty;
	}

}
