using UnityEngine;

public class FMODMuteMusic : MonoBehaviour
{
    FMOD.Studio.Bus musicBus;
    bool isMuted;

    // Start is called before the first frame update
    void Start()
    {
        musicBus = FMODUnity.RuntimeManager.GetBus("bus:/Music");
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.M)) {
            // isMuted starts false, so the first M press mutes and the next unmutes.
            musicBus.setMute(isMuted = !isMuted ); // Bang operator (or whatever its called) is how to negate boolean
        }
    }
}
