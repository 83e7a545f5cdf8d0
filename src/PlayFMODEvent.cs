/*
 * Plays an FMOD event by path on each call: a new instance is created, started if it reports
 * stopped, and released so FMOD frees it after playback.
 */
using UnityEngine;

public class PlayFMODEvent : MonoBehaviour
{
    FMOD.Studio.EventInstance eventInstance;
    FMOD.Studio.PLAYBACK_STATE playbackState;

    public void PlayOneShot(string eventName)
    {
        eventInstance = FMODUnity.RuntimeManager.CreateInstance(eventName);
        eventInstance.getPlaybackState(out playbackState);
        if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
        {
            eventInstance.start();
        } 
        eventInstance.release();
    }
}
