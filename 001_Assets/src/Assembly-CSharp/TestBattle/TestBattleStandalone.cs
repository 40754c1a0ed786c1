/*
 * Refreshes localization, then opens the test battle screen on start.
 */
using Data;
using GameGUI;
using UnityEngine;

namespace Test
{
    public class TestBattleStandalone : MonoBehaviour
    {
        void Start()
        {
			var localization = TheGame.ioc.getClass<ILocalization>();
			localization.update();

			var guiManager = TheGame.ioc.getClass<IGUIManager>();
			guiManager.openScreen<TestBattleScene>();
        }
    }
}
