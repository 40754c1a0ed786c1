/*
 * Plays a video by id through YTPluginApi while pausing Unity audio, blocking input and keeping
 * the device awake. CloseYouTube undoes all three and stops the plugin.
 */
using System;
using UnityEngine;

public class Youtube : MonoBehaviour
{
    private LazyInjection<ILog> _log = new LazyInjection<ILog>();

    public void playYoutube(string youtubeId)
    {
        _log.instance.Log("Youtube", "playYoutube");

        changeAudioListeners(true);

        TheGame.ioc.getClass<IGameEffects>().blockInput(true, true);
        PhoneUtility.canSleep = false;

        try
        {
            YTPluginApi.playYoutube(youtubeId);
        }
        catch (Exception ex)
        {
            TheGame.ioc.getClass<ILog>().LogError("Youtube", ex.ToString());
            // A failed start runs the same teardown, so audio, input and sleep are restored.
            CloseYouTube(null);
        }
    }

    public void CloseYouTube(string message)
    {
        _log.instance.Log("Youtube", "CloseYouTube");

        changeAudioListeners(false);

        TheGame.ioc.getClass<IGameEffects>().unblockInput();
        PhoneUtility.canSleep = true;
        YTPluginApi.stopYoutube();
    }

    private void changeAudioListeners(bool paused)
    {
        AudioListener.pause = paused;
    }
}
