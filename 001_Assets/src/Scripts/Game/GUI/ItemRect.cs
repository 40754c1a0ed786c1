/*
 * MonoBehaviour exposing one RectTransform reference for other code to read.
 */
using UnityEngine;

public class ItemRect : MonoBehaviour {
	
	public RectTransform itemRect;
}
