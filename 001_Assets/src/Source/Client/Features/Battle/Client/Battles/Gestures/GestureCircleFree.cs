/*
 * Circle gesture that reads its duration from the circleFree settings entry.
 */
using Game.Battle;
using UnityEngine;

public class GestureCircleFree : GestureCircle
{
    public GestureCircleFree(): base()
    {
        
    }

    void Start()
    {
        updateSettings("circleFree");
        setupZones();
    }

}
