/*
 * Sets the named parameter on the assigned emitter's event to rtpcValue, then continues the
 * flowchart immediately; eventEmitter must be assigned.
 */
using Fungus;
using UnityEngine;

[CommandInfo("FMOD",
 "Set FMOD Parameter To New Value",
 "Switches FMOD Paramter To New Value")]

public class FMODSetParameterFungus : Command
{
    public string parameterName;

    public float rtpcValue;

    public FMODUnity.StudioEventEmitter eventEmitter;

    public override void OnEnter()
    {
        eventEmitter.SetParameter(parameterName, rtpcValue);
        Continue();
    }
}
