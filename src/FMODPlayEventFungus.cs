/*
 * Plays the event at eventName as a one-shot: a fresh instance is started and released at once,
 * and the flowchart continues without waiting for it.
 */
using Fungus;
using UnityEngine;

[CommandInfo("FMOD",
 "Post FMOD Event",
 "Plays FMOD Event On Trigger")]

public class FMODPlayEventFungus : Command
{
    [FMODUnity.EventRef]
    public string eventName;

    FMOD.Studio.EventInstance eventInstance;

    public override void OnEnter()
    {
        eventInstance = FMODUnity.RuntimeManager.CreateInstance(eventName);
        eventInstance.start();
        eventInstance.release();
        Continue();
    }
}
