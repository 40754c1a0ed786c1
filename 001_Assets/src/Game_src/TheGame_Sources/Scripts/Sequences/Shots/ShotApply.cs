/*
 * Declares an empty component that runs in edit mode and has no behaviour.
 */
using Game.Sequences;
using Platform;
using UnityEngine;


[ExecuteInEditMode]
public class ShotApply : MonoBehaviour
{

}
