/*
 * Plays background music chosen at random from named stages and crossfades between tracks:
 * SetStage only picks the next track, and later Update calls fade the current one out over about
 * half a second, swap the clip and fade back in. Each volume write uses the product of the
 * source's starting volume, the track's Volume, a global multiplier and the fade factor.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundtrackScript : MonoBehaviour
{
    public static SoundtrackScript Instance;

    [System.Serializable]
    public class Sound
    {
        public AudioClip Clip;
        public string Name = "New Sound";
        public float Volume = 1f;
    }

    public AudioSource soundtrackAudioSource;

    /// <summary>
    /// Starting volume of the source, read in Awake and used as the base that all later volumes
    /// scale from.
    /// </summary>
    private float defVolume;

    [System.Serializable]
    public class StageSoundtracks
    {
        public string name;
        public List<Sound> soundtracks = new List<Sound>();

        public Sound GetRandomSoundtrack()
        {
            if (soundtracks.Count == 0)
                return null;

            // The int overload of Random.Range excludes the upper bound, so every index from 0 to
            // Count - 1 can be picked.
            return soundtracks[Random.Range(0, soundtracks.Count)];
        }
    }

    public List<StageSoundtracks> stages;

    private Dictionary<string, StageSoundtracks> stagesDict;

    public Sound soundToPlay;

    /// <summary>
    /// Fade factor from 0 to 1; as it starts at 0, the first Update with a track set goes straight
    /// to the swap branch and starts playing.
    /// </summary>
    private float changingSoundVolumeMultiplier;

    private float volumeMultiplier = 1f;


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

        defVolume = soundtrackAudioSource.volume;
        SetupStages();        
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        var others = FindObjectsOfType(GetType());
        foreach (MonoBehaviour other in others)
        {
            if (other != this)
            {
                Instance = (SoundtrackScript)other;
            }
        }
    }

    public void SetVolumeMultiplier(float multiplier)
    {
        volumeMultiplier = multiplier;

        if (soundToPlay != null)
        {
            // Applies the new multiplier at once, keeping the current fade factor.
            soundtrackAudioSource.volume = defVolume * soundToPlay.Volume * volumeMultiplier * changingSoundVolumeMultiplier;
        }
    }

    private void SetupStages()
    {
        stagesDict = new Dictionary<string, StageSoundtracks>();

        foreach (var stage in stages)
        {
            // Stages with a repeated name keep the first entry.
            if (!stagesDict.ContainsKey(stage.name))
            {
                stagesDict.Add(stage.name, stage);
            }
        }
    }

    public void SetStage(string stageName)
    {
        if (stagesDict.ContainsKey(stageName))
        {
            var soundtrack = stagesDict[stageName].GetRandomSoundtrack();

            // An empty stage leaves the current track in place.
            if (soundtrack != null)
            {
                soundToPlay = soundtrack;
            }
        }
    }

    void Update()
    {
        if (!soundtrackAudioSource)
            return;

        if (soundToPlay.Clip != soundtrackAudioSource.clip && changingSoundVolumeMultiplier != 0)
        {
            // A full fade takes 0.5 s: at 60 fps each frame of about 0.0167 s lowers the factor by
            // about 0.033.
            changingSoundVolumeMultiplier -= Time.deltaTime / 0.5f;
            if (changingSoundVolumeMultiplier < 0f)
            {
                changingSoundVolumeMultiplier = 0f;
            }
            soundtrackAudioSource.volume = defVolume * soundToPlay.Volume * volumeMultiplier * changingSoundVolumeMultiplier;
        }
        else if (changingSoundVolumeMultiplier == 0 && volumeMultiplier != 0)
        {
            soundtrackAudioSource.Stop();
            soundtrackAudioSource.clip = soundToPlay.Clip;
            soundtrackAudioSource.Play();
            changingSoundVolumeMultiplier += Time.deltaTime / 0.5f;
            if (changingSoundVolumeMultiplier > 1f)
            {
                changingSoundVolumeMultiplier = 1f;
            }
            soundtrackAudioSource.volume = defVolume * soundToPlay.Volume * volumeMultiplier * changingSoundVolumeMultiplier;
        }
        else
        {
            if (soundtrackAudioSource.volume < defVolume * soundToPlay.Volume * volumeMultiplier && soundToPlay != null)
            {
                changingSoundVolumeMultiplier += Time.deltaTime / 0.5f; 
                if (changingSoundVolumeMultiplier > 1f)
                {
                    changingSoundVolumeMultiplier = 1f;
                }
                soundtrackAudioSource.volume = defVolume * soundToPlay.Volume * volumeMultiplier * changingSoundVolumeMultiplier;
                if (soundtrackAudioSource.volume > defVolume * soundToPlay.Volume * volumeMultiplier * changingSoundVolumeMultiplier)
                {
                    soundtrackAudioSource.volume = defVolume * soundToPlay.Volume * volumeMultiplier * changingSoundVolumeMultiplier;
                }
            }
        }
    }
}
