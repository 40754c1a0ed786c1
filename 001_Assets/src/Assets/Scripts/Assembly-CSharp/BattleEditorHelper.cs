/*
 * Component that runs in the editor and holds an arena index, initially zero.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BattleEditorHelper : MonoBehaviour
{
	public int selectedArena = 0;
}
