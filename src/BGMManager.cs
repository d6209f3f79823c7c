/*
 * Plays the looping race music through the AudioSource on its own object. The first instance
 * becomes the static instance, and the object is kept across scene loads; Awake must run before
 * either method is called.
 */
using UnityEngine;

public class BGMManager : MonoBehaviour
{
    public static BGMManager instance;

    public AudioClip infRaceLoop;
    AudioSource bgmSource;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        DontDestroyOnLoad(this);

        bgmSource = GetComponent<AudioSource>();
    }

    public void PlayInfRaceLoop()
    {
        bgmSource.clip = infRaceLoop;
        bgmSource.loop = true;
        bgmSource.Play();
    }

    public void SetVolume(float vol)
    {
        bgmSource.volume = vol;
    }
}
