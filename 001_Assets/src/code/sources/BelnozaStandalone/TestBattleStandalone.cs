/*
 * On start, gets the GUI manager from the game container and opens the test battle screen.
 */
using UnityEngine;
using UnityEngine.UI;
using GameGUI;
using Core;

public class TestBattleStandalone : MonoBehaviour
{
    #region Start

    void Start()
    {
        var gui = TheGame.ioc.getClass<IGUIManager>();
        gui.openScreen<TestBattleScene>("");
    }

    #endregion
}
