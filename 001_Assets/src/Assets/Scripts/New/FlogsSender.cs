/*
 * Empty MonoBehaviour that only hosts the Flogs upload coroutine on its GameObject.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FlogsSender : MonoBehaviour
{
    
}
