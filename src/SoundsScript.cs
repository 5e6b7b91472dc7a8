/*
 * Plays sounds by name from an inspector list through SoundPlayerScript.Instance, scaling them by
 * a shared volume multiplier; one instance is kept across scene loads and reached through the
 * static Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

[Serializable]
public class Sound
{
    public AudioClip Clip;
    public string Name = "New Sound";
    public float Volume = 1f;
}

public class SoundsScript : MonoBehaviour
{
    public static SoundsScript Instance { get; private set; }

    public List<Sound> sounds;
    public bool sortAlphabetically;

    private Dictionary<string, Sound> namedSounds = new Dictionary<string, Sound>();
    private float volumeMultiplier = 1f;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        // When the current instance is destroyed, any other live SoundsScript takes its place.
        var others = FindObjectsOfType(GetType());
        foreach (MonoBehaviour other in others)
        {
            if (other != this)
            {
                Instance = (SoundsScript)other;
            }
        }
    }

    public void SetVolumeMultiplier(float multiplier)
    {
        volumeMultiplier = multiplier;
    }

    public void PlaySound(string name)
    {
        var sound = GetSound(name);

        if (sound != null)
        {
            SoundPlayerScript.Instance.PlaySound(sound, volumeMultiplier);
            return;
        }
        Debug.LogError("Sound " + name + " is not defined!");
    }

    public void PlaySound(AudioClip clip, float volume)
    {
        if (clip != null)
        {
            SoundPlayerScript.Instance.PlaySound(clip, volume, volumeMultiplier);
            return;
        }
        Debug.LogError("Sound " + clip + " is null!");
    }

    public Sound GetSound(string name)
    {
        Sound soundRef = null;

        // Lookups are cached by name, misses included: an unknown name is stored as null, so later
        // calls return null without searching sounds again.
        if (namedSounds.ContainsKey(name))
        {
            soundRef = namedSounds[name];
        }
        else
        {
            // Find returns the first entry with the name, so among duplicate names the earliest
            // wins.
            soundRef = sounds.Find(t => t.Name == name);
            namedSounds.Add(name, soundRef);
        }

        return soundRef;
    }

    void OnValidate()
    {
        // Ticking sortAlphabetically in the inspector sorts the list by name once and clears the
        // flag, so it acts as a button.
        if (sortAlphabetically)
        {
            sounds = sounds.OrderBy(t => t.Name).ToList();
            sortAlphabetically = false;
        }
    }

    /// <summary>
    /// Plays buttonClick when an instance exists and does nothing otherwise.
    /// </summary>
    public static void Button()
    {
        if (Instance)
        {
            Instance.PlaySound("buttonClick");
        }
    }
}
