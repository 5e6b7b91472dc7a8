/*
 * Keeps one persistent player that hands one-shot clips to a pool of AudioSources in turn, so
 * overlapping sounds can play together; other scripts reach it through the static Instance, and
 * duplicates are destroyed on Awake.
 */
using UnityEngine;

public class SoundPlayerScript : MonoBehaviour
{
    public static SoundPlayerScript Instance;

    public AudioSource[] mySources;

    private int sourceIndex;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void PlaySound(AudioClip clip, float volume, float volumeMultiplier = 1)
    {
        // An empty pool is filled from child AudioSources on first use; if there are none, nothing
        // plays.
        if (mySources.Length == 0)
        {
            mySources = GetComponentsInChildren<AudioSource>();

            if (mySources.Length == 0)
                return;
        }

        mySources[sourceIndex].PlayOneShot(clip, volume * volumeMultiplier);
        // Round-robin: with three sources, calls use 0, 1, 2, then wrap back to 0.
        sourceIndex++;
        if (sourceIndex >= mySources.Length)
            sourceIndex = 0;
    }

    public void PlaySound(Sound sound) 
    { 
        PlaySound(sound.Clip, sound.Volume);
    }

    public void PlaySound(Sound sound, float volumeMultiplier) 
    { 
        PlaySound(sound.Clip, sound.Volume * volumeMultiplier, 1f);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        var others = FindObjectsOfType(GetType());
        foreach(MonoBehaviour other in others)
        {
            if (other != this)
            {
                Instance = (SoundPlayerScript)other;
            }
        }
    }
}
