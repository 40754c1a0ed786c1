/*
 * Contract for loading a cutscene sequence and then fetching or removing its shots by path, with
 * an event raised on load completion.
 */
using CinemaDirector;
using System;

namespace Game.Sequences
{
    public interface ISequenceLoader
    {
		event Action onLoadComplete;
		void loadSequence(CutsceneSequence sequence);
		Cutscene getShot(string cutscenePath);
		void removeShot(string path);
        void removeAllShots();
	}
}
