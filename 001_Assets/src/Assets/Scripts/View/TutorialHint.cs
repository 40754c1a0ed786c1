/*
 * Registers a tutorial hint with TutorialObjectHelper on Start, and updates it again on destroy
 * with priority −1. Priority is not serialized, so only code sets it.
 */
using Data;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace GameGUI
{
  public class TutorialHint : GUIView, ITutorialObject
  {
    [System.NonSerialized]
    public int priority;

    public int objectPriority => priority;
    
    protected override void Start()
    {
      base.Start();
      TutorialObjectHelper.updateTutorialObjects(this); 
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      priority = -1;
      TutorialObjectHelper.updateTutorialObjects(this);
    }

    GameObject ITutorialObject.gameObject => gameObject;
  }
}
