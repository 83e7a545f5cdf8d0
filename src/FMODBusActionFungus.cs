using Fungus;
using UnityEngine;

[CommandInfo("FMOD",
 "FMOD Event Action (Bus)",
 "Stops/Pauses FMOD Events That Are Contained Inside of Given Bus")]


public class FMODBusActionFungus : Command
{
    public string busName;
    public string eventAction;
    private FMOD.Studio.Bus bus;
    /// <summary>
    /// Static, so every instance of this command shares one pause state. "Pause" sets it and
    /// "Resume" clears it.
    /// </summary>
    static bool isPaused = false;

    public override void OnEnter()
    {
        bus = FMODUnity.RuntimeManager.GetBus(busName);
        // Any other action value does nothing, but the block still continues.
        if (eventAction == "Stop"){
            bus.stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        } 
        else if (eventAction == "Pause" || eventAction == "Resume") {
            isPaused = eventAction == "Pause";
            bus.setPaused(isPaused);
        }
        Continue();
    }
   
}
