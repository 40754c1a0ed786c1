/*
 * Timeline events that switch a named GameObject on or off. ChangeEnabled looks first inside the
 * cutscene's own hierarchy and then scene-wide, and it strips any ElementDisabler before enabling.
 * ChangeEnabledOnSequence hides the object and turns it back on when the "sequence_end" event is
 * dispatched.
 */
using UnityEngine;
using Core;
using Platform;
using Game.Quest;


namespace CinemaDirector
{
	[CutsceneItem("Game Object", "Change Game Object Enabled", CutsceneItemGenre.GlobalItem)]
	public class ChangeEnabled : CinemaGlobalEvent
	{
	    public string gameObjectName;
		public bool isEnabled = true;
	   
	    public override void Trigger()
	    {
	        // A match under the cutscene wins; the scene-wide lookup is tried only when none is
	        // found there, and if both fail nothing changes.
	        var go = SceneUtils.findChildRecursive<Transform>(this.Cutscene.gameObject, gameObjectName);
	        if(go != null)
	        {
				if(isEnabled && go.gameObject.GetComponent<ElementDisabler>() != null)
				{
					SceneUtils.removeComponent<ElementDisabler>(go.gameObject);
				}
				go.gameObject.SetActive(isEnabled);
				return;
	        }
			var globalGo = SceneUtils.objectByNameFromAll(gameObjectName);
			
			if(globalGo != null)
			{
				if(isEnabled && globalGo.GetComponent<ElementDisabler>() != null)
				{
					SceneUtils.removeComponent<ElementDisabler>(globalGo);
				}
				globalGo.SetActive(isEnabled);
				return;
			}
	    }
	}    

	[CutsceneItem("Game Object", "Change Game Object Enabled On Sequence", CutsceneItemGenre.GlobalItem)]
	public class ChangeEnabledOnSequence : CinemaGlobalEvent
	{
		public string gameObjectName;
		
		public override void Trigger()
		{
			var globalGo = SceneUtils.objectByNameFromAll(gameObjectName);
			
			if(globalGo != null)
			{
				globalGo.SetActive(false);
				TheGame.ioc.getClass<IEventDispatcher>().addEventListener("sequence_end", onSequenceEnd);
			}
		}
		
		void onSequenceEnd(object o)
		{
			try
			{
				var globalGo = SceneUtils.objectByNameFromAll(gameObjectName);
				// The listener is removed only after the object is found again, so a missing
				// object leaves it waiting for the next sequence end; any exception is swallowed.
				if (globalGo != null)
				{
					globalGo.SetActive(true);
					TheGame.ioc.getClass<IEventDispatcher>().removeEventListener("sequence_end", onSequenceEnd);
				}
			}
			catch
			{
			}
		}
	}
}
