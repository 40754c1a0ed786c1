/*
 * A GUIView that keeps serialized references to record, replay and broadcast buttons and a record
 * label, plus a log resolved through LazyInjection under the tag "BattleReplay".
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public class BattleReplay : GUIView
    {
        private const string LogTag = "BattleReplay";

        [SerializeField] private Button _recordButton;
        [SerializeField] private Text _recordButtonText;
        [SerializeField] private Button _replayButton;
        [SerializeField] private Button _broadcastButton;
        private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();

        public void cheatReplayRecord()
        {
        }
        
        public void cheatReplayPlay()
        {
        }

        public void cheatReplayBroadcast()
        {
        }

        private void broadcastCallback(bool hasStarted, string errorMessage)
        {
        }
    }
}
