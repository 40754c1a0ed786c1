/*
 * Exposes the hero objects of a cutscene and the isNearDOF flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    public interface ICutsceneInfo
    {
        List<GameObject> cutsceneHeroes { get; }
        bool isNearDOF { get; }
    }
}
