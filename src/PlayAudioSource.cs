/*
 * Plays the AudioSource on this object on request, but never restarts one that is already playing.
 */
using UnityEngine;

public class PlayAudioSource : MonoBehaviour
{
    AudioSource audioSource;

    void Start()
    {
        audioSource = this.GetComponent<AudioSource>();
    }

    public void PlaySFX()
    {
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }
    }
}
