/*
 * Maps arena types to material types through a list filled in the Unity inspector, and answers
 * with a material name for an arena given by name.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BattleArenaMaterialHelper : MonoBehaviour {

	public enum ArenaType
	{
		AsianShip, 
		Beach, 
		Fort, 
		GoldCave, 
		JailMain, 
		Jungle, 
		NativeVillage, 
		PirateVillage, 
		Ruins, 
		Ship, 
		Tavern,
		Town, 
		WildBeach,
		Intro,
		JailEnvironment,
		Region_0
	}
	
	public enum MaterialType {
		Concrete, 
		Sand,
		Wood,
		Gravel,
		Stone
	}

	[System.Serializable]
	public class BattleArenaStepsPair
	{
		public ArenaType arenaType;
		public MaterialType materialType;
	}

	/// <summary>
	/// Arenas missing from this list yield null from the lookup, and for duplicated arenas only the
	/// first entry counts.
	/// </summary>
	[SerializeField]
	private List<BattleArenaStepsPair> BattleArenaMaterialMap = new List<BattleArenaStepsPair>();


	// looks through the list of pairs to find the material type based on arenaName string
	public string GetArenaMaterialSoundGroupName(string arenaName) 
	{
		// Matches on the exact, case-sensitive enum name, so "GoldCave" matches but "goldcave"
		// does not.
		BattleArenaStepsPair result = BattleArenaMaterialMap.FirstOrDefault(
		                                                                    x => x.arenaType.ToString() == arenaName);

		// A null result means no pair matched, so callers must handle null.
		if (result != null) 
			return result.materialType.ToString ();
		else
			return null;
	}
}
