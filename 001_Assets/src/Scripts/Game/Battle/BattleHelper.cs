/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Game.Battle
{
	public class BattleHelper : MonoBehaviour
	{
	}
}
