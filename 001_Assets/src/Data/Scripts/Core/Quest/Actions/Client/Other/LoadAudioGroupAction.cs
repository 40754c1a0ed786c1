/*
 * Makes sure an audio group object exists under a given name. It reuses one already in the scene,
 * or else instantiates the prefab at Resources path "Audio/" plus the name and keeps it across
 * scene loads.
 */
using Core;
using System;
using UnityEngine;
using Data;
using Data.GameObjects;
using Game;

namespace Game.Quest
{
    [ActionData("load_audio_group", "Other/Load Audio Group")]
    public class LoadAudioGroupActionData : BaseActionData
    {
        [ActionField("Group name:")]
        public string audioGroupName;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("load_audio_group")]
    public class LoadAudioGroupAction : BaseAction
    {
        public LoadAudioGroupAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            string audioGroupName = (actionData as LoadAudioGroupActionData).audioGroupName;

            GameObject audio = GameObject.Find(audioGroupName);

            if(audio == null)
            {
                audio = UnityEngine.Object.Instantiate(Resources.Load("Audio/" + audioGroupName)) as GameObject;

                // Renaming drops Unity's "(Clone)" suffix, so the GameObject.Find above locates
                // this instance next time instead of creating a duplicate.
                audio.name = audioGroupName;

                UnityEngine.Object.DontDestroyOnLoad(audio);
            }

            actionEnd();
        }
    }
}
