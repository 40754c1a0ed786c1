/*
 * When the quality settings target 60 fps, the frame rate is raised to 60 while the primary mouse
 * button is held. After release it drops by one per frame, 60 to 30 over 30 frames.
 */
using Game;
using GameGraphics;
using UnityEngine;

namespace GameGraphics
{
    public class DynamicFramerateController : MonoBehaviour
    {
        private IQualityManager _qualityManager;
        /// <summary>
        /// Starts at 30, the floor the count decays back to; other target settings leave the frame
        /// rate untouched here.
        /// </summary>
        private int _fpsCounter = 30;

        private void Start()
        {
            _qualityManager = TheGame.ioc.getClass<IQualityManager>();
        }

        private void Update()
        {
            if (_qualityManager != null && _qualityManager.settings != null && 
                _qualityManager.settings.CurrentSettings != null && 
                _qualityManager.settings.CurrentSettings.GeneralTargetFps == GraphicsSettings.TargetFps.Fps60)
            {
                if (Input.GetMouseButton(0))
                {
                    _fpsCounter = 60;
                    Application.targetFrameRate = _fpsCounter;
                }
                else if (_fpsCounter > 30)
                {
                    _fpsCounter--;	
                    Application.targetFrameRate = _fpsCounter;
                }
            }
        }
    }
}
