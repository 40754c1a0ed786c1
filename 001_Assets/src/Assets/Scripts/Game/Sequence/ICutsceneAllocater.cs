/*
 * Internal contract that places a hero controller into a cutscene at a named position and returns
 * a bool.
 */
using CinemaDirector;

namespace Game.Sequences {
    internal interface ICutsceneAllocater {
		bool allocateHero(Cutscene cutscene, HeroController hero, string positionName);
	}
}
