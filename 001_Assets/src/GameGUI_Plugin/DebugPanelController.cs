/*
 * GUIView that holds the debug panel's three buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
public class DebugPanelController : GUIView
{
	public Button seriveSceneBtn;

	public Button sendMsgBtn;

	public Button sendDialogBtn;
}
}
