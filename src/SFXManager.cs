/*
 * Plays the button click as a one-shot through its object's AudioSource, so clicks can overlap.
 * The first instance becomes the static instance and is kept across scene loads.
 */
using UnityEngine;

public class SFXManager : MonoBehaviour
{
    public static SFXManager instance;

    public AudioClip buttonClip;
    AudioSource sfxSource;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        DontDestroyOnLoad(this);

        sfxSource = GetComponent<AudioSource>();
    }

    public void PlayButton()
    {
        sfxSource.PlayOneShot(buttonClip);
    }

    public void SetVolume(float vol)
    {
        sfxSource.volume = vol;
    }
}
