/*
 * Core enums for ordering slots, resource kinds and scene kinds.
 */
namespace Game {
    /// <summary>
    /// Ignore is -1, so Boosters becomes 0 and LevelUp 1, with each later member one higher.
    /// </summary>
    internal enum Order {
        Ignore = -1,
        Boosters,
        LevelUp,
        CutsceneTalk,
        RegionComplete,
        ClanWarComplete,
        RateUs,
        Offers,
        RequestHeroComplete,
        CameraFly,
        Transporter,
        RaitingChanges,
        NotificationQueue,
        OpenSitesWindow,
    }

	public enum ResourceType {
		Hero,
		Weapon,
		Ship
	}
	
	public enum SceneType {
		Undefined,
		Bootstrap,
		GlobalMap,
		MapRegion,
		Mission,
		Battle
	}
}
