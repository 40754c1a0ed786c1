/*
 * Holds per-hero cutscene data: a name, a role defaulting to Neutral, and two saved strings.
 */
using UnityEngine;
using Game.Battle;
using Common;

public class CutsceneHero : MonoBehaviour
{
    public string heroName;
    public HeroRole heroRole = HeroRole.Neutral;
    public string groupSave;
    public string actionSave;
}
