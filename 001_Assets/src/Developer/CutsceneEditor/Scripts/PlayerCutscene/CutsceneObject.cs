/*
 * Tags a scene object with cutscene object types, BattleGroundObject by default.
 */
using UnityEngine;
using Game.Battle;

public class CutsceneObject : MonoBehaviour
{
    public CutsceneObjectType[] objectTypes = new CutsceneObjectType[] { CutsceneObjectType.BattleGroundObject };
}
